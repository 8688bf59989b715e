using System;
using System.Collections.Generic;
using System.Diagnostics;
using Net.Tortevik.DorneDex.Destination.Amazon.S3.Impl;
using Net.Tortevik.DorneDex.Destination.Amazon.S3.Impl.S3Compatible;
using Net.Tortevik.DorneDex.Destination.Core;
using Net.Tortevik.PRINORA.Defs.Destination.S3Compatible;
using S3AddressingMode = Net.Tortevik.DorneDex.Destination.Amazon.S3.Impl.S3Compatible.S3AddressingMode;
using Xunit;

namespace Tests.Destinations
{
	/// <summary>
	/// moto's S3 API on loopback, twice: one server open to any key (moto checks no signature of
	/// a listing with a delimiter), one checking signatures, whose first four requests (unsigned)
	/// make a user with an access key allowed everything; each has the bucket "backups".
	/// </summary>
	public sealed class MotoServer : IDisposable
	{
		private readonly LoopbackServer _open;
		private readonly LoopbackServer _checked;

		public MotoServer()
		{
			// Without moto_server on the path nothing starts, and both endpoints and the access
			// key stay null.
			if (LoopbackServer.Find("moto_server") == null)
				return;
			_open = new LoopbackServer("moto_server", port => $"-H 127.0.0.1 -p {port}");
			OpenEndPoint = $"http://127.0.0.1:{_open.Port}";
			// The open server takes any key, so the bucket is made with the same dummy credentials
			// the tests use.
			Python("boto3.client('s3',endpoint_url='" + OpenEndPoint + "',region_name='us-east-1',aws_access_key_id='x',aws_secret_access_key='x').create_bucket(Bucket='backups')");

			// Four unsigned requests cover exactly the setup script below: create_user,
			// create_access_key, put_user_policy and create_bucket. Adding a request there means
			// raising this count, or the extra request needs a signature.
			_checked = new LoopbackServer("moto_server", port => $"-H 127.0.0.1 -p {port}",
				new Dictionary<string, string> { { "INITIAL_NO_AUTH_ACTION_COUNT", "4" } });
			CheckedEndPoint = $"http://127.0.0.1:{_checked.Port}";
			var keys = Python("import json;c=dict(endpoint_url='" + CheckedEndPoint + "',region_name='us-east-1',aws_access_key_id='x',aws_secret_access_key='x');" +
				"i=boto3.client('iam',**c);i.create_user(UserName='dorne');k=i.create_access_key(UserName='dorne')['AccessKey'];" +
				"i.put_user_policy(UserName='dorne',PolicyName='all',PolicyDocument=json.dumps({'Version':'2012-10-17','Statement':[{'Effect':'Allow','Action':'*','Resource':'*'}]}));" +
				"boto3.client('s3',**c).create_bucket(Bucket='backups');print(k['AccessKeyId'])");
			// print adds a newline after the key id, which would otherwise become part of the key.
			AccessKey = keys.Trim();
		}

		private static string Python(string code)
		{
			// The code goes inside double quotes on the command line, so the snippets passed in
			// use only single quotes.
			var setup = Process.Start(new ProcessStartInfo("python3", "-c \"import boto3;" + code + "\"")
			{ UseShellExecute = false, RedirectStandardOutput = true });
			// Standard output is read to the end before waiting, so a full pipe cannot hold the
			// process up.
			var output = setup.StandardOutput.ReadToEnd();
			setup.WaitForExit();
			return output;
		}

		public string OpenEndPoint { get; }
		public string CheckedEndPoint { get; }
		/// <summary>The access key of the checking server's user.</summary>
		public string AccessKey { get; }

		public void Dispose()
		{
			_open?.Dispose();
			_checked?.Dispose();
		}
	}

	public sealed class S3DestinationTests : IClassFixture<MotoServer>
	{
		private const string Install = "pip install 'moto[server]'";
		private readonly MotoServer _moto;

		public S3DestinationTests(MotoServer moto)
		{
			_moto = moto;
		}

		/// <summary>An S3-compatible destination (type 12) with a custom endpoint, as the apps save it.</summary>
		private IDestination Create(string endPoint, string accessKey, string secretKey, string path)
		{
			// Path-style addressing keeps the bucket in the URL path, which a loopback IP endpoint
			// needs.
			var destination = DestinationRoundTrip.Create(12,
				new S3CompatibleConfiguration
				{
					PresetType = S3PresetType.Custom,
					EndPoint = endPoint,
					BucketName = "backups",
					AddressingMode = S3AddressingMode.PathStyle,
					AuthenticationRegion = "us-east-1",
				},
				new S3AccessInfo(accessKey, secretKey));
			destination.JobDestinationInfo = new S3CompatibleJobDestinationInfo { Path = path };
			return destination;
		}

		[ServerFact("moto_server", Install)]
		public void S3Compatible_StoresListsReadsAndDeletesABackup()
		{
			using (var destination = Create(_moto.OpenEndPoint, "key", "secret", "server1/daily"))
			{
				DestinationRoundTrip.Run(destination);
			}
		}

		/// <summary>An Amazon S3 destination (type 3) goes where the SDK's own AWS_ENDPOINT_URL_S3 points.</summary>
		[ServerFact("moto_server", Install)]
		public void AmazonS3_StoresInTheEndpointTheSdkVariableNames()
		{
			// The variable is process-wide, so finally clears it and later tests do not reach moto
			// by accident.
			Environment.SetEnvironmentVariable("AWS_ENDPOINT_URL_S3", _moto.OpenEndPoint);
			try
			{
				var destination = DestinationRoundTrip.Create(3, new S3Configuration { BucketName = "amazon-backups", StorageClass = "Standard" }, new S3AccessInfo("key", "secret"));
				destination.JobDestinationInfo = new S3JobDestinationInfo { Path = "server1" };
				using (destination)
				{
					DestinationRoundTrip.Run(destination);
				}
			}
			finally
			{
				Environment.SetEnvironmentVariable("AWS_ENDPOINT_URL_S3", null);
			}
		}

		/// <summary>A one-byte backup is one range, 0-0, whose only byte is read back.</summary>
		[ServerFact("moto_server", Install)]
		public void S3Compatible_ReadsBackAOneByteBackup()
		{
			using (var destination = Create(_moto.OpenEndPoint, "key", "secret", "server1/one"))
			{
				Assert.Equal(new byte[] { 1 }, DestinationRoundTrip.StoreAndReadBack(destination, new byte[] { 1 }));
			}
		}

		[ServerFact("moto_server", Install)]
		public void TestConnection_FailsForAWrongSecretKey()
		{
			// The access key exists on the checking server, so the refusal can only come from the
			// signature the wrong secret produces.
			using (var destination = Create(_moto.CheckedEndPoint, _moto.AccessKey, "wrong", string.Empty))
			{
				TestResult result = DestinationRoundTrip.Test(destination);

				Assert.Equal(TestStatus.Failed, result.Status);
				Assert.Contains("signature", result.Message, StringComparison.OrdinalIgnoreCase);
			}
		}
	}
}
