/*
 * Contract for messages that carry a domain, a user name and a password as settable strings.
 */
namespace Net.Tortevik.DorneDex.Messages.Data.Credentials
{
    public interface IMessageWithCredentials
    {
        string Domain { get; set; }

        string UserName { get; set; }

        string Password { get; set; }
    }
}
