using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace DorneDex.App.Context.Model.Common
{
	/// <summary>
	/// One EnumSelectModel for each member of the enum; the indexer reads or sets an item's
	/// selection, and ItemPropertyChanged passes on the items' changes (sender: the item).
	/// </summary>
	public class EnumSelectItemsModel<T> : IEnumerable<EnumSelectModel<T>> where T : struct
	{
		private readonly EnumSelectModel<T>[] _items;

		public EnumSelectItemsModel()
		{
			_items = Enum.GetValues(typeof(T)).Cast<T>().Distinct().Select(x => new EnumSelectModel<T>(x)).ToArray();
			foreach (var item in _items)
				item.PropertyChanged += (s, e) => ItemPropertyChanged?.Invoke(s, e);
		}

		public event PropertyChangedEventHandler ItemPropertyChanged;

		public IReadOnlyList<EnumSelectModel<T>> Items => _items;

		public bool this[T item]
		{
			get { return Find(item).IsSelected; }
			set { Find(item).IsSelected = value; }
		}

		public IEnumerator<EnumSelectModel<T>> GetEnumerator()
		{
			return ((IEnumerable<EnumSelectModel<T>>)_items).GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		private EnumSelectModel<T> Find(T value)
		{
			return _items.First(x => EqualityComparer<T>.Default.Equals(x.Value, value));
		}
	}
}
