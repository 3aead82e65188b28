using System;
using System.Collections;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Columns;

namespace TalvoNix.UserInterface
{
	/// <summary>
	/// Window helpers of the registers: menu separators, combo boxes, hyperlinks, icons and the
	/// column layout of grids (kept per user, see <see cref="UserPreferences"/>).
	/// </summary>
	public static partial class Utility
	{
		private const string GridLayoutPreferencePrefix = "GridLayout.";

		private static readonly Regex EmailPattern = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$", RegexOptions.Compiled);

		/// <summary>
		/// Hides separators that would show at the start or end of a menu or next to another
		/// separator; the others are shown.
		/// </summary>
		public static void HideExtraSeparators(ToolStripItemCollection items)
		{
			ToolStripItem previousShown = null;
			foreach (ToolStripItem item in items)
			{
				if (item is ToolStripSeparator)
				{
					bool show = previousShown != null && !(previousShown is ToolStripSeparator);
					item.Available = show;
					if (show)
						previousShown = item;
				}
				else if (item.Available)
				{
					previousShown = item;
				}
			}
			if (previousShown is ToolStripSeparator)
				previousShown.Available = false;
		}

		/// <summary>The program's image of the given name (see <see cref="ImageUtility"/>).</summary>
		public static Bitmap GetImage(string imageName, bool useCache)
		{
			return ImageUtility.GetImage(imageName, useCache);
		}

		/// <summary>A window icon made from the program's image of the given name.</summary>
		public static Icon GetIcon(string imageName)
		{
			Bitmap image = ImageUtility.GetImage(imageName, new Size(32, 32), true);
			return image == null ? GetAppIcon() : Icon.FromHandle(image.GetHicon());
		}

		/// <summary>
		/// Fills a combo box with the values; free text is allowed or only the values, and an
		/// empty value is allowed or not.
		/// </summary>
		public static void ConfigureComboBox(object owner, RepositoryItemComboBox properties, IEnumerable values, bool allowFreeText, bool allowNull)
		{
			properties.Items.Clear();
			foreach (object value in values)
				properties.Items.Add(value);
			properties.TextEditStyle = allowFreeText ? TextEditStyles.Standard : TextEditStyles.DisableTextEditor;
			properties.AllowNullInput = allowNull ? DevExpress.Utils.DefaultBoolean.True : DevExpress.Utils.DefaultBoolean.False;
		}

		public static bool IsValidUrl(string text)
		{
			if (string.IsNullOrWhiteSpace(text))
				return false;
			text = text.Trim();
			Uri uri;
			if (Uri.TryCreate(text, UriKind.Absolute, out uri))
				return uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps || uri.Scheme == Uri.UriSchemeFtp || uri.Scheme == Uri.UriSchemeFile;
			return text.StartsWith("www.", StringComparison.OrdinalIgnoreCase) && Uri.TryCreate("http://" + text, UriKind.Absolute, out uri);
		}

		public static bool IsValidEmail(string text)
		{
			return !string.IsNullOrWhiteSpace(text) && EmailPattern.IsMatch(text.Trim());
		}

		/// <summary>Opens the link (a web or file address, or a mail to the address when isEmail).</summary>
		public static void ExecuteHyperlink(string link, bool isEmail)
		{
			string target = link.Trim();
			if (isEmail && !target.StartsWith("mailto:", StringComparison.OrdinalIgnoreCase))
				target = "mailto:" + target;
			else if (!isEmail && target.StartsWith("www.", StringComparison.OrdinalIgnoreCase))
				target = "http://" + target;
			try
			{
				Process.Start(target);
			}
			catch (Exception ex)
			{
				ErrorHandler.Instance.ShowError(ex.Message);
			}
		}

		/// <summary>
		/// Keeps the order, visibility and width of the grid's primary view columns under the
		/// key, for the current user.
		/// </summary>
		public static void SaveGridLayout(object owner, string layoutKey, GridControlEx grid)
		{
			string layout = string.Join(";", grid.PrimaryView.Columns.Cast<GridColumn>()
				.Select(c => c.FieldName + ":" + c.VisibleIndex.ToString(CultureInfo.InvariantCulture) + ":" + c.Width.ToString(CultureInfo.InvariantCulture)));
			UserPreferences.SaveUserPreference(GridLayoutPreferencePrefix + layoutKey, layout);
		}

		/// <summary>
		/// Keeps the grid's column layout under the key; the table name is the key a grid
		/// falls back to when none was kept under its own.
		/// </summary>
		public static void SaveGridLayout(string tableName, string layoutKey, GridControlEx grid, bool isReport)
		{
			SaveGridLayout(null, layoutKey ?? tableName, grid);
		}

		/// <summary>Forgets the saved column layouts of all grids and tree lists.</summary>
		public static void ClearGridLayouts()
		{
			UserPreferences.ClearUserPreferences(GridLayoutPreferencePrefix);
			UserPreferences.ClearUserPreferences("TreeLayout.");
		}

		/// <summary>
		/// Restores the column layout saved under the key (the table name is the fallback key);
		/// false when none was saved.
		/// </summary>
		public static bool LoadGridLayout(string tableName, string layoutKey, GridControlEx grid)
		{
			string layout = UserPreferences.GetUserPreference(GridLayoutPreferencePrefix + layoutKey)
				?? UserPreferences.GetUserPreference(GridLayoutPreferencePrefix + tableName);
			if (string.IsNullOrEmpty(layout))
				return false;

			grid.PrimaryView.BeginUpdate();
			try
			{
				foreach (string entry in layout.Split(';'))
				{
					string[] parts = entry.Split(':');
					GridColumn column = parts.Length == 3 ? grid.PrimaryView.Columns[parts[0]] : null;
					if (column == null)
						continue;
					column.VisibleIndex = int.Parse(parts[1], CultureInfo.InvariantCulture);
					column.Width = int.Parse(parts[2], CultureInfo.InvariantCulture);
				}
			}
			finally
			{
				grid.PrimaryView.EndUpdate();
			}
			return true;
		}
	}
}
