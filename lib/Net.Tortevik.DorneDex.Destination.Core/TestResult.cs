using System;
using System.Collections.Generic;

namespace Net.Tortevik.DorneDex.Destination.Core
{
    /// <summary>
    /// Answer of a destination connection test.
    /// </summary>
    public class TestResult
    {
        public TestResult(TestStatus status, string message, Exception exception = null, Dictionary<string, string> data = null)
        {
            Status = status;
            Message = message;
            Exception = exception;
            Data = data ?? new Dictionary<string, string>();
        }

        public TestStatus Status { get; }

        public string Message { get; }

        /// <summary>
        /// Why the test failed; null when it passed.
        /// </summary>
        public Exception Exception { get; }

        /// <summary>
        /// What the test found out (the folder tested as "path").
        /// </summary>
        public Dictionary<string, string> Data { get; }

        public override string ToString()
        {
            return $"Status: \"{Status}\"; Message: \"{Message}\"";
        }
    }
}
