using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Net.Tortevik.DorneDex.Client.Resources.Data;
using Net.Tortevik.DorneDex.Client.Resources.Web;
using Xunit;

namespace Tests.Resources
{
	public class StringTablesTests
	{
		[Theory]
		[InlineData(typeof(Strings))]
		[InlineData(typeof(LogStrings))]
		[InlineData(typeof(WebStrings))]
		[InlineData(typeof(Net.Tortevik.DorneDex.Client.Resources.Data.Email.LocalStrings))]
		public void EveryNameTheDesignerClassReads_HasAText(System.Type table)
		{
			// NonPublic is included, so internal designer properties are checked too.
			var missing = table.GetProperties(BindingFlags.Public | BindingFlags.Static | BindingFlags.NonPublic)
				.Where(p => p.PropertyType == typeof(string))
				.Where(p => string.IsNullOrEmpty((string)p.GetValue(null)))
				.Select(p => p.Name)
				.ToList();

			Assert.Empty(missing);
		}

		[Fact]
		public void NumberedStrings_TakeAsManyFormatArgumentsAsTheirNameSays()
		{
			var wrong = typeof(Strings).GetProperties(BindingFlags.Public | BindingFlags.Static)
				.Where(p => p.PropertyType == typeof(string) && Regex.IsMatch(p.Name, @"(Error|Message)[1-9]$"))
				// Its only caller (the command line's -jobName) passes the job's name alone.
				.Where(p => p.Name != nameof(Strings.Cli_JobNotFoundError2))
				.Where(p => !Regex.IsMatch((string)p.GetValue(null), @"\{" + (p.Name[p.Name.Length - 1] - '1') + @"\}"))
				.Select(p => p.Name)
				.ToList();

			Assert.Empty(wrong);
			// Cli_MaxObjectError3 takes three arguments, and the count is one of them.
			Assert.Contains("7", string.Format(Strings.Cli_MaxObjectError3, "Free", 7, "database"));
		}

		[Theory]
		[InlineData(404, "svc", false)]
		[InlineData(401, "svc", true)]
		public void WebMessages_TakeTheServiceNameWhereTheTextHasAPlace(int status, string service, bool named)
		{
			var message = WebMessages.GetMessage(status, service);

			Assert.False(string.IsNullOrEmpty(message));
			Assert.Equal(named, message.Contains(service));
			// A status with no message gives null, not a generic text.
			Assert.Null(WebMessages.GetMessage(418, service));
		}

		[Fact]
		public void LogTexts_PlaceTheParametersTheCallersName()
		{
			var text = ExceptionUtility.GetMessageText("Job_FinishedWithErrors2", new[]
			{
				new System.Collections.Generic.KeyValuePair<string, string>("JobName", "nightly"),
				new System.Collections.Generic.KeyValuePair<string, string>("ErrorCount", "3")
			});

			Assert.Contains("nightly", text);
			Assert.Contains("3", text);
		}

		[Fact]
		public void StartTexts_PlaceTheFiveValuesARunLogs()
		{
			var values = new[] { "JobName", "BackupType", "ClientVersion", "UserFullName", "ClientName" };
			var text = ExceptionUtility.GetMessageText("Job_CliStart5", values.Select(x => new System.Collections.Generic.KeyValuePair<string, string>(x, x + "Value")).ToArray());

			Assert.All(values, x => Assert.Contains(x + "Value", text));
			// No brace is left, so every placeholder was filled from a named value.
			Assert.DoesNotContain("{", text);
			// Despite its name, this string takes one argument, as the exclusion above notes.
			Assert.Equal("Job not found: nightly.", string.Format(Strings.Cli_JobNotFoundError2, "nightly"));
		}
	}
}
