namespace DorneDex.Destination.Dropbox.Business
{
	/// <summary>What Dropbox's authorization page gives back: a code to exchange, or a token.</summary>
	public enum AuthResponseType
	{
		Code,

		Token
	}
}
