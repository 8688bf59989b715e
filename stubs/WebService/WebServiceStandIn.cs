// Stand-in for the product's own web service (account, client content, job/restore/download
// traces, logging, listener, sender): it commands other machines and cannot be had here. This one
// answers the SOAP calls of the web client on loopback as their callers read the answers, keeping
// what it is given in memory: it registers agents (anonymously under the key the agent made, or
// with a secret key) and keeps their settings, gives saved connections ids, validates e-mail
// addresses (answering the bad ones), keeps the mail agents send through it (and a run's end
// mail), answers update checks with "no update", hands an agent the messages a user, acting as the
// web application, posts to /messages/{agentKey}?type=N (the body is the message's data) until
// the agent confirms them, keeps the agents' answers to them and the runs' records they upload,
// takes logs and traces (a run's web log posted to /weblog/{agent}/{job} is kept as the call's
// body), and refuses every licence request. Each call is recorded.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Net.Sockets;
using System.Security;
using System.Text;
using System.Threading;
using System.Xml;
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
		private const string ContractNs = "http://schemas.datacontract.org/2004/07/";
		private static readonly XNamespace OperationNs = "http://tempuri.org/";
		private static readonly XNamespace ContentNs = ContractNs + "Net.Tortevik.DorneDex.Messages.Client.Sql.Content";
		private static readonly XNamespace BackupNs = ContractNs + "Net.Tortevik.DorneDex.Messages.Client.Sql.Backup";
		private static readonly XNamespace UpdateNs = ContractNs + "Net.Tortevik.DorneDex.Messages.Client.Sql.Update";
		private static readonly XNamespace CommonNs = ContractNs + "Net.Tortevik.DorneDex.Messages.Client.Sql.Common";
		private static readonly XNamespace CoreNs = ContractNs + "Net.Tortevik.DorneDex.Messages.Client.Core";
		private static readonly XNamespace RestNs = ContractNs + "Net.Tortevik.DorneDex.Web.Messages.Client.Contract";
		private static readonly XNamespace MessageNs = "http://dornedex.com/datacontract/Message";
		private static readonly XNamespace ArraysNs = "http://schemas.microsoft.com/2003/10/Serialization/Arrays";
		private static readonly XNamespace Xsi = "http://www.w3.org/2001/XMLSchema-instance";

		private readonly HttpListener _listener = new HttpListener();
		private readonly List<WebServiceRequest> _requests = new List<WebServiceRequest>();
		private readonly object _syncRoot = new object();
		private Thread _thread;
		private readonly Dictionary<string, Agent> _agents = new Dictionary<string, Agent>();
		private readonly Dictionary<long, Connection> _connections = new Dictionary<long, Connection>();
		private readonly HashSet<string> _errorHashes = new HashSet<string>();
		private readonly List<XElement> _mails = new List<XElement>();
		private readonly List<Message> _messages = new List<Message>();
		private readonly List<XElement> _replies = new List<XElement>();
		private readonly Dictionary<string, Tuple<long, List<XElement>>> _backups = new Dictionary<string, Tuple<long, List<XElement>>>();
		private int _lastAgentId;
		private long _lastId;

		public WebServiceStandIn()
		{
			Port = FreeLoopbackPort();
			BaseAddress = string.Format(CultureInfo.InvariantCulture, "http://127.0.0.1:{0}/", Port);
			_listener.Prefixes.Add(BaseAddress);
		}

		public int Port { get; }

		/// <summary>Base address of the service, with a trailing slash.</summary>
		public string BaseAddress { get; }

		public IReadOnlyList<WebServiceRequest> Requests
		{
			get { lock (_syncRoot) return _requests.ToArray(); }
		}

		/// <summary>The mails the agents had sent through the web service (the request's mail element).</summary>
		public IReadOnlyList<XElement> Mails
		{
			get { lock (_syncRoot) return _mails.ToArray(); }
		}

		/// <summary>The messages the agents sent back (the request's message element: an answer to a message handed to them).</summary>
		public IReadOnlyList<XElement> Replies
		{
			get { lock (_syncRoot) return _replies.ToArray(); }
		}

		/// <summary>The runs' records the agents uploaded (UploadJobBackupX), each run's packages by its backup key.</summary>
		public IReadOnlyDictionary<string, XElement[]> Backups
		{
			get { lock (_syncRoot) return _backups.ToDictionary(x => x.Key, x => x.Value.Item2.ToArray()); }
		}

		/// <summary>
		/// Hands the agent of <paramref name="agentKey"/> a message of <paramref name="type"/> whose data
		/// is <paramref name="data"/> (as the web application does): its next message check finds it.
		/// Returns the message's id.
		/// </summary>
		private long Hand(string agentKey, short type, string data)
		{
			lock (_syncRoot)
			{
				if (!_agents.ContainsKey(agentKey ?? string.Empty))
					throw new InvalidOperationException("The agent key is not known.");
				var message = new Message { Id = NextId(), AgentKey = agentKey, Type = type, Data = data, CreatedDateUtc = DateTime.UtcNow };
				_messages.Add(message);
				return message.Id;
			}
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

		/// <summary>Where each call is told with its outcome (none when null).</summary>
		public TextWriter Log { get; set; }

		private void Serve(HttpListenerContext context)
		{
			int status = 200;
			string responseBody;
			string call = context.Request.Url.AbsolutePath;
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

				string text;
				using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
				{
					text = reader.ReadToEnd();
				}

				if (service.StartsWith("messages/", StringComparison.Ordinal))
				{
					// A message a user, acting as the web application, hands an agent: the answer is its id.
					call = service;
					responseBody = Hand(service.Substring("messages/".Length), short.Parse(context.Request.QueryString["type"] ?? string.Empty, CultureInfo.InvariantCulture), text).ToString(CultureInfo.InvariantCulture);
					Log?.WriteLine(call + ": message " + responseBody);
					Write(context, status, responseBody);
					return;
				}

				XElement body;
				{
					var envelope = XDocument.Parse(text);
					// A SOAP call's operation element; a plain post (a run's web log) is kept whole.
					body = envelope.Root?.Name == XName.Get("Envelope", SoapNs) ? envelope.Root.Element(XName.Get("Body", SoapNs))?.Elements().FirstOrDefault() : envelope.Root;
				}

				var request = new WebServiceRequest(service, contract, operation, body);
				call = service + "/" + operation;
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
					responseBody = Envelope($"<{operation}Response xmlns=\"{OperationNs.NamespaceName}\">{Answer(request)}</{operation}Response>");
				}
			}
			catch (Exception exception)
			{
				status = 500;
				responseBody = Fault(exception.Message);
			}

			Log?.WriteLine(status == 200 ? call : call + ": refused");
			Write(context, status, responseBody);
		}

		private static void Write(HttpListenerContext context, int status, string responseBody)
		{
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
		/// The result element of the operation; empty for the calls that return nothing.
		/// </summary>
		private string Answer(WebServiceRequest request)
		{
			var result = OperationNs + (request.Operation + "Result");
			lock (_syncRoot)
			{
				switch (request.Operation)
				{
					case "RegisterAgent":
					case "RegisterAnonymousAgent":
					{
						// The agent makes its key itself: a key known is the same agent checking its
						// registration, another one a new agent under that key.
						var key = request.Value("AgentKey");
						if (string.IsNullOrEmpty(key) || !_agents.TryGetValue(key, out var agent))
							agent = NewAgent(request.Value("AgentName"), null, key);
						agent.Version = VersionOf(request.Body, "AgentVersion") ?? agent.Version;
						return Text(Member(result, Members(ContentNs,
							("AccountName", agent.AccountName),
							("AgentGuid", agent.Guid),
							("AgentId", agent.Id),
							("AgentKey", agent.Key),
							("AgentName", agent.Name),
							("IsActive", agent.IsActive))));
					}
					case "RegisterAgent2":
					{
						var secretKey = request.Value("secretKey");
						if (string.IsNullOrEmpty(secretKey))
							throw new InvalidOperationException("The secret key is empty.");
						var agent = NewAgent(request.Value("AgentName"), secretKey);
						agent.Version = VersionOf(request.Body, "AgentVersion");
						Log?.WriteLine("AccountContent/RegisterAgent2: agent " + agent.Name + ", key " + agent.Key);
						return Text(Member(result, AgentInfo(agent)));
					}
					case "Get" when request.Contract == "IAccountContent":
						return Text(Member(result, Find(request) is Agent found ? AgentInfo(found) : null));
					case "GetEx":
					{
						var agent = Find(request);
						return Text(Member(result, agent != null && agent.SecretKey == request.Value("secretKey") ? AgentInfo(agent) : null));
					}
					case "GetShort":
					{
						var agent = Find(request);
						return Text(Member(result, agent == null ? null : Members(ContentNs,
							("AgentId", agent.Id),
							("AgentName", agent.Name),
							("IsActive", agent.IsActive),
							("IsDeleted", agent.IsDeleted))));
					}
					case "UpdateAgentSettings":
					case "UpdateAgentSettings2":
					{
						var agent = Known(request);
						agent.Name = request.Value("AgentName") ?? agent.Name;
						agent.WorkingDirectory = request.Value("WorkingDirectory") ?? agent.WorkingDirectory;
						agent.ProfileVersion++;
						return request.Operation == "UpdateAgentSettings" ? string.Empty : Text(Member(result, AgentInfo(agent)));
					}
					case "UpdateAgent":
						Known(request).Version = VersionOf(request.Body, "agentVersion");
						return string.Empty;
					case "GetIsActive":
						return Text(Member(result, Find(request)?.IsActive ?? false));
					case "SetIsActive":
						Known(request).IsActive = request.Value("isActive") == "true";
						return string.Empty;
					case "RemoveAgent":
					{
						var agent = Known(request);
						agent.IsDeleted = true;
						agent.IsActive = false;
						return string.Empty;
					}
					case "GetProfile":
						return Text(Member(result, Profile(Known(request))));
					case "GetFeatures":
						Known(request);
						return Text(Member(result, new object[0]));
					case "CheckUpdateStatus2":
					{
						// No update: the newest version is the one the agent runs.
						var version = Known(request).Version ?? new int[4];
						return Text(Member(result, Members(UpdateNs, ("MaxVersion", Members(UpdateNs,
							("MajorVersion", version[0]),
							("MinorVersion", version[1]),
							("PatchVersion", version[2]),
							("RevisionVersion", version[3]))))));
					}
					case "GetUpdateInfo":
					{
						var version = Version(Known(request));
						return Text(Member(result, Members(UpdateNs,
							("IsUpdateAvailable", false),
							("LastVersion", version),
							("MaxAllowedVersion", version))));
					}
					case "ValidateEmails":
					{
						// The bad addresses only: the callers report each address answered as a bad one.
						var addresses = request.Body.Elements().FirstOrDefault(x => x.Name.LocalName == "emailAddress" || x.Name.LocalName == "emailList")?.Elements().Select(x => x.Value) ?? Enumerable.Empty<string>();
						return Text(Member(result, addresses.Where(x => !IsWellFormed(x)).Select(x => Member(BackupNs + "ValidationEmailResultInfo", Members(BackupNs,
							("EmailAddress", x),
							("Reason", "The address is not well-formed."),
							("State", "BadEmail")))).ToArray()));
					}
					case "SendEmailList":
					{
						// The mail is kept (no mail leaves this machine); each well-formed recipient has it.
						var to = request.Body.Descendants().FirstOrDefault(x => x.Name.LocalName == "To")?.Elements().Select(x => x.Value).ToArray() ?? new string[0];
						_mails.Add(request.Body);
						return Text(Member(result, to.Select(x => Member(CommonNs + "SendEmailListResponseInfo", Members(CommonNs,
							("EmailAddress", x),
							("EmailTo", x),
							("MessageText", IsWellFormed(x) ? null : "The address is not well-formed."),
							("Status", IsWellFormed(x) ? "Success" : "Failed")))).ToArray()));
					}
					case "SendEmail" when request.Contract == "IPrinoraAccount":
					{
						var to = request.Value("EmailTo") ?? string.Empty;
						var valid = to.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries).All(x => IsWellFormed(x.Trim()));
						if (valid)
							_mails.Add(request.Body);
						return Text(Member(result, Members(CommonNs,
							("ErrorMessage", valid ? null : "The address is not well-formed."),
							("IsSuccess", valid))));
					}
					case "SaveJobCredentials":
					{
						// A connection keeps the id it was given (also one the stand-in lost on a restart).
						var agentKey = request.Value("agentKey");
						var id = long.TryParse(request.Value("JobCredentialsId"), NumberStyles.Integer, CultureInfo.InvariantCulture, out var given) ? given : Interlocked.Increment(ref _lastId);
						_connections[id] = new Connection(agentKey, request.Value("Name"), request.Value("ServerType"), request.Value("Version"));
						return Text(Member(result, id));
					}
					case "DeleteJobCredentials":
					{
						var id = long.Parse(request.Value("jobCredentialsId"), CultureInfo.InvariantCulture);
						if (!_connections.TryGetValue(id, out var connection) || connection.AgentKey != request.Value("agentKey"))
							throw new InvalidOperationException("PSB:0009 The job credentials are not found.");
						_connections.Remove(id);
						return string.Empty;
					}
					case "GetLogConfiguration":
					case "UploadNlog":
					case "TraceError":
						// The stand-in collects no logs from the agents.
						return Text(Member(result, Members(ContentNs,
							("Active", false),
							("IsEnabled", false),
							("NlogIntervalUpdate", 60))));
					case "TraceAppError":
					case "TraceJobError":
					{
						// The full text is asked for once per error template.
						var hash = request.Value("ErrorTemplateHash");
						var known = hash == null || _errorHashes.Contains(hash);
						if (request.Value("ErrorTemplate") is string template && template.Length > 0 && hash != null)
							_errorHashes.Add(hash);
						return Text(Member(result, Members(ContentNs,
							("ErrorId", NextId()),
							("IsInstallationLogEnabled", false),
							("IsLogEnabled", false),
							("IsNeedFullInfo", !known),
							("IsSuccess", true))));
					}
					case "SyncErrorState":
					{
						var errors = request.Body.Descendants().Where(x => x.Name.LocalName == "ErrorHashSyncDto").Select(x => Member(ContentNs + "ErrorHashSyncDto", Members(ContentNs,
							("ErrorHash", x.Elements().FirstOrDefault(e => e.Name.LocalName == "ErrorHash")?.Value),
							("ErrorSource", x.Elements().FirstOrDefault(e => e.Name.LocalName == "ErrorSource")?.Value),
							("IsLogEnabled", false))));
						return Text(Member(result, Members(ContentNs,
							("Errors", errors.ToArray()),
							("IsInstallationLogEnabled", false),
							("KnownErrorHashes", _errorHashes.Select(x => Member(ArraysNs + "string", x)).ToArray()))));
					}
					case "BeginJob":
						return Text(Member(result, Members(BackupNs,
							("BackupId", NextId()),
							("BackupKey", request.Value("BackupKey")))));
					case "EndJob":
					{
						// The run's end mail, which the web service sends, is kept (no mail leaves this machine).
						var mail = request.Body.Descendants().FirstOrDefault(x => x.Name.LocalName == "MailLogInfo");
						if (mail != null && mail.Elements().FirstOrDefault(x => x.Name.LocalName == "Enabled")?.Value == "true")
						{
							_mails.Add(mail);
							Log?.WriteLine("JobTrace/EndJob: the run's mail to " + mail.Descendants().FirstOrDefault(x => x.Name.LocalName == "MailTo")?.Value + " kept");
						}
						return Text(Member(result, Members(BackupNs,
							("ExceptionMessage", null),
							("StatusResult", "Success"))));
					}
					case "UploadJobBackupX":
					{
						// A run's record, in packages: the run keeps one web backup id, each object result,
						// object and log record gets an id of its own, so the agent's next package leaves it out.
						var record = request.Body.Elements().FirstOrDefault(x => x.Name.LocalName == "backupRecord")?.Elements().FirstOrDefault();
						var backupKey = KeyOf(record, "BackupKey") ?? string.Empty;
						if (!_backups.TryGetValue(backupKey, out var backup))
							_backups.Add(backupKey, backup = Tuple.Create(NextId(), new List<XElement>()));
						backup.Item2.Add(record);
						XElement Records(string list, string key, string id) => new XElement(list, (record?.Descendants() ?? Enumerable.Empty<XElement>())
							.Select(x => KeyOf(x, key, false)).Where(x => x != null).Distinct()
							.Select(x => new XElement("Record", new XAttribute(key, x), new XAttribute(id, NextId()))));
						return Text(new XElement(result, new XElement("JobBackupResponse",
							new XAttribute("ResponseNumber", 0),
							new XAttribute("BackupKey", backupKey),
							new XAttribute("BackupId", backup.Item1),
							Records("BackupObjectResultResponses", "BackupObjectResultKey", "BackupObjectResultId"),
							Records("BackupObjectResponses", "BackupObjectKey", "BackupObjectId"),
							Records("BackupLogResponses", "BackupLogKey", "BackupLogId"))));
					}
					case "TraceBackupObject":
					case "TraceBackupLog":
					case "TraceBackupObjectResult":
						return Text(Member(result, NextId()));
					case "TraceBackupLogs":
					{
						var count = request.Body?.Descendants().Count(x => x.Name.LocalName == "BackupLogInfo") ?? 0;
						return Text(Member(result, Enumerable.Range(0, count).Select(_ => Member(ArraysNs + "long", NextId())).ToArray()));
					}
					case "Check":
					case "Check2":
					case "Check3":
					{
						var agent = Find(request);
						return Text(Member(result, Members(CoreNs,
							("AgentId", agent?.Id ?? 0),
							("CreatedDateUtc", DateTime.UtcNow),
							("HasMessages", _messages.Any(x => x.AgentKey == agent?.Key)),
							("RequestParameters", null),
							("RequestTag", request.Value("requestTag")))));
					}
					case "Get" when request.Contract == "IReceiver":
					case "GetSimple":
					case "GetSingle":
					case "GetMulti":
					{
						// The agent's messages not confirmed yet, as the message check says.
						var agent = Find(request);
						return Text(Member(result, Members(CoreNs,
							("Messages", _messages.Where(x => x.AgentKey == agent?.Key).Select(x => (object)x.ToElement()).ToArray()),
							("RequestTag", request.Value("requestTag")))));
					}
					case "Confirm" when request.Contract == "IReceiver":
					{
						var ids = request.Body.Descendants().Where(x => x.Name.LocalName == "long").Select(x => long.Parse(x.Value, CultureInfo.InvariantCulture)).ToArray();
						_messages.RemoveAll(x => x.AgentKey == request.Value("agentKey") && ids.Contains(x.Id));
						return string.Empty;
					}
					case "GetMessage":
					{
						var message = _messages.FirstOrDefault(x => x.AgentKey == request.Value("agentKey") && x.Id.ToString(CultureInfo.InvariantCulture) == request.Value("MessageId"));
						return Text(Member(result, message?.ToElement().Elements().ToArray() ?? throw new InvalidOperationException("The message is not found.")));
					}
					case "SendMessage":
					{
						// An agent's answer to a message it was handed, kept.
						var message = request.Body.Elements().FirstOrDefault(x => x.Name.LocalName == "message");
						_replies.Add(message);
						Log?.WriteLine("Sender/SendMessage: " + message?.Elements().FirstOrDefault(x => x.Name.LocalName == "Data")?.Value);
						return Text(Member(result, Members(MessageNs, ("MessageId", NextId()))));
					}
					case "GetSignOfNotifyAboutBadConnectionWithDbms":
						return Text(Member(result, false));
					default:
						if (request.Operation.EndsWith("REST", StringComparison.Ordinal))
						{
							return Text(Member(result, Members(RestNs, ("ErrorMessage", null), ("IsSuccess", true))));
						}

						return string.Empty;
				}
			}
		}

		/// <summary>The value of the element's attribute or child element of that name (of a descendant's when <paramref name="deep"/>), or null.</summary>
		private static string KeyOf(XElement element, string name, bool deep = true)
		{
			var value = element?.Attribute(name)?.Value ?? element?.Elements().FirstOrDefault(x => x.Name.LocalName == name)?.Value;
			return value ?? (deep ? element?.Descendants().Select(x => x.Attribute(name)?.Value).FirstOrDefault(x => x != null) : null);
		}

		private Agent NewAgent(string name, string secretKey, string key = null)
		{
			var agent = new Agent
			{
				Id = ++_lastAgentId,
				Key = string.IsNullOrEmpty(key) ? Guid.NewGuid().ToString("N") : key,
				Guid = Guid.NewGuid(),
				Name = string.IsNullOrEmpty(name) ? "Agent" : name,
				SecretKey = secretKey,
			};
			agent.AccountName = "Account " + (secretKey == null ? agent.Id : _agents.Values.Select(x => x.SecretKey).Where(x => x != null).Distinct().TakeWhile(x => x != secretKey).Count() + 1);
			_agents.Add(agent.Key, agent);
			return agent;
		}

		/// <summary>The agent of the call's agent key, or null.</summary>
		private Agent Find(WebServiceRequest request)
		{
			var key = request.Value("agentKey") ?? request.Value("AgentKey");
			return key != null && _agents.TryGetValue(key, out var agent) ? agent : null;
		}

		/// <summary>The agent of the call's agent key; a key the stand-in never gave is refused.</summary>
		private Agent Known(WebServiceRequest request)
		{
			return Find(request) ?? throw new InvalidOperationException("The agent key is not known.");
		}

		private static object[] AgentInfo(Agent agent)
		{
			return Members(ContentNs,
				("AccountName", agent.AccountName),
				("AgentId", agent.Id),
				("AgentKey", agent.Key),
				("AgentName", agent.Name),
				("IsActive", agent.IsActive),
				("Profile", Profile(agent)));
		}

		private static object[] Profile(Agent agent)
		{
			return Members(ContentNs,
				("AgentId", agent.Id),
				("IsActiveMonitoring", false),
				("IsActiveMonitoringConnection", false),
				("Version", agent.ProfileVersion),
				("WorkingDir", agent.WorkingDirectory),
				("WriteLogsInSilentMode", false));
		}

		/// <summary>The agent's version as the account's AgentVersion contract.</summary>
		private static object[] Version(Agent agent)
		{
			var version = agent.Version ?? new int[4];
			return Members(ContentNs,
				("MajorVersion", version[0]),
				("MinorVersion", version[1]),
				("PatchVersion", version[2]),
				("RevisionVersion", version[3]));
		}

		/// <summary>Major, minor, patch and revision of the named version member, or null.</summary>
		private static int[] VersionOf(XElement body, string member)
		{
			var version = body?.Descendants().FirstOrDefault(x => x.Name.LocalName == member);
			if (version == null || version.Attribute(Xsi + "nil") != null)
				return null;
			return new[] { "MajorVersion", "MinorVersion", "PatchVersion", "RevisionVersion" }
				.Select(x => int.TryParse(version.Elements().FirstOrDefault(e => e.Name.LocalName == x)?.Value, out var part) ? part : 0).ToArray();
		}

		private static bool IsWellFormed(string address)
		{
			try
			{
				return new MailAddress(address).Address == address.Trim();
			}
			catch (FormatException)
			{
				return false;
			}
		}

		private long NextId()
		{
			return Interlocked.Increment(ref _lastId);
		}

		/// <summary>A data contract's members, in the order the serializer reads them (by ordinal name).</summary>
		private static object[] Members(XNamespace ns, params (string Name, object Value)[] members)
		{
			return members.OrderBy(x => x.Name, StringComparer.Ordinal).Select(x => (object)Member(ns + x.Name, x.Value)).ToArray();
		}

		/// <summary>An element of the answer: nil for null, a contract's members, or a value as the serializer writes it.</summary>
		private static XElement Member(XName name, object value)
		{
			var element = new XElement(name);
			switch (value)
			{
				case null:
					element.Add(new XAttribute(Xsi + "nil", "true"));
					break;
				case bool flag:
					element.Value = flag ? "true" : "false";
					break;
				case DateTime date:
					element.Value = XmlConvert.ToString(date, XmlDateTimeSerializationMode.Utc);
					break;
				case object[] members:
					element.Add(members);
					break;
				default:
					element.Value = Convert.ToString(value, CultureInfo.InvariantCulture);
					break;
			}

			return element;
		}

		private static string Text(XElement element)
		{
			return element.ToString(SaveOptions.DisableFormatting);
		}

		/// <summary>An agent the stand-in registered.</summary>
		private sealed class Agent
		{
			public int Id;
			public string Key;
			public Guid Guid;
			public string Name;
			public string AccountName;
			public string SecretKey;
			public string WorkingDirectory;
			public int ProfileVersion;
			public int[] Version;
			public bool IsActive = true;
			public bool IsDeleted;
		}

		/// <summary>A message handed to an agent, as the agent's receiver reads it (DataMessage).</summary>
		private sealed class Message
		{
			public long Id;
			public string AgentKey;
			public short Type;
			public string Data;
			public DateTime CreatedDateUtc;

			public XElement ToElement()
			{
				return Member(MessageNs + "DataMessage", Members(MessageNs,
					("AgentKey", AgentKey),
					("CreatedDateUtc", CreatedDateUtc),
					("Data", Data),
					("IsResponseExpected", true),
					("IsToServer", false),
					("MessageId", Id),
					("MessageType", Type),
					("ReceiverId", null),
					("RequestValidUntil", null)));
			}
		}

		/// <summary>A saved connection (job credentials) of an agent: no secrets, only its name and kind.</summary>
		private sealed class Connection
		{
			public Connection(string agentKey, string name, string serverType, string version)
			{
				AgentKey = agentKey;
				Name = name;
				ServerType = serverType;
				Version = version;
			}

			public string AgentKey { get; }

			public string Name { get; }

			public string ServerType { get; }

			public string Version { get; }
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
