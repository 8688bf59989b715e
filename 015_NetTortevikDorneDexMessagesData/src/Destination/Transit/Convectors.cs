/*
 * Extension methods that map internal destination messages onto their web transit forms field by
 * field; the test-message converter reuses the destination converter for its nested object.
 */
using Net.Tortevik.DorneDex.Messages.Data.Destination.Transit;
using Net.Tortevik.DorneDex.Messages.Data.Job;
using Net.Tortevik.DorneDex.Messages.Data.Job.Transit;

namespace Net.Tortevik.DorneDex.Messages.Data.Destination.Transit
{
    public static class Convectors
    {
        #region WS message transit classes convertors

        /// <summary>
        /// Requires ddi and ddi.DestinationId to be non-null, since GlobalId is read directly; Tag,
        /// Oid and ElementInfo are not set on the result.
        /// </summary>
        public static DestinationWebDataInfo ToWebDataInfo(this DestinationDataInfo ddi)
        {
            return new DestinationWebDataInfo
            {
                DestinationId = ddi.DestinationId.GlobalId,
                AccessInfo = ddi.AccessInfo,
                DestinationName = ddi.DestinationName,
                DestinationSettings = ddi.DestinationSettings,
                DestinationType = ddi.DestinationType,
                DestinationVersion = ddi.DestinationVersion
            };
        }

        /// <summary>
        /// DestinationInfo must be non-null, while a null JobDestinationInfo stays null through the
        /// ?. call; Parameters is assigned by reference, so both messages share one dictionary.
        /// </summary>
        public static DestinationTestWebDataInfo ToWebDataInfo(this DestinationTestDataInfo dtdi)
        {
            return new DestinationTestWebDataInfo
            {
                MessageType = dtdi.MessageType,
                DestinationInfo = dtdi.DestinationInfo.ToWebDataInfo(),
                JobDestinationInfo = dtdi.JobDestinationInfo?.ToWebDataInfo(),
                Parameters = dtdi.Parameters,
            };
        }

        #endregion
    }
}
