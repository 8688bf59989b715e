/*
 * Common fields of every message request: the agent key and a nullable IsToServer flag.
 */
namespace Net.Tortevik.DorneDex.Messages.Client.Core
{


    public interface IMessageRequestPackage
    {
        string AgentKey { get; set; }
        bool? IsToServer { get; set; }
    }


}
