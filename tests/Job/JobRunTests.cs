using System;
using System.Collections.Generic;
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Xml;
using Net.Tortevik.Client.Common.SyncToGlobalDB;
using Net.Tortevik.DorneDex.Defs.Communication;
using Net.Tortevik.DorneDex.Job.Business.Common.Job;
using Tortevik.NET.DorneDex.Job.MySql.impl;
using Xunit;
using static Net.Tortevik.DorneDex.Provider.Context.ProductInfo;

namespace Tests.Job
{
	/// <summary>
	/// A job as the service starts it (job.Run): before anything else it asks the service's job
	/// trace channel which application runs it. Here the service end is a loopback host on the
	/// channel's address that answers any request.
	/// </summary>
	public class JobRunTests
	{
		[ServiceContract]
		public interface IAnyRequest
		{
			[OperationContract(Action = "*", ReplyAction = "*")]
			Message Handle(Message request);
		}

		[ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
		private class JobTraceHost : IAnyRequest
		{
			public readonly List<string> Actions = new List<string>();

			public Message Handle(Message request)
			{
				var action = request.Headers.Action;
				Actions.Add(action);
				var name = action.Substring(action.LastIndexOf('/') + 1);
				var body = $"<{name}Response xmlns=\"http://tempuri.org/\"><{name}Result>DorneDexAgent</{name}Result></{name}Response>";
				return Message.CreateMessage(request.Version, action + "Response", XmlReader.Create(new StringReader(body)));
			}
		}

		[Fact]
		public void MySqlJob_Run_AsksTheServiceForTheApplication_ThenStopsAtTheSignatureCheck()
		{
			LocalPorts.UseFreshPorts();
			var info = ProductProvider.CommunicationInfo;
			var service = new JobTraceHost();
			var host = new ServiceHost(service, new Uri(info.TraceServiceLocation));
			host.AddServiceEndpoint(typeof(IAnyRequest), BindingDefs.DefaultNamedPipeBinding, info.TraceServiceEndpoint);
			host.Open();
			try
			{
				var job = new MySqlJob(new MySqlJobInfo { Id = new JobId(7), Name = "crm" });
				var runInfo = new JobRunInfo(RunMode.Manually, new DbSqlBackupType(SqlBackupType.Full), null, false, false, null, null);

				// WcfExtensions.UsingF ends each call with the vendor's signature check of the
				// program's assemblies, which assemblies built here do not pass (under the test
				// runner, which has no entry assembly, it fails outright): the run stops there.
				var error = Assert.ThrowsAny<Exception>(() => job.Run(runInfo));

				Assert.Equal("http://tempuri.org/IJobTrace/GetApplicationType", Assert.Single(service.Actions));
				Assert.Contains("SignatureChecker", error.StackTrace);
			}
			finally
			{
				host.Close();
			}
		}
	}
}
