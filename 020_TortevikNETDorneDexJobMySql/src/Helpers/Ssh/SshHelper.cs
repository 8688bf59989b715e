/*
 * Opens and closes SSH port forwards in two ways: by running plink as a child process and watching
 * its output, or with the Rebex library in-process. For plink, the process starts with redirected
 * streams, host-key and keyboard-interactive prompts are answered, and the first standard-output
 * text counts as success. Error text, an early exit or a 30-second wait kills the process and
 * throws. Fixed sleeps surround each open and close. GetKey builds the lookup key the factory
 * uses, and QuoteArgument escapes each plink argument.
 */
using System;
using System.Text;
using System.Threading;
using Net.Tortevik.DorneDex.Client.Resources.Data;
using NLog;
using RebexNetSsh = Rebex.Net.Ssh;
using RebexNetSshTunnel = Rebex.Net.SshTunnel;

namespace Tortevik.NET.DorneDex.Job.MySql.Helpers.Ssh
{
    public static class SshHelper
    {
        /// <summary>
        /// Seconds; the wait is checked against the stopwatch as 30 * 1000 = 30 000 ms.
        /// </summary>
        private const int SshOpenTimeout = 30;

        /// <summary>
        /// localMappedHost becomes the middle host in plink's -L localport:host:remoteport, so it
        /// is the destination as seen from the SSH server.
        /// </summary>
        public static void OpenSshTunelByPlink(
            string plinkPath, string localMappedHost, string remouteHost, string userName, string userPassword,
            uint sshPort, uint remoteMappedPort, uint localMappedPort, out System.Diagnostics.Process plinkProcess)
        {
            var log = Log;

            log.Debug($"{{0}}. PlinkPath: \"{{1}}\"; LocalMappedPort: \"{{2}}\"; RemouteHost: \"{{3}}\"; " +
                      $"UserName: \"{{4}}\"; UserPassword.Length: \"{{5}}\"; SshPort: \"{{6}}\"; RemoteMappedPort: \"{{7}}\"; LocalMappedPort: \"{{8}}\"",
                nameof(OpenSshTunelByPlink), plinkPath, localMappedHost, remouteHost,
                userName, userPassword?.Length, sshPort, remoteMappedPort, localMappedPort);

            Thread.Sleep(3000); // slow down to prevent too fast reconnection failures

            // Builds arguments such as -ssh -P 22 "user@srv" -pw "..." -L "3307:db:3306". An empty
            // plinkPath runs the bare name plink.
            var process = new System.Diagnostics.Process
            {
                StartInfo = new System.Diagnostics.ProcessStartInfo(
                    string.IsNullOrEmpty(plinkPath) ? "plink" : plinkPath,
                    $"-ssh -P {sshPort} {QuoteArgument(userName + "@" + remouteHost)} -pw {QuoteArgument(userPassword)} -L {QuoteArgument($"{localMappedPort}:{localMappedHost}:{remoteMappedPort}")}")
                {
                    CreateNoWindow = false,
                    ErrorDialog = false,
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    UseShellExecute = false,
                    WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden
                }
            };

            // Assigned before Start, so the caller holds the handle even when this method throws;
            // by then the handle has been disposed.
            plinkProcess = process;

            try
            {
                var errorString = string.Empty;
                var dataString = string.Empty;

                // Both handlers append each received line plus a space to captured locals, which
                // the polling loop below reads and clears.
                plinkProcess.ErrorDataReceived += (sender, args) =>
                {
                    Log.Trace($"{{0}}. Error: {{1}}.", nameof(OpenSshTunelByPlink), args.Data);
                    errorString += args.Data + " ";
                };
                
                plinkProcess.OutputDataReceived += (sender, args) =>
                {
                    Log.Trace($"{{0}}. Data: {{1}}.", nameof(OpenSshTunelByPlink), args.Data);
                    dataString += args.Data + " ";
                };

                log.Debug($"{{0}}. Starting process...", nameof(OpenSshTunelByPlink));

                plinkProcess.Start();
                // Asynchronous reads can only begin after Start; without them the two handlers
                // never receive data.
                plinkProcess.BeginErrorReadLine();
                plinkProcess.BeginOutputReadLine();

                var sw = new System.Diagnostics.Stopwatch();
                sw.Start();

                // Polls every 100 ms until any standard-output text arrives, which is taken as the
                // tunnel being up.
                do
                {
                    Thread.Sleep(100);

                    // Host-key prompt: answering n keeps the key out of the cache. Clearing the
                    // error text stops the prompt from being treated as a failure below.
                    if (errorString.Contains("Store key in cache") || dataString.Contains("Store key in cache") ||
                        errorString.Contains("fingerprint") || dataString.Contains("fingerprint"))
                    {
                        plinkProcess.StandardInput.Write("n");
                        errorString = string.Empty;
                    }

                    // Ends the keyboard-interactive exchange with a newline and clears the prompt
                    // text for the same reason.
                    if (errorString.Contains("End of keyboard-interactive prompts from server"))
                    {
                        plinkProcess.StandardInput.WriteLine("\n");
                        errorString = string.Empty;
                    }

                    // Any error text left over after the handled prompts, or an exited process,
                    // ends the attempt with an exception.
                    if (!string.IsNullOrEmpty(errorString) || plinkProcess.HasExited)
                    {
                        Thread.Sleep(250); //Slow down, it is necessary

                        // An exit reports the exit code with the collected errors. A process that
                        // is still running but produced error text is killed first.
                        if (plinkProcess.HasExited)
                        {
                            var exitCode = plinkProcess.ExitCode;
                            plinkProcess.Dispose();
                            throw new InvalidOperationException(
                                string.Format(Strings.Ws_PlinkUnexpectedStopError, exitCode,
                                    errorString));
                        }
                        else
                        {
                            plinkProcess.Kill();
                            plinkProcess.Dispose();
                            throw new InvalidOperationException(string.Format(Strings.Ws_PlinkError, errorString));
                        }
                    }
                    else if (sw.ElapsedMilliseconds > SshOpenTimeout * 1000)
                    {
                        // Reached only with no error text and a live process, once more than 30
                        // 000 ms have passed.
                        plinkProcess.Kill();
                        plinkProcess.Dispose();
                        throw new InvalidOperationException(string.Format(Strings.Ws_PlinkTimeoutError,
                            SshOpenTimeout * 1000));
                    }
                } while (string.IsNullOrEmpty(dataString));
            }
            catch (Exception e)
            {
                // Every failure, including the exceptions thrown above, ends here. The close is
                // attempted again, anything it throws is ignored, and throw; rethrows the original
                // exception unchanged.
                log.Error(e, nameof(OpenSshTunelByPlink));

                try
                {
                    CloseSshTunelByPlink(plinkProcess);
                }
                catch
                {
                }

                throw;
            }
            finally
            {
                // Runs on success and on failure, so with the 3000 ms sleep at the start, every
                // open attempt takes at least 6 seconds.
                Thread.Sleep(3000);
            } //slow down to prevent too fast reconnection failures

            log.Debug($"{{0}}. Return.", nameof(OpenSshTunelByPlink));
        }

        /// <summary>
        /// Waits 3 s, kills the process, disposes it and waits 3 s more, so each close takes at
        /// least 6 seconds. A null process is accepted, and a kill failure is logged, not thrown.
        /// </summary>
        public static void CloseSshTunelByPlink(System.Diagnostics.Process process)
        {
            var log = Log;

            log.Debug($"{nameof(CloseSshTunelByPlink)}");

            try
            {
                //Slow down, it is necessary
                Thread.Sleep(3000);
                process?.Kill();
            }
            catch (Exception e)
            {
                Log.Error(e, nameof(CloseSshTunelByPlink));
            }
            finally
            {
                process?.Dispose();
                Thread.Sleep(3000);
            }

            log.Debug($"{{0}}. Return.", nameof(CloseSshTunelByPlink));
        }

        /// <summary>
        /// localMappedHost and localMappedPort go to the local side of StartOutgoingTunnel;
        /// remoteHost with remoteMappedPort is the forward's destination.
        /// </summary>
        public static void OpenSshTunelByRebex(
            string localMappedHost, string remoteHost, string userName, string userPassword, uint sshPort,
            uint remoteMappedPort, uint localMappedPort, out RebexNetSsh ssh, out RebexNetSshTunnel sshTunnel)
        {
            var log = Log;

            log.Debug($"{{0}}. LocalMappedHost: \"{{1}}\"; RemoteHost: \"{{2}}\"; UserName: \"{{3}}\"; " +
                      $"UserPassword.Length: \"{{4}}\" SshPort: \"{{5}}\"; RemoteMappedPort: \"{{6}}\"; " +
                      $"LocalMappedPort: \"{{7}}\"",
                nameof(OpenSshTunelByRebex), localMappedHost, remoteHost, userName, userPassword?.Length, sshPort,
                remoteMappedPort, localMappedPort);

            // Out parameters must be assigned before the try. The catch then sees null for
            // anything that was never created.
            ssh = null;
            sshTunnel = null;

            try
            {
                // Connect to the SSH server.
                ssh = new RebexNetSsh();
                // Every server host key is accepted, so a fingerprint check never stops the
                // connection.
                ssh.FingerprintCheck += (sender, args) => args.Accept = true;
                ssh.Connect(remoteHost, (int)sshPort);
                ssh.Login(userName, userPassword);

                sshTunnel = ssh.StartOutgoingTunnel(localMappedHost, (int)localMappedPort, remoteHost,
                    (int)remoteMappedPort);
            }
            catch (Exception e)
            {
                // Disposes whatever was created, then rethrows. The out values still point at
                // these disposed objects.
                log.Error(e, nameof(OpenSshTunelByRebex));

                ssh?.Dispose();
                sshTunnel?.Close();
                (sshTunnel as IDisposable)?.Dispose();

                throw;
            }

            log.Debug($"{{0}}. Return", nameof(OpenSshTunelByRebex));
        }

        /// <summary>
        /// Disconnects the session before disposing it, then closes and disposes the tunnel. Each
        /// step is skipped when its argument is null.
        /// </summary>
        public static void CloseSshTunel(RebexNetSsh ssh, RebexNetSshTunnel sshTunnel)
        {
            ssh?.Disconnect();
            ssh?.Dispose();
            sshTunnel?.Close();
            (sshTunnel as IDisposable)?.Dispose();
        }

        /// <summary>
        /// For example, host "srv" with port 3307 gives "srv:3307". Tunnels that differ only in
        /// mapped host, mapped port or user therefore share one key.
        /// </summary>
        public static string GetKey(string remoteHost, uint localPort)
        {
            return $"{remoteHost}:{localPort}";
        }

        /// <summary>
        /// Wraps the value in double quotes. Backslashes are doubled only when they come before a
        /// quote or the closing quote, and each embedded quote gets one extra escaping backslash.
        /// Null or empty becomes "".
        /// </summary>
        private static string QuoteArgument(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return "\"\"";
            }

            var builder = new StringBuilder("\"");
            var backslashes = 0;

            foreach (var c in value)
            {
                if (c == '\\')
                {
                    backslashes++;
                    continue;
                }

                if (c == '"')
                {
                    // For example, a\"b: one pending backslash gives 1*2+1 = 3 backslashes before
                    // the quote, producing a\\\"b.
                    builder.Append('\\', backslashes * 2 + 1);
                }
                else
                {
                    builder.Append('\\', backslashes);
                }

                builder.Append(c);
                backslashes = 0;
            }

            // Trailing backslashes are doubled so they don't escape the closing quote: a\ becomes
            // "a\\".
            builder.Append('\\', backslashes * 2);
            builder.Append('"');
            return builder.ToString();
        }

        static Logger Log => LogManager.GetCurrentClassLogger();
    }
}
