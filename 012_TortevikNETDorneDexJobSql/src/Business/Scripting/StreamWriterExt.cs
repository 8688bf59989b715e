/*
 * Adds a StreamWriter extension that writes each string of a sequence as its own line, in
 * enumeration order.
 */
using System.Collections.Generic;
using System.IO;

namespace Tortevik.NET.DorneDex.Job.Sql.Business.Scripting
{
    internal static class StreamWriterExt
    {
        public static void WriteLines(this StreamWriter writer, IEnumerable<string> items)
        {
            foreach (var item in items)
                writer.WriteLine(item);
        }
    }
}
