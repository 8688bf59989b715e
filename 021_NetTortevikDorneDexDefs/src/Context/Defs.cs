/*
 * Static holder for one compile-time integer constant named Version.
 */
using System;

namespace Net.Tortevik.DorneDex.Defs.Context
{
	public static class Defs
	{
		public const int Version = 1;
	}
}
