using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;

namespace DorneDex.App.Context.Model.Common
{
	/// <summary>
	/// Base of the app's view models: change notifications (before and after), validation by
	/// property (IDataErrorInfo through DoGetError) and IsValid over all the model's properties.
	/// After a change, the properties marked [ClearProperty], IsValid and Error are announced too.
	/// </summary>
	public abstract class DataModel : INotifyPropertyChanging, INotifyPropertyChanged, IDataErrorInfo
	{
		private static readonly ConcurrentDictionary<Type, string[]> ValidatedProperties = new ConcurrentDictionary<Type, string[]>();
		private static readonly ConcurrentDictionary<Type, string[]> ClearProperties = new ConcurrentDictionary<Type, string[]>();
		private static readonly ConcurrentDictionary<Type, PropertyInfo[]> OwnedModels = new ConcurrentDictionary<Type, PropertyInfo[]>();

		[ThreadStatic]
		private static HashSet<DataModel> _validating;
		private static bool? _isDesignMode;

		/// <summary>
		/// Lock of the models' lazily created members.
		/// </summary>
		protected readonly object SyncRoot = new object();

		public event PropertyChangingEventHandler PropertyChanging;

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// True inside the XAML designer (then no service is asked and no argument is required).
		/// </summary>
		public static bool IsDesignMode
		{
			get
			{
				if (!_isDesignMode.HasValue)
				{
					try
					{
						_isDesignMode = ReadIsInDesignMode();
					}
					catch (Exception)
					{
						// No WPF here (Mono): not a designer.
						_isDesignMode = false;
					}
				}
				return _isDesignMode.Value;
			}
		}

		/// <summary>
		/// Apart, so that a missing WPF assembly fails inside the caller's try.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private static bool ReadIsInDesignMode()
		{
			return (bool)DesignerProperties.IsInDesignModeProperty
				.GetMetadata(typeof(DependencyObject)).DefaultValue;
		}

		/// <summary>
		/// True when no property of the model has an error, nor any model it owns (a get-only
		/// property of a model type, e.g. the settings window's pages).
		/// </summary>
		public virtual bool IsValid
		{
			get
			{
				if (!GetValidatedProperties().All(x => string.IsNullOrEmpty(DoGetError(x))))
					return false;

				var outer = _validating == null;
				if (outer)
					_validating = new HashSet<DataModel>();
				try
				{
					if (!_validating.Add(this))
						return true;
					foreach (var property in GetOwnedModels())
						if (property.GetValue(this) is DataModel owned && !_validating.Contains(owned) && !owned.IsValid)
							return false;
					return true;
				}
				finally
				{
					if (outer)
						_validating = null;
				}
			}
		}

		/// <summary>
		/// The first error of the model's properties, or null.
		/// </summary>
		public string Error
		{
			get { return GetValidatedProperties().Select(DoGetError).FirstOrDefault(x => !string.IsNullOrEmpty(x)); }
		}

		public string this[string columnName]
		{
			get { return DoGetError(columnName); }
		}

		/// <summary>
		/// The error of one property (null: none). Models override it for their own rules.
		/// </summary>
		protected virtual string DoGetError(string propertyName)
		{
			return null;
		}

		protected void RaisePropertyChanging(string propertyName)
		{
			OnPropertyChanging(propertyName);
		}

		protected void RaisePropertyChanged(string propertyName)
		{
			OnPropertyChanged(propertyName);

			if (propertyName == nameof(IsValid) || propertyName == nameof(Error))
				return;

			foreach (var name in GetClearProperties())
				if (name != propertyName)
					PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));

			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsValid)));
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Error)));
		}

		protected virtual void OnPropertyChanging(string propertyName)
		{
			PropertyChanging?.Invoke(this, new PropertyChangingEventArgs(propertyName));
		}

		protected virtual void OnPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		private string[] GetValidatedProperties()
		{
			return ValidatedProperties.GetOrAdd(GetType(), t => t
				.GetProperties(BindingFlags.Public | BindingFlags.Instance)
				.Where(p => p.CanRead && p.GetIndexParameters().Length == 0
					&& p.Name != nameof(IsValid) && p.Name != nameof(Error))
				.Select(p => p.Name)
				.ToArray());
		}

		private PropertyInfo[] GetOwnedModels()
		{
			return OwnedModels.GetOrAdd(GetType(), t => t
				.GetProperties(BindingFlags.Public | BindingFlags.Instance)
				.Where(p => p.CanRead && !p.CanWrite && p.GetIndexParameters().Length == 0
					&& typeof(DataModel).IsAssignableFrom(p.PropertyType))
				.ToArray());
		}

		private string[] GetClearProperties()
		{
			return ClearProperties.GetOrAdd(GetType(), t => t
				.GetProperties(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
				.Where(p => p.IsDefined(typeof(ClearPropertyAttribute), true))
				.Select(p => p.Name)
				.ToArray());
		}
	}
}
