namespace Net.Tortevik.PRINORA.Context.Model.JobCredentials
{
	/// <summary>Something that holds a job's server connection (a job's settings).</summary>
	public interface IWithJobCredentials
	{
		JobCredentialsModel JobCredentials { get; }
	}
}
