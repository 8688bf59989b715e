using System.Runtime.Serialization;

namespace PRINORA.Channel.Contract.DataContract.Enum
{
	/// <summary>
	/// Why a successful answer of the desktop channel holds less than was asked (the service's
	/// GetAllJobs answers no jobs with MissingPassword or InvalidCredentials for a protected app).
	/// </summary>
	[DataContract]
	public enum ResponseCode
	{
		/// <summary>Nothing kept back.</summary>
		[EnumMember]
		EmptyError = 0,
		/// <summary>The app is protected by a password and none was given.</summary>
		[EnumMember]
		MissingPassword = 1,
		/// <summary>The app is protected by a password and another was given.</summary>
		[EnumMember]
		InvalidCredentials = 2
	}
}
