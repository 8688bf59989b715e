/*
 * Supplies the ads block shown by the agent and caches the last server answer, encrypted, in the
 * routines database. GetAds reads the cached AdsInfo first. It calls the remote ads service only
 * when forced, when nothing is cached, or when LastRequestAtUtc plus RequestInterval has passed,
 * and it saves each fresh answer back with a new timestamp. When the final result has no content
 * and is not visible, a node in the settings storage may replace it. SaveAdsToDb and LoadAdsFromDb
 * are a pair under one temp string id: serialize then encrypt on save, decrypt then deserialize on
 * load.
 */
using System;
using System.IO;
using System.Linq;

using JetBrains.Annotations;
using NLog;

using Net.Tortevik.DorneDex.Context.Context.Data;
using Net.Tortevik.DorneDex.Defs.Storage;
using Net.Tortevik.DorneDex.Messages.Data.Serialization;
using Net.Tortevik.DorneDex.Provider.Business;
using Net.Tortevik.DorneDex.Tools.Encryption;
using Net.Tortevik.DorneDex.Web.Client.Model;

using Tortevik.Net.DorneDex.Service.Context;
using PRINORA.Channel.Contract.DataContract.Ads;

using Ads = Net.Tortevik.DorneDex.Web.Client.PRINORAAds;
using WcfExtensions = Net.Tortevik.DorneDex.Tools.Wcf.WcfExtensions;

namespace Tortevik.Net.DorneDex.Service.PRINORA.Ads
{
    static class AdsHandler
    {
        const string AdsNodeName = "Ads";
        const string DevNodeName = "Dev";

        /// <summary>
        /// With force set, the cache read is skipped, so requestUpdate stays true and the remote
        /// service is always asked. Any exception from the database, the parse or the service is
        /// logged and rethrown, so callers get no fallback value on failure.
        /// </summary>
        public static AdsInfo GetAds([NotNull] ServiceContext serviceContext, bool force = false)
        {
            Log.Debug("{0}. Begin. Force: \"{1}\".", nameof(GetAds), force);

            AdsInfo adsData = null;
            bool requestUpdate = true;

            try
            {
                if (!force)
                {
                    AdsInfo adsInfoFromDb = LoadAdsFromDb(serviceContext);
                    adsData = adsInfoFromDb;
                    // The condition to request an update: there is no ads or the time has come to make a request.
                    requestUpdate = adsData is null || adsData.LastRequestAtUtc + adsData.RequestInterval < DateTime.UtcNow;
                }

                // Example: a cached record with LastRequestAtUtc 08:00 and a one-day interval is
                // returned as is until 08:00 the next day; after that the service is asked again.
                if (requestUpdate)
                {
                    var webData = new Ads::AgentKeyInfo
                    {
                        // Guid.Parse throws when the stored agent key is not a GUID, and the catch
                        // below rethrows that.
                        InstallationKey = Guid.Parse(serviceContext.AgentIdentificator.AgentKey)
                    };

                    Log.Debug("{0}. Requesting ads from service...", nameof(GetAds));

                    // UsingF builds a client through CreateAdsClient and returns what GetAdsXaml
                    // yields; a null answer is handled in the branch below.
                    Ads::AdsInfo data = WcfExtensions.UsingF(CreateAdsClient, x => x.GetAdsXaml(webData));

                    Log.Debug("{0}. Ads data received. IsVisible: \"{1}\"; Height: \"{2}\"; RequestInterval: \"{3}\"; Content:\r\n{4}",
                        nameof(GetAds), data?.IsVisible, data?.Height, data?.RequestInterval, data?.Content);

                    if (data is null)
                    {
                        Log.Debug("{0}. Create result for empty ads data.", nameof(GetAds));

                        // A null answer still gets a timestamp and the one-day default interval,
                        // so calls within the next day reuse this empty record instead of asking
                        // again.
                        adsData = new AdsInfo
                        {
                            RequestInterval = GetDefaultRequestInterval(),
                            LastRequestAtUtc = DateTime.UtcNow
                        };
                    }
                    else
                    {
                        Log.Debug("{0}. Create result from ads data.", nameof(GetAds));

                        adsData = new AdsInfo
                        {
                            LastRequestAtUtc = DateTime.UtcNow,
                            RequestInterval = data.RequestInterval.GetValueOrDefault(GetDefaultRequestInterval()),
                            Height = data.Height,
                            Content = data.Content,
                            IsVisible = data.IsVisible,
                        };
                    }

                    // Saving after either branch moves the stored timestamp forward on every
                    // remote call, whether or not data came back.
                    SaveAdsToDb(adsData, serviceContext);
                }

                // It's impossible to get both empty content and isVisible = true from the server, so we can suppose that we don't have any data.
                if (string.IsNullOrEmpty(adsData.Content) && !adsData.IsVisible)
                {
                    // Get ads from the setting file.
                    SettingsStorage settingsStorage = new SettingsStorage();
                    // The node path joins the two names with the platform separator, for example
                    // "Ads\Dev" on Windows.
                    AdsInfo adsInfoFromStorage = LoadAdsFromStorage(settingsStorage.GetNode($"{AdsNodeName}{Path.DirectorySeparatorChar}{DevNodeName}"));
                    // Check the setting file. 
                    if (adsInfoFromStorage != null)
                        adsData = adsInfoFromStorage;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, nameof(GetAds));

                throw;
            }

            Log.Debug("{0}. Return: \"{1}\".", nameof(GetAds), adsData);

            return adsData;
        }

        /// <summary>
        /// A null node yields null, so GetAds keeps the server result. Missing values default to
        /// empty content and 1440 minutes, which is one day. A height of zero or less becomes a
        /// null Height.
        /// </summary>
        static AdsInfo LoadAdsFromStorage([CanBeNull] SettingsNode node)
        {
            if (node is null)
                return null;

            string content = node.GetString(nameof(AdsInfo.Content), string.Empty);
            int height = node.GetInt32(nameof(AdsInfo.Height));
            bool isVisible = node.GetBool(nameof(AdsInfo.IsVisible));
            int requestInterval = node.GetInt32(nameof(AdsInfo.RequestInterval), 1440);
            DateTime lastRequestAtUtc = node.GetDateTime(nameof(AdsInfo), DateTime.UtcNow);
            var result = new AdsInfo
            {
                Height = height > 0 ? height : (int?)null,
                Content = content,
                IsVisible = isVisible,
                RequestInterval = TimeSpan.FromMinutes(requestInterval),
                LastRequestAtUtc = lastRequestAtUtc,
            };
            return result;
        }

        /// <summary>
        /// A null ads value deletes the stored row instead of writing one.
        /// </summary>
        static void SaveAdsToDb(AdsInfo ads, ServiceContext serviceContext)
        {
            using (var db = new RoutinesDatabaseHandler(serviceContext.Handler))
            {
                if (ads is null)
                {
                    // Remove from the table.
                    db.DeleteTempString(tempValue: (int)TempStringId.PRINORAAds);
                    return;
                }
                string value = DataSerialization.Serialize(ads);
                //  Encrypt.
                value = CryptographyExt.EncryptString(value);
                // Save to the table.
                db.SaveTempString(tempValue: (int)TempStringId.PRINORAAds, value: value);
            }
        }

        /// <summary>
        /// A missing or empty stored value yields null, which GetAds treats as needing a remote
        /// request.
        /// </summary>
        static AdsInfo LoadAdsFromDb(ServiceContext serviceContext)
        {
            string value;
            using (var db = new RoutinesDatabaseHandler(serviceContext.Handler))
            {
                // Get from the table.
                value = db.ReadTempString(tempValue: (int)TempStringId.PRINORAAds);
            }
            if (string.IsNullOrEmpty(value))
                return null;
            // Decrypt.
            value = CryptographyExt.DecryptString(value);
            var result = DataSerialization.Deserialize<AdsInfo>(value);
            return result;
        }

        static Ads::AdsClient CreateAdsClient() => ServiceProvider.CreatePrinoraAdsClient();

        static TimeSpan GetDefaultRequestInterval() => TimeSpan.FromDays(1.0);

        static Logger Log => LogManager.GetCurrentClassLogger();
    }
}
