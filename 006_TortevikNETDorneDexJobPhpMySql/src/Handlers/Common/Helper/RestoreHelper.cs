using NLog;
using Net.Tortevik.DorneDex.Job.Business.Common.Archive;
using Net.Tortevik.DorneDex.Job.Compression;
using CompressionInfo = Net.Tortevik.DorneDex.Job.Business.Common.Job.CompressionInfo;
using Net.Tortevik.DorneDex.Provider.Context;
using Net.Tortevik.DorneDex.Tools;
using Net.Tortevik.DorneDex.Tools.OS;
using Tortevik.NET.DorneDex.Job.Sql.Impl;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace Tortevik.NET.DorneDex.Job.PhpMySql.Handlers.Common.Helper
{
    public static class RestoreHelper
    {
        /// <summary>
        /// Appended to the source name without its extension, so a temporary "dumpX.sql" is
        /// archived as "dumpX.sql.zip".
        /// </summary>
        private const string RestoreCompressZipPostfix = ".sql.zip";

        private static Logger Log => LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Refresh comes first so that Exists reflects the disk now rather than state cached by
        /// this FileInfo; a file that is already gone is left alone.
        /// </summary>
        internal static void DeleteIfExists(this FileInfo fileInfo)
        {
            fileInfo.Refresh();

            if (fileInfo.Exists)
            {
                fileInfo.Delete();
            }
        }

        /// <summary>
        /// Throws FileNotFoundException when restoreFileName does not exist. On success the file at
        /// restoreFileName holds the rewritten script, zipped when zip is true even though the path
        /// is unchanged. The out flags tell whether any CREATE DATABASE/SCHEMA or matched DROP
        /// DATABASE statement was found. Failures are logged and rethrown after cleanup of the
        /// temporary file, which happens while the original still exists.
        /// </summary>
        public static FileInfo PrepareRestore(string dbName, MySqlCloudEnum mySqlCloud, bool? sqlLogBin, string restoreFileName, out bool createDatabaseExists, out bool dropDatabaseExists, bool zip, CancellationToken cancellationToken)
        {
            Log.Debug("{0}. Begin. RestoreFileName: \"{1}\"; DbName: \"{2}\"; SqlLogBin: \"{3}\".", nameof(PrepareRestore), restoreFileName, dbName, sqlLogBin);
            createDatabaseExists = false;

            FileInfo restoreFileInfo = new FileInfo(restoreFileName);

            if (restoreFileInfo.Exists)
            {
                Log.Debug("{0}. File \"{1}\" exist.", nameof(PrepareRestore), restoreFileName);

                // For "C:\data\dump.sql" this gives "dump", then the 32 hex digits of a new GUID
                // in "n" format, then ".sql"; the GUID makes the name distinct per call.
                string fileNameDbGuidId = Path.ChangeExtension(
                    string.Format("{0}{1:n}", Path.GetFileNameWithoutExtension(restoreFileInfo.FullName), Guid.NewGuid()),
                    ".sql");

                FileInfo tempFileInfo = new FileInfo(Path.Combine(restoreFileInfo.DirectoryName, fileNameDbGuidId));
                DeleteIfExists(tempFileInfo);
                bool restoreFileDeleted = false;

                try
                {
                    ProcessReplacementsFile(restoreFileInfo, tempFileInfo, dbName, mySqlCloud, sqlLogBin, out createDatabaseExists, out dropDatabaseExists, cancellationToken);
                    // tempFileInfo was created and refreshed before the file was written, so
                    // without this Refresh its cached Exists would still be false at the zip check
                    // below.
                    tempFileInfo.Refresh();

                    if (Log.IsTraceEnabled)
                    {
                        Log.Trace("{0}. Free space of disks: \"{1}\".", nameof(PrepareRestore), string.Join(",", OsUtils.GetDiskSpace().Select(tuple => tuple.name + "." + tuple.availableFreeSpace)));
                    }

                    if (zip)
                    {
                        if (tempFileInfo.Exists)
                        {
                            // From here tempFileInfo points to the .sql.zip archive; the unzipped
                            // temporary .sql file is removed.
                            FileInfo unzippedFileInfo = tempFileInfo;
                            tempFileInfo = CompressForPhpMyAdmin(tempFileInfo, cancellationToken);
                            DeleteIfExists(unzippedFileInfo);
                        }
                        else
                        {
                            throw new InvalidOperationException("Can't find the tempory file: \"" + tempFileInfo.FullName + "\".");
                        }
                    }

                    if (Log.IsTraceEnabled)
                    {
                        Log.Trace("{0}. Free space of disks: {1}.", nameof(PrepareRestore), string.Join(",", OsUtils.GetDiskSpace().Select(tuple => tuple.name + "." + tuple.availableFreeSpace)));
                    }

                    Log.Debug("{0}. Delete restore file. File: \"{1}\".", nameof(PrepareRestore), restoreFileInfo.FullName);
                    // The original is removed before the move because File.Move throws when the
                    // destination already exists.
                    DeleteIfExists(restoreFileInfo);
                    restoreFileDeleted = true;

                    Log.Debug("{0}. Move temp file. SourceFile: \"{1}\"; DestinationFile: \"{2}\".", nameof(PrepareRestore), tempFileInfo.FullName, restoreFileName);
                    // After the move, restoreFileName holds the processed content and
                    // tempFileInfo's path no longer exists.
                    File.Move(tempFileInfo.FullName, restoreFileName);

                    if (Log.IsTraceEnabled)
                    {
                        Log.Trace("{0}. Free space of disks: \"{1}\".", nameof(PrepareRestore), string.Join(",", OsUtils.GetDiskSpace().Select(tuple => tuple.name + "." + tuple.availableFreeSpace)));
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "{0}. Failed to prepare the sql file.", nameof(PrepareRestore));

                    try
                    {
                        // Cleanup errors are only logged so the original exception is the one
                        // rethrown. The temporary file is kept once the original is gone.
                        if (!restoreFileDeleted)
                        {
                            DeleteIfExists(tempFileInfo);
                        }
                    }
                    catch (Exception deleteEx)
                    {
                        Log.Error(deleteEx, "{0}. Failed to delete temporary file. File: \"{1}\".", nameof(PrepareRestore), tempFileInfo.FullName);
                    }

                    // A bare throw rethrows the original exception with its stack trace intact.
                    throw;
                }
            }
            else
            {
                Log.Debug("{0}. File \"{1}\" does not exist.", nameof(PrepareRestore), restoreFileName);
                throw new FileNotFoundException("File not found.", restoreFileName);
            }

            // A new FileInfo reads fresh state for the moved file, instead of reusing
            // restoreFileInfo, which saw the original deleted.
            FileInfo result = new FileInfo(restoreFileName);
            Log.Debug("{0}. Return: \"{1}\". CreateDatabaseExists: \"{2}\"; DropDatabaseExists: \"{3}\".", nameof(PrepareRestore), result, createDatabaseExists, dropDatabaseExists);

            return result;
        }

        /// <summary>
        /// Archives sourceFile next to itself as the name without its extension plus ".sql.zip",
        /// using the internal engine at below-normal priority. Returns the first FileInfo the
        /// archiver reports, or null when it reports none or returns null. Any exception from the
        /// archiver, cancellation included, is rethrown as InvalidOperationException carrying the
        /// source path.
        /// </summary>
        internal static FileInfo CompressForPhpMyAdmin(FileInfo sourceFile, CancellationToken cancellationToken)
        {
            Log.Debug("{0}. Begin. SourceFile: \"{1}\".", nameof(CompressForPhpMyAdmin), sourceFile.FullName);

            FileInfo result;
            try
            {
                FileInfo[] zippedFiles =
                    BaseArchiverHandler
                        .CreateInstance()
                        .Compress(
                            sourceFile.FullName,
                            new CompressionInfo
                            {
                                Method = ArchiveMethod.MZip,
                                Priority = CompressionPriority.BelowNormal,
                                Engine = ArchiveEngine.EInternal
                            },
                            Path.Combine(sourceFile.Directory.FullName, Path.GetFileNameWithoutExtension(sourceFile.Name) + RestoreCompressZipPostfix),
                            null,
                            cancellationToken);

                Log.Debug("{0}. ZippedFile.Length: \"{1}\".", nameof(CompressForPhpMyAdmin), zippedFiles?.Length);

                result = zippedFiles?.FirstOrDefault();
            }
            catch (Exception ex)
            {
                Log.Error(ex, nameof(CompressForPhpMyAdmin));
                throw new InvalidOperationException("Can't compress file " + sourceFile.FullName + ".", ex);
            }

            Log.Debug("{0}. Return: \"{1}\".", nameof(CompressForPhpMyAdmin), result);
            return result;
        }

        /// <summary>
        /// Holds the drop-statement regexes for one ProcessReplacementsFile call; each is built on
        /// first use and reused for every later line of that file.
        /// </summary>
        private class FileProcessingContext
        {
            /// <summary>
            /// Named capture group that holds the database name in each drop regex;
            /// ProcessDropDatabaseCommand replaces this group.
            /// </summary>
            public const string GroupDatabaseName = "database_name";

            private Regex _dropDatabaseStatementRegex1;

            private Regex _dropDatabaseStatementRegex2;

            private Regex _dropDatabaseStatementRegex3;

            /// <summary>
            /// Yields the backtick, single-quote and double-quote forms in that order; because the
            /// sequence is lazy, a caller that stops at the first match does not build later
            /// regexes until some line needs them.
            /// </summary>
            public IEnumerable<Regex> EnumerateDropDatabaseStatementRegex()
            {
                yield return _dropDatabaseStatementRegex1 ?? (_dropDatabaseStatementRegex1 = new Regex(@"^/\*!\d+\s+DROP\s+DATABASE\s+IF\s+EXISTS\s+`(?'database_name'[^`]+)`\s*\*\/;$", RegexOptions.IgnoreCase | RegexOptions.Singleline));
                yield return _dropDatabaseStatementRegex2 ?? (_dropDatabaseStatementRegex2 = new Regex(@"^/\*!\d+\s+DROP\s+DATABASE\s+IF\s+EXISTS\s+'(?'database_name'[^']+)'\s*\*\/;$", RegexOptions.IgnoreCase | RegexOptions.Singleline));
                yield return _dropDatabaseStatementRegex3 ?? (_dropDatabaseStatementRegex3 = new Regex(@"^/\*!\d+\s+DROP\s+DATABASE\s+IF\s+EXISTS\s+""(?'database_name'[^""]+)""\s*\*\/;$", RegexOptions.IgnoreCase | RegexOptions.Singleline));
            }
        }

        /// <summary>
        /// Copies sourceFileInfo into destinationFileInfo line by line, overwriting any existing
        /// destination, and sets an out flag if at least one line reported that statement. Lines
        /// are written with WriteLine, so the output uses the platform newline whatever the
        /// source's line endings were.
        /// </summary>
        internal static void ProcessReplacementsFile(FileInfo sourceFileInfo, FileInfo destinationFileInfo, string dbName, MySqlCloudEnum mySqlCloud, bool? sqlLogBin, out bool createDatabaseCommandExists, out bool dropDatabaseCommandExists, CancellationToken cancellationToken)
        {
            Log.Debug("{0}. Begin. SourceFile: \"{1}\"; DestinationFile: \"{2}\"; dbName: \"{3}\"; SqlLogBin: \"{4}\"; MySqlCloud: \"{5}\"; SqlLogBin: \"{6}\".", nameof(ProcessReplacementsFile), sourceFileInfo.FullName, destinationFileInfo.FullName, dbName, sqlLogBin, mySqlCloud, sqlLogBin);

            FileProcessingContext context = new FileProcessingContext();

            createDatabaseCommandExists = false;
            dropDatabaseCommandExists = false;

            // Used only for the product name in the header comment written below.
            var productInfo = ProductInfo.ProductProvider.ProductInfo;

            Log.Debug("{0}. Open files for processing... SourceFile: \"{1}\"; DestinationFile: \"{2}\".", nameof(ProcessReplacementsFile), sourceFileInfo.FullName, destinationFileInfo.FullName);
            using (var sourceReader = sourceFileInfo.OpenText())
            {
                Log.Debug("{0}. Source file opened: \"{1}\".", nameof(ProcessReplacementsFile), sourceFileInfo.FullName);
                using (var destinationWritter = destinationFileInfo.CreateText())
                {
                    Log.Debug("{0}. Destination file opened: \"{1}\".", nameof(ProcessReplacementsFile), destinationFileInfo.FullName);

                    if (mySqlCloud == MySqlCloudEnum.General && sqlLogBin.HasValue)
                    {
                        Log.Debug("{0}. Write commands to disable binary logging for the current session.", nameof(ProcessReplacementsFile));

                        destinationWritter.WriteLine(string.Format("-- {0}: Disable binary logging for the current session.", productInfo.ProductName));

                        int sqlLogBinVal = (sqlLogBin.Value == true) ? 1 : 0;
                        destinationWritter.WriteLine(string.Format("/*!40101 SET @@SESSION.SQL_LOG_BIN={0} */;", sqlLogBinVal));

                        destinationWritter.WriteLine();
                    }

                    // Materialized once so the regexes are built once per file rather than on
                    // every line; for General the array is empty and the check below
                    // short-circuits before using it.
                    Regex[] skippedLines = EnumerateSkippedLines(mySqlCloud).ToArray();

                    // On cancellation the loop stops and an OperationCanceledException is thrown
                    // after it.
                    while (!sourceReader.EndOfStream && !cancellationToken.IsCancellationRequested)
                    {
                        string line = sourceReader.ReadLine();

                        // General keeps every line. Aurora drops a line when any skip regex
                        // matches it, and dropped lines are neither rewritten nor counted toward
                        // the flags.
                        if (mySqlCloud == MySqlCloudEnum.General || !skippedLines.Any(x => x.IsMatch(line)))
                        {
                            ProcessReplacements(context, dbName, ref line, out bool createDatabaseCommand, out bool dropDatabaseCommand);
                            if (createDatabaseCommand)
                            {
                                createDatabaseCommandExists = true;
                            }

                            if (dropDatabaseCommand)
                            {
                                dropDatabaseCommandExists = true;
                            }

                            destinationWritter.WriteLine(line);
                        }
                    }

                    // Thrown inside the using blocks, so both files are closed as it propagates;
                    // PrepareRestore's catch then deletes the partial destination file.
                    cancellationToken.ThrowIfCancellationRequested();
                }
            }

            Log.Debug("{0}. Return. CreateCommandExists: \"{1}\".", nameof(ProcessReplacementsFile), createDatabaseCommandExists);
        }

        private static IEnumerable<Regex> EnumerateSkippedLines(MySqlCloudEnum mySqlCloud)
        {
            // General yields nothing.
            if (mySqlCloud == MySqlCloudEnum.Aurora)
            {
                yield return new Regex(@".*SET\s{1,}@@SESSION.SQL_LOG_BIN\s{0,}=.*", RegexOptions.IgnoreCase); // SET @@SESSION.SQL_LOG_BIN=0;
                yield return new Regex(@".*SET\s{1,}@@GLOBAL.GTID_PURGED\s{0,}=.*", RegexOptions.IgnoreCase); // SET @@GLOBAL.GTID_PURGED='??:??';
            }
        }

        /// <summary>
        /// Tests the start of the line, so only statements beginning at the first character are
        /// rewritten. The branches are exclusive, so at most one flag is set per line, and the
        /// CREATE and USE tests ignore case.
        /// </summary>
        private static void ProcessReplacements(FileProcessingContext context, string dbName, ref string readLine, out bool createDatabaseCommandExists, out bool dropDatabaseCommandExists)
        {
            createDatabaseCommandExists = false;
            dropDatabaseCommandExists = false;

            if (readLine.StartsWith("CREATE DATABASE", StringComparison.InvariantCultureIgnoreCase)
                || readLine.StartsWith("CREATE SCHEMA", StringComparison.InvariantCultureIgnoreCase))
            {
                ModifyCreateTableCommand(ref readLine, dbName);
                createDatabaseCommandExists = true;
            }
            else if (readLine.StartsWith("USE ", StringComparison.InvariantCultureIgnoreCase))
            {
                ModifyUseCommand(ref readLine, dbName);
            }
            else if (readLine.StartsWith("/*!"))
            {
                dropDatabaseCommandExists = ProcessDropDatabaseCommand(context, ref readLine, dbName);
            }
        }

        /// <summary>
        /// Returns true when one of the context's drop regexes matches the whole line; the line
        /// then becomes ReplaceGroup's result for the database_name group and dbName. Otherwise the
        /// line is unchanged.
        /// </summary>
        private static bool ProcessDropDatabaseCommand(FileProcessingContext context, ref string sourceLine, string dbName)
        {
            Log.Debug("{0}. Begin. SourceLine: \"{1}\"; dbName: \"{2}\".", nameof(ProcessDropDatabaseCommand), sourceLine, dbName);

            // Copied to a local because a ref parameter can't be captured by the lambda below.
            var sl = sourceLine;
            var matchRegex = context.EnumerateDropDatabaseStatementRegex()
                .Where(x => x.IsMatch(sl))
                .FirstOrDefault();

            if (matchRegex != null)
            {
                Log.Debug("{0}. Replace with the regex: \"{1}\"; Text: \"{2}\".", nameof(ProcessDropDatabaseCommand), matchRegex, sl);

                sourceLine = matchRegex.ReplaceGroup(sourceLine, FileProcessingContext.GroupDatabaseName, dbName);

                Log.Debug("{0}. Return: \"{1}\". SourceLine: \"{2}\".", nameof(ProcessDropDatabaseCommand), true, sourceLine);
                return true;
            }
            else
            {
                Log.Debug("{0}. Do not need to update the text: \"{1}\".", nameof(ProcessDropDatabaseCommand), sl);

                Log.Debug("{0}. Return: \"{1}\". SourceLine: \"{2}\".", nameof(ProcessDropDatabaseCommand), false, sourceLine);
                return false;
            }
        }

        /// <summary>
        /// Lowercase keyword phrases; ModifyCreateTableCommand removes each one in this exact
        /// lowercase form and in its all-uppercase form, so mixed-case spellings remain.
        /// </summary>
        internal static IEnumerable<string> EnumerateDatabaseCommandKeywordsExcludingDatabaseName()
        {
            yield return "create database";
            yield return "create schema";
            yield return "if not exists";
        }

        /// <summary>
        /// Finds the database name written in a CREATE DATABASE or CREATE SCHEMA line and swaps it
        /// for dbName. The name is read from a copy of the line: block comments go through
        /// StringTools.ReplaceBlockComment, the keyword phrases are removed and the text is
        /// trimmed. Every occurrence of that name in the original line is then replaced.
        /// </summary>
        private static void ModifyCreateTableCommand(ref string sourceLine, string dbName)
        {
            Log.Debug("{0}. Beign. Line: \"{1}\"; dbName: \"{2}\".", nameof(ModifyCreateTableCommand), sourceLine, dbName);

            var sb = new StringBuilder(StringTools.ReplaceBlockComment(sourceLine));

            foreach (string commandKeyword in EnumerateDatabaseCommandKeywordsExcludingDatabaseName())
            {
                _ = sb.Replace(commandKeyword, string.Empty)
                    .Replace(commandKeyword.ToUpperInvariant(), string.Empty);
            }

            char firstDbNameChar;
            string oldDbName;

            // After trimming, "`shop`;" yields shop through the quoted branch, and "shop DEFAULT
            // CHARSET utf8;" yields shop through the unquoted branch.
            string s = sb.ToString().Trim();
            firstDbNameChar = s[0];
            if (firstDbNameChar == '"' || firstDbNameChar == '\'' || firstDbNameChar == '`')
            {
                // For a quoted name, takes the characters after the opening quote up to the next
                // matching quote character.
                oldDbName = new string(s.Skip(1).TakeWhile(c => c != firstDbNameChar).ToArray());
            }
            else
            {
                // For an unquoted name, takes the characters up to the first space.
                oldDbName = new string(s.TakeWhile(c => c != ' ').ToArray());
            }

            // Once oldDbName is shop and dbName is restored, "CREATE DATABASE `shop`;" becomes
            // "CREATE DATABASE `restored`;".
            sourceLine = sourceLine.Replace(oldDbName, dbName);

            Log.Debug("{0}. Return. OutputLine: \"{1}\".", nameof(ModifyUseCommand), sourceLine);
        }

        /// <summary>
        /// Rewrites a line starting with USE so it names dbName. For "USE `shop`;" the text after
        /// the keyword trims to "`shop`;", the quoted name shop is replaced, and with dbName
        /// restored the line becomes "USE `restored`;". In "USE shop;" the name is read up to the
        /// ';' or a space. A line that holds only USE and whitespace is left unchanged.
        /// </summary>
        private static void ModifyUseCommand(ref string readLine, string dbName)
        {
            Log.Debug("{0}. Begin. ReadLine: \"{1}\"; DbName: \"{2}\".", nameof(ModifyUseCommand), readLine, dbName);

            // Removes the leading USE keyword, whatever its case, before the name is read below.
            var useDatabase = readLine.Substring(3);

            useDatabase = useDatabase.Trim();

            if (!string.IsNullOrEmpty(useDatabase))
            {
                char firstDatabaseChr = useDatabase.First();

                string databaseFromFile;

                if (firstDatabaseChr == '"' || firstDatabaseChr == '\'' || firstDatabaseChr == '`')
                {
                    databaseFromFile = new string(useDatabase.Skip(1).TakeWhile(c => c != firstDatabaseChr).ToArray());
                }
                else
                {
                    databaseFromFile = new string(useDatabase.TakeWhile(c => c != ';' && c != ' ').ToArray());
                }

                // Substring(0, 3) keeps the keyword as written in the file, and any run of spaces
                // after it becomes a single space.
                readLine = readLine.Substring(0, 3) + " " + useDatabase.Replace(databaseFromFile, dbName);
            }

            Log.Debug("{0}. Return. ReadLine: \"{1}\".", nameof(ModifyUseCommand), readLine);
        }
    }
}
