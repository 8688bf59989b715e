namespace Net.Tortevik.BackupCore.XSerialization
{
	/// <summary>
	/// Turns the value of a property marked [XmlEncryption] into the text kept in the XML and back.
	/// </summary>
	public interface IPropertyProtector
	{
		string Protect(string value);

		string Unprotect(string protectedValue);
	}
}
