namespace Net.Tortevik.DorneDex.Web.Client.Notifer
{
	/// <summary>
	/// WCF client of the web service contract INotifer; the address and binding come from
	/// Model.ServiceProvider.
	/// </summary>
	public partial class NotiferClient : System.ServiceModel.ClientBase<INotifer>, INotifer
	{
		public NotiferClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress)
			: base(binding, remoteAddress)
		{
		}

		public string SendEmail(EmailInfo emailInfo)
		{
			return Channel.SendEmail(emailInfo);
		}
	}
}
