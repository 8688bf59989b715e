/*
 * Turns a finished job, or sample data for a test, into the body of a custom webhook message. Both
 * public entry points load the channel's stored settings, build a NotificationJobReportModel, and
 * pass the user's body template to RenderBody. RenderBody uses reflection to collect every model
 * property marked with CustomWebhookPlaceholderAttribute into a map from name to text. It then
 * replaces each *%%name%%* token in the template with that text. When the content type mentions
 * JSON, each value is escaped so it can sit inside a JSON string literal.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using Net.Tortevik.DorneDex.Log.Notification;
using Newtonsoft.Json;
using Tortevik.Net.DorneDex.Service.Context;
using Tortevik.Net.DorneDex.Service.PRINORA.Notification.Template;
using DorneDex.Destination.Provider.Data;

namespace Tortevik.Net.DorneDex.Service.PRINORA.Notification.Generators
{
	internal sealed class CustomWebhookNotificationContentGenerator : INotificationContentGenerator
	{
		private const string DefaultAvatarUrl = "https://logo-host.example/Content/img/PrinoraLogo80.png";
		/// <summary>
		/// Each placeholder is wrapped in asterisks, and those asterisks belong to the token.
		/// Rendering removes them along with the percent signs, so "Job: *%%job_name%%*;" becomes
		/// "Job: Test job;".
		/// </summary>
		private const string DefaultContentTemplate =
			"Job Type: *%%job_type_label%%*;\n" +
			"Job: *%%job_name%%*;\n" +
			"Server: *%%server%%*;\n" +
			"Success: *%%is_success%%*;\n" +
			"Started: *%%started_at%%*;\n" +
			"Finished: *%%finished_at%%*;\n" +
			"TimeZone: *%%time_zone_label%%*;\n" +
			"Backup Type: *%%backup_type%%*;\n" +
			"Archive: *%%archive_size%%*;\n" +
			"Next Start: *%%next_start_at%%*;\n" +
			"Next Type: *%%next_backup_type%%*;\n" +
			"Objects: *%%objects_summary%%*;\n" +
			"First Error: *%%first_error%%*.";

		/// <summary>
		/// Captures the text between *%% and %%* as the group "name". A name cannot contain a
		/// percent sign, and the whole match, asterisks included, is replaced.
		/// </summary>
		private static readonly Regex PlaceholderRegex = new Regex(@"\*%%(?<name>[^%]+)%%\*", RegexOptions.Compiled);

		/// <summary>
		/// Built afresh on each read. The placeholder text sits inside the JSON "content" string,
		/// so its newlines appear as JSON escapes and the default body suits a JSON content type.
		/// </summary>
		internal static string DefaultBodyTemplate => JsonConvert.SerializeObject(new
		{
			username = NotificationContentGeneratorRazorBase.GetApplicationName(),
			avatar_url = DefaultAvatarUrl,
			content = DefaultContentTemplate
		}, Newtonsoft.Json.Formatting.Indented);
		public NotificationContent CreateJobReportContent(ServiceContext serviceContext, NotificationChannelDataInfo channelData, global::Net.Tortevik.DorneDex.Log.Trace.JobEndInfo endInfo)
		{
			CustomWebhookSettings settings = LoadSettings(channelData);
			NotificationJobReportModel model = NotificationJobReportModelHelper.Create(serviceContext, endInfo);
			string message = RenderBody(settings.Body, model, settings.ContentType);

			return new NotificationContent
			{
				Message = message
			};
		}

		public NotificationContent CreateTestContent(NotificationChannelDataInfo channelData)
		{
			CustomWebhookSettings settings = LoadSettings(channelData);
			NotificationJobReportModel model = CreateTestModel(channelData);
			string message = RenderBody(settings.Body, model, settings.ContentType);

			return new NotificationContent
			{
				Message = message
			};
		}

		private static CustomWebhookSettings LoadSettings(NotificationChannelDataInfo channelData)
		{
			using (XDataSerializer converter = new XDataSerializer(true))
				return converter.Load<CustomWebhookSettings>(channelData.NotificationSettings);
		}

		/// <summary>
		/// Fixed sample values give a test message text for every placeholder. FirstError uses the
		/// same "time: text" form that ErrorLines produces when rendered.
		/// </summary>
		private static NotificationJobReportModel CreateTestModel(NotificationChannelDataInfo channelData)
		{
			return new NotificationJobReportModel
			{
				IsSuccess = true,
				JobTypeLabel = "Backup job",
				JobName = "Test job",
				Server = Environment.MachineName,
				StartedAt = DateTime.Now.AddMinutes(-5).ToString(CultureInfo.CurrentCulture),
				FinishedAt = DateTime.Now.ToString(CultureInfo.CurrentCulture),
				TimeZoneLabel = TimeZoneInfo.Local.DisplayName,
				BackupType = "Full",
				ArchiveSize = "15 MB",
				NextStartAt = DateTime.Now.AddHours(24).ToString(CultureInfo.CurrentCulture),
				NextBackupType = "Incremental",
				ObjectsSummary = "3",
				FirstError = DateTime.Now.ToString("T", CultureInfo.CurrentCulture) + ": Test error line",
				ErrorLines = new List<NotificationJobReportErrorLineModel>
				{
					new NotificationJobReportErrorLineModel
					{
						Time = DateTime.Now.ToString("T", CultureInfo.CurrentCulture),
						Text = "Test error line"
					}
				}
			};
		}

		/// <summary>
		/// Throws on an empty or blank template rather than sending an empty webhook body. Values are
		/// escaped as JSON string content only when the content type names JSON.
		/// </summary>
		private static string RenderBody(string bodyTemplate, NotificationJobReportModel model, string contentType)
		{
			if (string.IsNullOrWhiteSpace(bodyTemplate))
				throw new InvalidOperationException("Custom webhook body template is empty.");

			Dictionary<string, string> tokenMap = BuildPlaceholderMap(model);

			return PlaceholderRegex.Replace(bodyTemplate, match =>
			{
				string name = match.Groups["name"].Value;
				// An unknown placeholder name renders as an empty string; the token is not left in
				// place.
				if (!tokenMap.TryGetValue(name, out string value))
					return string.Empty;

				// With no content type, or one that does not contain "json" in any letter case,
				// the value is inserted unescaped.
				if (contentType == null || contentType.IndexOf("json", StringComparison.OrdinalIgnoreCase) < 0)
					return value ?? string.Empty;

				// JsonConvert.ToString returns a quoted JSON literal, and dropping its first and
				// last character leaves only the escaped content. For example, a value holding a
				// line break becomes backslash-n with no surrounding quotes.
				string escaped = JsonConvert.ToString(value ?? string.Empty);
				return escaped.Substring(1, escaped.Length - 2);
			});
		}

		private static Dictionary<string, string> BuildPlaceholderMap(NotificationJobReportModel model)
		{
			// Keys ignore case, so job_name and JOB_NAME in a template resolve to the same value.
			// If two properties share a placeholder name, the one enumerated later overwrites the
			// earlier.
			Dictionary<string, string> result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			PropertyInfo[] properties = typeof(NotificationJobReportModel).GetProperties(BindingFlags.Instance | BindingFlags.Public);
			foreach (PropertyInfo property in properties)
			{
				CustomWebhookPlaceholderAttribute attribute = property.GetCustomAttribute<CustomWebhookPlaceholderAttribute>();
				// Properties without the attribute, or with a blank name, cannot be reached from a
				// template.
				if (attribute == null || string.IsNullOrWhiteSpace(attribute.Name))
					continue;

				object propertyValue = property.GetValue(model);
				result[attribute.Name] = ConvertModelValue(propertyValue);
			}

			return result;
		}

		private static string ConvertModelValue(object value)
		{
			if (value == null)
				return string.Empty;

			// This is checked before the general IEnumerable branch, which would otherwise format
			// each line object with Convert.ToString. Each line becomes "time: text", or just the
			// text when the time is blank, and blank results are dropped.
			if (value is IEnumerable<NotificationJobReportErrorLineModel> errorLines)
			{
				IEnumerable<string> lines = errorLines
					.Select(line =>
					{
						string time = line?.Time ?? string.Empty;
						string text = line?.Text ?? string.Empty;
						return string.IsNullOrWhiteSpace(time)
							? text
							: time + ": " + text;
					})
					.Where(line => !string.IsNullOrWhiteSpace(line));

				return string.Join(Environment.NewLine, lines);
			}

			// A bool gives "True" or "False".
			if (value is bool boolValue)
				return boolValue.ToString();

			// A string is itself enumerable as chars, so it is excluded here and reaches the final
			// conversion whole instead of being split.
			if (value is IEnumerable enumerableValue && !(value is string))
			{
				StringBuilder builder = new StringBuilder();
				foreach (object item in enumerableValue)
				{
					// Items use invariant culture and blank ones are skipped. The rest are joined
					// by newlines, with no newline at the end.
					string itemText = Convert.ToString(item, CultureInfo.InvariantCulture);
					if (string.IsNullOrWhiteSpace(itemText))
						continue;

					if (builder.Length > 0) builder.AppendLine();
					builder.Append(itemText);
				}

				return builder.ToString();
			}

			return Convert.ToString(value, CultureInfo.InvariantCulture) ?? string.Empty;
		}
	}
}
