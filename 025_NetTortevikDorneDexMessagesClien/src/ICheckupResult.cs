/*
 * Describes one agent check's outcome: whether messages wait, polling parameters, creation time
 * and the caller's request tag.
 */
using System;


namespace Net.Tortevik.DorneDex.Messages.Client.Core
{


    public interface ICheckupResult
    {
        int AgentId { get; set; }
        bool HasMessages { get; set; }
        RequestParameters RequestParameters { get; set; }
        DateTime? CreatedDateUtc { get; set; }
        string RequestTag { get; set; }
    }


}
