/*
 * Translates between the SDK's server-side encryption constants and the plain names None, AES256
 * and AWSKMS.
 */
using System.Collections.Generic;
using Amazon.S3;

namespace Net.Tortevik.DorneDex.Destination.Amazon.S3.Impl
{
	public class S3ServerSideEncryptionMethods
	{
		private Dictionary<string, string> _encryptionMethods;

		public Dictionary<string, string> EncryptionMethods
		{
			// Built on first read and cached in the field; its keys come from the SDK constants.
			get { return _encryptionMethods ?? (_encryptionMethods = CreateEncryptionMethods()); }
		}

		private static Dictionary<string, string> CreateEncryptionMethods()
		{
			return new Dictionary<string, string>
			{
				{ServerSideEncryptionMethod.None, "None"}, 
				{ServerSideEncryptionMethod.AES256, "AES256"}, 
				{ServerSideEncryptionMethod.AWSKMS, "AWSKMS"}, 
			};
		}

		public static ServerSideEncryptionMethod FindValue(string value)
		{
			// Matching is exact and case-sensitive; any other name, including null, yields None,
			// which is also the default method.
			switch (value)
			{
				case "None":
					return ServerSideEncryptionMethod.None;

				case "AES256":
					return ServerSideEncryptionMethod.AES256;

				case "AWSKMS":
					return ServerSideEncryptionMethod.AWSKMS;

				default:
					return ServerSideEncryptionMethod.None;
			}
		}

		public static ServerSideEncryptionMethod GetDefaultEncryptionMethod()
		{
			return ServerSideEncryptionMethod.None;
		}
	}
}
