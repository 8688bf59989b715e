/*
 * Computes the suffix appended to output file names from the job's output format and a timestamp.
 */
using System;
using System.Globalization;
using Net.Tortevik.DorneDex.Job.Business.Common.Job;
using Net.Tortevik.DorneDex.Job.Business.Interface;

namespace Net.Tortevik.DorneDex.Job.Core.Ext
{
	public static class OutputFileFormatExt
	{
		public static OutputFileFormat GetOutputFileFormat( this IJobInfo jobInfo )
		{
			// Only compressed output honors the configured format; without compression the suffix
			// is always date and time.
			return jobInfo.CompressionInfo.IsCompressionEnabled ? jobInfo.OutputFileNameFormat : OutputFileFormat.DateAndTime;
		}

		public static string GetFileSuffix( this OutputFileFormat outputFileFormat, DateTime dateTime )
		{
			switch( outputFileFormat )
			{
				case OutputFileFormat.DateAndTime:
					return dateTime.ToString( "yyyyMMddHHmm", CultureInfo.InvariantCulture );

				case OutputFileFormat.Date:
					// Formats with the current culture, unlike the other cases, which use the
					// invariant culture.
					return dateTime.ToString( "yyyyMMdd" );

				case OutputFileFormat.DayOfMonth:
					return dateTime.Day.ToString( CultureInfo.InvariantCulture );

				case OutputFileFormat.DayOfWeek:
					// DayOfWeek counts Sunday as 0, so Sunday gives "1" and Saturday "7".
					return ( ( (int)dateTime.DayOfWeek ) + 1 ).ToString( CultureInfo.InvariantCulture );

				default:
					return string.Empty;
			}
		}

		public static string GetFileSuffix( this IJobInfo jobInfo, DateTime dateTime )
		{
			var outputFileFormat = jobInfo.GetOutputFileFormat();

			return outputFileFormat.GetFileSuffix( dateTime );
		}
	}
}
