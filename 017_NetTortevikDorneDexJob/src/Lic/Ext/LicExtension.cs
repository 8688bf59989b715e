/*
 * Turns a one-letter backup type code into the license backup type, accepting either upper or
 * lower case.
 */
using System;
using Net.Tortevik.PRINORA.Defs.Lic;

namespace Net.Tortevik.DorneDex.Job.Lic.Ext
    {
    public static class LicExtension
        {
        public static ObjectBackupType ToLic(this Char backupType)
            {
            switch (backupType)
                {
                case 'F':
                case 'f':
                    return ObjectBackupType.Full;
                case 'D':
                case 'd':
                    return ObjectBackupType.Differentional;
                case 'L':
                case 'l':
                    return ObjectBackupType.TLog;
                case 'I':
                case 'i':
                    return ObjectBackupType.Incremental;
                // A null character means no type was given and maps to Unknown rather than
                // failing.
                case '\0':
                    return ObjectBackupType.Unknown;
                // Any other character, for example 'X', throws, so callers never get a silent
                // default.
                default:
                    throw new ArgumentOutOfRangeException("backupType", backupType,
                                                          "Can't convert char value to object backup type. Class: \""+typeof(LicExtension).FullName+"\".");
                }
            }
        }
    }
