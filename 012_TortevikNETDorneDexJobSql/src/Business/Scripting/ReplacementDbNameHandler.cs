/*
 * Rewrites the database name in a generated T-SQL script, fed line by line through
 * ProcessLineReplacement and in larger blocks through BlockReplacement. The first CREATE DATABASE
 * [name] line fixes the old name; if it differs from NewDatabaseName, that line and later ALTER
 * DATABASE, USE and three-part EXEC references get the new name. Once renamed, the first block
 * holding an ON PRIMARY (...) LOG ON (...) file clause has it removed, and later blocks are left
 * alone.
 */
using System.Text.RegularExpressions;

namespace Tortevik.NET.DorneDex.Job.Sql.Business.Scripting
{
    public class ReplacementDbNameHandler
    {
        private bool _isDbNameChanged;
        private bool _isDbFiileNameRemoved;
        private string _oldDbName = string.Empty;
        private Regex _dbNameInCreateDbStatement;
        private Regex _dbNameInAlterDbStatement;
        private Regex _DbNameExecStatement;
        private Regex _dbNameInUseStatement;
        private Regex _declarationDbFileStatement;

        /// <summary>
        /// The ALTER, EXEC and USE patterns embed the escaped old name and are cached on first use,
        /// so they must not be read before _oldDbName is set; they are read only once
        /// _isDbNameChanged is true, which is set after it.
        /// </summary>
        private Regex DbNameInCreateDbStatement => _dbNameInCreateDbStatement ?? (_dbNameInCreateDbStatement =
            new Regex(@"(?<=CREATE\p{Z}DATABASE\p{Z}\[)(.*)(?=\])", RegexOptions.Compiled));
        
        private Regex DbNameInAlterDbStatement => _dbNameInAlterDbStatement ?? (_dbNameInAlterDbStatement =
            new Regex(@"(?<=ALTER\p{Z}DATABASE\p{Z}\[)(" + Regex.Escape(_oldDbName) + @")(?=\])", RegexOptions.Compiled));

        private Regex DbNameExecStatement => _DbNameExecStatement ?? (_DbNameExecStatement =
            new Regex(@"(?<=EXEC\p{Z}\[)(" + Regex.Escape(_oldDbName) + @")(?=\].\[.*\].\[.*\])", RegexOptions.Compiled));

        private Regex DbNameInUseStatement => _dbNameInUseStatement ?? (_dbNameInUseStatement =
            new Regex(@"(?<=USE\p{Z}\[)(" + Regex.Escape(_oldDbName) + @")(?=\])", RegexOptions.Compiled));

        /// <summary>
        /// Singleline lets .* cross line breaks, so this only matches when the whole clause arrives
        /// in one block, not line by line.
        /// </summary>
        private Regex DeclarationDbFileStatement => _declarationDbFileStatement ?? (_declarationDbFileStatement =
            new Regex(@"ON\p{Z}*PRIMARY\W*\(.*\)\W*LOG\p{Z}*ON\W*\(.*\)", RegexOptions.Compiled | RegexOptions.Singleline));

        public ReplacementDbNameHandler(string newDatabaseName)
        {
            NewDatabaseName = newDatabaseName;
        }

        public string NewDatabaseName { get; }

        public string BlockReplacement(string sourceBlock)
        {
            if (_isDbNameChanged && !_isDbFiileNameRemoved)
            {
                // Removal happens at most once; blocks seen before the rename are never changed.
                if (DeclarationDbFileStatement.Match(sourceBlock).Success)
                {
                    sourceBlock = DeclarationDbFileStatement.Replace(sourceBlock, string.Empty);
                    _isDbFiileNameRemoved = true;
                }
            }
            return sourceBlock;
        }

        public string ProcessLineReplacement(string sourceLine)
        {
            string result = sourceLine;
            if (_isDbNameChanged)
            {
                result = DbNameInAlterDbStatement.Replace(sourceLine, NewDatabaseName);
                result = DbNameInUseStatement.Replace(result, NewDatabaseName);
                result = DbNameExecStatement.Replace(result, NewDatabaseName);
                return result;
            }
            // The old name is searched for only until a CREATE line is found; with equal names
            // _isDbNameChanged stays false and every later line comes back unchanged.
            if (string.IsNullOrEmpty(_oldDbName))
            {
                var match = DbNameInCreateDbStatement.Match(sourceLine);
                if (match.Success)
                {
                    // For "CREATE DATABASE [Sales]" with new name "Sales2", the old name becomes
                    // "Sales" and the line becomes "CREATE DATABASE [Sales2]"; the comparison is
                    // ordinal and case-sensitive.
                    _oldDbName = match.Value;
                    _isDbNameChanged = _oldDbName != NewDatabaseName;
                    result = _isDbNameChanged ? DbNameInCreateDbStatement.Replace(sourceLine, NewDatabaseName) : sourceLine;
                }
            }

            return result;
        }
    }
}
