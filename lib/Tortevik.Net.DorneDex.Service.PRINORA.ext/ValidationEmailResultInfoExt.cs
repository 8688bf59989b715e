namespace Tortevik.Net.DorneDex.Service.PRINORA.ext
{
	/// <summary>
	/// The web service's check of a mail report address in the desktop contract's form, as
	/// DesktopAppService.CheckEmailList hands it to the apps.
	/// </summary>
	public static class ValidationEmailResultInfoExt
	{
		public static global::PRINORA.Channel.Contract.DataContract.JobInfo.Email.ValidationEmailResultInfo ToServiceData(
			this global::Net.Tortevik.DorneDex.Web.Client.PRINORAAccount.ValidationEmailResultInfo value)
		{
			return new global::PRINORA.Channel.Contract.DataContract.JobInfo.Email.ValidationEmailResultInfo
			{
				EmailAddress = value.EmailAddress,
				Reason = value.Reason
			};
		}
	}
}
