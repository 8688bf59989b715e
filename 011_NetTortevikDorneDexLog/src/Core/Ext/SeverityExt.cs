/*
 * Maps stored one-byte severity ids, from 1 for Debug up to 4 for Error, to the Severity enum.
 */
namespace Net.Tortevik.DorneDex.Log.Core.Ext
{
    public static class SeverityExt
    {
        public const byte DebugSeverityId = 1;
        public const byte InfoSeverityId = 2;
        public const byte WarningSeverityId = 3;
        public const byte ErrorSeverityId = 4;

        public static Severity GetSeverity(byte severityId)
        {
            switch (severityId)
            {
                case DebugSeverityId:
                    return Severity.Debug;
                case InfoSeverityId:
                    return Severity.Info;
                case WarningSeverityId:
                    return Severity.Warning;
                case ErrorSeverityId:
                    return Severity.Error;
                default:
                    // Unknown ids fall back to Debug, so 0 and 5 both read as Severity.Debug, the
                    // same as id 1.
                    return Severity.Debug;
            }
        }

    }
}
