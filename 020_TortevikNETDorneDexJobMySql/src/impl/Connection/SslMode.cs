/*
 * Byte-backed enum of five SSL modes, numbered 0 to 4 from None to VerifyFull, so ordered
 * comparisons follow the declaration order.
 */
#nullable enable

using JetBrains.Annotations;
using Tortevik.NET.DorneDex.Job.MySql.Business;
using Tortevik.NET.DorneDex.Job.MySql.Helpers;
using Tortevik.NET.DorneDex.Job.MySql.impl;
using Tortevik.NET.DorneDex.Job.PhpMySql.Handlers.Common.Helper;

namespace Tortevik.NET.DorneDex.Job.MySql.impl.Connection
{
    public enum SslMode : byte
    {
        None = 0,
        Preferred = 1,
        Required = 2,
        VerifyCa = 3,
        VerifyFull = 4
    }
}
