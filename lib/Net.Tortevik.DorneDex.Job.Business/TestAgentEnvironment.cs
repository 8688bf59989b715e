using System;
using System.IO;

namespace Net.Tortevik.DorneDex.Job.Business
{
	/// <summary>
	/// Checks of this machine that the agent's jobs rest on.
	/// </summary>
	public static class TestAgentEnvironment
	{
		/// <summary>
		/// The working folder is usable when it can be made (if missing), and a file in it can be
		/// written, read back and deleted. Throws the error of the step that fails.
		/// </summary>
		public static void TestWorkingDir(string path)
		{
			Directory.CreateDirectory(path);
			var probe = Path.Combine(path, "~test-" + Guid.NewGuid().ToString("N") + ".tmp");
			const string text = "DorneDex working folder test";
			try
			{
				File.WriteAllText(probe, text);
				if (File.ReadAllText(probe) != text)
					throw new IOException("The test file reads back different: \"" + probe + "\".");
			}
			finally
			{
				if (File.Exists(probe))
					File.Delete(probe);
			}
		}
	}
}
