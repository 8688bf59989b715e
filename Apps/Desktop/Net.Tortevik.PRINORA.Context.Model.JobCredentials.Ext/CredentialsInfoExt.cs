using Net.Tortevik.PRINORA.Context.ChannelToService;
using Net.Tortevik.PRINORA.Context.Model.Common;
using PRINORA.Channel.Contract.DataContract;
using PRINORA.Channel.Contract.DataContract.Credentials;

namespace Net.Tortevik.PRINORA.Context.Model.JobCredentials.Ext
{
	/// <summary>The service's credentials as the app's model.</summary>
	public static class CredentialsInfoExt
	{
		/// <summary>The model of the credentials the service answered (null: none); an error of the service is thrown.</summary>
		public static CredentialsItemModel ToApplicationModel(this ResponseInfo<CredentialsShortInfo> response, DesktopChannelHandler channel)
		{
			return CredentialsItemModel.FromContract(response.GetValueOrThrow());
		}
	}
}
