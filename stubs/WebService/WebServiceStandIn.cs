// Stand-in for the product's own web service (account, job/restore/download traces, logging,
// listener, sender): it commands other machines and cannot be had here. This one answers the SOAP
// calls of the web client on loopback: it registers agents, takes logs and traces, answers a
// message check with "no messages", tells the silent log's state (off unless set), and refuses every
// licence request. Each call is recorded.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace DorneDex.Stubs.WebService
{
	/// <summary>
	/// One call the stand-in received.
	/// </summary>
	public sealed class WebServiceRequest
	{
		public WebServiceRequest(string service, string contract, string operation, XElement body)
		{
			Service = service;
			Contract = contract;
			Operation = operation;
			Body = body;
		}

		/// <summary>Last segment of the address, without ".svc" (e.g. "JobTrace").</summary>
		public string Service { get; }

		/// <summary>Contract of the SOAP action (e.g. "IJobTrace").</summary>
		public string Contract { get; }

		/// <summary>Operation of the SOAP action (e.g. "BeginJob").</summary>
		public string Operation { get; }

		/// <summary>The operation element of the SOAP body.</summary>
		public XElement Body { get; }

		/// <summary>Text of the first element of the body with this local name, or null.</summary>
		public string Value(string localName)
		{
			return Body?.Descendants().FirstOrDefault(x => x.Name.LocalName == localName)?.Value;
		}
	}

	/// <summary>
	/// The stand-in web service: an HttpListener on 127.0.0.1 that speaks SOAP 1.1 as the
	/// client's BasicHttpBinding does.
	/// </summary>
	public sealed class WebServiceStandIn : IDisposable
	{
		private const string SoapNs = "http://schemas.xmlsoap.org/soap/envelope/";
		private const string OperationNs = "http://tempuri.org/";
		private const string ContractNs = "http://schemas.datacontract.org/2004/07/";
		private const string ContentNs = ContractNs + "Net.Tortevik.DorneDex.Messages.Client.Sql.Content";
		private const string BackupNs = ContractNs + "Net.Tortevik.DorneDex.Messages.Client.Sql.Backup";
		private const string CoreNs = ContractNs + "Net.Tortevik.DorneDex.Messages.Client.Core";
		private const string RestNs = ContractNs + "Net.Tortevik.DorneDex.Web.Messages.Client.Contract";

		private readonly HttpListener _listener = new HttpListener();
		private readonly List<WebServiceRequest> _requests = new List<WebServiceRequest>();
		private readonly object _syncRoot = new object();
		private Thread _thread;
		private int _lastAgentId;
		private long _lastId;

		public WebServiceStandIn()
		{
			Port = FreeLoopbackPort();
			BaseAddress = string.Format(CultureInfo.InvariantCulture, "http://127.0.0.1:{0}/", Port);
			_listener.Prefixes.Add(BaseAddress);
		}

		public int Port { get; }

		/// <summary>Whether the answer to GetLogConfiguration turns the service's silent log on.</summary>
		public bool SilentLogActive { get; set; }

		/// <summary>Base address of the service, with a trailing slash.</summary>
		public string BaseAddress { get; }

		public IReadOnlyList<WebServiceRequest> Requests
		{
			get { lock (_syncRoot) return _requests.ToArray(); }
		}

		public WebServiceStandIn Start()
		{
			_listener.Start();
			_thread = new Thread(Listen) { IsBackground = true, Name = "Web service stand-in" };
			_thread.Start();
			return this;
		}

		public void Dispose()
		{
			try
			{
				_listener.Stop();
				_listener.Close();
			}
			catch (ObjectDisposedException)
			{
			}

			_thread?.Join(TimeSpan.FromSeconds(5));
		}

		private static int FreeLoopbackPort()
		{
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			try
			{
				return ((IPEndPoint)probe.LocalEndpoint).Port;
			}
			finally
			{
				probe.Stop();
			}
		}

		private void Listen()
		{
			while (_listener.IsListening)
			{
				HttpListenerContext context;
				try
				{
					context = _listener.GetContext();
				}
				catch (Exception) when (!_listener.IsListening)
				{
					return;
				}
				catch (HttpListenerException)
				{
					return;
				}

				ThreadPool.QueueUserWorkItem(_ => Serve(context));
			}
		}

		private void Serve(HttpListenerContext context)
		{
			int status = 200;
			string responseBody;
			try
			{
				var action = (context.Request.Headers["SOAPAction"] ?? string.Empty).Trim('"');
				var segments = action.Split('/');
				var operation = segments.Length > 0 ? segments[segments.Length - 1] : string.Empty;
				var contract = segments.Length > 1 ? segments[segments.Length - 2] : string.Empty;
				var service = context.Request.Url.AbsolutePath.Trim('/');
				if (service.EndsWith(".svc", StringComparison.OrdinalIgnoreCase))
				{
					service = service.Substring(0, service.Length - 4);
				}

				XElement body;
				using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
				{
					var envelope = XDocument.Parse(reader.ReadToEnd());
					body = envelope.Root?.Element(XName.Get("Body", SoapNs))?.Elements().FirstOrDefault();
				}

				var request = new WebServiceRequest(service, contract, operation, body);
				lock (_syncRoot)
				{
					_requests.Add(request);
				}

				if (operation.IndexOf("License", StringComparison.OrdinalIgnoreCase) >= 0
					|| operation.IndexOf("Licence", StringComparison.OrdinalIgnoreCase) >= 0)
				{
					status = 500;
					responseBody = Fault("The licence request is refused.");
				}
				else
				{
					responseBody = Envelope($"<{operation}Response xmlns=\"{OperationNs}\">{Answer(request)}</{operation}Response>");
				}
			}
			catch (Exception exception)
			{
				status = 500;
				responseBody = Fault(exception.Message);
			}

			try
			{
				var bytes = Encoding.UTF8.GetBytes(responseBody);
				context.Response.StatusCode = status;
				context.Response.ContentType = "text/xml; charset=utf-8";
				context.Response.ContentLength64 = bytes.Length;
				context.Response.OutputStream.Write(bytes, 0, bytes.Length);
				context.Response.OutputStream.Close();
			}
			catch (Exception)
			{
				// The client went away; nothing to answer.
			}
		}

		/// <summary>
		/// The result element of the operation; empty for the calls that return nothing (or null).
		/// Members are written in the order the data contract serializer reads them (by name).
		/// </summary>
		private string Answer(WebServiceRequest request)
		{
			var result = request.Operation + "Result";
			switch (request.Operation)
			{
				case "RegisterAgent":
				case "RegisterAnonymousAgent":
				{
					var agentId = Interlocked.Increment(ref _lastAgentId);
					var agentName = request.Value("AgentName") ?? "Agent";
					return Data(result, ContentNs,
						("AgentGuid", Guid.NewGuid().ToString()),
						("AgentId", agentId.ToString(CultureInfo.InvariantCulture)),
						("AgentKey", Guid.NewGuid().ToString("N")),
						("AgentName", agentName),
						("IsActive", "true"));
				}
				case "BeginJob":
					return Data(result, BackupNs,
						("BackupId", NextId()),
						("BackupKey", request.Value("BackupKey")));
				case "EndJob":
					return Data(result, BackupNs,
						("ExceptionMessage", null),
						("StatusResult", "Success"));
				case "TraceBackupObject":
				case "TraceBackupLog":
				case "TraceBackupObjectResult":
					return $"<{result}>{NextId()}</{result}>";
				case "TraceBackupLogs":
				{
					var count = request.Body?.Descendants().Count(x => x.Name.LocalName == "BackupLogInfo") ?? 0;
					var ids = string.Concat(Enumerable.Range(0, count).Select(_ => $"<a:long>{NextId()}</a:long>"));
					return $"<{result} xmlns:a=\"http://schemas.microsoft.com/2003/10/Serialization/Arrays\">{ids}</{result}>";
				}
				case "Check":
				case "Check2":
				case "Check3":
					return Data(result, CoreNs,
						("AgentId", "0"),
						("CreatedDateUtc", XmlDate(DateTime.UtcNow)),
						("HasMessages", "false"),
						("RequestParameters", null),
						("RequestTag", request.Value("requestTag")));
				case "GetLogConfiguration":
					// The silent log as the web service asks for it: off unless a try turns it on;
					// no configuration of its own (the service's default one is used).
					return Data(result, ContentNs,
						("Active", SilentLogActive ? "true" : "false"),
						("NlogConfig", null),
						("NlogIntervalUpdate", "3600"));
				case "GetSignOfNotifyAboutBadConnectionWithDbms":
					return $"<{result}>false</{result}>";
				default:
					if (request.Operation.EndsWith("REST", StringComparison.Ordinal))
					{
						return Data(result, RestNs, ("ErrorMessage", null), ("IsSuccess", "true"));
					}

					return string.Empty;
			}
		}

		private string NextId()
		{
			return Interlocked.Increment(ref _lastId).ToString(CultureInfo.InvariantCulture);
		}

		private static string XmlDate(DateTime value)
		{
			return value.ToString("yyyy-MM-ddTHH:mm:ss.fffffffZ", CultureInfo.InvariantCulture);
		}

		private static string Data(string element, string ns, params (string Name, string Value)[] members)
		{
			var text = new StringBuilder();
			text.Append('<').Append(element).Append(" xmlns:a=\"").Append(ns)
				.Append("\" xmlns:i=\"http://www.w3.org/2001/XMLSchema-instance\">");
			foreach (var (name, value) in members)
			{
				if (value == null)
				{
					text.Append("<a:").Append(name).Append(" i:nil=\"true\"/>");
				}
				else
				{
					text.Append("<a:").Append(name).Append('>').Append(SecurityElement.Escape(value)).Append("</a:").Append(name).Append('>');
				}
			}

			return text.Append("</").Append(element).Append('>').ToString();
		}

		private static string Envelope(string body)
		{
			return $"<s:Envelope xmlns:s=\"{SoapNs}\"><s:Body>{body}</s:Body></s:Envelope>";
		}

		private static string Fault(string message)
		{
			return Envelope($"<s:Fault><faultcode>s:Client</faultcode><faultstring xml:lang=\"en-US\">{SecurityElement.Escape(message)}</faultstring></s:Fault>");
		}
	}
}
