/*
 * Event data through which a handler can supply a ProductInfo.
 */
using System;
using Net.Tortevik.DorneDex.Destination.Core;

namespace Net.Tortevik.DorneDex.Job.Business.Common
{
    public class ProductInformationRequestEventArgs: EventArgs
    {
        public ProductInfo ProductInfo { get; set; }
    }
}
