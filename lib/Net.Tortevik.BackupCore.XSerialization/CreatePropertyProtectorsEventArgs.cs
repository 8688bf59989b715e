using System;

namespace Net.Tortevik.BackupCore.XSerialization
{
	/// <summary>
	/// Asks for the protector of one protected property (by the name given in its
	/// [XmlEncryption]). A handler that leaves Protector null keeps the serializer's own.
	/// </summary>
	public class CreatePropertyProtectorsEventArgs : EventArgs
	{
		public CreatePropertyProtectorsEventArgs(Type ownerType, string name)
		{
			OwnerType = ownerType;
			Name = name;
		}

		public Type OwnerType { get; }

		public string Name { get; }

		public IPropertyProtector Protector { get; set; }
	}
}
