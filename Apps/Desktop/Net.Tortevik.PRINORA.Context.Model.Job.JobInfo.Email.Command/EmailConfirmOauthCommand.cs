using System;
using Net.Tortevik.PRINORA.Context.Model.Common;

namespace Net.Tortevik.PRINORA.Context.Model.Job.JobInfo.Email.Command
{
	/// <summary>Changes the code the user brought back for the mail account's tokens, through the service.</summary>
	public class EmailConfirmOauthCommand : AbstractCommand
	{
		public EmailConfirmOauthCommand(EmailOauthModel emailModel)
		{
			EmailModel = emailModel;
		}

		public EmailOauthModel EmailModel { get; }

		protected override void OnExecute(object parameter)
		{
			// A string parameter takes precedence over the model's Code. Either one is trimmed, so
			// a code of spaces only counts as empty.
			var code = (parameter as string ?? EmailModel.Code)?.Trim();
			if (string.IsNullOrEmpty(code))
			{
				throw new InvalidOperationException("Enter the code the mail provider showed.");
			}
			var type = EmailModel.Settings.EmailType;
			// If the call throws, the assignment never happens and Info keeps its old value.
			EmailModel.Info = EmailModel.Channel().RunF(s => s.ConfirmEmailAuthorization(type, code)).GetValueOrThrow();
		}
	}
}
