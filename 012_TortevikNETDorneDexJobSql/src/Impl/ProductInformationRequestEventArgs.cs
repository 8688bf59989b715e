/*
 * Event arguments that carry a settable ProductInfo between whoever raises a product-information
 * request and its handlers.
 */
using Net.Tortevik.DorneDex.Destination.Core;
using System;

namespace Tortevik.NET.DorneDex.Job.Sql.Impl
{
    public class ProductInformationRequestEventArgs : EventArgs
    {
        /// <summary>
        /// Единица реализации.
        /// </summary>
        public ProductInfo ProductInfo
        {
            get; set;
        }
    }
}
