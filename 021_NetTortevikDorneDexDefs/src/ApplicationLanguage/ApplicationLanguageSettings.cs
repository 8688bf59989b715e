/*
 * Stores the UI language under the "Language" key of the "Client" settings node and applies it to
 * the running process. GetLanguageOrDefault reads the stored value and falls back to "en" when it
 * is blank or the read throws. SaveAndApplyLanguage writes a value, with blank becoming "en", and
 * then calls ApplyConfiguredLanguage, which rereads the node and sets the UI culture. Each method
 * opens its own SettingsStorage, and failures inside the try blocks are logged at Debug level
 * rather than thrown.
 */
using System;
using System.Globalization;
using System.Threading;
using Net.Tortevik.DorneDex.Defs.Storage;
using NLog;

namespace Net.Tortevik.DorneDex.Defs.ApplicationLanguage
{
    /// <summary>
    /// Reads/writes UI language under Client/Language.
    /// </summary>
    public static class ApplicationLanguageSettings
    {
        private const string ClientNodeName = "Client";
        private const string LanguageKey = "Language";
        private const string DefaultLanguage = "en";

        /// <summary>
        /// Resolves the logger anew on every access, so GetLanguageOrDefault reads it once into a
        /// local.
        /// </summary>
        private static Logger Log
        {
            get { return LogManager.GetCurrentClassLogger(); }
        }

        public static string GetLanguageOrDefault()
        {
            var log = Log;
            log.Debug("{0}. Begin.", nameof(GetLanguageOrDefault));

            string language;
            try
            {
                var settings = new SettingsStorage();
                var client = settings.CreateNode(ClientNodeName);
                var stored = client.GetString(LanguageKey, DefaultLanguage);
                // Blank or whitespace-only values become "en", and others are trimmed, so " de "
                // returns "de".
                language = string.IsNullOrWhiteSpace(stored) ? DefaultLanguage : stored.Trim();
            }
            catch (Exception e)
            {
                log.Debug(e, "{0}. Failed to read language from settings. Using default.", nameof(GetLanguageOrDefault));
                language = DefaultLanguage;
            }

            log.Debug("{0}. Return: \"{1}\".", nameof(GetLanguageOrDefault), language);
            return language;
        }

        public static void SaveAndApplyLanguage(Logger log, string operationName, string language)
        {
            log.Debug("{0}. Begin. Operation: \"{1}\". Language: \"{2}\".", nameof(SaveAndApplyLanguage), operationName, language);

            try
            {
                var settings = new SettingsStorage();
                var clientNode = settings.CreateNode(ClientNodeName);
                // The value is stored untrimmed; trimming happens only when it is read back.
                clientNode.SetString(LanguageKey, string.IsNullOrWhiteSpace(language) ? DefaultLanguage : language);

                // Rereads the language from storage instead of using the argument. It runs only if
                // SetString did not throw.
                ApplyConfiguredLanguage(log, operationName);
            }
            catch (Exception e)
            {
                log.Debug(e,
                    "{0}. Application language was not changed (settings write failed). Operation: \"{1}\".",
                    nameof(SaveAndApplyLanguage),
                    operationName);
            }

            log.Debug("{0}. Return.", nameof(SaveAndApplyLanguage));
        }

        public static void ApplyConfiguredLanguage(Logger log, string operationName)
        {
            log.Debug("{0}. Begin. Operation: \"{1}\".", nameof(ApplyConfiguredLanguage), operationName);

            try
            {
                var settings = new SettingsStorage();
                var clientNode = settings.CreateNode(ClientNodeName);
                var languageStr = clientNode.GetString(LanguageKey);
                // A blank value leaves the current culture unchanged, unlike GetLanguageOrDefault,
                // which substitutes "en".
                if (string.IsNullOrWhiteSpace(languageStr))
                {
                    log.Debug(
                        "{0}. Application language was not changed (empty language). Operation: \"{1}\".",
                        nameof(ApplyConfiguredLanguage),
                        operationName);
                }
                else
                {
                    try
                    {
                        // Unknown culture names throw CultureNotFoundException. The inner catch
                        // handles that case, so a bad stored name is logged with its text and the
                        // culture stays as it was.
                        var ci = CultureInfo.GetCultureInfo(languageStr.Trim());
                        Thread.CurrentThread.CurrentUICulture = ci;
                        // Also sets the default, so threads without an explicitly assigned UI
                        // culture pick up the same language, not just the calling thread.
                        CultureInfo.DefaultThreadCurrentUICulture = ci;
                        log.Debug(
                            "{0}. Applied application language: \"{1}\". Operation: \"{2}\".",
                            nameof(ApplyConfiguredLanguage),
                            ci.Name,
                            operationName);
                    }
                    catch (CultureNotFoundException)
                    {
                        log.Debug(
                            "{0}. Application language was not changed (invalid language: \"{1}\"). Operation: \"{2}\".",
                            nameof(ApplyConfiguredLanguage),
                            languageStr,
                            operationName);
                    }
                }
            }
            catch (Exception e)
            {
                log.Debug(
                    e,
                    "{0}. Application language was not changed (settings read failed). Operation: \"{1}\".",
                    nameof(ApplyConfiguredLanguage),
                    operationName);
            }

            log.Debug("{0}. Return.", nameof(ApplyConfiguredLanguage));
        }
    }
}
