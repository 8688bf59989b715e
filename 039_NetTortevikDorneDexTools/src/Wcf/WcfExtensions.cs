using System;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using Net.Tortevik.DorneDex.Tools.Encryption;
using NLog;

namespace Net.Tortevik.DorneDex.Tools.Wcf
{
	using Task = System.Threading.Tasks.Task;
	using Type = System.Type;

	public static class WcfExtensions
	{
		#region Constants

		private const int AttemptsCount_default = 3;
		private const string InteraсtionExceptionTypeName = "Net.Tortevik.Client.Common.Business.InteractionException";
		public const string DorneDexErrorPrefix = "PSB:";

		#endregion

		#region Using

		#region internal

		private static int GetAttemptPause(int attemptNo, Exception exception)
		{
			int baseDelay;
			if (exception is CommunicationException communicationException)
				if (communicationException.InnerException is System.Net.WebException { Response: System.Net.HttpWebResponse { StatusCode: System.Net.HttpStatusCode.InternalServerError or System.Net.HttpStatusCode.ServiceUnavailable } })
					baseDelay = 4000;
				else
					baseDelay = 1000;
			else
				baseDelay = 1000;

			var delay = baseDelay * (int)Math.Pow(2, (uint)(attemptNo - 1));
			var jitter = new Random().Next(0, delay / 2);

			return delay + jitter;
		}

		private static Logger Logger => LogManager.GetCurrentClassLogger();

		private static readonly TimeSpan CloseTimeout = new TimeSpan(0, 2, 30);

		private static class SignatureChecker
		{
			private static string InvalidSignatureErrorMessage => Cryptography.Decrypt("YcXaQq2sCRmYOBG2E0TpOISUXhlQNz5DEno1jxe1JSI2xB8IYrnStSO3aSQds7LPJOF0lZg23+t2KYGwE6+r2vyVzxaw5bt43QPz6zcaiD7xT3QPF1nUih4jjHgVJjWW5p3SXcA59gSmusQjMawkBQL27kKCILf/myC+HwbSQmgTyOlr7j+fIPMbqbOb2/Cx");

			public static void ThrowIfSignaturesInvalid()
			{
				if (!IsSignaturesValid())
					throw new Exception(InvalidSignatureErrorMessage);
			}

			private static bool IsSignaturesValid()
			{
				if (_isSignaturesValid == null)
					lock (_signaturesLock)
						if (_isSignaturesValid == null)
							_isSignaturesValid = CheckSignatures();

				return _isSignaturesValid.Value;
			}

			private static bool CheckSignatures()
			{
				string toName(byte[] bytes)
				{
					return System.Text.Encoding.UTF8.GetString(bytes.Select(i => (byte)(i + 1)).ToArray());
				}

				var mainAssemblyPath = Assembly.GetEntryAssembly().Location;
				var appDirectory = new System.IO.FileInfo(mainAssemblyPath).Directory?.FullName;

				return new[]
					   {
						   GetAssemblyLocation(appDirectory, toName(new byte[] { 83, 113, 108, 92, 97, 107, 46, 68, 108, 110, 107 }), toName(new byte[] { 82, 112, 107, 65, 96, 106, 45, 73, 110, 97, 45, 99, 107, 107 })),
						   GetAssemblyLocation(appDirectory, toName(new byte[] { 83, 113, 108, 92, 97, 107, 46, 84, 100, 111, 108, 105 }), toName(new byte[] { 82, 65, 69, 45, 67, 100, 101, 114, 45, 99, 107, 107 })),
						   GetAssemblyLocation(appDirectory, toName(new byte[] { 83, 113, 108, 92, 97, 107, 46, 90, 110, 105, 103, 103, 100, 107, 80, 120, 115, 102, 111, 120 }), toName(new byte[] { 82, 65, 69, 45, 66, 103, 96, 109, 109, 100, 107, 45, 66, 110, 109, 115, 113, 96, 98, 115, 45, 99, 107, 107 })),
						   GetAssemblyLocation(appDirectory, toName(new byte[] { 83, 113, 108, 92, 97, 107, 46, 90, 110, 105, 103, 115, 100, 119, 115, 46, 100, 108, 108 }), toName(new byte[] { 82, 65, 69, 45, 66, 110, 109, 115, 100, 119, 115, 45, 99, 107, 107 })),
						   mainAssemblyPath
					   }
					   .Where(s => !String.IsNullOrEmpty(s))
					   .All(IsAssemblySignatureValid);
			}

			private static string GetAssemblyLocation(string appDirectory, string assemblyQualifiedName, string assemblyName)
			{
				var type = Type.GetType(assemblyQualifiedName);
				var location = type == null
								   ? System.IO.Path.Combine(appDirectory, assemblyName)
								   : Assembly.GetAssembly(type)
											 ?.Location;

				if (String.IsNullOrEmpty(location) || !System.IO.File.Exists(location))
					return null;

				return location;
			}

			private static bool IsAssemblySignatureValid(string assemblyLocation)
			{
				var isValid = false;

				try
				{
					var assemblySigCollection = new System.Security.Cryptography.X509Certificates.X509Certificate2Collection();
					assemblySigCollection.Import(assemblyLocation);

					// do signatures match?
					var matchKey = Convert.FromBase64String(Cryptography.Decrypt("BiiJ11jRJQ0KUPcZ6wekAXEanvyxbIdqHRnifGdCNKaoZPxqBGjfvjxjPqxv+G3bMDo29IU8QLQGLEpIgqrr84ysPYyNk9yhHGVRVefor2w="));

					for (var i = 0; i < assemblySigCollection.Count && !isValid; i++)
						isValid = matchKey.SequenceEqual(assemblySigCollection[i].PublicKey.EncodedKeyValue.RawData);

					assemblySigCollection.Clear();
				}
				catch
				{
					isValid = false;
				}

				return isValid;
			}

			private static readonly object _signaturesLock = new object();
			private static bool? _isSignaturesValid;
		}


		private static void UsingImplementation<T>(Func<T> createClient, Action<T> action, CancellationToken cancellationToken, bool withAttempts, int attemptsCount, Func<int, Exception, int> getAttemptPause, bool closeClientOnSuccess) where T : ICommunicationObject
		{
			var logger = Logger;

			var attemptNo = 0;
			getAttemptPause ??= GetAttemptPause;
			var successClose = true;
			Exception lastException = null;

			while (true)
			{
				if (attemptNo > 0)
				{
					var pause = getAttemptPause(attemptNo, lastException);
					logger.Debug("{0}. AttemptNo: \"{1}\"; Pause: \"{2}\".", nameof(UsingImplementation), attemptNo, pause);

					var segmentsCount = pause / 100;

					while (segmentsCount > 0)
					{
						Thread.Sleep(100);
						segmentsCount--;
						cancellationToken.ThrowIfCancellationRequested();
					}

					Thread.Sleep(pause % 100);
				}

				cancellationToken.ThrowIfCancellationRequested();

				var client = createClient();

				try
				{
					cancellationToken.ThrowIfCancellationRequested();

					using (cancellationToken.Register(client.Abort))
						action(client);

					successClose = closeClientOnSuccess;

					break;
				}
				catch (CommunicationException e)
				{
					lastException = e;
					if (e is EndpointNotFoundException)
						logger.Warn(e, "{0}. {1}: Endpoint not found.", nameof(UsingImplementation), nameof(CommunicationException));
					else
						logger.Error(e, "{0}. Communication exception.", nameof(UsingImplementation));

					if (e is FaultException<ExceptionDetail> faultException && InteraсtionExceptionTypeName.Equals(faultException.Detail.Type) || e.Message?.StartsWith(DorneDexErrorPrefix, StringComparison.InvariantCultureIgnoreCase) == true)
					{
						logger.Trace("{0}. Caught the interaction exception or system exception. Rethrowing the exception...", nameof(UsingImplementation));
						throw;
					}

					if (withAttempts)
					{
						attemptNo++;

						if (attemptNo > attemptsCount)
						{
							logger.Trace("{0}. Attempts exceeded. Rethrowing the exception...", nameof(UsingImplementation));
							throw;
						}
					}
					else
					{
						logger.Trace("{0}. Rethrowing the exception...", nameof(UsingImplementation));
						throw;
					}
				}
				finally
				{
					if (successClose)
					{
						CloseClient(client);

						if (client is IDisposable clientDispos)
						{
							logger.Trace("{0}. Disposing the channel client...", nameof(UsingImplementation));
							clientDispos.Dispose();
							logger.Trace("{0}. The channel client has been disposed.", nameof(UsingImplementation));
						}
					}
				}
			}

			SignatureChecker.ThrowIfSignaturesInvalid();
		}

		private static void CloseClient(ICommunicationObject client)
		{
			if (client == null)
				return;

			try
			{
				if (client.State == CommunicationState.Faulted)
				{
					client.Abort();
				}
				else if (client.State != CommunicationState.Closed)
				{
					client.Close(CloseTimeout);
				}
			}
			catch (Exception ex)
			{
				var logger = Logger;

				logger.Error(ex, "{0}. Failed to close the channel client. Aborting...", nameof(CloseClient));

				client.Abort();

				logger.Warn("{0}. The channel client has been aborted.", nameof(CloseClient));
			}
		}

		private static void UsingInternal<T>(Func<T> createClient, Action<T> action, CancellationToken cancellationToken, bool withAttempts, int attemptsCount, Func<int, Exception, int> getAttemptPause, bool closeClientOnSuccess) where T : ICommunicationObject
		{
			var logger = Logger;
			logger.Trace("{0}. Begin.", nameof(UsingInternal));

			UsingImplementation(createClient, action, cancellationToken, withAttempts, attemptsCount, getAttemptPause, closeClientOnSuccess);

			logger.Trace("{0}. Return.", nameof(UsingInternal));
		}

		private static void UsingInternal<T>(ChannelFactory<T> channelFactory, Action<T> action, CancellationToken cancellationToken, bool withAttempts, int attemptsCount, Func<int, Exception, int> getAttemptPause, bool closeClientOnSuccess) where T : class
		{
			try
			{
				UsingInternal(() => channelFactory.CreateChannel() as ICommunicationObject, 
							  p => action(p as T),
							  cancellationToken, withAttempts, attemptsCount, getAttemptPause, closeClientOnSuccess);
			}
			catch (TimeoutException e)
			{
				Logger.Error(e, nameof(UsingInternal));
				throw new WcfTimeoutException(channelFactory.Endpoint.Address.Uri, e);
			}
		}

		private static TResult UsingInternal<T, TResult>(Func<T> createClient, Func<T, TResult> func, CancellationToken cancellationToken, bool withAttempts, int attemptsCount, Func<int, Exception, int> getAttemptPause, bool closeClientOnSuccess) where T : ICommunicationObject
		{
			var logger = Logger;
			logger.Trace("{0}. Begin.", nameof(UsingInternal));

			var result = default(TResult);

			UsingImplementation(createClient,
								client => result = func(client),
								cancellationToken, withAttempts, attemptsCount, getAttemptPause, closeClientOnSuccess);

			logger.Trace("{0}. Return: \"{1}\".", nameof(UsingInternal), result);
			return result;
		}

		private static TResult UsingInternal<T, TResult>(ChannelFactory<T> channelFactory, Func<T, TResult> func, CancellationToken cancellationToken, bool withAttempts, int attemptsCount, Func<int, Exception, int> getAttemptPause, bool closeClientOnSuccess) where T : class
		{
			try
			{
				return UsingInternal(() => channelFactory.CreateChannel() as ICommunicationObject,
									 p => func(p as T),
									 cancellationToken, withAttempts, attemptsCount, getAttemptPause, closeClientOnSuccess);
			}
			catch (TimeoutException e)
			{
				Logger.Error(e, nameof(UsingInternal));
				throw new WcfTimeoutException(channelFactory.Endpoint.Address.Uri, e);
			}
		}

		#endregion

		#region UsingA

		/// <summary>
		/// Calls the WCF method.
		/// </summary>
		/// <typeparam name="T">The type of the WCF client.</typeparam>
		/// <param name="createClient">The create client function.</param>
		/// <param name="action">The action.</param>
		/// <param name="withAttempts">if set to <c>true</c> [with attempts].</param>
		/// <param name="attemptsCount">The attempts count.</param>
		public static void UsingA<T>(Func<T> createClient, Action<T> action, bool withAttempts = true, int attemptsCount = AttemptsCount_default) where T : ICommunicationObject
		{
			UsingInternal(createClient, action, CancellationToken.None, withAttempts, attemptsCount, null, true);
		}

		/// <summary>
		/// Calls the WCF method, waiting <paramref name="attemptPause"/> milliseconds between attempts.
		/// </summary>
		public static void UsingA<T>(Func<T> createClient, Action<T> action, bool withAttempts, int attemptsCount, int attemptPause) where T : ICommunicationObject
		{
			UsingInternal(createClient, action, CancellationToken.None, withAttempts, attemptsCount, (attemptNo, exception) => attemptPause, true);
		}

		/// <summary>
		/// Calls the WCF method.
		/// </summary>
		/// <typeparam name="T">The type of the WCF client.</typeparam>
		/// <param name="createClient">The create client function.</param>
		/// <param name="action">The action.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <param name="withAttempts">if set to <c>true</c> [with attempts].</param>
		/// <param name="attemptsCount">The attempts count.</param>
		public static void UsingA<T>(Func<T> createClient, Action<T> action, CancellationToken cancellationToken, bool withAttempts = true, int attemptsCount = AttemptsCount_default) where T : ICommunicationObject
		{
			UsingInternal(createClient, action, cancellationToken, withAttempts, attemptsCount, null, true);
		}

		/// <summary>
		/// Calls the WCF method asynchronously.
		/// </summary>
		/// <typeparam name="T">The type of the WCF client.</typeparam>
		/// <param name="createClient">The create client function.</param>
		/// <param name="action">The action.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		public static Task UsingAsync<T>(Func<T> createClient, Action<T> action, CancellationToken cancellationToken) where T : ICommunicationObject
		{
			return Task.Run(() => { UsingA(createClient, action, cancellationToken); });
		}

		/// <summary>
		/// Calls the WCF method.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="channelFactory">The channel factory.</param>
		/// <param name="action">The action.</param>
		/// <param name="withAttempts">if set to <c>true</c> [with attempts].</param>
		/// <param name="attemptsCount">The attempts count.</param>
		public static void UsingA<T>(this ChannelFactory<T> channelFactory, Action<T> action, bool withAttempts = true, int attemptsCount = AttemptsCount_default) where T : class
		{
			UsingInternal(channelFactory, action, CancellationToken.None, withAttempts, attemptsCount, null, true);
		}

		/// <summary>
		/// Calls the WCF method, waiting <paramref name="attemptPause"/> milliseconds between attempts.
		/// </summary>
		public static void UsingA<T>(this ChannelFactory<T> channelFactory, Action<T> action, bool withAttempts, int attemptsCount, int attemptPause) where T : class
		{
			UsingInternal(channelFactory, action, CancellationToken.None, withAttempts, attemptsCount, (attemptNo, exception) => attemptPause, true);
		}

		/// <summary>
		/// Calls the WCF method.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="channelFactory">The channel factory.</param>
		/// <param name="action">The action.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <param name="withAttempts">if set to <c>true</c> [with attempts].</param>
		/// <param name="attemptsCount">The attempts count.</param>
		public static void UsingA<T>(this ChannelFactory<T> channelFactory, Action<T> action, CancellationToken cancellationToken, bool withAttempts = true, int attemptsCount = AttemptsCount_default) where T : class
		{
			UsingInternal(channelFactory, action, cancellationToken, withAttempts, attemptsCount, null, true);
		}

		/// <summary>
		/// Calls the WCF method asynchronously.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="channelFactory">The channel factory.</param>
		/// <param name="action">The action.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		public static Task UsingAsync<T>(this ChannelFactory<T> channelFactory, Action<T> action, CancellationToken cancellationToken) where T : class
		{
			return Task.Run(() => { UsingA(channelFactory, action, cancellationToken); });
		}

		/// <summary>
		/// Calls the WCF method.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="channelFactory">The channel factory.</param>
		/// <param name="action">The action.</param>
		/// <param name="withAttempts">if set to <c>true</c> [with attempts].</param>
		/// <param name="attemptsCount">The attempts count.</param>
		/// <param name="attemptPause">The attempt pause.</param>
		public static void Invoke<T>(this ChannelFactory<T> channelFactory, Action<T> action, bool withAttempts = true, int attemptsCount = AttemptsCount_default, Func<int, Exception, int> attemptPause = null) where T : class
		{
			UsingInternal(channelFactory, action, CancellationToken.None, withAttempts, attemptsCount, attemptPause, false);
		}

		#endregion

		#region UsingF

		/// <summary>
		/// Calls the WCF method.
		/// </summary>
		/// <typeparam name="T">The type of the WCF client.</typeparam>
		/// <typeparam name="TResult">The type of the result.</typeparam>
		/// <param name="createClient">The create client function.</param>
		/// <param name="func">The function to call.</param>
		/// <param name="withAttempts">if set to <c>true</c> [with attempts].</param>
		/// <param name="attemptsCount">The attempts count.</param>
		/// <returns>The result of the specified function.</returns>
		public static TResult UsingF<T, TResult>(Func<T> createClient, Func<T, TResult> func, bool withAttempts = true, int attemptsCount = AttemptsCount_default) where T : ICommunicationObject
		{
			return UsingInternal(createClient, func, CancellationToken.None, withAttempts, attemptsCount, null, true);
		}

		/// <summary>
		/// Calls the WCF method.
		/// </summary>
		/// <typeparam name="T">The type of the WCF client.</typeparam>
		/// <typeparam name="TResult">The type of the result.</typeparam>
		/// <param name="createClient">The create client function.</param>
		/// <param name="func">The function to call.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <param name="withAttempts">if set to <c>true</c> [with attempts].</param>
		/// <param name="attemptsCount">The attempts count.</param>
		/// <returns>The result of the specified function.</returns>
		public static TResult UsingF<T, TResult>(Func<T> createClient, Func<T, TResult> func, CancellationToken cancellationToken, bool withAttempts = true, int attemptsCount = AttemptsCount_default) where T : ICommunicationObject
		{
			return UsingInternal(createClient, func, cancellationToken, withAttempts, attemptsCount, null, true);
		}

		/// <summary>
		/// Calls the WCF method asynchronously.
		/// </summary>
		/// <typeparam name="T">The type of the WCF client.</typeparam>
		/// <typeparam name="TResult">The type of the result.</typeparam>
		/// <param name="createClient">The create client function.</param>
		/// <param name="func">The function to call.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		public static Task<TResult> UsingAsync<T, TResult>(Func<T> createClient, Func<T, TResult> func, CancellationToken cancellationToken) where T : ICommunicationObject
		{
			return Task.Run(() => { return UsingF(createClient, func, cancellationToken); });
		}

		/// <summary>
		/// Calls the WCF method.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <typeparam name="TResult">The type of the result.</typeparam>
		/// <param name="channelFactory">The channel factory.</param>
		/// <param name="func">The function to call.</param>
		/// <param name="withAttempts">if set to <c>true</c> [with attempts].</param>
		/// <param name="attemptsCount">The attempts count.</param>
		/// <returns>The result of the specified function.</returns>
		public static TResult UsingF<T, TResult>(this ChannelFactory<T> channelFactory, Func<T, TResult> func, bool withAttempts = true, int attemptsCount = AttemptsCount_default) where T : class
		{
			return UsingInternal(channelFactory, func, CancellationToken.None, withAttempts, attemptsCount, null, true);
		}

		/// <summary>
		/// Calls the WCF method, waiting <paramref name="attemptPause"/> milliseconds between attempts.
		/// </summary>
		public static TResult UsingF<T, TResult>(this ChannelFactory<T> channelFactory, Func<T, TResult> func, bool withAttempts, int attemptsCount, int attemptPause) where T : class
		{
			return UsingInternal(channelFactory, func, CancellationToken.None, withAttempts, attemptsCount, (attemptNo, exception) => attemptPause, true);
		}

		/// <summary>
		/// Calls the WCF method.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <typeparam name="TResult">The type of the result.</typeparam>
		/// <param name="channelFactory">The channel factory.</param>
		/// <param name="func">The function to call.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		/// <param name="withAttempts">if set to <c>true</c> [with attempts].</param>
		/// <param name="attemptsCount">The attempts count.</param>
		/// <returns>The result of the specified function.</returns>
		public static TResult UsingF<T, TResult>(this ChannelFactory<T> channelFactory, Func<T, TResult> func, CancellationToken cancellationToken, bool withAttempts = true, int attemptsCount = AttemptsCount_default) where T : class
		{
			return UsingInternal(channelFactory, func, cancellationToken, withAttempts, attemptsCount, null, true);
		}

		/// <summary>
		/// Calls the WCF method asynchronously.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <typeparam name="TResult">The type of the result.</typeparam>
		/// <param name="channelFactory">The channel factory.</param>
		/// <param name="func">The function to call.</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		public static Task<TResult> UsingAsync<T, TResult>(this ChannelFactory<T> channelFactory, Func<T, TResult> func, CancellationToken cancellationToken) where T : class
		{
			return Task.Run(() => { return UsingF(channelFactory, func, cancellationToken); });
		}

		#endregion

		#endregion
	}
}
