namespace DorneDex.Job.PostgreSql.Helper.Exceptions;

using System;
using System.Linq;
using Net.Tortevik.DorneDex.Client.Resources.Data;
using Net.Tortevik.DorneDex.Defs.Communication;
using Net.Tortevik.DorneDex.Defs.Messages;

/// <summary>
/// Выявляет известные ошибки PostgreSQL при выполнении инкрементального резервного копирования
/// и преобразует сырые сообщения в типизированные <see cref="DorneDexException"/>.
/// </summary>
public static class PostgreSqlIncrementalBackupExceptionHandler
{
    /// <summary>
    /// Анализирует сообщения об ошибках от <c>pg_basebackup</c> и оборачивает распознанные исключения
    /// в <see cref="DorneDexException"/>, чтобы клиент мог отобразить понятное пользователю сообщение.
    /// </summary>
    /// <param name="ex">Исключение с кодом возврата и журналами процесса <c>pg_basebackup</c>.</param>
    /// <returns>
    /// <see cref="DorneDexException"/> для известных ошибок или исходное исключение,
    /// если сообщение не распознано.
    /// </returns>
    public static Exception HandleIncrementalBackupException(PgToolProcessException ex)
    {
        // Recognised by a substring of the tool's English error output, so a localised server
        // message or a changed wording falls through to the raw exception.
        if (ex.ErrorLog.Any(x => x.Contains("incremental backups cannot be taken unless WAL summarization is enabled")))
        {
            return new DorneDexException(
                new ExceptionInfo(
                    source: "DBMS-POSTGRESQL",
                    id: 11006,
                    category: 11016),
                Strings.PostgreSql_WalSummarizationDisabledError,
                ex);
        }

        // Unrecognised failures are returned unchanged so the caller can rethrow them with full
        // logs.
        return ex;
    }
}
