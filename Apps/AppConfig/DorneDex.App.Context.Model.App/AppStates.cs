using System;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;

namespace DorneDex.App.Context.Model.App
{
	/// <summary>
	/// Small states of the app's windows kept for the run (e.g. the settings page last shown), by
	/// key; a key never set gives default(T).
	/// </summary>
	public static class AppStates
	{
		private static readonly ConditionalWeakTable<AppModel, ConcurrentDictionary<string, object>> States =
			new ConditionalWeakTable<AppModel, ConcurrentDictionary<string, object>>();

		public static void SetAppState(AppModel app, string key, object value)
		{
			GetStates(app)[key ?? throw new ArgumentNullException(nameof(key))] = value;
		}

		public static T GetAppState<T>(AppModel app, string key)
		{
			return GetStates(app).TryGetValue(key ?? throw new ArgumentNullException(nameof(key)), out var value) && value is T t
				? t
				: default(T);
		}

		private static ConcurrentDictionary<string, object> GetStates(AppModel app)
		{
			return States.GetValue(app ?? throw new ArgumentNullException(nameof(app)), x => new ConcurrentDictionary<string, object>());
		}
	}
}
