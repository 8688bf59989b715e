/*
 * Renders a Discord job report from NotificationJobReportModel through the Razor base class. It
 * begins with a check-mark or cross emoji line naming the job type, followed by a fenced code
 * block of aligned job fields. Only when ErrorLines is not empty does a second code block show the
 * first error line, because Take(1) leaves out the rest.
 */
using System.Linq;
using Tortevik.Net.DorneDex.Service.PRINORA.Notification.Template;

namespace Tortevik.Net.DorneDex.Service.PRINORA.Notification.Generators
{
	internal sealed class DiscordNotificationContentGenerator : NotificationContentGeneratorRazorBase
	{
		protected override string TemplateName => "PrinoraDiscordNotificationJobReportTemplate";

		protected override string Template =>
@"@model Tortevik.Net.DorneDex.Service.PRINORA.Notification.Template.NotificationJobReportModel
@if (Model.IsSuccess)
{
<text>:white_check_mark: @Model.JobTypeLabel completed successfully</text>
}
else
{
<text>:x: @Model.JobTypeLabel failed</text>
}
```
Job name:      @Model.JobName
Server:        @Model.Server
Started at:    @Model.StartedAt
Finished at:   @Model.FinishedAt
Backup type:   @Model.BackupType
Archive size:  @Model.ArchiveSize
Next start:    @Model.NextStartAt - @Model.NextBackupType
Objects:       @Model.ObjectsSummary
Time zone:     @Model.TimeZoneLabel
```
@if (Model.ErrorLines.Count > 0)
{
<text>First error:
</text>
<text>```</text>
foreach (var line in Model.ErrorLines.Take(1))
{
<text>@line.Time: @line.Text
</text>
}
<text>```</text>
}";
	}
}
