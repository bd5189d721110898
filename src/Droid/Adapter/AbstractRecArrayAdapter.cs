/*
 * Generic RecyclerView adapter base that keeps items in a private List<T> and pairs each mutation
 * with the matching Notify call, so only changed rows are redrawn. Subclasses supply view holders
 * and the stored click listener. Get returns default(T) for out-of-range positions instead of
 * throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AndroidX.RecyclerView.Widget;

namespace itoken.Droid.Adapter
{
    public abstract class AbstractRecArrayAdapter<T> : RecyclerView.Adapter
    {
		public interface OnItemClickListener
		{
			void OnClick(object sender, T item);
		}

		/// <summary>
		/// Stored only; subclasses decide when OnClick is raised.
		/// </summary>
		protected OnItemClickListener _onItemClickListener;

		private List<T> _itemList;

		public void SetOnItemClickListener(OnItemClickListener listener)
		{
			_onItemClickListener = listener;
		}

		public AbstractRecArrayAdapter()
		{
			_itemList = new List<T>();
		}

		public void Add(T item)
		{
			_itemList.Add(item);
			NotifyItemInserted(_itemList.Count - 1);
		}

		public void Add(int position, T item){
			_itemList.Insert(position, item);
			NotifyItemInserted(position);
		}

		public void AddAll(ICollection<T> collection)
		{
			// The old count is the first new index, e.g. 3 items plus 2 added notifies range start
			// 3, count 2.
			var c = _itemList.Count;
			_itemList.AddRange(collection);
			NotifyItemRangeInserted(c, collection.Count);
		}

		public void AddAll(T[] items)
		{
			var c = _itemList.Count;
			for (int i = 0; i < items.Length; i++)
			{
				_itemList.Add(items[i]);
			}
			NotifyItemRangeInserted(c, items.Length);
		}

		public void AddAll(int position, ICollection<T> collection){
			_itemList.InsertRange(position, collection);
			NotifyItemRangeInserted(position, collection.Count);
		}

		public void Remove(T item)
		{
			// The index is taken before removal because the notification needs the old position; a
			// missing item is ignored without notifying.
			var i = _itemList.IndexOf(item);
			if (i == -1)
			{
				return;
			}
			_itemList.Remove(item);
			NotifyItemRemoved(i);
		}

		public void Remove(ICollection<T> collection)
		{
			foreach (var item in collection)
			{
				// Each item is notified separately, so later positions reflect earlier removals.
				Remove(item);
			}
		}

		public void Move(int currentPosition, int newPosition){
			T temp = _itemList[currentPosition];
			_itemList.RemoveAt(currentPosition);
			_itemList.Insert(newPosition, temp);
			// Example: Move(0, 2) on [a, b, c] yields [b, c, a].
			NotifyItemMoved(currentPosition, newPosition);
		}

		public void Clear()
		{
			_itemList.Clear();
			NotifyDataSetChanged();
		}

		public override int ItemCount => _itemList != null ? _itemList.Count : 0;

		public T Get(int pos)
		{
			// Out-of-range positions return default(T), null for reference types, rather than
			// throwing.
			if (pos < 0 || pos >= _itemList.Count)
			{
				return default(T);
			}

			return _itemList[pos];
		}

		/// <summary>
		/// Returns the backing list itself; changes made through it send no notifications.
		/// </summary>
		public List<T> GetList()
		{
			return this._itemList;
		}

		public int IndexOf(T item){
			return _itemList.IndexOf(item);
		}
    }
}
