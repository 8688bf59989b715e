using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Net.Tortevik.DorneDex.Job.Business.CustomException
{
    /// <summary>
    /// A job that breaks its subscription plan: the message, then each violation on a line of its own.
    /// </summary>
    [Serializable]
    public class JobPermissionsException : Exception
    {
        /// <summary>
        /// Nulls and empty entries are dropped from the message but kept in Violations: "Over plan"
        /// with ["a", ""] reads "Over plan", newline, "a".
        /// </summary>
        public JobPermissionsException(string message, IEnumerable<string> violations)
            : base(Compose(message, violations))
        {
            Violations = (violations ?? Enumerable.Empty<string>()).ToArray();
        }

        protected JobPermissionsException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            // A missing or null array comes back as an empty one, so Violations is never null.
            Violations = (string[])info.GetValue(nameof(Violations), typeof(string[])) ?? new string[0];
        }

        public string[] Violations { get; }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            // Written under the same name the serialization constructor reads back.
            info.AddValue(nameof(Violations), Violations);
        }

        private static string Compose(string message, IEnumerable<string> violations)
        {
            var lines = (violations ?? Enumerable.Empty<string>()).Where(v => !string.IsNullOrEmpty(v)).ToArray();
            return lines.Length == 0 ? message : message + Environment.NewLine + string.Join(Environment.NewLine, lines);
        }
    }
}
