using System;

namespace TalvoNix.UserInterface
{
	/// <summary>
	/// One row of the BidMaster table ApplicationSettings: a setting shared by all users of the
	/// installation (see <see cref="Utility.GetApplicationSetting"/>).
	/// </summary>
	public class ApplicationSetting
	{
		public string Name { get; set; }
		public string Category { get; set; }
		public string Setting { get; set; }
		public byte[] SettingBinary { get; set; }
		public string LastChangedBy { get; set; }
		public DateTime LastChanged { get; set; }
	}
}
