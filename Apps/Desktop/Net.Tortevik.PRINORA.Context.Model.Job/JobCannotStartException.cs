using System;
using Net.Tortevik.PRINORA.Context.Resources;
using PRINORA.Channel.Contract.DataContract.Enum;

namespace Net.Tortevik.PRINORA.Context.Model.Job
{
	/// <summary>A job the user started lacks what it needs to run: databases, destinations, or both.</summary>
	public class JobCannotStartException : InvalidOperationException
	{
		/// <summary>
		/// State keeps the flags the service reported, so a catcher can tell which lists were empty
		/// without parsing the message.
		/// </summary>
		public JobCannotStartException(JobStartManuallyResultState state)
			: base(MessageOf(state))
		{
			State = state;
		}

		public JobStartManuallyResultState State { get; }

		/// <summary>
		/// Both flags give the combined message and the database flag alone gives the database one.
		/// Anything else gives the destination message, even with neither flag set.
		/// </summary>
		private static string MessageOf(JobStartManuallyResultState state)
		{
			var noDatabases = (state & JobStartManuallyResultState.DbListEmpty) != 0;
			var noDestinations = (state & JobStartManuallyResultState.DestinationListEmpty) != 0;
			if (noDatabases && noDestinations)
			{
				return Resource.Ui_StartEmptyDestinationAndDestinationListErrorMessage;
			}
			return noDatabases ? Resource.Ui_StartEmptyDbListErrorMessage : Resource.Ui_StartEmptyDestinationListErrorMessage;
		}
	}
}
