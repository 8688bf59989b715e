/*
 * Runs SQL through a command-line client for one connection: a script file or a raw query returns
 * text, and a typed query returns arrays of one-, two- or three-value tuples. exitTimeOut is an
 * optional integer.
 */
using System;
using System.IO;
using System.Threading;
using Net.Tortevik.DorneDex.Job.Business.Interface;

namespace Net.Tortevik.DorneDex.Job.CliConnection
{
    public interface ICliConnection
    {
        IDatabaseConnectionInfo ConnectionInfo { get; }
        string ExecuteFile(FileInfo fileInfo, CancellationToken cancellationToken, int? exitTimeOut = null);

        string ExecuteQueryUnformatted(string query, CancellationToken cancellationToken, int? exitTimeOut = null);

        ValueTuple<T>[] ExecuteQuery<T>(string query, CancellationToken cancelationToken);
        (T, T1)[] ExecuteQuery<T, T1>(string query, CancellationToken cancelationToken);
        (T, T1, T2)[] ExecuteQuery<T, T1, T2>(string query, CancellationToken cancelationToken);
    }
}
