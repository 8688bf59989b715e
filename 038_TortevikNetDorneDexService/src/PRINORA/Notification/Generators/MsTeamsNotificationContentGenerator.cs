using System.Linq;
using Tortevik.Net.DorneDex.Service.PRINORA.Notification.Template;

namespace Tortevik.Net.DorneDex.Service.PRINORA.Notification.Generators
{
	/// <summary>
	/// Teams variant uses plain SUCCESS/FAILED words instead of emoji; the code block is plain
	/// markup, as text tags are output literally outside a code block.
	/// </summary>
	internal sealed class MsTeamsNotificationContentGenerator : NotificationContentGeneratorRazorBase
	{
		protected override string TemplateName => "PrinoraMsTeamsNotificationJobReportTemplate";

		protected override string Template =>
@"@model Tortevik.Net.DorneDex.Service.PRINORA.Notification.Template.NotificationJobReportModel
@if (Model.IsSuccess)
{
<text>SUCCESS: @Model.JobTypeLabel completed successfully</text>
}
else
{
<text>FAILED: @Model.JobTypeLabel failed</text>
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
<text>
First error:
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
