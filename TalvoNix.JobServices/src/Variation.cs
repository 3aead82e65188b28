/*
 * Holds the application-wide colors that mark the state of data-entry controls, and applies them
 * to WinForms and DevExpress controls according to DisplayStyle flags. The mutable static color
 * fields start from built-in values. LoadColors overwrites them from the current user's
 * CustomColors row or from DefaultColors, and SetControlStyle, SetTextBoxLevelStyle and
 * SetRadioButtonStyle read them each time a control is styled. GetColorSettingString encodes only
 * the colors that differ from DefaultColors as "KEY=r,g,b!" pairs; SaveColors stores that string
 * and raises CustomColorsChanged on the GUI thread. Loading, saving and restoring first move
 * themselves onto the business-object thread through BusinessObjectFactory.RequestWork.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraRichEdit;
using TalvoNix.ActiveDirectoryServices;
using TalvoNix.DataAccess;
using TalvoNix.JobServices;
using TalvoNix.UserInterface;
using TalvoNix.UtilityServices.Configuration;
using Color = System.Drawing.Color;

namespace TalvoNix.JobServices {
    /// <summary>
    /// Static-only container, so the color state is shared by every caller and any code may assign
    /// the public fields. Until Initialize or LoadColors runs, fields such as ColorR, ColorP,
    /// ColorPR and ColorD are Color.Empty, and styling a control before then paints with
    /// Color.Empty.
    /// </summary>
    public class Variation {
        
        #region Colors
        
        /// <summary>
        /// ColorSB and ColorS follow the system window colors and are not part of the saved
        /// setting. SetControlStyle uses ColorSB as the editable back color and ColorS as the
        /// normal text color.
        /// </summary>
        public static Color ColorSB = SystemColors.Window;
        public static Color ColorS = SystemColors.WindowText;
        /// <summary>
        /// ColorN starts as Red, but the "N" key belongs to the saved setting, so loading replaces
        /// it with the stored value or DefaultColors.ColorN. ColorV colors the text of controls
        /// whose value varies.
        /// </summary>
        public static Color ColorN =  Color.Red;
        public static Color ColorV = Color.DarkRed;
        /// <summary>
        /// SetControlStyle reads ColorR for read-only controls, ColorP for protected ones, ColorPR
        /// for protected read-only ones and ColorD for disabled ones. All of them stay empty until
        /// a load or a Restore method fills them.
        /// </summary>
        public static Color ColorR = Color.Empty;
        public static Color ColorP = Color.Empty;
        public static Color ColorPR = Color.Empty;
        public static Color ColorD = Color.Empty;
        public static Color ColorA = Color.Empty;
        /// <summary>
        /// ColorCIA is saved under the "CIA" key and is restored with the data-entry indicator
        /// group.
        /// </summary>
        public static Color ColorCIA = Variation.DefaultColors.ColorCIA;
        /// <summary>
        /// ColorL, ColorLP, ColorW and ColorH are not written to the setting string.
        /// SetControlStyle picks ColorW as the text color when bit 64 of the style is set.
        /// </summary>
        public static Color ColorL = Color.FromArgb(28, 000, 234);
        public static Color ColorLP = Color.DarkGreen;
        public static Color ColorW = Color.Red;
        /// <summary>
        /// ColorC starts from DefaultColors.ColorL1 but is never saved or loaded, so changing
        /// ColorL1 does not change it. SetControlStyle paints it when bit 65536 of the style is
        /// set.
        /// </summary>
        public static Color ColorC = Variation.DefaultColors.ColorL1;
        /// <summary>
        /// ColorADJ, ColorQF, ColorAQW, ColorOR and ColorUR are saved under ADJ, QF, AQW, OR and
        /// UR. They are reset together with the other data-entry indicator colors.
        /// </summary>
        public static Color ColorADJ = Variation.DefaultColors.ColorADJ;
        public static Color ColorQF = Variation.DefaultColors.ColorQF; 
        public static Color ColorAQW = Variation.DefaultColors.ColorAQW; 
        public static Color ColorH = Color.Blue;
        public static Color ColorOR = Variation.DefaultColors.ColorOR;
        public static Color ColorUR = Variation.DefaultColors.ColorUR; 


        /// <summary>
        /// These backgrounds are fixed when the type is initialized and are not part of the saved
        /// setting.
        /// </summary>
        public static readonly Color ColorGroupBackground = Color.FromArgb(255, 225, 225, 225);
        public static readonly Color ColorAwardItemBackground = Color.FromArgb(230, 235, 216);
        public static readonly Color ColorIncompleteQuoteBackground = Color.FromArgb(204, 204, 204);

        // Minority Setup colors
        public static Color ColorMBE = ControlPaint.LightLight(Color.MediumPurple);
        /// <summary>
        /// The lightened starting values of this group, ColorMBE included, last only until colors
        /// are loaded. Every Load or Restore path then assigns the stored value or the
        /// DefaultColors value, which is a different, unlightened color.
        /// </summary>
        public static Color ColorWBE = ControlPaint.LightLight(Color.Pink);
        public static Color ColorDBE = ControlPaint.LightLight(Color.LightGoldenrodYellow);
        public static Color ColorOBE1 = ControlPaint.LightLight(Color.LightGray);
        public static Color ColorOBE2 = ControlPaint.LightLight(Color.DarkGray);
        public static Color ColorOBE3 = ControlPaint.LightLight(Color.Gray);
        public static Color ColorOBE4 = ControlPaint.LightLight(Color.DimGray);
        public static Color ColorOBE5 = ControlPaint.LightLight(Color.LightSlateGray);
        public static Color ColorOBE6 = ControlPaint.LightLight(Color.SlateGray);
        public static Color ColorOBE7 = ControlPaint.LightLight(Color.DarkSlateGray);

        // SubstituteQuoteRanking colors
        public static Color ColorLowestSplittableQuote = Variation.DefaultColors.ColorLowestSplittableQuote;
        /// <summary>
        /// The substitute ranking colors are saved under LSQ, DETAIL, PLUG and ALSQ, and
        /// LoadSubstituteQuoteRankingColorSetting reads them back.
        /// </summary>
        public static Color ColorDetail = Variation.DefaultColors.ColorDetail;
        public static Color ColorPlug = Variation.DefaultColors.ColorPlug;
        public static Color ColorAwardedSplittableQuote = Variation.DefaultColors.ColorAwardedSplittableQuote;
        #endregion

        #region Highlight Colors

        /// <summary>
        /// The highlight colors are read once, at type initialization, from VisualStyleHelper or
        /// fixed values, and none of them is part of the saved setting.
        /// </summary>
        public static Color ColorHSB = UserInterface.VisualStyleHelper.Colors.SelectedFocused;
        public static Color ColorHSBX = UserInterface.VisualStyleHelper.Colors.SelectedUnfocused;
        public static Color ColorHR = UserInterface.VisualStyleHelper.Colors.SelectedFocusedReadOnly;
        public static Color ColorHPR = Color.FromArgb(49,164,197);
        public static Color ColorHD = Color.FromArgb(140, 140, 140);
        public static Color ColorHS = Color.White;
        public static Color ColorHL = Color.Yellow;
        public static Color ColorHH = Color.Yellow;

        #endregion
        /// <summary>
        /// SetControlStyle puts this text into a control in place of its value when that value
        /// varies. It is read once from UIContent.
        /// </summary>
        public static readonly string VariationText = UIContent.VariationText;
        
        // Custom Colors

        public static Color ColorL1 = Color.Empty;
        /// <summary>
        /// SetTextBoxLevelStyle picks one of these level back colors, ColorL1 included, from the
        /// style bits. Until loaded they are Color.Empty, and an empty level color leaves the text
        /// box without a custom back color.
        /// </summary>
        public static Color ColorL2 = Color.Empty;
        public static Color ColorL3 = Color.Empty;
        public static Color ColorL4 = Color.Empty;
        public static Color ColorL5 = Color.Empty;

        // Alter colors for the item level based on selection in options menu

        public static Color ColorAL1 = Color.Empty;
        /// <summary>
        /// ColorAL1 to ColorAL5 are saved under AL1 to AL5 and are reset together with the
        /// hierarchy level colors.
        /// </summary>
        public static Color ColorAL2 = Color.Empty;
        public static Color ColorAL3 = Color.Empty;
        public static Color ColorAL4 = Color.Empty;
        public static Color ColorAL5 = Color.Empty;

        /// <summary>
        /// NaN compares unequal to every value, itself included, so test this constant with
        /// double.IsNaN rather than ==.
        /// </summary>
        public const double VariationNumber = double.NaN;
        public static readonly Guid VariationGuid = new Guid("BADBADFF-1234-4321-5678-9012CBDABDAC");
        /// <summary>
        /// OnCustomColorsChanged raises this event with a null sender. SaveColors queues that call
        /// on the GUI thread after each save request, and because the event is static it keeps
        /// every subscriber referenced.
        /// </summary>
        public static event EventHandler CustomColorsChanged;

        /// <summary>
        /// The null argument makes LoadColors read the current user's stored setting instead of
        /// taking one from the caller. If no setting is stored, every group is reset to its
        /// defaults.
        /// </summary>
        public static void Initialize() {
            Variation.LoadColors(null);
        }

        /// <summary>
        /// The null variation flag makes the private overload set Enabled directly and skip the
        /// whole varies step, so neither the text nor the text color is touched.
        /// </summary>
        public static void SetControlStyleIgnoreVariation(Control c, DisplayStyle style) {
            Variation.SetControlStyle(c, (object)null, style);
        }

        /// <summary>
        /// The flag is boxed, so the private overload sees a non-null value. Enabling then goes
        /// through HDBaseForm.SetControlEnabled when the control is on such a form, and the varies
        /// step runs.
        /// </summary>
        public static void SetControlStyle(Control c, bool varies, DisplayStyle style) {
            Variation.SetControlStyle(c, (object)varies, style);
        }

        /// <summary>
        /// The style is applied in four ordered passes: the enabled and read-only state, the base
        /// back color, the varies text and text color, and finally the override back colors for bit
        /// 65536, for the disabled flag and for bit 131072. Later passes overwrite the back color
        /// chosen earlier, so reordering them changes which color wins. For example, a read-only
        /// text box with bit 131072 set ends with ColorADJ, not ColorR.
        /// </summary>
        private static void SetControlStyle(Control c, object varies, DisplayStyle style) {
            // Each flag is its own bit test, so one style can be read-only, disabled and protected
            // at the same time.
            bool isReadOnly = (style & DisplayStyle.ReadOnly) != DisplayStyle.Normal;
            bool isDisabled = (style & DisplayStyle.Disabled) != DisplayStyle.Normal;
            bool isLabel = c is Label;
            // This is null when the control has no form or its form is not an HDBaseForm. Enabled
            // is then set directly, even when a varies value is given.
            HDBaseForm findForm = c.FindForm() as HDBaseForm;
            // A WinForms text box is disabled as well as marked ReadOnly when it is read-only. Its
            // back color comes from the later back-color pass.
            if (c is TextBoxBase)
            {
                if (!isLabel)
                {
                    ((TextBoxBase)(object)c).ReadOnly = isReadOnly;
                    if (findForm != null && varies != null)
                        findForm.SetControlEnabled(c, !isReadOnly);
                    else
                        c.Enabled = !isReadOnly;
                }
            }
            else if (c is BaseEdit)
            {
                // The LookUpEdit's editor buttons are switched on or off apart from
                // Properties.ReadOnly, which is set just after. An InvalidOperationException while
                // walking them is logged as a warning, and styling goes on.
                if (c is LookUpEdit)
                {
                    try
                    {
                        foreach (EditorButton editorButton in ((RepositoryItemButtonEdit)((LookUpEdit)(object)c).Properties).Buttons)
                            editorButton.Enabled = !isReadOnly;
                    }
                    catch (InvalidOperationException ex)
                    {
                        LogManager.Log(Level.Warning, (Exception)ex);
                    }
                }
                ((BaseEdit)(object)c).Properties.ReadOnly = isReadOnly;
                // DevExpress editors follow the same rule as text boxes: a read-only editor is
                // also disabled.
                if (findForm != null && varies != null)
                    findForm.SetControlEnabled(c, !isReadOnly);
                else
                    c.Enabled = !isReadOnly;
            }
            else if (!isLabel)
            {
                // Any other control except a label only has its enabled state set. Labels keep
                // their Enabled value.
                if (findForm != null && varies != null)
                    findForm.SetControlEnabled(c, !isReadOnly);
                else
                    c.Enabled = !isReadOnly;
            }
            bool isProtected = (style & DisplayStyle.Protected) != DisplayStyle.Normal;
            // A label with a FixedSingle border is colored like an entry field. A plain label gets
            // no back color in any pass.
            bool isBorderedLabel = isLabel && ((Label)(object)c).BorderStyle == BorderStyle.FixedSingle;
            bool isPlainLabel = isLabel && !isBorderedLabel;
            // A read-only DevExpress editor is disabled, so its colors go into AppearanceDisabled
            // rather than Appearance. A CheckEdit keeps its own back color unless it is protected.
            if (c is BaseEdit)
            {
                BaseEdit baseEdit = (BaseEdit)(object)c;
                if (isReadOnly)
                {
                    if (isProtected)
                        baseEdit.Properties.AppearanceDisabled.BackColor = Variation.ColorPR;
                    else if (!(c is CheckEdit))
                        baseEdit.Properties.AppearanceDisabled.BackColor = Variation.ColorR;
                    // Setting the disabled fore color to ColorS keeps read-only text in the normal
                    // text color instead of the greyed disabled look.
                    baseEdit.Properties.AppearanceDisabled.ForeColor = Variation.ColorS;
                }
                else if (isProtected)
                    baseEdit.Properties.Appearance.BackColor = Variation.ColorP;
                else if (!(c is CheckEdit))
                    baseEdit.Properties.Appearance.BackColor = Variation.ColorSB;
            }
            else if (c is RichEditControlEx)
            {
                // For a RichEditControlEx the color goes on Views.SimpleView rather than on the
                // control's BackColor.
                RichEditControlEx richEdit = (RichEditControlEx)(object)c;
                if (isReadOnly)
                {
                    if (isProtected)
                        richEdit.Views.SimpleView.BackColor = Variation.ColorPR;
                    else
                        richEdit.Views.SimpleView.BackColor = Variation.ColorR;
                }
                else if (isProtected)
                    richEdit.Views.SimpleView.BackColor = Variation.ColorP;
                else
                    richEdit.Views.SimpleView.BackColor = Variation.ColorSB;
            }
            else if (!isPlainLabel && !(c is Button))
            {
                // Only entry-like controls get ColorR or ColorSB. Other controls get Color.Empty,
                // which in WinForms makes them take the parent's back color. Buttons and plain
                // labels never reach this point because of the condition above.
                bool usesEditBackColor = c is TextBoxBase || c is NumericUpDown || c is ListView || c is RichEditControlEx | isBorderedLabel;
                if (isReadOnly)
                {
                    if (isProtected)
                        c.BackColor = Variation.ColorPR;
                    else if (usesEditBackColor)
                        c.BackColor = Variation.ColorR;
                    else
                        c.BackColor = Color.Empty;
                }
                else if (isProtected)
                    c.BackColor = Variation.ColorP;
                else if (usesEditBackColor)
                    c.BackColor = Variation.ColorSB;
                else
                    c.BackColor = Color.Empty;
            }
            // This block is skipped entirely when the call comes through
            // SetControlStyleIgnoreVariation.
            if (varies != null)
            {
                // A varying value is shown by clearing what the control holds and putting
                // VariationText in its place. A LookUpEdit gets VariationText as its NullText and
                // a null EditValue so that text appears, a CheckBox goes to Indeterminate, and
                // text controls get the text directly.
                if ((bool)varies)
                {
                    if (c is LookUpEdit)
                    {
                        ((RepositoryItem)((LookUpEdit)(object)c).Properties).Appearance.ForeColor = Variation.ColorS;
                        ((RepositoryItem)((LookUpEdit)(object)c).Properties).NullText = Variation.VariationText;
                        ((BaseEdit)(LookUpEdit)(object)c).EditValue = (object)null;
                    }
                    else if (c is CheckBox)
                        ((CheckBox)(object)c).CheckState = CheckState.Indeterminate;
                    else if (c is DateTimePicker)
                    {
                        ((DateTimePicker)(object)c).CalendarForeColor = Variation.ColorV;
                        ((DateTimePicker)(object)c).CalendarTrailingForeColor = Variation.ColorV;
                    }
                    else if (c is TextBoxBase || c is BaseEdit || c is Label)
                        c.Text = Variation.VariationText;
                    else if (c is RichEditControlEx)
                        ((Control)(RichEditControlEx)(object)c).Text = Variation.VariationText;
                    // The varies text color goes on Properties.Appearance for DevExpress editors
                    // and on ForeColor for every other control.
                    if (c is BaseEdit)
                        ((BaseEdit)(object)c).Properties.Appearance.ForeColor = Variation.ColorV;
                    else
                        c.ForeColor = Variation.ColorV;
                }
                else
                {
                    // The text color has a priority order: bit 64 gives ColorW, otherwise bit 4
                    // gives ColorN, otherwise bit 16777216 gives ColorAQW, and otherwise ColorS is
                    // used. For example, a style with bits 64 and 4 both set (value 68) gets
                    // ColorW.
                    Color color = Variation.ColorS;
                    if (((long)style & 64L) > 0L)
                        color = Variation.ColorW;
                    else if (((long)style & 4L) > 0L)
                        color = Variation.ColorN;
                    else if (((long)style & 16777216L) > 0L)
                        color = Variation.ColorAQW;
                    if (c is LookUpEdit)
                    {
                        // This undoes the VariationText null text. An extended repository item
                        // gets its OriginalNullText back, and any other item's NullText is set to
                        // null.
                        if (((LookUpEdit)(object)c).Properties is RepositoryItemLookUpEditEx)
                            ((RepositoryItem)((LookUpEdit)(object)c).Properties).NullText = ((RepositoryItemLookUpEditEx)(RepositoryItem)((LookUpEdit)(object)c).Properties).OriginalNullText;
                        else
                            ((RepositoryItem)((LookUpEdit)(object)c).Properties).NullText = (string)null;
                        ((RepositoryItem)((LookUpEdit)(object)c).Properties).Appearance.ForeColor = color;
                    }
                    else if (c is DateTimePicker)
                    {
                        ((DateTimePicker)(object)c).CalendarForeColor = color;
                        ((DateTimePicker)(object)c).CalendarTrailingForeColor = color;
                    }
                    if (c is BaseEdit)
                        ((BaseEdit)(object)c).Properties.Appearance.ForeColor = color;
                    else
                        c.ForeColor = color;
                }
            }
			// Bit 65536 paints ColorC on both the normal and the disabled appearance, so it shows
			// whether the editor is enabled or not. Because of the else, it also takes precedence
			// over the disabled color.
			if (((long)style & 65536L) > 0L)
            {
                if (c is BaseEdit)
                {
                    ((BaseEdit)(object)c).Properties.Appearance.BackColor = Variation.ColorC;
                    ((BaseEdit)(object)c).Properties.AppearanceDisabled.BackColor = Variation.ColorC;
                }
                else if (!isPlainLabel)
                    c.BackColor = Variation.ColorC;
            }
            else if (isDisabled)
            {
                // A disabled DevExpress editor gets ColorD in both appearances. Radio buttons,
                // check boxes and plain labels keep their back color.
                if (c is BaseEdit)
                {
                    ((BaseEdit)(object)c).Properties.Appearance.BackColor = Variation.ColorD;
                    ((BaseEdit)(object)c).Properties.AppearanceDisabled.BackColor = Variation.ColorD;
                }
                else if (!isPlainLabel && !(c is RadioButton) && !(c is CheckBox))
                    c.BackColor = Variation.ColorD;
            }
			// Bit 131072 is checked last, so ColorADJ overrides every back color set earlier,
			// ColorC and ColorD included. The return leaves a plain label untouched, and it is the
			// final step anyway.
			if (((long)style & 131072L) > 0L)
            {
                if (c is BaseEdit)
                {
                    ((BaseEdit)(object)c).Properties.Appearance.BackColor = Variation.ColorADJ;
                    ((BaseEdit)(object)c).Properties.AppearanceDisabled.BackColor = Variation.ColorADJ;
                }
                else
                {
                    if (isPlainLabel)
                        return;
                    c.BackColor = Variation.ColorADJ;
                }
            }
        }

        /// <summary>
        /// One level color is chosen from the lowest set bit among 512, 1024, 2048, 4096 and 8192.
        /// For example, bits 1024 and 4096 together (value 5120) give ColorL2. When no level bit is
        /// set, both custom colors are cleared. Refresh repaints the box so the change shows at
        /// once.
        /// </summary>
        public static void SetTextBoxLevelStyle(TextBoxEx textBox, DisplayStyle style) {
            if (((long)style & 512L) > 0L)
                textBox.CustomBackColor = Variation.ColorL1;
            else if (((long)style & 1024L) > 0L)
                textBox.CustomBackColor = Variation.ColorL2;
            else if (((long)style & 2048L) > 0L)
                textBox.CustomBackColor = Variation.ColorL3;
            else if (((long)style & 4096L) > 0L)
                textBox.CustomBackColor = Variation.ColorL4;
            else if (((long)style & 8192L) > 0L)
                textBox.CustomBackColor = Variation.ColorL5;
            else {
                textBox.CustomBackColor = Color.Empty;
                textBox.CustomForeColor = Color.Empty;
            }
            // A non-empty level color forces black text. If the chosen level color is itself
            // Color.Empty, as it is before colors are loaded, the fore color keeps whatever value
            // it already had.
            if (textBox.CustomBackColor != Color.Empty)
                textBox.CustomForeColor = Color.Black;
            textBox.Refresh();
        }

        /// <summary>
        /// With isBinary, every RadioButton among the parent's controls, the given one included,
        /// gets the back and text colors, and all of them are unchecked when varies is true. In
        /// that mode Parent must not be null. Only radioBtn has its Enabled changed. Without
        /// isBinary, only radioBtn is styled.
        /// </summary>
        public static void SetRadioButtonStyle(RadioButton radioBtn, bool isBinary, bool varies, DisplayStyle style) {
            bool isReadOnly = (style & DisplayStyle.ReadOnly) != DisplayStyle.Normal;
            radioBtn.Enabled = !isReadOnly;
            bool isProtected = (style & DisplayStyle.Protected) != DisplayStyle.Normal;
            if (isBinary) {
                foreach (Control control in radioBtn.Parent.Controls) {
                    if (control is RadioButton) {
                        RadioButton radioButton = (RadioButton)control;
                        if (isReadOnly) {
                            if (isProtected)
                                radioButton.BackColor = Variation.ColorPR;
                            else
                                radioButton.BackColor = Color.Empty;
                        } else if (isProtected)
                            radioButton.BackColor = Variation.ColorP;
                        else
                            radioButton.BackColor = Color.Empty;
                        // Unchecking every button in the group leaves no option selected while the
                        // value varies.
                        if (varies) {
                            radioButton.Checked = false;
                            radioButton.ForeColor = Variation.ColorV;
                        } else
                            radioButton.ForeColor = Variation.ColorS;
                    }
                }
            } else {
                if (isReadOnly) {
                    if (isProtected)
                        radioBtn.BackColor = Variation.ColorPR;
                    else
                        radioBtn.BackColor = Color.Empty;
                } else if (isProtected)
                    radioBtn.BackColor = Variation.ColorP;
                else
                    radioBtn.BackColor = Color.Empty;
                if (varies) {
                    radioBtn.Checked = false;
                    radioBtn.ForeColor = Variation.ColorV;
                } else
                    radioBtn.ForeColor = Variation.ColorS;
            }
        }
        /// <summary>
        /// These are the fixed reference colors. The Restore methods copy from here, the Load
        /// methods fall back to these values for absent keys, and GetColorSettingString writes only
        /// the colors that differ from them.
        /// </summary>
        public class DefaultColors
        {
             public static readonly Color ColorR = Color.FromArgb(245, 245, 245);
            public static readonly Color ColorP = Color.FromArgb(255, 255, 150);
            public static readonly Color ColorPR = Color.FromArgb(245, 245, 245);
            public static readonly Color ColorD = Color.FromArgb(184, 189, 189);
            public static readonly Color ColorA = Color.FromArgb(207, 159, 224);
            public static readonly Color ColorCIA = Color.FromArgb(102, 163, 224);
            public static readonly Color ColorN = Color.FromArgb(128, 0, 0);
            public static readonly Color ColorADJ = Color.FromArgb(255, 235, 153) ;
            public static readonly Color ColorQF = Color.FromArgb(255, 204, 0);
            public static readonly Color ColorAQW = Color.FromArgb(128, 0, 0);
            public static readonly Color ColorOR = Color.FromArgb(153, 214, 153);
            public static readonly Color ColorUR = Color.FromArgb(255, 153, 153);
            public static readonly Color ColorL1 = Color.FromArgb(232, 141, 141);
            public static readonly Color ColorL2 = Color.FromArgb(166, 209, 186);
            public static readonly Color ColorL3 = Color.FromArgb(141, 198, 225);
            public static readonly Color ColorL4 = Color.FromArgb(224, 195, 152);
            public static readonly Color ColorL5 = Color.FromArgb(187, 141, 164);
            public static readonly Color ColorAL1 = Color.FromArgb(255, 167, 167);
            public static readonly Color ColorAL2 = Color.FromArgb(149, 179, 215);
            public static readonly Color ColorAL3 = Color.FromArgb(255, 255, 153);
            public static readonly Color ColorAL4 = Color.FromArgb(196, 215, 155);
            public static readonly Color ColorAL5 = Color.FromArgb(250, 191, 143);
            public static readonly Color ColorMBE = Color.FromArgb(89,46,180);
            public static readonly Color ColorWBE = Color.FromArgb(211,22,140);
            public static readonly Color ColorDBE = Color.FromArgb(207,207,18);
            public static readonly Color ColorOBE1 = Color.FromArgb(126, 126, 126);
            public static readonly Color ColorOBE2 = Color.FromArgb(126, 126, 126);
            public static readonly Color ColorOBE3 = Color.FromArgb(126, 126, 126);
            public static readonly Color ColorOBE4 = Color.FromArgb(126, 126, 126);
            public static readonly Color ColorOBE5 = Color.FromArgb(126, 126, 126);
            public static readonly Color ColorOBE6 = Color.FromArgb(126, 126, 126);
            public static readonly Color ColorOBE7 = Color.FromArgb(126, 126, 126);
            public static readonly Color ColorLowestSplittableQuote = Color.FromArgb(130,154,60);
            public static readonly Color ColorDetail = Color.FromArgb(255,108,12);
            public static readonly Color ColorPlug = Color.FromArgb(152,27,38);
            public static readonly Color ColorAwardedSplittableQuote = Color.FromArgb(45,112,80);
        }

        #region Custom Colors

        /// <summary>
        /// Resets the R, P, PR, D, A, CIA, N, ADJ, QF, AQW, OR and UR colors and then saves. Only
        /// non-default colors are written, so customizations in the other groups stay in the saved
        /// string.
        /// </summary>
        public static void RestoreDefaultColorsDataEntryIndicators()
        {
            // Off the business-object thread, the call is handed to
            // BusinessObjectFactory.RequestWork with this type and method name, and the method
            // returns at once. The fields are therefore assigned only on that thread.
            if(!BusinessObjectFactory.IsBusinessObjectThread)
            {
                BusinessObjectFactory.RequestWork(
                        null ,
                        typeof(Variation) , "RestoreDefaultColorsDataEntryIndicators" , true , true);
                return;
            }
            ColorR = DefaultColors.ColorR;
            ColorP = DefaultColors.ColorP;
            ColorPR = DefaultColors.ColorPR;
            ColorD = DefaultColors.ColorD;
            ColorA = DefaultColors.ColorA;
            ColorCIA = DefaultColors.ColorCIA;
            ColorN = DefaultColors.ColorN;
            ColorADJ = DefaultColors.ColorADJ;
            ColorQF = DefaultColors.ColorQF;
            ColorAQW = DefaultColors.ColorAQW;
            ColorOR = DefaultColors.ColorOR;
            ColorUR = DefaultColors.ColorUR;
            // Save to database
            SaveColors();
        }

        /// <summary>
        /// Resets the level colors L1 to L5 and the item colors AL1 to AL5, then saves the whole
        /// setting.
        /// </summary>
        public static void RestoreHierarchyLevelsDefaultColors() {
            // Same handoff rule as RestoreDefaultColorsDataEntryIndicators: the body runs only on
            // the business-object thread.
            if (!BusinessObjectFactory.IsBusinessObjectThread) {
                BusinessObjectFactory.RequestWork(
                    null,
                                typeof(Variation), "RestoreHierarchyLevelsDefaultColors", true, true);
                return;
            }
            ColorL1 = Variation.DefaultColors.ColorL1;
            ColorL2 = Variation.DefaultColors.ColorL2;
            ColorL3 = Variation.DefaultColors.ColorL3;
            ColorL4 = Variation.DefaultColors.ColorL4;
            ColorL5 = Variation.DefaultColors.ColorL5;
            // Alter the color of the items based on hierarchy level
            ColorAL1 = Variation.DefaultColors.ColorAL1;
            ColorAL2 = Variation.DefaultColors.ColorAL2;
            ColorAL3 = Variation.DefaultColors.ColorAL3;
            ColorAL4 = Variation.DefaultColors.ColorAL4;
            ColorAL5 = Variation.DefaultColors.ColorAL5;
            // Save to database
            SaveColors();
        }

		/// <summary>
		/// Resets the MBE, WBE, DBE and OBE1 to OBE7 colors to their DefaultColors values,
		/// replacing the lightened starting values, and then saves.
		/// </summary>
		public static void RestoreMinoritySetupDefaultColors() {
            if (!BusinessObjectFactory.IsBusinessObjectThread) {
                BusinessObjectFactory.RequestWork(
                    null,
                                typeof(Variation), "RestoreMinoritySetupDefaultColors", true, true);
                return;
            }
            ColorMBE = Variation.DefaultColors.ColorMBE;
            ColorWBE = Variation.DefaultColors.ColorWBE;
            ColorDBE = Variation.DefaultColors.ColorDBE;
            ColorOBE1 = Variation.DefaultColors.ColorOBE1;
            ColorOBE2 = Variation.DefaultColors.ColorOBE2;
            ColorOBE3 = Variation.DefaultColors.ColorOBE3;
            ColorOBE4 = Variation.DefaultColors.ColorOBE4;
            ColorOBE5 = Variation.DefaultColors.ColorOBE5;
            ColorOBE6 = Variation.DefaultColors.ColorOBE6;
            ColorOBE7 = Variation.DefaultColors.ColorOBE7;
            
            // Save to database
            SaveColors();
        }


        /// <summary>
        /// Resets the substitute quote ranking colors to the default setting.
        /// </summary>
        public static void RestoreSubstituteQuoteRankingDefaultColors() {
            // Same handoff to the business-object thread, requested under this method's own name.
            if (!BusinessObjectFactory.IsBusinessObjectThread) {
                BusinessObjectFactory.RequestWork(
                    null,
                                typeof(Variation), "RestoreSubstituteQuoteRankingDefaultColors", true, true);
                return;
            }
            ColorLowestSplittableQuote = Variation.DefaultColors.ColorLowestSplittableQuote;
            ColorDetail = Variation.DefaultColors.ColorDetail;
            ColorPlug = Variation.DefaultColors.ColorPlug;
            ColorAwardedSplittableQuote = Variation.DefaultColors.ColorAwardedSplittableQuote;
            // Save to database
            SaveColors();
        }

        /// <summary>
        /// Saves the colors that differ from the defaults for the current user.
        /// </summary>
        public static void SaveColors()
        {

            // Saving also runs only on the business-object thread, and a call from elsewhere is
            // requested there and returns at once.
            if( !BusinessObjectFactory.IsBusinessObjectThread )
            {
                BusinessObjectFactory.RequestWork(
                        null,
                        typeof( Variation ) , "SaveColors" , true , true );
                return;
            }
            try {
				// Without a CustomColors table nothing is written, but listeners are still
				// notified.
				if (DataAccessManager.IsTablePresent("BidMaster", "CustomColors")) {
                    string user = DirectoryEntryInfo.CurrentUserNameForPreferences;
                    // The setting string is an empty string when every color matches its default.
                    // SaveColorsWork then deletes the user's row and inserts nothing.
                    string setting = GetColorSettingString();
					DataAccessManager.RequestDatabaseWork(typeof(Variation), "SaveColorsWork", user, setting);
                }
                // Notify listeners of colors change
                GuiThreadInvoker.BeginInvoke(new MethodInvoker(OnCustomColorsChanged));
            }
            catch (Exception exc) {
				// A failure is logged and shown to the user. The colors in memory keep the values
				// already assigned.
				LogManager.Log(exc);
                ErrorHandler.Instance.ShowError(UIContent.Error, UIContent.VariationErrorSavingCustomColors, exc.Message);
            }
        }

        /// <summary>
        /// Deletes any rows for the user and inserts one new row only when the setting is
        /// non-empty, so this method leaves at most one row per user. An all-default setting leaves
        /// no row, and LoadColors reads a missing row as "use the defaults".
        /// </summary>
        private static void SaveColorsWork(string userName, string setting)
        {
            string sql;
			using (SqlConnection conn = DataAccessManager.GetBidMasterConnection()) {
                sql = "DELETE FROM CustomColors WHERE UserName = @UserName";
                using (
                    SqlCommand deleteCommand =
						DataAccessManager.CreateSqlCommand(sql, conn)) {
                    // A null user name is sent as DBNull.Value.
                    deleteCommand.Parameters.AddWithValue("@UserName", (object)userName ?? DBNull.Value);
                    deleteCommand.ExecuteNonQuery();
                }
                if (!string.IsNullOrEmpty(setting)) {
                    sql = "INSERT INTO CustomColors (UserName,Colors) VALUES (@UserName,@Colors)";
                    using (
                        SqlCommand insertCommand =
							DataAccessManager.CreateSqlCommand(sql, conn)) {
                        insertCommand.Parameters.AddWithValue("@UserName", (object)userName ?? DBNull.Value);
                        insertCommand.Parameters.AddWithValue("@Colors", setting);
                        insertCommand.ExecuteNonQuery();
                    }
                }
            }
        }

        /// <summary>
        /// The event field is null when nobody has subscribed, so the check prevents a
        /// NullReferenceException.
        /// </summary>
        private static void OnCustomColorsChanged() {
            if (CustomColorsChanged != null) {
                CustomColorsChanged(null, EventArgs.Empty);
            }
        }

        /// <summary>
        /// A null colorSetting means the setting is read from the store. Any other string, an empty
        /// one included, is parsed directly.
        /// </summary>
        public static void LoadColors(string colorSetting) {
            if (!BusinessObjectFactory.IsBusinessObjectThread) {
                // A null setting is passed on to RequestWork as typeof(string) rather than as
                // null.
                BusinessObjectFactory.RequestWork(
                    null,
                                typeof(Variation), "LoadColors", true, true, null, null, (object)colorSetting ?? typeof(string));
                return;
            }
            try {
                // if not set, load now
                if (colorSetting == null) {
					// The filter is built by concatenating the user name prepared by PrepForSql.
					// Only the first row returned is used.
					using (DataTable dt = DataAccessManager.LoadTable("BidMaster", "CustomColors", "UserName=" + DataAccessManager.PrepForSql(DirectoryEntryInfo.CurrentUserNameForPreferences))) {
                        // A null table, an empty table or a database null in Colors leaves
                        // colorSetting null, which leads to the defaults below.
                        if (dt?.Rows.Count > 0 && !DataAccessManager.IsNullValue(dt.Rows[0]["Colors"]))
                            colorSetting = (string)dt.Rows[0]["Colors"];
                    }
                }
                // if present, set the colors
                if (colorSetting == null) {
                    // Each Restore method calls SaveColors, so a load that finds no stored setting
                    // makes four save requests and queues four CustomColorsChanged notifications.
                    RestoreDefaultColorsDataEntryIndicators();
                    RestoreHierarchyLevelsDefaultColors();
                    RestoreMinoritySetupDefaultColors();
                    RestoreSubstituteQuoteRankingDefaultColors();
                } else {
					// Each loader splits the same string on its own and assigns every color in its
					// group, using the default for each absent key. An empty string therefore sets
					// all fields to their defaults.
					LoadDataEntryIndicatorsColorSetting(colorSetting);
					LoadHierarchyLevelsColorSetting(colorSetting);
					LoadMinoritySetupColorSetting(colorSetting);
                    LoadSubstituteQuoteRankingColorSetting(colorSetting);
                }
            }
            catch (Exception exc) {
				// A parse error in one loader leaves the groups loaded before it already changed
				// and the groups after it unchanged.
				LogManager.Log(exc);
                ErrorHandler.Instance.ShowError(UIContent.Error, UIContent.VariationErrorLoadingCustomColors, exc.Message);
            }
        }

		/// <summary>
		/// Builds the setting string from every color that differs from its default.
		/// </summary>
		public static string GetColorSettingString() {
            // For example, ColorR at (250,250,250) with every other color at its default produces
            // "R=250,250,250!". If no color differs, the result is an empty string. The order of
            // keys does not matter, because GetColor searches by key.
            StringBuilder sb = new StringBuilder();
            if (IsColorDifferentArgb(ColorR, Variation.DefaultColors.ColorR)) {
                sb.Append("R=").Append(GetColorString(ColorR)).Append("!");
            }
            if (IsColorDifferentArgb(ColorP, Variation.DefaultColors.ColorP)) {
                sb.Append("P=").Append(GetColorString(ColorP)).Append("!");
            }
            if (IsColorDifferentArgb(ColorPR, Variation.DefaultColors.ColorPR)) {
                sb.Append("PR=").Append(GetColorString(ColorPR)).Append("!");
            }
            if (IsColorDifferentArgb(ColorD, Variation.DefaultColors.ColorD)) {
                sb.Append("D=").Append(GetColorString(ColorD)).Append("!");
            }
            if (IsColorDifferentArgb(ColorA, Variation.DefaultColors.ColorA)) {
                sb.Append("A=").Append(GetColorString(ColorA)).Append("!");
            }
            if (IsColorDifferentArgb(ColorCIA, Variation.DefaultColors.ColorCIA)) {
                sb.Append("CIA=").Append(GetColorString(ColorCIA)).Append("!");
            }
            if (IsColorDifferentArgb(ColorN, Variation.DefaultColors.ColorN)) {
                sb.Append("N=").Append(GetColorString(ColorN)).Append("!");
            }
            if (IsColorDifferentArgb(ColorL1, Variation.DefaultColors.ColorL1)) {
                sb.Append("L1=").Append(GetColorString(ColorL1)).Append("!");
            }
            if (IsColorDifferentArgb(ColorL2, Variation.DefaultColors.ColorL2)) {
                sb.Append("L2=").Append(GetColorString(ColorL2)).Append("!");
            }
            if (IsColorDifferentArgb(ColorL3, Variation.DefaultColors.ColorL3)) {
                sb.Append("L3=").Append(GetColorString(ColorL3)).Append("!");
            }
            if (IsColorDifferentArgb(ColorL4, Variation.DefaultColors.ColorL4)) {
                sb.Append("L4=").Append(GetColorString(ColorL4)).Append("!");
            }
            if (IsColorDifferentArgb(ColorL5, Variation.DefaultColors.ColorL5)) {
                sb.Append("L5=").Append(GetColorString(ColorL5)).Append("!");
            }
            if (IsColorDifferentArgb(ColorADJ, Variation.DefaultColors.ColorADJ)) {
                sb.Append("ADJ=").Append(GetColorString(ColorADJ)).Append("!");
            }
            if (IsColorDifferentArgb(ColorQF, Variation.DefaultColors.ColorQF)) {
                sb.Append("QF=").Append(GetColorString(ColorQF)).Append("!");
            }
            if (IsColorDifferentArgb(ColorOR, Variation.DefaultColors.ColorOR)) {
                sb.Append("OR=").Append(GetColorString(ColorOR)).Append("!");
            }
            if (IsColorDifferentArgb(ColorUR, Variation.DefaultColors.ColorUR)) {
                sb.Append("UR=").Append(GetColorString(ColorUR)).Append("!");
            }
            if (IsColorDifferentArgb(ColorAQW, Variation.DefaultColors.ColorAQW)) {
                sb.Append("AQW=").Append(GetColorString(ColorAQW)).Append("!");
            }
            if (IsColorDifferentArgb(ColorAL1, Variation.DefaultColors.ColorAL1)) {
                sb.Append("AL1=").Append(GetColorString(ColorAL1)).Append("!");
            }
            if (IsColorDifferentArgb(ColorAL2, Variation.DefaultColors.ColorAL2)) {
                sb.Append("AL2=").Append(GetColorString(ColorAL2)).Append("!");
            }
            if (IsColorDifferentArgb(ColorAL3, Variation.DefaultColors.ColorAL3)) {
                sb.Append("AL3=").Append(GetColorString(ColorAL3)).Append("!");
            }
            if (IsColorDifferentArgb(ColorAL4, Variation.DefaultColors.ColorAL4)) {
                sb.Append("AL4=").Append(GetColorString(ColorAL4)).Append("!");
            }
            if (IsColorDifferentArgb(ColorAL5, Variation.DefaultColors.ColorAL5)) {
                sb.Append("AL5=").Append(GetColorString(ColorAL5)).Append("!");
            }
			if (IsColorDifferentArgb(ColorMBE, Variation.DefaultColors.ColorMBE)) {
				sb.Append("MBE=").Append(GetColorString(ColorMBE)).Append("!");
			}
			if (IsColorDifferentArgb(ColorWBE, Variation.DefaultColors.ColorWBE)) {
				sb.Append("WBE=").Append(GetColorString(ColorWBE)).Append("!");
			}
			if (IsColorDifferentArgb(ColorDBE, Variation.DefaultColors.ColorDBE)) {
				sb.Append("DBE=").Append(GetColorString(ColorDBE)).Append("!");
			}
			if (IsColorDifferentArgb(ColorOBE1, Variation.DefaultColors.ColorOBE1)) {
				sb.Append("OBE1=").Append(GetColorString(ColorOBE1)).Append("!");
			}
			if (IsColorDifferentArgb(ColorOBE2, Variation.DefaultColors.ColorOBE2)) {
				sb.Append("OBE2=").Append(GetColorString(ColorOBE2)).Append("!");
			}
			if (IsColorDifferentArgb(ColorOBE3, Variation.DefaultColors.ColorOBE3)) {
				sb.Append("OBE3=").Append(GetColorString(ColorOBE3)).Append("!");
			}
			if (IsColorDifferentArgb(ColorOBE4, Variation.DefaultColors.ColorOBE4)) {
				sb.Append("OBE4=").Append(GetColorString(ColorOBE4)).Append("!");
			}
			if (IsColorDifferentArgb(ColorOBE5, Variation.DefaultColors.ColorOBE5)) {
				sb.Append("OBE5=").Append(GetColorString(ColorOBE5)).Append("!");
			}
			if (IsColorDifferentArgb(ColorOBE6, Variation.DefaultColors.ColorOBE6)) {
				sb.Append("OBE6=").Append(GetColorString(ColorOBE6)).Append("!");
			}
			if (IsColorDifferentArgb(ColorOBE7, Variation.DefaultColors.ColorOBE7)) {
				sb.Append("OBE7=").Append(GetColorString(ColorOBE7)).Append("!");
			}
            if (IsColorDifferentArgb(ColorLowestSplittableQuote, Variation.DefaultColors.ColorLowestSplittableQuote)) {
                sb.Append("LSQ=").Append(GetColorString(ColorLowestSplittableQuote)).Append("!");
            }
            if (IsColorDifferentArgb(ColorDetail, Variation.DefaultColors.ColorDetail)) {
                sb.Append("DETAIL=").Append(GetColorString(ColorDetail)).Append("!");
            }
            if (IsColorDifferentArgb(ColorPlug, Variation.DefaultColors.ColorPlug)) {
                sb.Append("PLUG=").Append(GetColorString(ColorPlug)).Append("!");
            }
            if (IsColorDifferentArgb(ColorAwardedSplittableQuote, Variation.DefaultColors.ColorAwardedSplittableQuote)) {
                sb.Append("ALSQ=").Append(GetColorString(ColorAwardedSplittableQuote)).Append("!");
            }
            return sb.ToString();
        }

        /// <summary>
        /// Colors are compared by their ToArgb value, so a named color and a built one with the
        /// same channels count as equal. Color.Empty has an ARGB value of 0.
        /// </summary>
        private static bool IsColorDifferentArgb(Color color1, Color color2) {
            return !color1.ToArgb().Equals(color2.ToArgb());
        }

        /// <summary>
        /// Alpha is not written, and GetColor rebuilds the color with the three-argument
        /// Color.FromArgb, which is opaque. A translucent color therefore comes back opaque.
        /// </summary>
        private static string GetColorString(Color color) {
            if (color == Color.Empty) {
                return "empty";
            }
            return string.Format("{0},{1},{2}", color.R, color.G, color.B);
        }

		/// <summary>
		/// Splitting on '!' leaves an empty last part after the trailing separator. GetColor skips
		/// it because it has no '='.
		/// </summary>
		private static void LoadDataEntryIndicatorsColorSetting(string setting) {
			string[] parts = setting.Split('!');
		    bool found;
			Color color = GetColor("R", parts, out found);
			ColorR = found ? color : Variation.DefaultColors.ColorR;
			color = GetColor("P", parts, out found);
			ColorP = found ? color : Variation.DefaultColors.ColorP;
			color = GetColor("PR", parts, out found);
			ColorPR = found ? color : Variation.DefaultColors.ColorPR;
			color = GetColor("D", parts, out found);
			ColorD = found ? color : Variation.DefaultColors.ColorD;
			color = GetColor("A", parts, out found);
			ColorA = found ? color : Variation.DefaultColors.ColorA;
			color = GetColor("CIA", parts, out found);
			ColorCIA = found ? color : Variation.DefaultColors.ColorCIA;
			color = GetColor("N", parts, out found);
			ColorN = found ? color : Variation.DefaultColors.ColorN;
			color = GetColor("ADJ", parts, out found);
			ColorADJ = found ? color : Variation.DefaultColors.ColorADJ;
            color = GetColor("QF", parts, out found);
            ColorQF = found ? color : Variation.DefaultColors.ColorQF;
            color = GetColor("AQW", parts, out found);
            ColorAQW = found ? color : Variation.DefaultColors.ColorAQW;
			color = GetColor("OR", parts, out found);
			ColorOR = found ? color : Variation.DefaultColors.ColorOR;
			color = GetColor("UR", parts, out found);
			ColorUR = found ? color : Variation.DefaultColors.ColorUR;
		}

        /// <summary>
        /// Reads L1 to L5 and AL1 to AL5 from the setting, falling back to DefaultColors for each
        /// absent key.
        /// </summary>
        private static void LoadHierarchyLevelsColorSetting(string setting) {
            string[] parts = setting.Split('!');
            bool found;
            Color color = GetColor("L1", parts, out found);
            ColorL1 = found ? color : Variation.DefaultColors.ColorL1;
            color = GetColor("L2", parts, out found);
            ColorL2 = found ? color : Variation.DefaultColors.ColorL2;
            color = GetColor("L3", parts, out found);
            ColorL3 = found ? color : Variation.DefaultColors.ColorL3;
            color = GetColor("L4", parts, out found);
            ColorL4 = found ? color : Variation.DefaultColors.ColorL4;
            color = GetColor("L5", parts, out found);
            ColorL5 = found ? color : Variation.DefaultColors.ColorL5;
            color = GetColor("AL1", parts, out found);
            ColorAL1 = found ? color : Variation.DefaultColors.ColorAL1;
            color = GetColor("AL2", parts, out found);
            ColorAL2 = found ? color : Variation.DefaultColors.ColorAL2;
            color = GetColor("AL3", parts, out found);
            ColorAL3 = found ? color : Variation.DefaultColors.ColorAL3;
            color = GetColor("AL4", parts, out found);
            ColorAL4 = found ? color : Variation.DefaultColors.ColorAL4;
            color = GetColor("AL5", parts, out found);
            ColorAL5 = found ? color : Variation.DefaultColors.ColorAL5;
        }

		/// <summary>
		/// Reads the MBE, WBE, DBE and OBE keys from the setting. An absent key gives the
		/// DefaultColors value, not the lightened starting value.
		/// </summary>
		private static void LoadMinoritySetupColorSetting(string setting) {
			string[] parts = setting.Split('!');
            bool found;

			Color color = GetColor("MBE", parts, out found);
			ColorMBE = found ? color : Variation.DefaultColors.ColorMBE;
			color = GetColor("WBE", parts, out found);
			ColorWBE = found ? color : Variation.DefaultColors.ColorWBE;
			color = GetColor("DBE", parts, out found);
			ColorDBE = found ? color : Variation.DefaultColors.ColorDBE;
			color = GetColor("OBE1", parts, out found);
			ColorOBE1 = found ? color : Variation.DefaultColors.ColorOBE1;
			color = GetColor("OBE2", parts, out found);
			ColorOBE2 = found ? color : Variation.DefaultColors.ColorOBE2;
			color = GetColor("OBE3", parts, out found);
			ColorOBE3 = found ? color : Variation.DefaultColors.ColorOBE3;
			color = GetColor("OBE4", parts, out found);
			ColorOBE4 = found ? color : Variation.DefaultColors.ColorOBE4;
			color = GetColor("OBE5", parts, out found);
			ColorOBE5 = found ? color : Variation.DefaultColors.ColorOBE5;
			color = GetColor("OBE6", parts, out found);
			ColorOBE6 = found ? color : Variation.DefaultColors.ColorOBE6;
			color = GetColor("OBE7", parts, out found);
			ColorOBE7 = found ? color : Variation.DefaultColors.ColorOBE7;
		}

        /// <summary>
        /// Loads the substitute quote ranking colors from the setting string.
        /// </summary>
        private static void LoadSubstituteQuoteRankingColorSetting(string setting) {
            string[] parts = setting.Split('!');
            bool found;

            // The keys here must match the ones written by GetColorSettingString: LSQ, DETAIL,
            // PLUG and ALSQ.
            Color color = GetColor("LSQ", parts, out found);
            ColorLowestSplittableQuote = found ? color : Variation.DefaultColors.ColorLowestSplittableQuote;
            color = GetColor("DETAIL", parts, out found);
            ColorDetail = found ? color : Variation.DefaultColors.ColorDetail;
            color = GetColor("PLUG", parts, out found);
            ColorPlug = found ? color : Variation.DefaultColors.ColorPlug;
            color = GetColor("ALSQ", parts, out found);
            ColorAwardedSplittableQuote = found ? color : Variation.DefaultColors.ColorAwardedSplittableQuote;
        }

        /// <summary>
        /// Calls the other GetColor method and discards whether the color was found.
        /// </summary>
        internal static Color GetColor(string id, string[] parts) {
            // Returns Color.Empty when the key is absent or stored as "empty", because the found
            // flag is dropped.
            bool found;
            return GetColor(id, parts, out found);
        }

        /// <summary>
        /// Looks up a color in the setting parts and tells whether it was found.
        /// </summary>
        private static Color GetColor(string id, string[] parts, out bool found) {
            // The first part whose whole text before the first '=' equals id wins, and the match
            // is case-sensitive. For example, id "P" does not match a part "PR=1,2,3".
            Color color = Color.Empty;
            found = false;
			foreach (string part in parts) {
				int pos = part.IndexOf('=');
			    if (pos < 0 || part.Substring(0, pos) != id) {
			        continue;
			    }
			    string val = part.Substring(pos + 1);
			    // An "empty" value ends the search with found false, so the Load methods assign
			    // the DefaultColors value rather than Color.Empty.
			    if (val == @"empty") {
			        break;
			    }
			    string[] rgb = val.Split(',');
			    // int.Parse throws FormatException for non-numeric text, fewer than three values
			    // throws IndexOutOfRangeException, and a value outside 0 to 255 makes FromArgb
			    // throw ArgumentException. LoadColors catches all of these. Any values after the
			    // third are ignored.
			    color = Color.FromArgb(int.Parse(rgb[0]), int.Parse(rgb[1]), int.Parse(rgb[2]));
			    found = true;
			    break;
			}
			return color;
		}
        #endregion
    }
}
