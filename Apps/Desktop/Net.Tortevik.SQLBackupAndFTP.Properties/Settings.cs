using System.Configuration;

namespace Net.Tortevik.SQLBackupAndFTP.Properties
{
	/// <summary>
	/// The user's settings of the desktop app, kept in the user's configuration file: where the
	/// main window was, and whether it was maximized (NaN: not saved yet).
	/// </summary>
	public sealed class Settings : ApplicationSettingsBase
	{
		public static Settings Default { get; } = (Settings)Synchronized(new Settings());

		[UserScopedSetting, DefaultSettingValue("NaN")]
		public double Top
		{
			get { return (double)this[nameof(Top)]; }
			set { this[nameof(Top)] = value; }
		}

		[UserScopedSetting, DefaultSettingValue("NaN")]
		public double Left
		{
			get { return (double)this[nameof(Left)]; }
			set { this[nameof(Left)] = value; }
		}

		[UserScopedSetting, DefaultSettingValue("NaN")]
		public double Height
		{
			get { return (double)this[nameof(Height)]; }
			set { this[nameof(Height)] = value; }
		}

		[UserScopedSetting, DefaultSettingValue("NaN")]
		public double Width
		{
			get { return (double)this[nameof(Width)]; }
			set { this[nameof(Width)] = value; }
		}

		[UserScopedSetting, DefaultSettingValue("False")]
		public bool Maximized
		{
			get { return (bool)this[nameof(Maximized)]; }
			set { this[nameof(Maximized)] = value; }
		}
	}
}
