/*
 * Builds WCF channel factories for the local services the product talks to over named pipes. Each
 * method takes its service address from ProductProvider.CommunicationInfo, pairs it with the
 * shared default named-pipe binding and returns a new, unopened factory on every call. Nothing is
 * cached, so the caller owns each factory and has to close or dispose it.
 */
using System.ServiceModel;
using Net.Tortevik.DorneDex.Defs.Communication;
using Net.Tortevik.DorneDex.Log.Backup;
using Net.Tortevik.DorneDex.Log.Download;
using Net.Tortevik.DorneDex.Log.Restore;
using Net.Tortevik.DorneDex.Log.Trace;
using static Net.Tortevik.DorneDex.Provider.Context.ProductInfo;

namespace Net.Tortevik.DorneDex.Log.Communication
{

    public static class LocalChannels
    {
        #region Public methods
        public static ChannelFactory<IJobTrace> CreateJobTraceChannelFactory()
        {
            var url = ProductProvider.CommunicationInfo.TraceServiceAddress;
            // The string-address constructor builds the EndpointAddress itself, so this matches
            // the explicit EndpointAddress form used by the last three methods.
            return new ChannelFactory<IJobTrace>(BindingDefs.DefaultNamedPipeBinding, url);
        }

        public static ChannelFactory<IBackupLog> CreateBackupLogChannelFactory()
        {
            var url = ProductProvider.CommunicationInfo.BackupLogServiceAddress;
            return new ChannelFactory<IBackupLog>(BindingDefs.DefaultNamedPipeBinding, url);
        }

        public static ChannelFactory<IDownloadTrace> CreateDownloadTraceChannelFactory()
        {
            var url = ProductProvider.CommunicationInfo.DownloadTraceServiceAddress;
            return new ChannelFactory<IDownloadTrace>(BindingDefs.DefaultNamedPipeBinding, url);
        }

        public static ChannelFactory<IRestoreTrace> CreateRestoreTraceChannelFactory()
        {
            var url = ProductProvider.CommunicationInfo.RestoreTraceServiceAddress;
            return new ChannelFactory<IRestoreTrace>(BindingDefs.DefaultNamedPipeBinding, url);
        }

        public static ChannelFactory<IClientTrace> CreateClientTraceChannelFactory()
        {
            // SystemEventLog.Write uses this factory to send its event records to the trace
            // service.
            var address = new EndpointAddress(ProductProvider.CommunicationInfo.ClientTraceServiceAddress);
            return new ChannelFactory<IClientTrace>(BindingDefs.DefaultNamedPipeBinding, address);
        }

        public static ChannelFactory<OAuth.IOAuth2Source> CreateOAuth2SourceChannelFactory()
        {
            var address = new EndpointAddress(ProductProvider.CommunicationInfo.OAuth2SourceServiceAddress);
            return new ChannelFactory<OAuth.IOAuth2Source>(BindingDefs.DefaultNamedPipeBinding, address);
        }

        public static ChannelFactory<ClientContent.IClientContent> CreateClientContentChannelFactory()
        {
            var address = new EndpointAddress(ProductProvider.CommunicationInfo.ClientContentServiceAddress);
            // The contract names are qualified because the ClientContent and OAuth namespaces are
            // not imported at the top of the file.
            return new ChannelFactory<ClientContent.IClientContent>(BindingDefs.DefaultNamedPipeBinding, address);
        }
        #endregion
    }
}
