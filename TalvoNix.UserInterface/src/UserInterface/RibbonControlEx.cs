using System.Collections.Generic;
using System.Linq;

using DevExpress.XtraBars;
using DevExpress.XtraBars.Ribbon;

namespace TalvoNix.UserInterface
{
	/// <summary>
	/// The ribbon of a window: the commands the user put on its quick access toolbar are kept per
	/// window type (InitSettings reads them back once the ribbon is built; they are saved when the ribbon is disposed), and commands can be
	/// put there by the program (AddQuickAccessPredefinedItem).
	/// </summary>
	public class RibbonControlEx : RibbonControl
	{
		private const string QuickAccessPreferencePrefix = "RibbonQuickAccess.";

		private string mSettingsName;

		public new bool AllowKeyTips
		{
			get { return base.AllowKeyTips != DevExpress.Utils.DefaultBoolean.False; }
			set { base.AllowKeyTips = value ? DevExpress.Utils.DefaultBoolean.True : DevExpress.Utils.DefaultBoolean.False; }
		}

		/// <summary>
		/// Puts back on the quick access toolbar the commands saved for the window type
		/// ("id;id;...").
		/// </summary>
		public void InitSettings(string settingsName)
		{
			mSettingsName = settingsName;
			string saved = UserPreferences.GetUserPreference(QuickAccessPreferencePrefix + settingsName);
			if (string.IsNullOrEmpty(saved))
				return;
			foreach (string id in saved.Split(';'))
				AddQuickAccessPredefinedItem(id);
		}

		/// <summary>
		/// The quick access toolbar is saved when the window's ribbon goes away.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && mSettingsName != null)
			{
				IEnumerable<string> ids = QuickToolbarItemLinks.ItemLinks.Cast<BarItemLink>().Select(link => link.Item.Name);
				UserPreferences.SaveUserPreference(QuickAccessPreferencePrefix + mSettingsName, string.Join(";", ids));
				mSettingsName = null;
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Puts the ribbon command with the ID on the quick access toolbar, once.
		/// </summary>
		public void AddQuickAccessPredefinedItem(string id)
		{
			BarItem item = Items[id];
			if (item == null || QuickToolbarItemLinks.ItemLinks.Cast<BarItemLink>().Any(link => link.Item == item))
				return;
			QuickToolbarItemLinks.AddItem(item);
		}
	}
}
