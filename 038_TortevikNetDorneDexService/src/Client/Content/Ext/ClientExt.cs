/*
 * Extension methods that map service-side credentials and element data onto the web and desktop
 * contract types.
 */
using Net.Tortevik.Client.Common.SyncToGlobalDB;
using Net.Tortevik.DorneDex.Log.ClientContent;
using Net.Tortevik.DorneDex.Web.Client.ClientContent;
using PRINORA.Channel.Contract.DataContract;
using JobCredentialsInfo = Net.Tortevik.DorneDex.Web.Client.ClientContent.JobCredentialsInfo;

namespace Tortevik.Net.DorneDex.Service.Client.Content.Ext
{
    internal static class ClientExt
    {
        public static JobCredentialsInfo ToWebData(this JobCredentialsShortInfo info)
        {
            // A missing Id and a GlobalId of 0 both become null, so 0 is never sent as an id:
            // GlobalId 0 gives null and GlobalId 17 gives 17. ServerType is narrowed to a byte.
            return new JobCredentialsInfo()
            {
                JobCredentialsId = (info.Id?.GlobalId == 0) ? null : info.Id?.GlobalId,
                Name = info.Name,
                Version = info.Version,
                JobIds = info.JobIds,
                ServerType = (byte)info.ServerType,
            };
        }
        public static ElementInfo ToDesktopData(this global::Net.Tortevik.DorneDex.Messages.Data.Common.ElementInfo info)
        {
            return new ElementInfo
            {
                Status = (ElementStatus)(byte)info.Status,
                Message = info.Message,
            };
        }
    }
}
