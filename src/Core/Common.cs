using System;
using System.Configuration;
using System.Runtime.InteropServices;

namespace Torrimex.Obdatra.Common
{
	/// <summary>
	/// Settings read from the program's appSettings, each with a default when absent.
	/// </summary>
	public static class AppSettingsHelper
	{
		public static int MillisecondsToKeepMasterStatusDialogOpenAfterConflictResolution
		{
			get { return GetInt("MillisecondsToKeepMasterStatusDialogOpenAfterConflictResolution", 3000); }
		}

		// A node whose last report is older than this is taken to be offline
		public static int MillisecondsBeforeNodeStatusTimesOut
		{
			get { return GetInt("MillisecondsBeforeNodeStatusTimesOut", 5000); }
		}

		private static int GetInt(string key, int defaultValue)
		{
			int value;
			if (Int32.TryParse(ConfigurationManager.AppSettings[key], out value))
			{
				return value;
			}
			return defaultValue;
		}
	}

	/// <summary>
	/// This node's own settings, kept in the program's appSettings.
	/// </summary>
	public class NodeConfigHelper
	{
		private static NodeConfigHelper _instance = new NodeConfigHelper();
		public static NodeConfigHelper Instance
		{
			get { return _instance; }
		}

		public string MasterNode
		{
			get
			{
				KeyValueConfigurationElement masterNode = OpenConfiguration().AppSettings.Settings["MasterNode"];
				return masterNode == null ? String.Empty : masterNode.Value;
			}
			set
			{
				Configuration config = OpenConfiguration();
				config.AppSettings.Settings.Remove("MasterNode");
				config.AppSettings.Settings.Add("MasterNode", value);
				config.Save(ConfigurationSaveMode.Modified);
			}
		}

		// The configuration file that the program's appSettings are read from
		private static Configuration OpenConfiguration()
		{
			ExeConfigurationFileMap map = new ExeConfigurationFileMap();
			map.ExeConfigFilename = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
			return ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None);
		}
	}

	/// <summary>
	/// Version compares for the installers; an installer can be installed when it is not
	/// older than the running software (RUNTIMEOEMREV).
	/// </summary>
	public static class InstallHelper
	{
		public static bool IsNSUpgradeNewerThanNSImage(int upgradeMajor, int upgradeMinor, int upgradeMicro,
			int imageMajor, int imageMinor, int imageMicro)
		{
			return new Version(upgradeMajor, upgradeMinor, upgradeMicro) > new Version(imageMajor, imageMinor, imageMicro);
		}

		public static bool CanInstallNSUpgradeMsi(int major, int minor, int micro)
		{
			Version running = ParseVersion(Environment.GetEnvironmentVariable("RUNTIMEOEMREV"));
			return running == null || new Version(major, minor, micro) >= running;
		}

		public static bool CanInstallNSImageMsi(int major, int minor, int micro)
		{
			return CanInstallNSUpgradeMsi(major, minor, micro);
		}

		// A version "x.y.z", or null when there is none
		public static Version ParseVersion(string text)
		{
			Version version;
			if (Version.TryParse(text, out version))
			{
				return version;
			}
			return null;
		}
	}

	public static class WindowOperations
	{
		public static readonly IntPtr HWND_TOPMOST = new IntPtr(-1);
		public const uint SWP_NOSIZE = 0x0001;
		public const uint SWP_NOMOVE = 0x0002;

		[DllImport("user32.dll")]
		public static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int cx, int cy, uint uFlags);
	}
}
