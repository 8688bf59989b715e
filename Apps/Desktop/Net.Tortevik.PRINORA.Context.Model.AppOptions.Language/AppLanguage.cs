namespace Net.Tortevik.PRINORA.Context.Model.AppOptions.Language
{
	/// <summary>The languages of the app's windows (their codes: <see cref="LanguageCultureHelper.ToCode"/>).</summary>
	public enum AppLanguage
	{
		English,
		German,
		French,
		Spanish,
		Italian,
		Portuguese,
		Russian
	}
}
