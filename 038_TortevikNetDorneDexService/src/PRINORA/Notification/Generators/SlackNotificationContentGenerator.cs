/*
 * Slack variant of the Razor report generator: its template emits a colored-circle status line, a
 * fenced block of job fields, and, when errors exist, the first error line with its time plus the
 * time zone note.
 */
using Tortevik.Net.DorneDex.Service.PRINORA.Notification.Template;

namespace Tortevik.Net.DorneDex.Service.PRINORA.Notification.Generators
{
    sealed class SlackNotificationContentGenerator : NotificationContentGeneratorRazorBase
    {
        /// <summary>
        /// Must stay unique among generators, since compiled templates are cached by this name and
        /// the model type.
        /// </summary>
        protected override string TemplateName => "PrinoraSlackNotificationJobReportTemplate";

        protected override string Template =>
@"@model Tortevik.Net.DorneDex.Service.PRINORA.Notification.Template.NotificationJobReportModel
@if (Model.IsSuccess)
{
<text>:large_green_circle: @Model.JobTypeLabel has completed successfully</text>
}
else
{
<text>:red_circle: @Model.JobTypeLabel has failed</text>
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
<text>```
>All times are in @Model.TimeZoneLabel</text>
}";
    }
}
