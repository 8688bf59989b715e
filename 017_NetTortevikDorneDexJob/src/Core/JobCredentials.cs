/*
 * Job credentials, either all empty or copied from a message that carries credentials.
 */
using Net.Tortevik.DorneDex.Defs.Communication;
using Net.Tortevik.DorneDex.Messages.Data.Credentials;

namespace Net.Tortevik.DorneDex.Job.Core
{
    public class JobCredentials : UserCredentials
    {
        public JobCredentials()
            : base(string.Empty, string.Empty, string.Empty)
        {
        }

        /// <summary>
        /// Reads the message's members directly, so a null message throws NullReferenceException.
        /// </summary>
        public JobCredentials(IMessageWithCredentials message)
            : base(message.Domain, message.UserName, message.Password)
        {
        }
    }
}
