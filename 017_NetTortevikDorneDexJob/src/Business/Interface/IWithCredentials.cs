/*
 * User name, password and an integrated-security flag for logging on.
 */
namespace Net.Tortevik.DorneDex.Job.Business.Interface
{
    public interface IWithCredentials
    {
        string UserName { get; set; }
        string Password { get; set; }
        bool IntegratedSecurity { get; set; }
    }
}
