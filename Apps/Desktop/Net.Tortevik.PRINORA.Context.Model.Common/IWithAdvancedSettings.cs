namespace Net.Tortevik.PRINORA.Context.Model.Common
{
	/// <summary>A model whose advanced settings the user may fill in (shown) or leave at the defaults.</summary>
	public interface IWithAdvancedSettings
	{
		bool IsFilledAdvancedSettings { get; set; }
	}
}
