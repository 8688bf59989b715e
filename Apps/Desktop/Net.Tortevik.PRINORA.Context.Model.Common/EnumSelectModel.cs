namespace Net.Tortevik.PRINORA.Context.Model.Common
{
	/// <summary>One value of an enum in a list of check boxes: the value, its name, and whether it is chosen.</summary>
	public class EnumSelectModel<T> : ModelBase where T : struct
	{
		private bool _isSelected;

		public EnumSelectModel(T value, bool isSelected = false)
		{
			Value = value;
			_isSelected = isSelected;
		}

		public T Value { get; }

		public string Name => EnumModel<T>.GetInstanse(Value).Name;

		public bool IsSelected
		{
			get { return _isSelected; }
			set { SetField(ref _isSelected, value); }
		}
	}
}
