/*
 * Builds and parses two update-token formats. A DorneDex token is the Base64 of the UTF-8 text
 * "appKey|producerName|mode", and DecodeDorneDexUpdateToken splits it back on '|'. A Prinora token
 * is plain "Sign_Stable_Mode" text, and DecodePrinoraUpdateToken splits it on '_' into an
 * UpdateRequestInfo. Both builders log an exception and return the raw key or GUID text instead of
 * throwing.
 */
using System;
using System.Text;
using Net.Tortevik.DorneDex.Tools.Encryption;

namespace Net.Tortevik.DorneDex.Tools.Update
{
	public class UpdateRequestHelper
	{
		#region Public methods

		public static string GetDorneDexUpdateToken(string appKey, string producerName, string mode)
		{
			var logger = Log;
			logger.Debug("{0}.Begin. ProducerName: \"{1}\"; Mode: \"{2}\".", nameof(GetDorneDexUpdateToken), producerName, mode);

			String updateToken;

			try
			{
				// A null part concatenates as empty text, so key "k", producer "p" and a null mode
				// give "k|p|" before encoding.
				updateToken = Convert.ToBase64String(Encoding.UTF8.GetBytes(appKey + "|" + producerName + "|" + mode));
			}
			catch (Exception ex)
			{
				logger.Error(ex, nameof(GetDorneDexUpdateToken));
				updateToken = appKey;
			}

			logger.Debug("{0}. Return.", nameof(GetDorneDexUpdateToken));
			return updateToken;
		}

		public static string DecodeDorneDexUpdateToken(string updateToken, out string producerName, out string mode)
		{
			// StringSplitOptions.None keeps empty fields, so "k|p|" decodes with mode "" rather
			// than null, and input that is not Base64 throws FormatException.
			var tokens = Encoding.UTF8.GetString(Convert.FromBase64String(updateToken)).Split(new[] { '|' }, StringSplitOptions.None);

			if (tokens.Length < 2)
				throw new InvalidOperationException($"Invalid update token. UpdateToken: {updateToken}");

			producerName = tokens[1];
			// Mode comes back null only when the token has exactly two fields.
			mode = tokens.Length > 2 ? tokens[2] : null;

			return tokens[0];
		}

		public static string GetPrinoraUpdateToken(Guid appGuid, string mode, bool alpha = default)
		{
			var logger = Log;
			logger.Debug("{0}. Begin. AppGuid: \"{1}\"; Mode: \"{2}\"; Alpha: \"{3}\".", nameof(GetPrinoraUpdateToken), appGuid, mode, alpha);

			String updateToken;

			try
			{
				var updateRequestInfo = new UpdateRequestInfo
											{
												Sign = Convert.ToBase64String(Encoding.UTF8.GetBytes(Cryptography.Sign(appGuid.ToString()))),
												Mode = mode,
												Stable = alpha
											};

				updateToken = CodePrinoraUpdateToken(updateRequestInfo);
			}
			catch (Exception ex)
			{
				logger.Error(ex, nameof(GetPrinoraUpdateToken));
				updateToken = appGuid.ToString();
			}

			logger.Debug("{0}. Return: \"{1}\".", nameof(GetPrinoraUpdateToken), updateToken);
			return updateToken;
		}

		private static string CodePrinoraUpdateToken(UpdateRequestInfo info)
		{
			return $"{info.Sign}_{info.Stable}_{info.Mode}";
		}

		public static UpdateRequestInfo DecodePrinoraUpdateToken(string source)
		{
			var requestInfo = new UpdateRequestInfo();

			// When the second field is missing, Stable becomes true. When it is present, it must
			// parse as a bool such as "True", or bool.Parse throws.
			var list = source.Split(new[] { '_' }, StringSplitOptions.None);
			var length1 = list.Length;
			requestInfo.Sign = list[0];

			if (length1 > 1)
				requestInfo.Stable = bool.Parse(list[1]);
			else
				requestInfo.Stable = true;

			if (length1 > 2)
				requestInfo.Mode = list[2];

			return requestInfo;
		}

		#endregion

		#region Auxiliary methods

		private static NLog.Logger Log => NLog.LogManager.GetCurrentClassLogger();

		#endregion
	}
}
