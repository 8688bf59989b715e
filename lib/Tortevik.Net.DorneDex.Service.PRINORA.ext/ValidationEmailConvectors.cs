using DesktopValidationEmailResultInfo = PRINORA.Channel.Contract.DataContract.JobInfo.Email.ValidationEmailResultInfo;
using WebValidationEmailResultInfo = Net.Tortevik.DorneDex.Web.Client.PRINORAAccount.ValidationEmailResultInfo;

namespace Tortevik.Net.DorneDex.Service.PRINORA.ext
{
	/// <summary>
	/// The web service's check of the mail report addresses, as the desktop app is given it.
	/// </summary>
	public static class ValidationEmailConvectors
	{
		/// <summary>
		/// The address and the web service's reason, as the web service gave them.
		/// </summary>
		public static DesktopValidationEmailResultInfo ToServiceData(this WebValidationEmailResultInfo resultInfo)
		{
			return new DesktopValidationEmailResultInfo
			{
				EmailAddress = resultInfo.EmailAddress,
				Reason = resultInfo.Reason
			};
		}
	}
}
