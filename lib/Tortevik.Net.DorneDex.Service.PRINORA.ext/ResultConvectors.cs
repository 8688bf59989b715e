using DesktopTestResult = PRINORA.Channel.Contract.DataContract.JobInfo.JobCredentials.TestResult;
using DesktopValidationEmailResultInfo = PRINORA.Channel.Contract.DataContract.JobInfo.Email.ValidationEmailResultInfo;
using JobCredentialsTestResult = Net.Tortevik.DorneDex.Log.ClientContent.JobCredentialsTestResult;
using WebValidationEmailResultInfo = Net.Tortevik.DorneDex.Web.Client.PRINORAAccount.ValidationEmailResultInfo;

namespace Tortevik.Net.DorneDex.Service.PRINORA.ext
{
	/// <summary>
	/// Results the desktop app is given as they are: the test of a job's server credentials, and the
	/// web service's check of the mail report addresses.
	/// </summary>
	public static class ResultConvectors
	{
		public static DesktopTestResult ToDesktopData(this JobCredentialsTestResult testResult)
		{
			return new DesktopTestResult
			{
				IsSuccess = testResult.IsSuccess,
				ErrorMessage = testResult.ErrorMessage
			};
		}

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
