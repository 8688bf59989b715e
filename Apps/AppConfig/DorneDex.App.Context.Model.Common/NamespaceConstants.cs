namespace DorneDex.App.Context.Model.Common
{
	/// <summary>
	/// XML namespaces of the app models' data contracts.
	/// </summary>
	public static class NamespaceConstants
	{
		public const string Default = "http://dornedex.com/datacontract/AppContext";
	}
}
