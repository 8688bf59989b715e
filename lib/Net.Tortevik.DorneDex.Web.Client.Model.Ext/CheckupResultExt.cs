using ServiceData = Net.Tortevik.DorneDex.Messages.Client.Core;
using WebData = Net.Tortevik.DorneDex.Web.Client.QuickListener;

namespace Net.Tortevik.DorneDex.Web.Client.Model.Ext
{
	/// <summary>
	/// Converts the checkup result of the quick listener web service into the service model and a
	/// service model result into the type the regular listener confirms; null gives null.
	/// </summary>
	public static class CheckupResultExt
	{
		public static ServiceData.ICheckupResult ToServiceModel(WebData.CheckupResult result)
		{
			if (result == null) return null;

			return new ServiceData.CheckupResult
			{
				AgentId = result.AgentId,
				HasMessages = result.HasMessages,
				RequestParameters = result.RequestParameters == null
					? null
					: new ServiceData.RequestParameters
					{
						CheckInterval = result.RequestParameters.CheckInterval,
						CheckDuration = result.RequestParameters.CheckDuration
					},
				CreatedDateUtc = result.CreatedDateUtc,
				RequestTag = result.RequestTag
			};
		}

		public static ServiceData.CheckupResult ToServiceModel(ServiceData.ICheckupResult result)
		{
			if (result == null) return null;

			return result as ServiceData.CheckupResult ?? new ServiceData.CheckupResult
			{
				AgentId = result.AgentId,
				HasMessages = result.HasMessages,
				RequestParameters = result.RequestParameters,
				CreatedDateUtc = result.CreatedDateUtc,
				RequestTag = result.RequestTag
			};
		}
	}
}
