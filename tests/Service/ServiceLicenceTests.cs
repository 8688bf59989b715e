using System;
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
			var badRequestDate = DateTime.UtcNow.AddDays(-1).ToString("o");
			using (var web = new WebServiceStandIn().Start())
			{
				using (var service = new ServiceConsole(web.BaseAddress.TrimEnd('/')))
				{
					var folders = service.Folders;
					SeedBadRequest(folders, badRequestDate);
					service.Start();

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

					service.Stop();
				}
			}
		}

		// The state file as an earlier failed request left it (in the first settings folder it can write).
		private static void SeedBadRequest(string[] folders, string badRequestDate)
		{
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
		}
	}
}
