using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace DorneDex.App.Context.Model.Common
{
	/// <summary>
	/// Edits one value: Value is the value under edit; ConfirmCommand hands it to OnConfirm (when
	/// OnCanConfirm and the validation allow), CancelCommand to OnCancel. OnValidateProperty
	/// gives the error of a property (null: none) and so decides IsValid.
	/// </summary>
	public class EditModel<T> : DataModel
	{
		private T _value;
		private readonly RelayCommand _cancelCommand;
		private readonly AsyncRelayCommand _confirmCommand;

		public EditModel()
		{
			_cancelCommand = new RelayCommand(x => OnCancel?.Invoke(Value));
			_confirmCommand = new AsyncRelayCommand(
				(x, ct) => OnConfirm != null ? OnConfirm(Value, ct) : Task.CompletedTask,
				x => IsValid && (OnCanConfirm == null || OnCanConfirm(Value)));
		}

		public EditModel(T value)
			: this()
		{
			_value = value;
		}

		public T Value
		{
			get => _value;
			set
			{
				if (!EqualityComparer<T>.Default.Equals(_value, value))
				{
					var oldValue = _value;
					RaisePropertyChanging(nameof(Value));
					OnValueChanging(oldValue);
					_value = value;
					RaisePropertyChanged(nameof(Value));
					OnValueChanged(value);
				}
			}
		}

		public Action<T> OnCancel { get; set; }

		public Func<T, bool> OnCanConfirm { get; set; }

		public Func<T, CancellationToken, Task> OnConfirm { get; set; }

		/// <summary>
		/// (property name, this model) -> the property's error, or null.
		/// </summary>
		public Func<string, EditModel<T>, string> OnValidateProperty { get; set; }

		public RelayCommand CancelCommand => _cancelCommand;

		public AsyncRelayCommand ConfirmCommand => _confirmCommand;

		protected virtual void OnValueChanging(T oldValue)
		{
		}

		protected virtual void OnValueChanged(T newValue)
		{
		}

		protected override string DoGetError(string propertyName)
		{
			if (propertyName == nameof(Value) && OnValidateProperty != null)
				return OnValidateProperty(propertyName, this);
			return base.DoGetError(propertyName);
		}
	}
}
