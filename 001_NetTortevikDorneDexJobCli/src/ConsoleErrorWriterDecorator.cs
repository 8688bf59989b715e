using System;
using System.IO;
using System.Text;

namespace Net.Tortevik.DorneDex.Job.Cli
{
    /// <summary>
    /// Decorator for <c>TextWriter</c> <c>Console.Error</c> which writes information with <c>Red</c> color.
    /// </summary>
    internal class ConsoleErrorWriterDecorator : TextWriter
    {
        #region Properties / Indexers

        public TextWriter OriginalConsoleStream { get; }

        #endregion

        #region Constructors / Destructors / Overrides methods

        public ConsoleErrorWriterDecorator(TextWriter consoleTextWriter)
        {
            // Null is rejected up front so WriteLine never fails later on a missing writer.
            OriginalConsoleStream = consoleTextWriter ?? throw new ArgumentNullException("consoleTextWriter");
        }

        /// <summary>
        /// Only WriteLine(string) is colored; other Write overloads go to the base TextWriter and
        /// do not reach OriginalConsoleStream.
        /// </summary>
        public override void WriteLine(string value)
        {
            // The current color is saved so the caller's console color comes back even if the
            // write throws.
            ConsoleColor consoleColor = Console.ForegroundColor;

            Console.ForegroundColor = ConsoleColor.Red;

            try
            {
                OriginalConsoleStream.WriteLine(value);
            }
            finally
            {
                Console.ForegroundColor = consoleColor;
            }
        }

        public override Encoding Encoding
        {
            // Reported encoding is the system default, not the wrapped writer's encoding.
            get { return Encoding.Default; }
        }

        #endregion
    }
}
