using System;
using Net.Tortevik.DorneDex.Context.Context.Data;

namespace Net.Tortevik.DorneDex.Context.Context.Ext
{
	/// <summary>
	/// A short-lived scope over the context database of a context handler (see JobHelper.UseContext).
	/// </summary>
	public sealed class JobContext : IDisposable
	{
		public JobContext(ContextHandler contextHandler)
		{
			Handler = new ContextDatabaseHandler(contextHandler);
		}

		public ContextDatabaseHandler Handler { get; }

		public void Dispose()
		{
			Handler.Dispose();
		}
	}
}
