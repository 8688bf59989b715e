using System;
using DorneDex.App.Context.Model.Common;

namespace DorneDex.App.Context.Model.App.Settings
{
	/// <summary>
	/// General page of the settings window.
	/// </summary>
	public class AppGeneralSettingsModel : DataModel
	{
		private bool _testDbmsConnectionBeforeSave;

		public AppGeneralSettingsModel(AppSettingsModel appSettings)
		{
			// Only the designer may pass a null parent.
			AppSettings = IsDesignMode ? appSettings : (appSettings ?? throw new ArgumentNullException(nameof(appSettings)));
		}

		public AppSettingsModel AppSettings { get; }

		/// <summary>
		/// Test a database connection before it is saved.
		/// </summary>
		public bool TestDbmsConnectionBeforeSave
		{
			get => _testDbmsConnectionBeforeSave;
			set
			{
				if (_testDbmsConnectionBeforeSave != value)
				{
					RaisePropertyChanging(nameof(TestDbmsConnectionBeforeSave));
					_testDbmsConnectionBeforeSave = value;
					RaisePropertyChanged(nameof(TestDbmsConnectionBeforeSave));
				}
			}
		}
	}
}
