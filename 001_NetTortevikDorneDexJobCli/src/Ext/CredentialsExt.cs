/*
 * Maps a GetCredentialsRequest to a JobCredentialsRequest contract, turning sentinel values into
 * nulls.
 */
using Net.Tortevik.Client.Common.SyncToGlobalDB;
using Net.Tortevik.DorneDex.Log.ClientContent;
using Tortevik.SqlServerMeta;
using PRINORA.Channel.Contract.DataContract.Credentials;

namespace Net.Tortevik.DorneDex.Job.Cli.Ext
{
	internal static class CredentialsExt
	{
		internal static JobCredentialsRequest ToServiceData(this GetCredentialsRequest request)
		{
			// An Id of 0 becomes a null credentials id, and DbmsType.None becomes a null server
			// type. Any other DbmsType is cast straight to ServerType, so the two enums' numeric
			// values must line up.
			return new JobCredentialsRequest
			       {
				       JobCredentialsId = request.Id == 0L ? null : new JobCredentialsId(request.Id),
				       ServerType = request.DbmsType == DbmsType.None
					                    ? (ServerType?)null
					                    : (ServerType)request.DbmsType,
				       Name = request.DbmsName
			       };
		}
	}
}
