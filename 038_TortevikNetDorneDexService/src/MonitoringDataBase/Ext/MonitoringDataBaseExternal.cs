/*
 * Turns stored credential strings and per-file database size rows into the objects the monitoring
 * code reports. Extract deserializes two optional strings from a LocalSqlJobCredentialsInfo and
 * leaves null or default when a string is empty. The SqlDataReader overload reads the current row
 * into one InfoOfFileDb and rejects file types other than 0 and 1. The list overload then merges
 * rows that share a database name into one DataBaseInfo, with data-file and log-file sizes summed
 * separately.
 */
using Net.Tortevik.DorneDex.Job.Business.Interface;
using Net.Tortevik.DorneDex.Log.ClientContent;
using Net.Tortevik.DorneDex.Log.ClientContent.Credentials;
using Net.Tortevik.DorneDex.Log.MonitoringDataBase;
using Net.Tortevik.DorneDex.Job.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using DorneDex.Destination.Provider.Data;

namespace Tortevik.Net.DorneDex.Service.MonitoringDataBase.Ext
{
    public static class MonitoringDataBaseExternal
    {
        /// <summary>
        /// Thrown by the row reader when FileType is neither 0 (data file) nor 1 (log file);
        /// FileType keeps the rejected value.
        /// </summary>
        public class UnknowFileTypeException : Exception
        {
            public int FileType { get; }
            public UnknowFileTypeException(int fileType) => FileType = fileType;
        }

        /// <summary>
        /// One serializer serves both loads and is disposed afterwards. A null or empty
        /// JobCredentials string yields null, and a null or empty SqlConnection string yields
        /// default(TDatabaseConnectionInfo), which is null when the type is a class, so both out
        /// values are assigned on every path.
        /// </summary>
        public static void Extract<TDatabaseConnectionInfo>(this LocalSqlJobCredentialsInfo jobCredentialsInfo, out JobCredentials jobCredentials, out TDatabaseConnectionInfo sqlConnection) where TDatabaseConnectionInfo : IDatabaseConnectionInfo
        {
            using (var serializer = new XDataSerializer(true))
            {
                jobCredentials = string.IsNullOrEmpty(jobCredentialsInfo.JobCredentials) ? null : serializer.Load<JobCredentials>(jobCredentialsInfo.JobCredentials);
                sqlConnection = string.IsNullOrEmpty(jobCredentialsInfo.SqlConnection) ? default(TDatabaseConnectionInfo) : serializer.Load<TDatabaseConnectionInfo>(jobCredentialsInfo.SqlConnection);
            }
        }

        /// <summary>
        /// Reads only the reader's current row, so the caller must already have called Read.
        /// Columns are located by name on every call, and a missing column makes GetOrdinal throw.
        /// </summary>
        public static InfoOfFileDb ToDataBaseInf(this SqlDataReader reader)
        {
            int ResultSizeOrdinal = reader.GetOrdinal(nameof(InfoOfFileDb.TotalSize));
            int UsedSizeOrdinal = reader.GetOrdinal(nameof(InfoOfFileDb.UsedSize));
            int DbNameOrdinal = reader.GetOrdinal("dbName");
            int IndexFragmentationOrdinal = reader.GetOrdinal(nameof(InfoOfFileDb.IndexFragmentation));
            int TotalSizeErrorMessageOrdinal = reader.GetOrdinal(nameof(InfoOfFileDb.TotalSizeErrorMessage));
            int UsedSizeErrorMessageOrdinal = reader.GetOrdinal("UsedSizeErrorMessage");
            int IndexFragmentationErrorMessageOrdinal = reader.GetOrdinal(nameof(InfoOfFileDb.IndexFragmentationErrorMessage));
            int ErrorMessageOrdinal = reader.GetOrdinal(nameof(InfoOfFileDb.ErrorMessage));
            int FileTypeOrdinal = reader.GetOrdinal("FileType");
            // GetInt16 requires a smallint column, and a NULL here throws before the range check.
            int fileType = reader.GetInt16(FileTypeOrdinal);
            if (fileType < 0 || fileType > 1) { throw new UnknowFileTypeException(fileType); }
            // Only IndexFragmentation tolerates NULL and becomes 0; a NULL in any other size or
            // message column throws.
            return new InfoOfFileDb
            {
                TotalSize = reader.GetDecimal(ResultSizeOrdinal),
                UsedSize = reader.GetDecimal(UsedSizeOrdinal),
                DbName = reader.GetString(DbNameOrdinal),
                IndexFragmentation = reader.IsDBNull(IndexFragmentationOrdinal) ? 0 : reader.GetDecimal(IndexFragmentationOrdinal),
                TotalSizeErrorMessage = reader.GetString(TotalSizeErrorMessageOrdinal),
                UsedSizeErrorMesssage = reader.GetString(UsedSizeErrorMessageOrdinal),
                IndexFragmentationErrorMessage = reader.GetString(IndexFragmentationErrorMessageOrdinal),
                ErrorMessage = reader.GetString(ErrorMessageOrdinal),
                IsLog = fileType == 1
            };
        }
        /// <summary>
        /// Each distinct DbName becomes one DataBaseInfo whose ErrorMessage comes from the first
        /// row seen for that name. An empty list gives an empty result, and a null DbName makes the
        /// dictionary throw.
        /// </summary>
        public static List<DataBaseInfo> ToDataBaseInf(this List<InfoOfFileDb> dataBasesInfoOfFile)
        {
            Dictionary<string, DataBaseInfo> dataBaseInfos = new Dictionary<string, DataBaseInfo>();
            foreach (InfoOfFileDb infoOfFileDb in dataBasesInfoOfFile)
            {
                if (!dataBaseInfos.ContainsKey(infoOfFileDb.DbName))
                {
                    dataBaseInfos.Add(infoOfFileDb.DbName, new DataBaseInfo
                    {
                        Name = infoOfFileDb.DbName,
                        ErrorMessage = infoOfFileDb.ErrorMessage,
                        DataFileInfo = null,
                        LogFileInfo = null
                    });
                }
                if (infoOfFileDb.IsLog)
                {
                    if (dataBaseInfos[infoOfFileDb.DbName].LogFileInfo != null)
                    {
                        // Example: log files of 100 and 50 total with 40 and 10 used give 150
                        // total and 50 used. Each extra file appends a space and its two size
                        // messages to ErrorMessage.
                        dataBaseInfos[infoOfFileDb.DbName].LogFileInfo.TotalSize += infoOfFileDb.TotalSize;
                        dataBaseInfos[infoOfFileDb.DbName].LogFileInfo.UsedSize += infoOfFileDb.UsedSize;
                        dataBaseInfos[infoOfFileDb.DbName].LogFileInfo.ErrorMessage += " "
                            + infoOfFileDb.TotalSizeErrorMessage + " " + infoOfFileDb.UsedSizeErrorMesssage;
                    }
                    else
                    {
                        // The first log row for a database creates its FileInfo, so a database
                        // with no log rows keeps LogFileInfo null.
                        dataBaseInfos[infoOfFileDb.DbName].LogFileInfo = new FileInfo
                        {
                            TotalSize = infoOfFileDb.TotalSize,
                            UsedSize = infoOfFileDb.UsedSize,
                            ErrorMessage = infoOfFileDb.TotalSizeErrorMessage + " " + infoOfFileDb.UsedSizeErrorMesssage
                        };
                    }
                }
                else
                {
                    //More than one file

                    if (dataBaseInfos[infoOfFileDb.DbName].DataFileInfo != null)
                    {
                        dataBaseInfos[infoOfFileDb.DbName].DataFileInfo.TotalSize += infoOfFileDb.TotalSize;
                        dataBaseInfos[infoOfFileDb.DbName].DataFileInfo.UsedSize += infoOfFileDb.UsedSize;
                        dataBaseInfos[infoOfFileDb.DbName].DataFileInfo.ErrorMessage += " "
                            + infoOfFileDb.TotalSizeErrorMessage + " " + infoOfFileDb.UsedSizeErrorMesssage;
                    }
                    else
                    {
                        dataBaseInfos[infoOfFileDb.DbName].DataFileInfo = new FileInfo
                        {
                            UsedSize = infoOfFileDb.UsedSize,
                            TotalSize = infoOfFileDb.TotalSize,
                            ErrorMessage = infoOfFileDb.TotalSizeErrorMessage + " " + infoOfFileDb.UsedSizeErrorMesssage
                        };
                        // Index fragmentation and its message come only from the first data-file
                        // row of a database; later data rows add sizes but leave these unchanged.
                        dataBaseInfos[infoOfFileDb.DbName].IndexFragmentation = infoOfFileDb.IndexFragmentation;
                        dataBaseInfos[infoOfFileDb.DbName].IndexFragmentationErrorMessage = infoOfFileDb.IndexFragmentationErrorMessage;
                    }
                }
            }
            return new List<DataBaseInfo>(dataBaseInfos.Values);
        }
        public struct InfoOfFileDb
        {
            public string DbName;
            public decimal TotalSize;
            public decimal UsedSize;
            public decimal IndexFragmentation;
            public string TotalSizeErrorMessage;
            public string UsedSizeErrorMesssage;
            public string IndexFragmentationErrorMessage;
            public string ErrorMessage;
            public bool IsLog;
        }
    }
}
