/*
 * Maps client-side account content records onto the service's own model types: agents keep their
 * name and active and deleted flags, and features keep their feature and algorithm ids.
 */
using Net.Tortevik.DorneDex.Defs.Model;

namespace Tortevik.Net.DorneDex.Service.Data
    {
    internal static class AgentInfoExt
        {
        /// <summary>
        /// Builds a new object on each call, and a null argument throws as soon as its properties
        /// are read.
        /// </summary>
        public static AgentShortInfo ToLocalData(this global::Net.Tortevik.DorneDex.Web.Client.AccountContent.AgentShortInfo value)
            {
            return new AgentShortInfo
                {
                AgentName = value.AgentName
                , IsActive = value.IsActive
                , IsDeleted = value.IsDeleted
                };
            }

        public static FeatureInfo ToLocalData(this global::Net.Tortevik.DorneDex.Web.Client.AccountContent.FeatureInfo value)
            {
            return new FeatureInfo
                {
                FeatureId = value.FeatureId
                , AlgorithmId = value.AlgorithmId
                };
            }
        }
    }
