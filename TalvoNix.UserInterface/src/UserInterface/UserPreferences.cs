using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;

namespace TalvoNix.UserInterface
{
	/// <summary>
	/// The user's own settings: named text preferences, binary preferences, the answers given to
	/// "don't ask again" questions, and the values of a form's controls. They are kept in
	/// UserPreferences.xml in the user's application data folder (FilePath).
	/// </summary>
	public static class UserPreferences
	{
		public enum FormCaptions
		{
			CodeOnly,
			CodeAndDescription,
			DescriptionOnly
		}

		/// <summary>
		/// A control whose Tag is this is left out of LoadPreferences/SavePreferences.
		/// </summary>
		public const string PreferenceIgnoreTag = "PreferenceIgnore";
		public const string UserPreferenceTitleBars = "UserPreferenceTitleBars";

		private const string PreferencePrefix = "Preference.";
		private const string ResponsePrefix = "Response.";
		private const string BinaryPrefix = "Binary.";
		private const string FormPrefix = "Form.";

		private static readonly object sLock = new object();
		private static Dictionary<string, string> sValues;

		public static string FilePath { get; set; } = Path.Combine(
			Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "TalvoNix", "UserPreferences.xml");

		private static Dictionary<string, string> Values
		{
			get
			{
				if (sValues == null)
				{
					sValues = new Dictionary<string, string>();
					if (File.Exists(FilePath))
					{
						foreach (XElement entry in XDocument.Load(FilePath).Root.Elements("entry"))
							sValues[(string)entry.Attribute("key")] = entry.Value;
					}
				}
				return sValues;
			}
		}

		private static string Get(string key)
		{
			lock (sLock)
			{
				string value;
				return Values.TryGetValue(key, out value) ? value : null;
			}
		}

		private static void Set(string key, string value)
		{
			lock (sLock)
			{
				if (value == null)
					Values.Remove(key);
				else
					Values[key] = value;
				Write();
			}
		}

		private static void RemoveAll(string prefix)
		{
			lock (sLock)
			{
				foreach (string key in Values.Keys.Where(k => k.StartsWith(prefix)).ToList())
					Values.Remove(key);
				Write();
			}
		}

		private static void Write()
		{
			Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
			new XDocument(new XElement("preferences",
				Values.Select(pair => new XElement("entry", new XAttribute("key", pair.Key), pair.Value)))).Save(FilePath);
		}

		/// <summary>
		/// Null when the preference was never saved.
		/// </summary>
		public static string GetUserPreference(string name)
		{
			return Get(PreferencePrefix + name);
		}

		public static void SaveUserPreference(string name, string value)
		{
			Set(PreferencePrefix + name, value);
		}

		public static byte[] GetBinaryUserPreference(string name)
		{
			string value = Get(BinaryPrefix + name);
			return value == null ? null : Convert.FromBase64String(value);
		}

		public static void SaveBinaryUserPreference(string name, byte[] data)
		{
			Set(BinaryPrefix + name, data == null ? null : Convert.ToBase64String(data));
		}

		/// <summary>
		/// The answers saved for a question; an empty array when the user was never asked or asked
		/// to be asked again.
		/// </summary>
		public static bool[] GetUserResponse(string responseCode)
		{
			string value = Get(ResponsePrefix + responseCode);
			if (string.IsNullOrEmpty(value))
				return new bool[0];
			return value.Split(',').Select(bool.Parse).ToArray();
		}

		public static void SaveUserResponse(string responseCode, params bool[] responses)
		{
			Set(ResponsePrefix + responseCode, string.Join(",", responses.Select(r => r.ToString())));
		}

		public static void ClearUserResponse(string responseCode)
		{
			Set(ResponsePrefix + responseCode, null);
		}

		public static void ClearUserResponses()
		{
			RemoveAll(ResponsePrefix);
		}

		/// <summary>Removes the saved preferences whose names start with the prefix.</summary>
		public static void ClearUserPreferences(string namePrefix)
		{
			RemoveAll(PreferencePrefix + namePrefix);
		}

		public static void ClearUserPreferences()
		{
			RemoveAll(PreferencePrefix);
			RemoveAll(BinaryPrefix);
			RemoveAll(FormPrefix);
		}

		/// <summary>
		/// The saved check state of a setting, or defaultValue when it was never saved.
		/// </summary>
		public static bool IsCheckedByDefault(string name, bool defaultValue)
		{
			string value = GetUserPreference(name);
			bool result;
			return value != null && bool.TryParse(value, out result) ? result : defaultValue;
		}

		/// <summary>
		/// Saves the value only when it differs from the default, so a setting left at its
		/// default follows a later change of the default.
		/// </summary>
		public static void SaveBooleanSetting(bool value, string name, bool defaultValue)
		{
			SaveUserPreference(name, value == defaultValue ? null : value.ToString());
		}

		public static bool AutoIncludeJobInConnectedAnalytics
		{
			get { return IsCheckedByDefault("AutoIncludeJobInConnectedAnalytics", false); }
			set { SaveBooleanSetting(value, "AutoIncludeJobInConnectedAnalytics", false); }
		}

		/// <summary>
		/// The currency remembered for new jobs; null when the user is to be asked.
		/// </summary>
		public static TalvoNix.DataAccess.CurrencyInfo DefaultJobCurrencyInfo
		{
			get
			{
				byte[] data = GetBinaryUserPreference("DefaultJobCurrencyInfo");
				return data == null ? null : TalvoNix.DataAccess.CurrencyInfo.Deserialize(data);
			}
			set { SaveBinaryUserPreference("DefaultJobCurrencyInfo", value?.Serialize()); }
		}

		public static bool AskTotalCostQuestion
		{
			get { return IsCheckedByDefault("AskTotalCostQuestion", true); }
			set { SaveBooleanSetting(value, "AskTotalCostQuestion", true); }
		}

		public static bool GroupSummaryInGroupRow
		{
			get { return IsCheckedByDefault("GroupSummaryInGroupRow", false); }
			set { SaveBooleanSetting(value, "GroupSummaryInGroupRow", false); }
		}

		public static bool NavigatorTabFocusOnRecordCloseIsOpenedBy
		{
			get { return IsCheckedByDefault("NavigatorTabFocusOnRecordCloseIsOpenedBy", false); }
			set { SaveBooleanSetting(value, "NavigatorTabFocusOnRecordCloseIsOpenedBy", false); }
		}

		public static string VisualStyleName
		{
			get { return GetUserPreference("VisualStyleName"); }
			set { SaveUserPreference("VisualStyleName", value); }
		}

		/// <summary>
		/// Puts back the values SavePreferences kept for the form's check boxes, radio buttons,
		/// text boxes and combo boxes (by control name).
		/// </summary>
		public static void LoadPreferences(string formName, Control form)
		{
			foreach (Control control in PreferenceControls(form))
			{
				string value = Get(FormPrefix + formName + "." + control.Name);
				if (value == null)
					continue;
				if (control is CheckBox)
					((CheckBox)control).Checked = bool.Parse(value);
				else if (control is RadioButton)
					((RadioButton)control).Checked = bool.Parse(value);
				else
					control.Text = value;
			}
		}

		public static void SavePreferences(string formName, Control form)
		{
			foreach (Control control in PreferenceControls(form))
			{
				string value;
				if (control is CheckBox)
					value = ((CheckBox)control).Checked.ToString();
				else if (control is RadioButton)
					value = ((RadioButton)control).Checked.ToString();
				else
					value = control.Text;
				Set(FormPrefix + formName + "." + control.Name, value);
			}
		}

		private static IEnumerable<Control> PreferenceControls(Control parent)
		{
			foreach (Control control in parent.Controls)
			{
				if (PreferenceIgnoreTag.Equals(control.Tag))
					continue;
				if (!string.IsNullOrEmpty(control.Name) &&
					(control is CheckBox || control is RadioButton || control is TextBoxBase || control is ComboBox))
					yield return control;
				foreach (Control child in PreferenceControls(control))
					yield return child;
			}
		}
	}
}
