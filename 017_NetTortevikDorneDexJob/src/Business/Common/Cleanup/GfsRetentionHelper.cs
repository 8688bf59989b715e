/*
 * Removes from a cleanup candidate list the backups that a grandfather-father-son retention policy
 * keeps. ExceptProtected materializes the candidates once, asks GetProtectedItems for the keepers,
 * and filters out every candidate whose backup type and timestamp match a keeper.
 * GetProtectedItems takes the earliest eligible backup in each local week, month and anchored
 * year. It then keeps a period's backup only while that period's retention window still extends
 * past nowLocal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NLog;
using Net.Tortevik.DorneDex.Destination.Core;
using Net.Tortevik.DorneDex.Job.Business.Common.Cleanup.Selectors;

namespace Net.Tortevik.DorneDex.Job.Business.Common.Cleanup;

public static class GfsRetentionHelper
{
    /// <summary>
    /// With a null policy or no tier enabled, the candidates come back untouched; otherwise the
    /// result is a lazy filter over the materialized array, evaluated when the caller enumerates
    /// it.
    /// </summary>
    public static IEnumerable<T> ExceptProtected<T>(IEnumerable<T> candidates, IGfsKeepInfo gfsKeepInfo, DateTime nowLocal)
        where T: ICleanupItem
    {
        Log.Debug("{0}. Begin. GfsKeepInfo: \"{1}\"; NowLocal: \"{2}\".", nameof(ExceptProtected), gfsKeepInfo, nowLocal);

        IEnumerable<T> result = candidates;
        if ((gfsKeepInfo != null) && gfsKeepInfo.IsAnyTierEnabled)
        {
            // The candidates are enumerated twice, once to find keepers and once to filter, so
            // they are materialized first; an array input is reused without copying.
            T[] logs = candidates as T[] ?? candidates.ToArray();
            HashSet<T> protectedItems = GetProtectedItems(logs, gfsKeepInfo, nowLocal);
            if (protectedItems.Count > 0)
            {
                // Matching on the (BackupType, BackupAt) pair instead of item identity also
                // removes any other candidate carrying the same type and timestamp as a keeper.
                HashSet<(byte BackupType, DateTime BackupAt)> keys = new HashSet<(byte BackupType, DateTime BackupAt)>(protectedItems.Select(item => (item.BackupType, item.BackupAt)));
                result = logs.Where(item => !keys.Contains((item.BackupType, item.BackupAt)));
            }
            else
            {
                result = logs;
            }
        }

        Log.Debug("{0}. Return.", nameof(ExceptProtected));

        return result;
    }

    private static HashSet<T> GetProtectedItems<T>(IEnumerable<T> candidates, IGfsKeepInfo gfsKeepInfo, DateTime nowLocal)
        where T: ICleanupItem
    {
        // Ascending local-time order means the first item added to each period index below is that
        // period's oldest backup.
        T[] logs = candidates
            .Where(item => IsGfsFull(item.BackupType))
            .OrderBy(item => ToLocal(item.BackupAt))
            .ToArray();

        // Each index is keyed by the local start of its period and holds the first backup seen in
        // it.
        Dictionary<DateTime, T> weeklyIndex = new Dictionary<DateTime, T>();
        Dictionary<DateTime, T> monthlyIndex = new Dictionary<DateTime, T>();
        Dictionary<DateTime, T> yearlyIndex = new Dictionary<DateTime, T>();
        foreach (T log in logs)
        {
            DateTime local = ToLocal(log.BackupAt);

            // A tier with a count of zero or less is treated the same as a disabled tier.
            if (gfsKeepInfo.WeeklyEnabled && (gfsKeepInfo.WeeklyWeeks > 0))
            {
                DateTime week = GetWeekStart(local);
                if (!weeklyIndex.ContainsKey(week))
                    weeklyIndex.Add(week, log);
            }

            if (gfsKeepInfo.MonthlyEnabled && (gfsKeepInfo.MonthlyMonths > 0))
            {
                DateTime month = new DateTime(local.Year, local.Month, 1);
                if (!monthlyIndex.ContainsKey(month))
                    monthlyIndex.Add(month, log);
            }

            if (gfsKeepInfo.YearlyEnabled && (gfsKeepInfo.YearlyYears > 0))
            {
                DateTime year = GetGfsYearStart(local, gfsKeepInfo.YearlyAnchorMonth);
                if (!yearlyIndex.ContainsKey(year))
                    yearlyIndex.Add(year, log);
            }
        }

        HashSet<T> result = new HashSet<T>();
        if (gfsKeepInfo.WeeklyEnabled && (gfsKeepInfo.WeeklyWeeks > 0))
        {
            foreach (KeyValuePair<DateTime, T> item in weeklyIndex)
            {
                // With WeeklyWeeks 2, a week starting Monday D stays protected until nowLocal
                // reaches D plus 14 days.
                if (item.Key.AddDays(7 * gfsKeepInfo.WeeklyWeeks) > nowLocal)
                    result.Add(item.Value);
            }
        }
        if (gfsKeepInfo.MonthlyEnabled && (gfsKeepInfo.MonthlyMonths > 0))
        {
            foreach (KeyValuePair<DateTime, T> item in monthlyIndex)
            {
                // With MonthlyMonths 3, the month starting on the first of month M stays protected
                // until nowLocal reaches the first of month M+3.
                if (item.Key.AddMonths(gfsKeepInfo.MonthlyMonths) > nowLocal)
                    result.Add(item.Value);
            }
        }
        if (gfsKeepInfo.YearlyEnabled && (gfsKeepInfo.YearlyYears > 0))
        {
            foreach (KeyValuePair<DateTime, T> item in yearlyIndex)
            {
                // Keys here are anchor-month starts, so each window runs YearlyYears full years
                // from that anchor.
                if (item.Key.AddYears(gfsKeepInfo.YearlyYears) > nowLocal)
                    result.Add(item.Value);
            }
        }

        return result;
    }

    /// <summary>
    /// Only backup types 1, 4 and 6 can be protected; backups of any other type are never kept by
    /// this helper.
    /// </summary>
    private static bool IsGfsFull(byte backupType)
    {
        return (backupType == 1) || (backupType == 4) || (backupType == 6);
    }

    private static DateTime ToLocal(DateTime backupAt)
    {
        // ToLocalTime treats a value of Unspecified kind as UTC, so such timestamps get shifted.
        return (backupAt.Kind != DateTimeKind.Local) ? backupAt.ToLocalTime() : backupAt;
    }

    private static DateTime GetWeekStart(DateTime local)
    {
        // DayOfWeek numbers Sunday as 0, so adding 6 modulo 7 makes Monday 0; a Sunday gives
        // (0+6)%7 = 6, stepping back six days to Monday.
        int daysSinceMonday = ((int)local.DayOfWeek + 6) % 7;
        return local.Date.AddDays(-daysSinceMonday);
    }

    private static DateTime GetGfsYearStart(DateTime local, int anchorMonth)
    {
        // Out-of-range anchors fall back to January. With anchor 4 and a February date in year Y,
        // the year-Y anchor lies ahead, so the key is April 1 of Y-1.
        int resolvedAnchorMonth = (anchorMonth >= 1) && (anchorMonth <= 12) ? anchorMonth : 1;
        DateTime yearAnchorInCurrentYear = new DateTime(local.Year, resolvedAnchorMonth, 1);
        return (local.Date >= yearAnchorInCurrentYear) ? yearAnchorInCurrentYear : yearAnchorInCurrentYear.AddYears(-1);
    }

    private static Logger Log => LogManager.GetCurrentClassLogger();
}
