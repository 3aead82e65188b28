/*
 * Static helpers build an HDPrintableComponentLink for a printable component, then either show a
 * ribbon preview or open the print dialog. CreateLink is the shared path for both. It wires a
 * PageSettingsPersistence into the link and loads paper, orientation and margins from it. For
 * grids it also loads print options, copies them to detail views and sizes headers. It then sets
 * the header/footer strings from a JobReportTitleBuilder and builds the document last. ShowPreview
 * and Print catch any exception and show only its message through ErrorHandler.
 */
using System.Drawing;
using System.Drawing.Printing;

using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraPrinting;

using TalvoNix.UserInterface;
using TalvoNix.SecurityServices;
using System;

namespace TalvoNix.ReportServices
{
    // this class just encapsulates the new way we are going to show previews
    // in the modern TalvoNix framework
    public class HDPrintHelper
    {
        public static void ShowPreview(IPrintable printable, JobReportTitleBuilder titleBuilder)
        {
            // A null printable returns silently, with no preview and no message.
            if (printable == null)
                return;

            try
            {
                HDPrintableComponentLink link = CreateLink(printable, titleBuilder);
                // Only the preview gets these command settings. EditPageHF stays visible because
                // the link's HandleCommand override handles it.
                SetLinkPreviewProperties(link);

                // The link is not disposed here, so it stays alive while the preview is open.
                link.ShowRibbonPreview(DevExpress.LookAndFeel.UserLookAndFeel.Default);
            }
            catch (Exception ex)
            {
                ErrorHandler.Instance.ShowError(ex.Message);
            }
        }

        public static void SetLinkPreviewProperties(HDPrintableComponentLink link)
        {
            link.PrintingSystem.SetCommandVisibility(PrintingSystemCommand.DocumentMap, CommandVisibility.None);
            link.PrintingSystem.SetCommandVisibility(PrintingSystemCommand.Background, CommandVisibility.None);
            link.PrintingSystem.SetCommandVisibility(PrintingSystemCommand.EditPageHF, CommandVisibility.All);
            link.PrintingSystem.SetCommandVisibility(PrintingSystemCommand.ExportFile, CommandVisibility.All);
            link.PrintingSystem.SetCommandVisibility(PrintingSystemCommand.ClosePreview, CommandVisibility.All);
        }

        public static void Print(IPrintable printable, JobReportTitleBuilder titleBuilder)
        {
            if (printable == null)
                return;

            try
            {
                // Disposing the link also disposes the owning control's form when that form is
                // hidden and not yet disposed, unless DoNotDisposeOwner is set.
                using (HDPrintableComponentLink link = CreateLink(printable, titleBuilder))
                {
                    link.PrintingSystem.PrintDlg();
                }
            }
            catch (Exception ex)
            {
                ErrorHandler.Instance.ShowError(ex.Message);
            }
        }

        /// <summary>
        /// This overload gives each link its own new PageSettingsPersistence.
        /// </summary>
        public static HDPrintableComponentLink CreateLink(IPrintable printable, JobReportTitleBuilder titleBuilder)
        {
            return CreateLink(printable, titleBuilder, new PageSettingsPersistence());
        }

        public static HDPrintableComponentLink CreateLink(IPrintable printable, JobReportTitleBuilder titleBuilder, PageSettingsPersistence persistence)
        {
            // This returns null rather than throwing. ShowPreview and Print check for null before
            // they get here.
            if (printable == null)
                return null;

            HDPrintableComponentLink link = new HDPrintableComponentLink();
            // Persistence must be assigned before CreatePrintingSystem, because the
            // PageSettingsChanged handler subscribed there writes through it.
            link.Persistence = persistence;
            link.Component = printable;
            link.CreatePrintingSystem();

            #region Set Page Settings 
            bool landscape;
            PaperKind paperKind;
            bool isCustom;
            // When the printable is not a GridControlEx, the cast passes null.
            persistence.LoadPageSettingsEx(printable as GridControlEx, out landscape, out paperKind, out isCustom);
            link.PaperKind = paperKind;
            link.Landscape = landscape;
            #endregion Set Page Settings 

            link.Margins = persistence.LoadMargins(false);

            if (printable is GridControlEx)
            {
                GridControlEx grid = (GridControlEx)printable;

                #region Copy property editor's options to links
                persistence.LoadOptionsPrint(grid);
                #endregion Copy property editor's options to links

                #region Copy property editor's options of master grid to child grids
                // Each detail view receives the primary view's print and header word-wrap options.
                // The changes sit inside BeginUpdate/EndUpdate, so they apply as one batch.
                for (int i = 0; i < grid.DetailViewCount; ++i)
                {
                    GridViewEx view = grid.GetDetailView(i);
                    view.BeginUpdate();
                    view.OptionsPrint.AllowMultilineHeaders = grid.PrimaryView.OptionsPrint.AllowMultilineHeaders;
                    view.OptionsPrint.AutoWidth = grid.PrimaryView.OptionsPrint.AutoWidth;
                    view.OptionsPrint.PrintHeader = grid.PrimaryView.OptionsPrint.PrintHeader;
                    view.OptionsPrint.PrintFooter = grid.PrimaryView.OptionsPrint.PrintFooter;
                    view.OptionsPrint.PrintGroupFooter = grid.PrimaryView.OptionsPrint.PrintGroupFooter;
                    view.OptionsPrint.PrintHorzLines = grid.PrimaryView.OptionsPrint.PrintHorzLines;
                    view.OptionsPrint.PrintVertLines = grid.PrimaryView.OptionsPrint.PrintVertLines;
                    view.OptionsPrint.PrintDetails = grid.PrimaryView.OptionsPrint.PrintDetails;
                    view.OptionsPrint.ExpandAllDetails = grid.PrimaryView.OptionsPrint.ExpandAllDetails;
                    view.OptionsPrint.ExpandAllGroups = grid.PrimaryView.OptionsPrint.ExpandAllGroups;
                    view.OptionsPrint.AllowMultilineHeaders = grid.PrimaryView.OptionsPrint.AllowMultilineHeaders;
                    view.AppearancePrint.HeaderPanel.TextOptions.WordWrap = grid.PrimaryView.AppearancePrint.HeaderPanel.TextOptions.WordWrap;
                    view.NeedsDetailSync = true;
                    view.EndUpdate();
                    CalculateColumnHeaderHeight(grid);
                }
                #endregion Copy property editor's options of master grid to child grids
            }

                // The upper-case comparison matches any casing of the library code. The
                // replacement is written back into the caller's builder.
                if (titleBuilder.JobCode.Length > 0 && titleBuilder.JobCode.ToUpper().Equals("HDLIBRARY"))
                    titleBuilder.JobCode = UIContent.JobReadableLibraryCode;
            // For example, JobCode "A1" with JobDescription "Main" gives "A1--Main", and a null
            // description gives just "A1". The builder's description starts as an empty string, so
            // an unset one gives "A1--".
            string jobCodeDescription = titleBuilder.JobDescription == null ? titleBuilder.JobCode :
                string.Concat(titleBuilder.JobCode, "--", titleBuilder.JobDescription);

            // These four strings replace the [Company Name], [Job], [Register Name] and [Version]
            // placeholders in the header and footer.
            link.SetHeaderFooterStrings(SecurityManager.Instance.CompanyName, jobCodeDescription,
                titleBuilder.ReportTitle, UtilityServices.Configuration.AppConfiguration.DisplayVersion);

            // The document is built last, so the page settings, grid options and header/footer
            // text above all appear in it.
            link.CreateDocument();

            return link;
        }

        // determines the height of column headers from the widest word of each caption
        public static void CalculateColumnHeaderHeight(GridControlEx grid)
        {
            // This keeps the tallest wrapped caption height found across all primary-view columns.
            int maxHeight = 0;
            using (Graphics g = grid.CreateGraphics())
            {
                for (int i = 0; i < grid.PrimaryView.Columns.Count; i++)
                {
                    string caption = grid.PrimaryView.Columns[i].GetCaption();

                    // Captions are split on single spaces only. Other whitespace stays inside a
                    // word.
                    string[] words = caption.Split(' ');
                    int width = 0;
                    for (int j=0; j < words.Length; j++)
                    {
                        // Each word is measured in the print header font. The widest word becomes
                        // the column width, so no single word has to break.
                        int newWidth = (int)g.MeasureString(words[j], grid.PrimaryView.AppearancePrint.HeaderPanel.Font, grid.PrimaryView.GridControl.Width).Width;
                        width = width < newWidth ? newWidth : width;
                    }

                    // The full caption is measured at that width. For example, if "Total Amount"
                    // has "Amount" as its widest word, the caption wraps to two lines and the
                    // height covers both.
                    int height = (int)g.MeasureString(caption, grid.PrimaryView.AppearancePrint.HeaderPanel.Font, width).Height;
                    maxHeight = maxHeight < height ? height : maxHeight;

                    // The column's minimum width is pinned to its widest word, so the wrapped
                    // height measured above stays valid.
                    grid.PrimaryView.Columns[i].MinWidth = width;
                }
            }

            // A single panel height covers every column, so it uses the tallest caption.
            grid.PrimaryView.ColumnPanelRowHeight = maxHeight;
        }
    }
}
