/*
 * Stores report print settings as per-user string preferences through UserPreferences and puts
 * them back onto DevExpress page settings, grid print options and the page header and footer.
 * Margins are saved as four pipe-joined integers, fonts as name|size|style and booleans as their
 * ToString text. Loaders fall back to fixed defaults when a value is absent or unusable, or when
 * forceDefault is true. Paper kind and orientation are not written to preferences: they are copied
 * into the grid's SavedPageSettings object and read back from it. Save and load methods share keys
 * under "ReportSettings.", so both sides must change together.
 */
using System;
using System.Drawing;
using System.Drawing.Printing;

using DevExpress.XtraPrinting;
using DevExpress.XtraPrinting.Drawing;


using TalvoNix.UserInterface;
using TalvoNix.SecurityServices;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.ReportServices
{
    public class PageSettingsPersistence
    {
        public virtual void SaveMargins(XtraPageSettings pageSettings)
        {
            //margins
            String margins = pageSettings.Margins.Left.ToString() + "|" 
                + pageSettings.Margins.Right.ToString() + "|" 
                + pageSettings.Margins.Top.ToString() + "|" 
                + pageSettings.Margins.Bottom.ToString();
            UserPreferences.SaveUserPreference("ReportSettings.Margins", margins);
        }

        public virtual Margins LoadMargins(bool forceDefault)
        {
            Margins margins = null;
            if (forceDefault == false)
            {
                String marginSetting = UserPreferences.GetUserPreference("ReportSettings.Margins");
                // A null or empty preference leaves margins null, so the default below is used.
                if (marginSetting != null && marginSetting.Length > 0)
                {
                    String[] marginParts = marginSetting.Split(new char[] { '|' });
                    // Any other part count, such as "21|25|75", is ignored and the defaults are
                    // used; a non-numeric part makes Convert.ToInt32 throw out of this method.
                    if (marginParts.Length == 4)
                    {
                        margins = new Margins();
                        margins.Left = Convert.ToInt32(marginParts[0]);
                        margins.Right = Convert.ToInt32(marginParts[1]);
                        margins.Top = Convert.ToInt32(marginParts[2]);
                        margins.Bottom = Convert.ToInt32(marginParts[3]); 
                    }
                }
            }
            // Margins is a reference type, so this is a null check; it is true when forceDefault
            // is set or the stored text was missing or had the wrong part count.
            if (margins == default(Margins))
            {
                // The System.Drawing.Printing.Margins constructor takes left, right, top, bottom
                // in hundredths of an inch.
                margins = new Margins(21, 25, 75, 100);
            }
            return margins;
        }

        public virtual void SavePageSettingsEx(GridControlEx grid, XtraPageSettings pageSettings)
        {
            // Only the grid's in-memory SavedPageSettings object is updated; when it is null, the
            // paper kind and orientation are dropped.
            PageSettingsEx pageSettingsEx = grid.SavedPageSettings;
            if (pageSettingsEx != null)
            {
                pageSettingsEx.PaperKind = pageSettings.PaperKind;
                pageSettingsEx.Landscape = pageSettings.Landscape;
            }
        }

        public virtual void LoadPageSettingsEx(IPrintable printable, out bool landscape, out PaperKind paperKind, out bool isDefault)
        {
            PageSettingsEx pageSettingsEx = null;
            // Any printable that is not a GridControlEx, or a grid with no saved settings, gets
            // landscape Letter with isDefault true, so every out parameter is assigned on both
            // paths.
            if (printable is GridControlEx)
            {
                pageSettingsEx = ((GridControlEx)printable).SavedPageSettings;
            }
            if (pageSettingsEx != null)
            {
                landscape = pageSettingsEx.Landscape;
                paperKind = pageSettingsEx.PaperKind;
                isDefault = pageSettingsEx.IsDefault;
            }
            else
            {
                landscape = true;
                paperKind = PaperKind.Letter;
                isDefault = true;
            }       
        }

        public virtual void LoadOptionsPrint(GridControlEx gridEx)
        {
            // GetFont returns null for a missing or malformed value, so CustomFont can be set to
            // null; CleanBool keeps foreground colors on and background colors off unless a valid
            // stored value says otherwise.
            gridEx.OptionsPrintEx.CustomFont = GetFont(UserPreferences.GetUserPreference("ReportSettings.Font"));
            gridEx.OptionsPrintEx.UseForeColor = CleanBool(UserPreferences.GetUserPreference("ReportSettings.UseForeColor"), true);
            gridEx.OptionsPrintEx.UseBackColor = CleanBool(UserPreferences.GetUserPreference("ReportSettings.UseBackColor"), false);

            // These view options are not persisted and are set again on every load, replacing any
            // earlier values.
            gridEx.PrimaryView.OptionsPrint.AutoWidth = false;
            gridEx.PrimaryView.OptionsPrint.PrintHeader = true;
            gridEx.PrimaryView.OptionsPrint.PrintFooter = true;
            gridEx.PrimaryView.OptionsPrint.PrintGroupFooter = true;
            gridEx.PrimaryView.OptionsPrint.PrintHorzLines = true;
            gridEx.PrimaryView.OptionsPrint.PrintVertLines = true;
            gridEx.PrimaryView.OptionsPrint.PrintDetails = true;
            gridEx.PrimaryView.OptionsPrint.ExpandAllDetails = false;
            gridEx.PrimaryView.OptionsPrint.ExpandAllGroups = false;
            gridEx.PrimaryView.OptionsPrint.AllowMultilineHeaders = true;
            gridEx.PrimaryView.AppearancePrint.HeaderPanel.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;

            // Called after multiline headers and header word wrap are turned on above.
            HDPrintHelper.CalculateColumnHeaderHeight(gridEx);
        }

        public virtual void SaveOptionsPrint(GridControlEx gridEx)
        {
            // A null font is saved as an empty string, which GetFont later reads back as null.
            UserPreferences.SaveUserPreference("ReportSettings.Font", GetFontString(gridEx.OptionsPrintEx.CustomFont));
            // Boolean.ToString writes "True" or "False", which Convert.ToBoolean in CleanBool
            // accepts.
            UserPreferences.SaveUserPreference("ReportSettings.UseBackColor", gridEx.OptionsPrintEx.UseBackColor.ToString());
            UserPreferences.SaveUserPreference("ReportSettings.UseForeColor", gridEx.OptionsPrintEx.UseForeColor.ToString());
        }

        public virtual void SaveHeadFootSettings(PageHeaderFooter phf)
        {
            SaveHeadFootArea("ReportSettings.Header.", phf.Header);
            SaveHeadFootArea("ReportSettings.Footer.", phf.Footer);
        }

        /// <summary>
        /// Keys are the prefix plus Font, Left, Middle or Right, for example
        /// "ReportSettings.Header.Left"; content slots 0, 1 and 2 map to left, middle and right,
        /// the same order LoadHeadFootSettings adds them in.
        /// </summary>
        protected void SaveHeadFootArea(String prefName, PageArea area)
        {
            String font = GetFontString(area.Font);
            String left = area.Content[0];
            String middle = area.Content[1];
            String right = area.Content[2];

            UserPreferences.SaveUserPreference(prefName + "Font", font);
            UserPreferences.SaveUserPreference(prefName + "Left", left);
            UserPreferences.SaveUserPreference(prefName + "Middle", middle);
            UserPreferences.SaveUserPreference(prefName + "Right", right);
        }

        public virtual void LoadHeadFootSettings(PageHeaderFooter phf, bool forceDefault)
        {
            Font headerFont = null;
            String headerLeft = null;
            String headerRight = null;
            String headerMiddle = null;

            // When forceDefault is true, all four values stay null and every part takes its
            // default.
            if (forceDefault == false)
            {
                headerFont = GetFont(UserPreferences.GetUserPreference("ReportSettings.Header.Font"));
                headerLeft = UserPreferences.GetUserPreference("ReportSettings.Header.Left");
                headerRight = UserPreferences.GetUserPreference("ReportSettings.Header.Right");
                headerMiddle = UserPreferences.GetUserPreference("ReportSettings.Header.Middle");
            }
            String[] headerDefaults = GetHeaderDefaults();
            // Only null triggers a default, so a stored empty string for a content part is kept as
            // blank, while an empty font string comes back from GetFont as null and gets the
            // default font.
            if (headerFont == null)
            {
                headerFont = new Font(FontFamily.GenericSansSerif.Name, 10, FontStyle.Bold);
            }
            if (headerLeft == null)
            {
                headerLeft = headerDefaults[0];
            }
            if (headerMiddle == null)
            {
                headerMiddle = headerDefaults[1];
            }
            if (headerRight == null)
            {
                headerRight = headerDefaults[2];
            }
            // Clearing first leaves exactly three entries, in left, middle, right order.
            phf.Header.Content.Clear();
            phf.Header.Content.AddRange(new String[] { headerLeft, headerMiddle, headerRight });
            phf.Header.Font = headerFont;

            Font footerFont = null;
            String footerLeft = null;
            String footerRight = null;
            String footerMiddle = null;
            if (forceDefault == false)
            {
                footerFont = GetFont(UserPreferences.GetUserPreference("ReportSettings.Footer.Font"));
                footerLeft = UserPreferences.GetUserPreference("ReportSettings.Footer.Left");
                footerRight = UserPreferences.GetUserPreference("ReportSettings.Footer.Right");
                footerMiddle = UserPreferences.GetUserPreference("ReportSettings.Footer.Middle");
            }
            String[] footerDefaults = GetFooterDefaults();
            if (footerFont == null)
            {
                // The default footer font is 6-point bold sans serif, smaller than the 10-point
                // header default.
                footerFont = new Font(FontFamily.GenericSansSerif.Name, 6, FontStyle.Bold);
            }
            if (footerLeft == null)
            {
                footerLeft = footerDefaults[0];
            }
            if (footerMiddle == null)
            {
                footerMiddle = footerDefaults[1];
            }
            if (footerRight == null)
            {
                footerRight = footerDefaults[2];
            }
            phf.Footer.Content.Clear();
            phf.Footer.Content.AddRange(new String[] { footerLeft, footerMiddle, footerRight });
            phf.Footer.Font = footerFont;
            phf.Footer.LineAlignment = BrickAlignment.Center;

        }

        /// <summary>
        /// Array positions 0, 1 and 2 are the left, middle and right texts; the left text starts
        /// with " \r\n", so its bracketed text begins on the second line.
        /// </summary>
        protected String[] GetHeaderDefaults()
        {
            //Left, Middle, Right Header
            return new String[]
            {
                " \r\n[Company Name]\r\n[Job]",
                "[Register Name]",
                ""
            };
        }

        /// <summary>
        /// The first footer text passes the date and time tokens as format arguments 0 and 1 and
        /// then appends " [Version]"; the other two texts also come from UIContent resources.
        /// </summary>
        protected String[] GetFooterDefaults()
        {
            //Left, Middle, Right Footer
            return new String[]
            {
                String.Format(UIContent.HDPrintableComponentFooterDate, "[Date Printed]", "[Time Printed]") + " [Version]",
                UIContent.HDCopyright,
                String.Format(UIContent.HDPrintableComponentFooterPage, "[Page # of Pages #]")
            };
        }

        public virtual void LoadWatermark(Watermark watermark)
        {
        }

        public virtual void SaveWatermark(Watermark watermark)
        {
        }

        /// <summary>
        /// Expects the name|size|style form written by GetFontString, for example "Arial|10|1" for
        /// 10-point bold Arial; a null or empty input returns null without parsing.
        /// </summary>
        public static Font GetFont(String fontString)
        {
            Font result = null;
            try
            {
                if (fontString != null && fontString.Length > 0)
                {
                    String[] fontParts = fontString.Split(new char[] { '|' });
                    String fontName = fontParts[0];
                    Single fontSize = Convert.ToSingle(fontParts[1]);
                    FontStyle fontStyle = (FontStyle)Convert.ToInt32(fontParts[2]);

                    result = new Font(fontName, fontSize, fontStyle);
                }
            }
            catch (Exception ex)
            {
                // Too few parts or a non-numeric size or style ends up here; the exception is
                // logged and null is returned, which the callers replace with their default font.
                LogManager.Log(ex);
            }

            return result;
        }

        public static String GetFontString(Font font)
        {
            if (font != null)
            {
                // The style is written as its integer flag value, so Bold plus Italic is stored as
                // 3, which GetFont casts back.
                return font.Name + "|" + font.Size.ToString() + "|" + ((Int32)font.Style).ToString();
            }
            return "";
        }

        /// <summary>
        /// Null, empty or whitespace input, or text that Convert.ToBoolean rejects such as "yes",
        /// returns defaultValue instead of throwing.
        /// </summary>
        public static Boolean CleanBool(String boolString, Boolean defaultValue)
        {
            Boolean result = defaultValue;
            if (boolString != null && boolString.Trim().Length > 0)
            {
                try
                {
                    result = Convert.ToBoolean(boolString);
                }
                catch
                {
                    result = defaultValue;
                }
            }
            return result;
        }

    }
}
