using System;

namespace Net.Tortevik.Client.BackBlaze.Business.Model
{
	/// <summary>The time a stored entry was uploaded (the only time the service keeps).</summary>
	public interface IB2FileTimeInfo
	{
		/// <summary>The upload time in UTC.</summary>
		DateTime GetUploadedAt();
	}
}
