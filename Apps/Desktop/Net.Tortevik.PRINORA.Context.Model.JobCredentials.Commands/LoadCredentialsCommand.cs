using System.Collections.ObjectModel;
using System.Linq;
using Net.Tortevik.PRINORA.Context.Model.Common;

namespace Net.Tortevik.PRINORA.Context.Model.JobCredentials.Commands
{
	/// <summary>
	/// Loads the saved connections from the service into <see cref="Credentials"/> (a new list,
	/// so that it may run off the window's thread), each as saved (server, port, user, password:
	/// one chosen is tested and saved as it is); the one chosen stays chosen when it is still there.
	/// </summary>
	public class LoadCredentialsCommand : AbstractCommand
	{
		public LoadCredentialsCommand(CredentialsModel credentials)
		{
			Credentials = credentials;
		}

		public CredentialsModel Credentials { get; }

		protected override void OnExecute(object parameter)
		{
			var types = Credentials.ServerTypes;
			var infos = Credentials.Channel.RunF(s => s.GetAllJobCredentials(types)).GetValueOrThrow();
			var items = new ObservableCollection<CredentialsItemModel>((infos ?? new global::PRINORA.Channel.Contract.DataContract.Credentials.CredentialsShortInfo[0])
				.Select(CredentialsItemModel.FromContract)
				.Where(x => x != null));
			var selectedId = Credentials.SelectedCredentialsItem?.Id;
			Credentials.CredentialsCollection = items;
			Credentials.SelectedCredentialsItem = selectedId == null ? null : items.FirstOrDefault(x => x.Id == selectedId);
		}
	}
}
