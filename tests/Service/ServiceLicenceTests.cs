using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using DorneDex.Stubs.WebService;
using Xunit;

namespace DorneDex.Tests.Service
{
	/// <summary>
	/// The licence state the service keeps when the licence server refuses: the service, started in
	/// the console with the web service at the stand-in (which refuses every licence request), asks
	/// for its licence (LicenseUpdateService, LicenseHandler.UpdateLicense) and records the refusal
	/// (SaveBadState) in States/PrinoraLicenseState.xml; no licence comes of it. The service asks on
	/// its own at start only after an earlier failed request (a registered agent otherwise asks when a
	/// desktop app or a job run does): the state starts with one, a day old, so the outage still counts
	/// from it and, being longer than 23 hours, raises the alert.
	/// </summary>
	public class ServiceLicenceTests
	{
		[Fact]
		public void ARefusedLicenceRequest_IsKeptAsTheLicenceStatesBadRequest()
		{
			var company = "DorneDexTests" + Guid.NewGuid().ToString("N").Substring(0, 8);
			var folders = new[] { Environment.SpecialFolder.CommonApplicationData, Environment.SpecialFolder.LocalApplicationData }
				.Select(x => Path.Combine(Environment.GetFolderPath(x), company)).ToArray();
			var exe = Path.Combine(Path.GetDirectoryName(typeof(ServiceLicenceTests).Assembly.Location), "Service.exe");
			var badRequestDate = DateTime.UtcNow.AddDays(-1).ToString("o");
			foreach (var folder in folders)
			{
				try
				{
					Directory.CreateDirectory(Path.Combine(folder, "Service", "States"));
					File.WriteAllText(Path.Combine(folder, "Service", "States", "PrinoraLicenseState.xml"),
						$"<PrinoraLicenseState LicenseType=\"Free\" BadRequestDate=\"{badRequestDate}\" Alert=\"false\" />");
					break;
				}
				catch (UnauthorizedAccessException)
				{
				}
			}
			using (var web = new WebServiceStandIn().Start())
			{
				var psi = new ProcessStartInfo("mono", $"\"{exe}\" -console")
				{
					UseShellExecute = false,
					RedirectStandardInput = true,
					RedirectStandardOutput = true,
					WorkingDirectory = Path.GetDirectoryName(exe),
				};
				psi.EnvironmentVariables["MONO_IOMAP"] = "all";
				psi.EnvironmentVariables["DORNEDEX_COMPANYNAME"] = company;
				psi.EnvironmentVariables["DORNEDEX_APPNAME"] = "Service";
				psi.EnvironmentVariables["DORNEDEX_SERVICEHOMEPAGE"] = web.BaseAddress.TrimEnd('/');
				psi.EnvironmentVariables["DORNEDEX_NETPIPE_PORT_BASE"] = (30000 + new Random().Next(0, 20000)).ToString();
				psi.EnvironmentVariables["DORNEDEX_NETPIPE_PORT_RANGE"] = "5000";

				using (var process = Process.Start(psi))
				{
					process.BeginOutputReadLine();
					try
					{
						XElement state = null;
						for (int i = 0; i < 900 && (string)state?.Attribute("Alert") != "true"; i++)
						{
							Thread.Sleep(100);
							var file = folders.Select(x => Path.Combine(x, "Service", "States", "PrinoraLicenseState.xml")).FirstOrDefault(File.Exists);
							try { state = file == null ? null : XElement.Load(file); }
							catch (Exception) { state = null; } // being written
						}

						Assert.NotNull(state?.Attribute("BadRequestMessage"));
						Assert.Contains("The licence request is refused.", (string)state.Attribute("BadRequestMessage"));
						Assert.Equal(DateTime.Parse(badRequestDate).ToUniversalTime(), ((DateTime)state.Attribute("BadRequestDate")).ToUniversalTime());
						Assert.Equal("Free", (string)state.Attribute("LicenseType"));
						Assert.Null(state.Attribute("LicenseKey"));
						Assert.Contains(web.Requests, x => x.Operation == "GetLicense");

						process.StandardInput.WriteLine("stop");
						Assert.True(process.WaitForExit(60000), "Still running after \"stop\".");
					}
					finally
					{
						if (!process.HasExited) process.Kill();
						foreach (var folder in folders.Where(Directory.Exists))
							Directory.Delete(folder, true);
					}
				}
			}
		}
	}
}
