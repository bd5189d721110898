	using PropertyChanged;

	[assembly: AddINotifyPropertyChangedInterface]
