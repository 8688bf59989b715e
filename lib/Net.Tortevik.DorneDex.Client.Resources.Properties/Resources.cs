namespace Net.Tortevik.DorneDex.Client.Resources.Properties
{
	/// <summary>
	/// The mail bodies the service sends: Razor templates (rendered through RazorEngine with the
	/// models of 038 PRINORA/Email/Template) and the test mail's format.
	/// </summary>
	public static class Resources
	{
		/// <summary>A server's state changed. Model: SqlDownAlertModel.</summary>
		public static string SqlDownAlert =>
@"@model Tortevik.Net.DorneDex.Service.PRINORA.Email.Template.SqlDownAlertModel
<html>
<body style=""font-family: Arial, sans-serif; font-size: 14px;"">
<p>@Model.AppName on <b>@Model.AgentName</b>: the @Model.RelativeServerTypeString2 of @Model.SqlServerTypeName <b>@Model.SqlServerName</b> is <b>@Model.StatusLower</b>.</p>
<p>It has been @Model.StatusLower since @Model.DateTo (the state before lasted from @Model.DateFrom, @Model.Hours hour(s)).</p>
@if (Model.Offline)
{
<text><p>Error: @Model.ErrorDetail</p>
</text>
}
@if (Model.AllowUnsubscribed)
{
<text><p style=""font-size: 11px;""><a href=""@Model.UnsubscribeString"">Unsubscribe</a> from @Model.SiteName alerts.</p>
</text>
}
</body>
</html>";

		/// <summary>A test mail. {0}: the addresses' array (not written), {1}: the machine, {2}: the unsubscribe block (HTML) or "".</summary>
		public static string TestEmail =>
@"<html>
<body style=""font-family: Arial, sans-serif; font-size: 14px;"">
<p>This is a test message sent from {1}.</p>
<p>If you received it, the mail settings work.</p>
{2}
</body>
</html>";

		/// <summary>A job runs longer than its alert allows. Model: JobReportRunsTooLongModel.</summary>
		public static string JobRunsTooLongNotification =>
@"@model Tortevik.Net.DorneDex.Service.PRINORA.Email.Template.JobReportRunsTooLongModel
<html>
<body style=""font-family: Arial, sans-serif; font-size: 14px;"">
<p>The job <b>@Model.JobName</b> on <b>@Model.ComputerName</b>, started at @Model.StartTime, is still running after @Model.Timeout.</p>
@if (Model.AllowUnsubscribe)
{
<text><p style=""font-size: 11px;""><a href=""@Model.UnsubscribeString"">Unsubscribe</a></p>
</text>
}
</body>
</html>";

		/// <summary>The report of a job's run. Model: JobReportModel.</summary>
		public static string JobReport =>
@"@model Tortevik.Net.DorneDex.Service.PRINORA.Email.Template.JobReportModel
<html>
<body style=""font-family: Arial, sans-serif; font-size: 14px;"">
<p>The @Model.BackupTypeName backup of the job <b>@Model.JobName</b> (@Model.JobType) on <b>@Model.ComputerName</b>, started at @Model.StartTime, @(Model.IsSuccess ? ""succeeded"" : ""failed"") (@Model.Status).</p>
@if (Model.BackupObjectInfos != null && Model.BackupObjectInfos.Count > 0)
{
<text><table border=""1"" cellpadding=""3"" style=""border-collapse: collapse;"">
@foreach (PRINORA.Channel.Contract.DataContract.BackupObjectInfo item in Model.BackupObjectInfos)
{
<tr><td>@item.ObjectName</td><td>@item.StringSize</td><td>@(item.IsSuccess ? ""Success"" : ""Failed"")</td></tr>
}
</table>
</text>
}
@if (Model.NextScheduledBackup != null)
{
<text><p>Next run: @Model.NextScheuleTypeName at @Model.NextScheduledBackup.</p>
</text>
}
@if (Model.JobLogRecords != null && Model.JobLogRecords.Count > 0)
{
<text><pre style=""font-size: 12px;"">
@foreach (var record in Model.JobLogRecords)
{
@record.TimeStamp<text> </text>@record.MessageType<text> </text>@record.MessageText<text>
</text>
}
</pre>
</text>
}
@if (Model.ExistAttachement)
{
<text><p>@Model.CountLostEmail more log records are in the attached log.zip.</p>
</text>
}
@if (Model.AllowUnsubscribed)
{
<text><p style=""font-size: 11px;""><a href=""@Model.UnsubscribeString"">Unsubscribe</a></p>
</text>
}
</body>
</html>";
	}
}
