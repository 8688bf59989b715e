using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace Net.Tortevik.PRINORA.Context.Watcher
{
	/// <summary>
	/// Watches a model for changes the user makes, to tell whether it needs saving. It listens to
	/// the model's property changes: only those named (all when none are named); when deep, also
	/// to the models and collections the model holds, at any depth. Each change is told on
	/// (<see cref="PropertyChanged"/>); the first one sets <see cref="IsModelStatusChanged"/> and is
	/// told by <see cref="ModelStatusChanged"/>. Setting <see cref="Model"/> starts over.
	/// </summary>
	public class ModelWatcher : INotifyPropertyChanged
	{
		private readonly bool _isDeep;
		private readonly HashSet<string> _properties;
		private readonly List<object> _watched = new List<object>();
		private object _model;
		private bool _isModelStatusChanged;

		public ModelWatcher(bool isDeep, params string[] properties)
		{
			_isDeep = isDeep;
			_properties = new HashSet<string>(properties ?? new string[0]);
		}

		public event PropertyChangedEventHandler PropertyChanged;

		public event EventHandler ModelStatusChanged;

		public object Model
		{
			get { return _model; }
			set
			{
				Unwatch();
				_model = value;
				_isModelStatusChanged = false;
				if (value != null)
				{
					Watch(value, true);
				}
			}
		}

		public bool IsModelStatusChanged
		{
			get { return _isModelStatusChanged; }
			set
			{
				if (_isModelStatusChanged != value)
				{
					_isModelStatusChanged = value;
					ModelStatusChanged?.Invoke(this, EventArgs.Empty);
				}
			}
		}

		private void Watch(object item, bool isRoot)
		{
			if (item == null || item is string || _watched.Any(w => ReferenceEquals(w, item)))
			{
				return;
			}
			if (item is INotifyPropertyChanged notify)
			{
				_watched.Add(item);
				notify.PropertyChanged += isRoot ? (PropertyChangedEventHandler)OnRootPropertyChanged : OnNestedPropertyChanged;
			}
			if (item is INotifyCollectionChanged collection && !(item is INotifyPropertyChanged))
			{
				_watched.Add(item);
				collection.CollectionChanged += OnCollectionChanged;
			}
			else if (item is INotifyCollectionChanged collection2)
			{
				collection2.CollectionChanged += OnCollectionChanged;
			}
			if (!_isDeep)
			{
				return;
			}
			if (item is IEnumerable items)
			{
				foreach (var child in items)
				{
					Watch(child, false);
				}
			}
			foreach (var property in item.GetType().GetProperties().Where(p => p.CanRead && p.GetIndexParameters().Length == 0))
			{
				var type = property.PropertyType;
				if (type.IsValueType || type == typeof(string)
					|| !(typeof(INotifyPropertyChanged).IsAssignableFrom(type) || typeof(INotifyCollectionChanged).IsAssignableFrom(type) || type.IsInterface || type == typeof(object)))
				{
					continue;
				}
				object value;
				try
				{
					value = property.GetValue(item);
				}
				catch (Exception)
				{
					continue;
				}
				if (value is INotifyPropertyChanged || value is INotifyCollectionChanged)
				{
					Watch(value, false);
				}
			}
		}

		private void Unwatch()
		{
			foreach (var item in _watched)
			{
				if (item is INotifyPropertyChanged notify)
				{
					notify.PropertyChanged -= OnRootPropertyChanged;
					notify.PropertyChanged -= OnNestedPropertyChanged;
				}
				if (item is INotifyCollectionChanged collection)
				{
					collection.CollectionChanged -= OnCollectionChanged;
				}
			}
			_watched.Clear();
		}

		private void OnRootPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (_properties.Count > 0 && !_properties.Contains(e.PropertyName))
			{
				return;
			}
			OnChanged(sender, e.PropertyName);
		}

		private void OnNestedPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			OnChanged(sender, e.PropertyName);
		}

		private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			OnChanged(sender, null);
		}

		private void OnChanged(object sender, string propertyName)
		{
			if (_isDeep && sender != null)
			{
				// A new nested model or item is watched from now on.
				var model = _model;
				Unwatch();
				Watch(model, true);
			}
			PropertyChanged?.Invoke(sender, new PropertyChangedEventArgs(propertyName));
			IsModelStatusChanged = true;
		}
	}
}
