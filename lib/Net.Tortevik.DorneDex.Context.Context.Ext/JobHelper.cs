using System;
using Net.Tortevik.DorneDex.Context.Context.Data;

namespace Net.Tortevik.DorneDex.Context.Context.Ext
{
	public static partial class JobHelper
	{
		/// <summary>
		/// Runs the function with a context database scope of its own, disposed when it returns.
		/// </summary>
		public static T UseContext<T>(ContextHandler contextHandler, Func<JobContext, T> func)
		{
			using (var context = new JobContext(contextHandler))
			{
				return func(context);
			}
		}
	}
}
