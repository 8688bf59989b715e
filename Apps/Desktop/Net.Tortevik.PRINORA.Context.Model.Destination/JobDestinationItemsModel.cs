using System.Collections.ObjectModel;
using Net.Tortevik.PRINORA.Context.Model.Common;

namespace Net.Tortevik.PRINORA.Context.Model.Destination
{
	/// <summary>The destinations of a job.</summary>
	public class JobDestinationItemsModel : ModelBase
	{
		/// <summary>
		/// Get-only: items change in place, so bindings keep the same collection.
		/// </summary>
		public ObservableCollection<JobDestinationItemModel> JobDestinationItems { get; } = new ObservableCollection<JobDestinationItemModel>();
	}
}
