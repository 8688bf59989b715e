/*
 * Launches the external wyUpdate installer that sits beside the application and passes it a token
 * as a URL argument. StartUpdateProcessAsync first checks whether a named installer mutex already
 * exists, and if it does, refuses to start a second installer. Otherwise it builds the start info
 * from GetUpdateExeFilePath and GetUpdateArgs and starts the process on a thread-pool task.
 * Failures are logged and rethrown to the caller.
 */
using Net.Tortevik.DorneDex.Provider;
using Net.Tortevik.DorneDex.Provider.Business;
using static Net.Tortevik.DorneDex.Provider.Context.ProductInfo;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace DorneDex.App.Context.Controller
{
	/// <summary>
	/// Контроллер обновления приложения.
	/// </summary>
    public class AppUpdateController
    {
        #region Константы.

        /// <summary>
        /// Имя файла стороннего приложения wyUpdate.
        /// </summary>
        public const string UpdateExeFileName = @"wyUpdate.exe";

        #endregion

        #region Поиск файлов

        /// <summary>
        /// Возвращает полное имя исполняемого файла установщика.
        /// </summary>
        public static string GetUpdateExeFilePath()
        {
            // The installer is looked up in the application's base directory rather than the
            // current working directory, so the result does not depend on where the app was
            // launched from.
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, UpdateExeFileName);
        }

        #endregion

        #region Ключи командной строки

        public static string GetUpdateArgs(string token)
        {                   
            // The token is inserted as is; for example, token "abc" gives "-urlargs=abc".
            return string.Format("-urlargs={0}", token);
        }

        #endregion

        #region Запуск процесса установки

        /// <summary>
        /// Формирует структуру нициализации нового процесса установки.
        /// </summary>
        public static ProcessStartInfo GetUpdateProcessStartInfo(string token)
        {
            return new ProcessStartInfo(GetUpdateExeFilePath(), GetUpdateArgs(token));
        }
        /// <summary>
        /// Создает и запускает новый процесс установки.
        /// </summary>
        public async static Task StartUpdateProcessAsync(string token, CancellationToken ct = default(CancellationToken))
        {
            // The logger is read once into a local because the Log property calls
            // GetCurrentClassLogger on every access.
            var log = Log;

            log.Debug("{0}. Begin. Token: \"{1}\".", nameof(StartUpdateProcessAsync), token);

            try
            {
                // Проверка на наличие другого запущенного процесса установщика.
                if (IsMutexTaken(ProductProvider.EnvironmentInfo.AppInstallerMutexName))
                {
                    log.Error("{0}. Installation process is already running.", nameof(StartUpdateProcessAsync));
                    throw new InvalidOperationException(Resources.Resource.Ui_UpdateAlreadyInProgress_Message);
                }

                // Запуск процесса асинхронно.
                await Task.Run(
                    () => { using (Process.Start(GetUpdateProcessStartInfo(token))) { /* Запуск процесса инициализации установщика. */ } },
                    ct);
            }
            catch (Exception ex)
            {
                // Every failure is logged here and rethrown unchanged, so callers see the original
                // exception type: the busy-installer case, a token cancelled before the task
                // starts, and a failed process start.
                log.Error(ex, nameof(StartUpdateProcessAsync));
                throw;
            }

            // Reached once the start request has been issued; the method does not wait for the
            // installer to finish, and disposing the Process object only releases its handle.
            log.Debug("{0}. Return.", nameof(StartUpdateProcessAsync));
        }

        #endregion

        #region Вспомогательные методы

        /// <summary>
        /// Возвращает признак однопоточности приложения по указанному мьютексу.
        /// </summary>
        private static bool IsMutexTaken(string name)
        {
            try
            {
                // The mutex is opened only to test whether it exists, and the using block releases
                // it at once; this method never acquires or waits on it.
                using (System.Threading.Mutex.OpenExisting(name))
                {
                    return true;
                }
            }
            catch (System.Threading.WaitHandleCannotBeOpenedException)
            {
                // WaitHandleCannotBeOpenedException means no mutex with that name exists, so no
                // installer is running; other exceptions from OpenExisting are not caught here and
                // reach StartUpdateProcessAsync.
                return false;
            }
        }        

        #endregion

        /// <summary>
        /// Контроллер журнала событий.
        /// </summary>
        private static NLog.Logger Log => NLog.LogManager.GetCurrentClassLogger();
    }
}
