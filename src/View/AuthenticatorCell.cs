using Xamarin.Forms;

namespace itoken.View
{
  /// <summary>
  /// authenticator cell.
  /// </summary>
  public class AuthenticatorCell : ViewCell
  {

    /// <summary>
    /// Each property defaults to an empty string, so an unbound cell returns "" rather than null.
    /// </summary>
    public static readonly BindableProperty NameProperty =
    BindableProperty.Create(propertyName: "Name",
                            returnType: typeof(string),
                            declaringType: typeof(AuthenticatorCell),
                            defaultValue: "");

    public static readonly BindableProperty AccountNoProperty =
    BindableProperty.Create(propertyName: "AccountNo",
                            returnType: typeof(string),
                            declaringType: typeof(AuthenticatorCell),
                            defaultValue: "");
    public static readonly BindableProperty LogoUrlProperty =
    BindableProperty.Create(propertyName: "LogoUrl",
                            returnType: typeof(string),
                            declaringType: typeof(AuthenticatorCell),
                            defaultValue: "");

    public string Name
    {
      get
      {
        return (string)GetValue(NameProperty);
      }
      set
      {
        SetValue(NameProperty, value);
      }
    }

    /// <summary>
    /// Category reads and writes the AccountNo bindable property, so a binding to "AccountNo"
    /// changes this value.
    /// </summary>
    public string Category
    {
      get
      {
        return (string)GetValue(AccountNoProperty);
      }
      set
      {
        SetValue(AccountNoProperty, value);
      }
    }

    /// <summary>
    /// ImageFilename reads and writes the LogoUrl bindable property, so a binding to "LogoUrl"
    /// changes this value.
    /// </summary>
    public string ImageFilename
    {
      get
      {
        return (string)GetValue(LogoUrlProperty);
      }
      set
      {
        SetValue(LogoUrlProperty, value);
      }
    }
  }
}
