/*
 * A PrintableComponentLink subclass that ties the DevExpress printing system to a
 * PageSettingsPersistence. Margins and page settings are saved whenever the printing system
 * reports a change. Header/footer settings and the watermark are loaded before each document
 * build, and the watermark is saved when a preview closes. Header and footer placeholders are
 * replaced with strings given through SetHeaderFooterStrings. The property-editor and
 * header/footer commands open forms, and the document is rebuilt after any result other than
 * Cancel. Persistence must be set before the printing system raises events or the document is
 * built, because those paths write through it.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;

using DevExpress.XtraEditors;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraLayout;
using DevExpress.XtraPrinting;
using DevExpress.XtraPrinting.Native.WinControls;
using DevExpress.XtraPrinting.Preview;

using TalvoNix.SecurityServices;
using TalvoNix.UserInterface;

namespace TalvoNix.ReportServices
{
    public class HDPrintableComponentLink : PrintableComponentLink
    {
        /// <summary>
        /// These four strings are substituted for header/footer placeholders. They start empty, so
        /// an unset value removes its placeholder.
        /// </summary>
        private string mCompanyName = "";
        private string mJobCodeDescription = "";
        private string mRegisterName = "";
        private string mVersion = "";
        /// <summary>
        /// This holds the caller's settings between PrintWithSettings and the BeginPrint handler
        /// that applies them.
        /// </summary>
        private PrinterSettings mPrinterSettings;

        public HDPrintableComponentLink() : base() { }

        public HDPrintableComponentLink(PrintingSystem ps)
            : base(ps)
        {
        }

        public HDPrintableComponentLink(System.ComponentModel.IContainer container)
            : base(container)
        {
        }

        public PageSettingsPersistence Persistence { get; set; }

        /// <summary>
        /// Three steps chain here: StartPrint hooks BeginPrint on the PrintDocument, and BeginPrint
        /// swaps in the stored settings. Each handler unsubscribes itself, so the swap affects only
        /// this one print job.
        /// </summary>
        public void PrintWithSettings(PrinterSettings settings)
        {
            mPrinterSettings = settings;
            PrintingSystem.StartPrint += PrintingSystem_StartPrint;
            Print(settings.PrinterName);
        }
        void PrintingSystem_StartPrint(object sender, PrintDocumentEventArgs e)
        {
            (sender as PrintingSystem).StartPrint -= PrintingSystem_StartPrint;
            e.PrintDocument.BeginPrint += PrintDocument_BeginPrint;
        }

        void PrintDocument_BeginPrint(object sender, PrintEventArgs e)
        {
            PrintDocument d = sender as PrintDocument;
            d.BeginPrint -= PrintDocument_BeginPrint;
            // For a page subset, FromPage is raised to at least 1 and ToPage is capped at the
            // document's own ToPage. For example, 0..20 on a 12-page range becomes 1..12.
            if (mPrinterSettings.PrintRange == PrintRange.SomePages)
            {
                mPrinterSettings.FromPage = Math.Max(1, mPrinterSettings.FromPage);
                mPrinterSettings.ToPage = Math.Min(d.PrinterSettings.ToPage, mPrinterSettings.ToPage);
            }
            else //PrintRange.AllPages
            {
                // Any other range copies the document's full page range into the stored settings.
                mPrinterSettings.FromPage = d.PrinterSettings.FromPage;
                mPrinterSettings.ToPage = d.PrinterSettings.ToPage;
            }
            // The document then prints with the caller's settings, including printer name and the
            // adjusted range.
            d.PrinterSettings = mPrinterSettings;
        }

        public override void CreateDocument()
        {
            // When the component is missing or disposed, IsPrintableValid shows a message and the
            // content is cleared instead of built.
            if (IsPrintableValid)
            {
                // The order matters: reload header/footer and watermark from persistence, then
                // fill the placeholders, then build.
                LoadHeadFootSettings(false);
                Persistence.LoadWatermark(PrintingSystem.Watermark);
                ApplyCustomHeadFoot();

                // Load the print only font
                Hashtable fonts = null;
                GridControlEx gridControl = Component as GridControlEx;
                // Each primary-view appearance whose font differs from the custom print font is
                // saved under its name and swapped. The finally block restores it even if the base
                // build throws.
                if (gridControl != null && gridControl.OptionsPrintEx.CustomFont != null)
                {
                    fonts = new Hashtable();
                    foreach (DevExpress.Utils.AppearanceObject appear in gridControl.PrimaryView.Appearance)
                    {
                        if (!object.Equals(appear.Font, gridControl.OptionsPrintEx.CustomFont))
                        {
                            fonts[appear.Name] = appear.Font;
                            appear.Font = gridControl.OptionsPrintEx.CustomFont;
                        }
                    }
                }

                try
                {
                    base.CreateDocument();
                }
                finally
                {
                    if (fonts != null)
                    {
                        foreach (DictionaryEntry entry in fonts)
                        {
                            gridControl.PrimaryView.Appearance.GetAppearance((string)entry.Key).Font = (Font)entry.Value;
                        }
                    }
                }

                Component.HasPropertyEditor();
            }
            else
            {
                ps.ClearContent();
            }
        }

        /// <summary>
        /// The handler is removed before it is added, so repeated calls never subscribe it twice.
        /// Closing the form saves the watermark and disposes this link.
        /// </summary>
        public override void ShowPreview(DevExpress.LookAndFeel.UserLookAndFeel lookAndFeel)
        {
            SetPreviewIcon();

            PrintingSystem.PreviewFormEx.Closed -= PreviewForm_Closed;
            PrintingSystem.PreviewFormEx.Closed += PreviewForm_Closed;

            base.ShowPreview(lookAndFeel);
        }

        /// <summary>
        /// The modal dialog returns only after it closes, so the watermark is saved right away. The
        /// link is not disposed here.
        /// </summary>
        public override void ShowPreviewDialog(IWin32Window owner, DevExpress.LookAndFeel.UserLookAndFeel lookAndFeel)
        {
            SetPreviewIcon();
            base.ShowPreviewDialog(owner, lookAndFeel);
            SaveAfterClose();
        }
        private void SetPreviewIcon()
        {
            PrintingSystem.PreviewFormEx.Icon = Utility.GetAppIcon();
        }

        /// <summary>
        /// This replaces the PrintingSystem and hooks page-setting changes to persistence. Dispose
        /// unhooks the handler.
        /// </summary>
        internal void CreatePrintingSystem()
        {
            PrintingSystem = new PrintingSystem();
            PrintingSystem.PageSettingsChanged += PrintingSystem_PageSettingsChanged;
        }

        /// <summary>
        /// Commands not handled below, and every command while the component is invalid, fall
        /// through to the base handler.
        /// </summary>
        public override void HandleCommand(PrintingSystemCommand command, object[] args, DevExpress.XtraPrinting.IPrintControl printControl, ref bool handled)
        {
            bool processed = false;
            if (IsPrintableValid)
            {
                if (command == PrintingSystemCommand.PropertyEditor)
                {
                    Form propEditorForm = null;
                    GridControlEx gridControl = Component as GridControlEx;
                    if (gridControl != null)
                    {
                        propEditorForm = gridControl.PropertyEditorForm;
                        if (propEditorForm != null)
                        {
                            // The document is rebuilt only when the editor is not cancelled. Print
                            // options are saved in either case.
                            propEditorForm.ShowDialog();
                            if (propEditorForm.DialogResult != DialogResult.Cancel)
                                CreateDocument();
                            propEditorForm.Dispose();
                            Persistence.SaveOptionsPrint(gridControl);
                            processed = true;
                        }
                    }
                }
                else if (command == PrintingSystemCommand.EditPageHF)
                {
                    // The header/footer is reloaded from persistence first, so the form shows the
                    // saved settings rather than placeholder-filled text.
                    LoadHeadFootSettings(false);
                    Form form = HeaderFooterForm.CreateForm(this.pageHF, Images, ((XtraUserControl)printControl).LookAndFeel);
                    // The form's AcceptButton is assumed to be a SimpleButton hosted in a
                    // LayoutControl. Any other form layout makes these casts throw.
                    SimpleButton sampleTemplate = (SimpleButton)form.AcceptButton;
                    SimpleButton defaultsButton = new SimpleButton();
                    defaultsButton.Appearance.Assign(sampleTemplate.Appearance);
                    defaultsButton.Text = TalvoNix.UserInterface.UIContent.PrintPreviewHeaderFooterDefaultsButton;
                    defaultsButton.Name = "defaultsButton";
                    defaultsButton.StyleController = sampleTemplate.StyleController;
                    defaultsButton.Click += HandleHeaderFooterDefaultButtonClick;
                    LayoutControl mainControl = (LayoutControl)sampleTemplate.Parent;
                    mainControl.Controls.Add(defaultsButton);
                    LayoutControlItem controlItem = new LayoutControlItem();
                    controlItem.Control = defaultsButton;
                    controlItem.Location = new Point(105, 17);
                    controlItem.Name = "layoutControlItemdefaultsButton";
                    controlItem.OptionsTableLayoutItem.ColumnIndex = 0;
                    controlItem.OptionsTableLayoutItem.RowIndex = 1;
                    controlItem.Size = new Size(80, 26);
                    controlItem.SizeConstraintsType = SizeConstraintsType.Custom;
                    controlItem.MaxSize = controlItem.Size;
                    // The Defaults button is added to the same layout group as the accept button,
                    // in row 1, column 0, with a fixed 80x26 size.
                    mainControl.GetItemByControl(sampleTemplate).Parent.AddItem(controlItem);
                    if (form is DevExpress.LookAndFeel.ISupportLookAndFeel && printControl is DevExpress.LookAndFeel.ISupportLookAndFeel)
                        ((DevExpress.LookAndFeel.ISupportLookAndFeel)form).LookAndFeel.ParentLookAndFeel = ((DevExpress.LookAndFeel.ISupportLookAndFeel)printControl).LookAndFeel;
                    // On acceptance the edited header/footer is saved, then the document is
                    // rebuilt so the placeholders are filled again.
                    if (form != null && form.ShowDialog() != DialogResult.Cancel)
                    {
                        SaveHeadFootSettings();
                        CreateDocument();
                    }
                    defaultsButton.Click -= HandleHeaderFooterDefaultButtonClick;
                    processed = true;
                }
            }
            if (!processed)
            {
                base.HandleCommand(command, args, printControl, ref handled);
            }
        }

        /// <summary>
        /// Every page-setup change saves the margins and copies paper kind and orientation back
        /// onto the link. Grids also get their page settings saved per grid.
        /// </summary>
        void PrintingSystem_PageSettingsChanged(object sender, EventArgs e)
        {
            Persistence.SaveMargins(PrintingSystem.PageSettings);
            PaperKind = PrintingSystem.PageSettings.PaperKind;
            Landscape = PrintingSystem.PageSettings.Landscape;
            if (IsPrintableValid && Component is GridControlEx)
            {
                GridControlEx gridControl = (GridControlEx)Component;
                Persistence.SavePageSettingsEx(gridControl, PrintingSystem.PageSettings);
            }
        }

        /// <summary>
        /// The Defaults button reloads the header/footer with forceDefault true and pushes it into
        /// the open form's EditValue.
        /// </summary>
        void HandleHeaderFooterDefaultButtonClick(object sender, EventArgs e)
        {
            HeaderFooterForm form = (sender as SimpleButton).FindForm() as HeaderFooterForm;
            LoadHeadFootSettings(true);
            form.EditValue = PageHeaderFooter as PageHeaderFooter;
        }

        #region Headfoot
        private void SaveHeadFootSettings()
        {
            // These header/footer helpers do nothing unless PageHeaderFooter is a PageHeaderFooter
            // instance.
            if (!(PageHeaderFooter is PageHeaderFooter)) return;

            Persistence.SaveHeadFootSettings((PageHeaderFooter)PageHeaderFooter);
        }

        public virtual void LoadHeadFootSettings(bool forceDefault)
        {
            if (!(PageHeaderFooter is PageHeaderFooter)) return;

            Persistence.LoadHeadFootSettings((PageHeaderFooter)PageHeaderFooter, forceDefault);
        }

        public void ApplyCustomHeadFoot()
        {
            if (!(PageHeaderFooter is PageHeaderFooter)) return;

            ApplyHDOptions(((PageHeaderFooter)PageHeaderFooter).Header.Content);
            ApplyHDOptions(((PageHeaderFooter)PageHeaderFooter).Footer.Content);
        }

        /// <summary>
        /// This returns the register name passed to SetHeaderFooterStrings, which HDPrintHelper
        /// fills with the report title.
        /// </summary>
        public string Title
        {
            get
            {
                return mRegisterName;
            }
        }
        public void SetHeaderFooterStrings(string companyName, string jobCodeDescription, string registerName,
            string version)
        {
            this.mCompanyName = companyName;
            this.mJobCodeDescription = jobCodeDescription;
            this.mRegisterName = registerName;
            this.mVersion = version;
            // The replacement is written back into the header/footer collections. A later call
            // finds placeholders again only after a reload, which CreateDocument attempts through
            // LoadHeadFootSettings.
            ApplyCustomHeadFoot();
        }

        private void ApplyHDOptions(StringCollection collection)
        {
            for (int i = 0; i < collection.Count; ++i)
            {
                string text = collection[i];
                if (text != null)
                {
                    // The replacements are ordinal and case-sensitive, and null entries are
                    // skipped. For example, "[Job] v[Version]" with "A1--Main" and "2" becomes
                    // "A1--Main v2".
                    text = text.Replace("[Company Name]", mCompanyName);
                    text = text.Replace("[Job]", mJobCodeDescription);
                    text = text.Replace("[Register Name]", mRegisterName);
                    text = text.Replace("[Version]", mVersion);
                    collection[i] = text;
                }
            }
        }
        #endregion

        private bool IsPrintableValid
        {
            get
            {
                // The message box appears each time this check fails. CreateDocument,
                // HandleCommand and the page-settings handler each call it.
                if (Component == null || (Component is Control && ((Control)Component).IsDisposed))
                {
                    Utility.MessageBoxShow(UIContent.HDPrintableComponentErrorRegisterClosed,
                        UIContent.HDPrintableComponentErrorRegisterClosedTitle);
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Setting this keeps Dispose from disposing the owning control's form.
        /// </summary>
        public bool DoNotDisposeOwner { get; set; }

        /// <summary>
        /// The component reference is cleared first. The owner's form is disposed only if it is
        /// hidden and not already disposed. The printing system is unhooked, detached and then
        /// disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                mPrinterSettings = null;
                Persistence = null;
                Control owner = Component as Control;
                Component = null;
                if (owner != null && !DoNotDisposeOwner)
                {
                    Form form = owner.FindForm();
                    if (form != null)
                    {
                        if (!form.Visible && !form.IsDisposed)
                            form.Dispose();
                    }
                }

                if (PrintingSystem != null)
                {
                    PrintingSystem.PageSettingsChanged -= PrintingSystem_PageSettingsChanged;
                    PrintingSystem ps = this.PrintingSystem;
                    this.PrintingSystem = null;
                    if (ps != null)
                        ps.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The watermark is saved before Dispose, because Dispose clears Persistence and the
        /// PrintingSystem that SaveAfterClose reads.
        /// </summary>
        public void PreviewForm_Closed(object sender, EventArgs e)
        {
            SaveAfterClose();
            ((PrintPreviewFormEx)sender).Closed -= PreviewForm_Closed;
            this.Dispose();
        }

        /// <summary>
        /// This needs both Persistence and PrintingSystem, so it must run before Dispose.
        /// </summary>
        private void SaveAfterClose()
        {
            Persistence.SaveWatermark(PrintingSystem.Watermark);
        }
    }
}
