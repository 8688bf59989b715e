// Stand-in plumbing shared by the cloud services' stand-ins (Backblaze, Box, Dropbox, Google Drive,
// OneDrive, Yandex Disk), which can't be had here: an HttpListener on a free 127.0.0.1 port that
// answers each request on the thread pool, one at a time under Sync, through the stand-in's Handle,
// the small reply and request helpers they all use, and the authorization page of an OAuth 2 code
// sign-in (Dropbox, Google Drive, OneDrive, Box, Yandex Disk): it lets the client in and shows the
// user a code, used once.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace DorneDex.Stubs
{
	public abstract class LoopbackStandIn : IDisposable
	{
		private readonly HttpListener _listener = new HttpListener();
		private readonly HashSet<string> _codes = new HashSet<string>();

		/// <summary>Held while a request is handled; the stand-ins' own public members take it too.</summary>
		protected readonly object Sync = new object();

		protected LoopbackStandIn()
		{
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			Url = "http://127.0.0.1:" + port;
		}

		public string Url { get; }

		/// <summary>Starts answering at Url; called by the stand-in once its own state is set up.</summary>
		protected void Start()
		{
			_listener.Prefixes.Add(Url + "/");
			_listener.Start();
			new Thread(Serve) { IsBackground = true }.Start();
		}

		public void Dispose()
		{
			_listener.Close();
		}

		/// <summary>Answers one request (called under Sync).</summary>
		protected abstract void Handle(HttpListenerRequest request, HttpListenerResponse response);

		/// <summary>Answers a request whose handling threw (status 500 in the service's own error form).</summary>
		protected abstract void Fail(HttpListenerResponse response, Exception error);

		private void Serve()
		{
			while (_listener.IsListening)
			{
				HttpListenerContext context;
				try { context = _listener.GetContext(); }
				catch (Exception) { return; }
				ThreadPool.QueueUserWorkItem(_ => Answer(context));
			}
		}

		private void Answer(HttpListenerContext context)
		{
			var response = context.Response;
			try
			{
				lock (Sync)
				{
					Handle(context.Request, response);
				}
			}
			catch (Exception ex)
			{
				try { Fail(response, ex); } catch (Exception) { }
			}
			finally
			{
				try { response.Close(); } catch (Exception) { }
			}
		}

		protected static void Json(HttpListenerResponse response, int status, JToken body, string contentType = "application/json")
		{
			var bytes = Encoding.UTF8.GetBytes(body.ToString());
			response.StatusCode = status;
			response.ContentType = contentType;
			response.ContentLength64 = bytes.Length;
			response.OutputStream.Write(bytes, 0, bytes.Length);
		}

		/// <summary>
		/// The authorization page of a code sign-in (client_id, response_type=code): the account lets the
		/// client in and the page shows the user a new code (in its code element) to give the application.
		/// </summary>
		protected void AuthorizationPage(HttpListenerRequest request, HttpListenerResponse response)
		{
			string page;
			if (string.IsNullOrEmpty(request.QueryString["client_id"]) || request.QueryString["response_type"] != "code")
			{
				response.StatusCode = 400;
				page = "<html><body><p>invalid_request: client_id and response_type=code are needed.</p></body></html>";
			}
			else
			{
				var code = "code" + Guid.NewGuid().ToString("N");
				_codes.Add(code);
				page = "<html><body><p>Copy this code into the application:</p><code>" + code + "</code></body></html>";
			}
			var bytes = Encoding.UTF8.GetBytes(page);
			response.ContentType = "text/html; charset=utf-8";
			response.ContentLength64 = bytes.Length;
			response.OutputStream.Write(bytes, 0, bytes.Length);
		}

		/// <summary>Whether the code was given by the authorization page and not used yet (it is used now).</summary>
		protected bool TakeCode(string code)
		{
			return code != null && _codes.Remove(code);
		}

		protected static byte[] ReadAll(Stream stream)
		{
			using (var memory = new MemoryStream())
			{
				stream.CopyTo(memory);
				return memory.ToArray();
			}
		}

		/// <summary>The fields of an application/x-www-form-urlencoded body.</summary>
		protected static Dictionary<string, string> Form(string body)
		{
			return body.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries).Select(x => x.Split(new[] { '=' }, 2))
				.ToDictionary(x => Uri.UnescapeDataString(x[0].Replace('+', ' ')), x => x.Length > 1 ? Uri.UnescapeDataString(x[1].Replace('+', ' ')) : string.Empty);
		}

		/// <summary>The SHA-1 of the data.</summary>
		protected static byte[] Sha1(byte[] data)
		{
			using (var sha1 = SHA1.Create())
			{
				return sha1.ComputeHash(data);
			}
		}

		/// <summary>Bytes as lower-case hex ("0a1b...").</summary>
		protected static string Hex(byte[] bytes)
		{
			return string.Concat(bytes.Select(b => b.ToString("x2")));
		}
	}
}
