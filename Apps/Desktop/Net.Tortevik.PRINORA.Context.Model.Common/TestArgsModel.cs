namespace Net.Tortevik.PRINORA.Context.Model.Common
{
	/// <summary>
	/// The parameter of a test command (connection, email, notification channel): its outcome
	/// (<see cref="IsSucces"/>: null while it runs) and whether the user cancelled it.
	/// </summary>
	public class TestArgsModel : ModelBase
	{
		private bool? _isSucces;
		private bool _isCancelled;
		private string _errorMessage;

		public bool? IsSucces
		{
			get { return _isSucces; }
			set { SetField(ref _isSucces, value); }
		}

		/// <summary>Why the test failed, when it did.</summary>
		public string ErrorMessage
		{
			get { return _errorMessage; }
			set { SetField(ref _errorMessage, value); }
		}

		public bool IsCancelled
		{
			get { return _isCancelled; }
			set { SetField(ref _isCancelled, value); }
		}
	}
}
