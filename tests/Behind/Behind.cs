// The tests' start of a program behind 039's code-signature check (WcfExtensions.SignatureChecker),
// which no build here passes: in a new AppDomain set up as the program's own (its folder, its
// .config), the test's own call sets the check's cached result, then the program's Main runs.
// For tests only (tests/Service/ServiceConsole.cs starts the service through it); never part of
// the product, its README or its start commands. Use: mono Behind.exe PATH/TO/Program.exe [ARGS...]
using System;
using System.IO;
using System.Reflection;

namespace DorneDex.Tests
{
	public class Behind : MarshalByRefObject
	{
		/// <summary>
		/// Sets the check's cached result in the AppDomain that runs this (a test's own process too);
		/// disposing the answer clears it, so the tests after meet the check as it is.
		/// </summary>
		public static IDisposable PassSignatureCheck(Assembly library)
		{
			var checker = library.GetType("Net.Tortevik.DorneDex.Tools.Wcf.WcfExtensions+SignatureChecker", true);
			var field = checker.GetField("_isSignaturesValid", BindingFlags.NonPublic | BindingFlags.Static);
			field.SetValue(null, (bool?)true);
			return new Cleared(field);
		}

		private sealed class Cleared : IDisposable
		{
			private readonly FieldInfo _field;

			public Cleared(FieldInfo field)
			{
				_field = field;
			}

			public void Dispose()
			{
				_field.SetValue(null, null);
			}
		}

		public void Pass(string libraryPath)
		{
			PassSignatureCheck(Assembly.LoadFrom(libraryPath));
		}

		public static int Main(string[] args)
		{
			var target = Path.GetFullPath(args[0]);
			var dir = Path.GetDirectoryName(target);
			var setup = new AppDomainSetup { ApplicationBase = dir, ConfigurationFile = target + ".config" };
			var domain = AppDomain.CreateDomain("target", null, setup);
			var behind = (Behind)domain.CreateInstanceFromAndUnwrap(typeof(Behind).Assembly.Location, typeof(Behind).FullName);
			behind.Pass(Path.Combine(dir, "DorneDex.Library.dll"));
			var rest = new string[args.Length - 1];
			Array.Copy(args, 1, rest, 0, rest.Length);
			var rc = domain.ExecuteAssembly(target, rest);
			return rc != 0 ? rc : Environment.ExitCode;
		}
	}
}
