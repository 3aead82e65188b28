/*
 * Styles every data cell and group row of a DevExpress grid by turning a per-cell DisplayStyle
 * flag set into colors and font styles. The constructor picks a primary factory and one factory
 * per detail level, either from the grid's IHDObjectView data source or from its arguments. It
 * then hooks cell styling on the primary view and on each detail view present at that time, plus
 * group-row styling, print-option changes and custom-color changes; HDDispose unhooks the same
 * handlers. For each cell, HandleRowCellStyle works out the DisplayStyle, lets subscribers adjust
 * it, and has GetAppearanceObject apply it. Print mode, set through IsPrint, loads the print font
 * and fore/back color switches that the styling steps read.
 */
using System;
using System.Drawing;

using DevExpress.Utils;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraEditors.Repository;
using TalvoNix.UserInterface;
using static TalvoNix.UserInterface.VisualStyleHelper;

namespace TalvoNix.JobServices
{
	public class GridCellStyleController : DisposableBaseController
	{
		private GridControlEx mGridControl;
		/// <summary>
		/// Primary factory; null when no arguments are given and the data source is not an
		/// IHDObjectView, or when the first argument is not a BusinessObjectFactory.
		/// </summary>
		private BusinessObjectFactory mFactory;
		/// <summary>
		/// Indexed by the detail view level that GetDetailViewLevel returns; null in the same cases
		/// as mFactory.
		/// </summary>
		private BusinessObjectFactory[] mDetailFactories;
		/// <summary>
		/// Set only when the factories come from an IHDObjectView data source; HandleRowCellStyle
		/// then casts each row to BusinessObject.
		/// </summary>
		private bool mIsBusinessObjectView;
		private bool mIsPrint;
		/// <summary>
		/// Columns whose VisibleIndex is below this value keep level colors even when levels may be
		/// removed; with the default 2, columns 0 and 1 keep them, and column 1 also gets the
		/// gradient end color.
		/// </summary>
		private int mColumnsToColorForLevels = 2;

		/// <summary>
		/// Non-null only in print mode, and then applied to every cell that GetAppearanceObject
		/// styles.
		/// </summary>
		private Font mPrintFont;

		/// <summary>
		/// For business-object rows, gets the final say on the ReadOnly flag; its ref argument
		/// starts as the ReadOnly bit reported by the object.
		/// </summary>
		public event RegisterController.BusinessObjectReadOnlyEventHandler IsColumnReadOnly;

		/// <summary>
		/// When subscribed, replaces the business-object path entirely, because that path runs only
		/// while this event has no handlers.
		/// </summary>
		public delegate DisplayStyle CustomDisplayStyleHandler(GridColumn column, object row);
		public event CustomDisplayStyleHandler CustomDisplayStyle;

		/// <summary>
		/// Style is writable so handlers can replace the computed style; HandleRowCellStyle reads
		/// it back after raising the event.
		/// </summary>
		public class CustomizeDisplayStyleEventArgs
		{
			public GridView View { get; private set; }
			public GridColumn Column { get; private set; }
			public object Row { get; private set; }
			public DisplayStyle Style { get; set; }

			public CustomizeDisplayStyleEventArgs(GridView view, GridColumn column, object row, DisplayStyle style)
			{
				View = view;
				Column = column;
				Row = row;
				Style = style;
			}
		}
		public delegate void CustomizeDisplayStyleEventHandler(object sender, CustomizeDisplayStyleEventArgs e);
		public event CustomizeDisplayStyleEventHandler CustomizeDisplayStyle;

		/// <summary>
		/// Raised last for each cell, after all built-in styling, with the final style.
		/// </summary>
		public delegate void CustomizeAppearanceEventHandler(object sender, DisplayStyle ds, RowCellStyleEventArgs e);
		public event CustomizeAppearanceEventHandler CustomizeAppearance;

		/// <summary>
		/// Initialised from the primary factory and false when there is none.
		/// </summary>
		public bool CanRemoveLevelFromDisplayStyle { get; set; }
		public bool CanRemoveAttentionFromDisplayStyle { get; set; }

		/// <summary>
		/// True outside print mode; in print mode copied from the grid's print options, and
		/// together with UseBackColor gates most color changes.
		/// </summary>
		public bool UseForeColor { get; private set; } = true;
		public bool UseBackColor { get; private set; } = true;

		/// <summary>
		/// A first argument that is a BusinessObjectFactory becomes the primary factory and the
		/// rest become detail factories; Array.Copy throws InvalidCastException if a later argument
		/// is not a BusinessObjectFactory.
		/// </summary>
		public GridCellStyleController(GridControlEx gridControl, params object[] factories)
		{
			mGridControl = gridControl;

			if (factories.Length == 0)
			{
				if (mGridControl.PrimaryView.DataSource is IHDObjectView)
				{
					mIsBusinessObjectView = true;
					mFactory = ((IHDObjectView)mGridControl.PrimaryView.DataSource).Factory;
					// One detail factory per data source relation, looked up by the relation's
					// child table name.
					mDetailFactories = new BusinessObjectFactory[mGridControl.DataSourceRelationCount];
					for (int i = 0; i < mGridControl.DataSourceRelationCount; i++)
					{
						mDetailFactories[i] = BusinessObjectManager.Instance.GetFactory(mGridControl.GetDataSourceRelation(i).ChildTableName);
					}
				}
			}
			else if (factories[0] is BusinessObjectFactory)
			{
				mFactory = (BusinessObjectFactory)factories[0];
				// With a single argument this array is empty, so GetFactory always returns
				// mFactory.
				mDetailFactories = new BusinessObjectFactory[factories.Length - 1];
				if (factories.Length > 1)
				{
					Array.Copy(factories, 1, mDetailFactories, 0, factories.Length - 1);
				}
			}

			CanRemoveLevelFromDisplayStyle = mFactory?.CanRemoveLevelFromDisplayStyle ?? false;
			CanRemoveAttentionFromDisplayStyle = mFactory?.CanRemoveAttentionFromDisplayStyle ?? false;

			// HDDispose removes exactly these handlers, so a handler added here must also be
			// removed there.
			mGridControl.PrimaryView.RowCellStyle += HandleRowCellStyle;
			mGridControl.PrimaryView.GroupLevelStyleEx += HandleGroupLevelStyleEx;
			for (int i = 0; i < mGridControl.DetailViewCount; i++)
			{
				((GridView)mGridControl.GetDetailView(i)).RowCellStyle += HandleRowCellStyle;
			}
			mGridControl.PrintOptionsExChanged += HandlePrintOptionsChanged;
			Variation.CustomColorsChanged += HandleCustomColorsChanged;
		}

		/// <summary>
		/// Walks DetailViewCount again, so only the detail views present at that point are
		/// unhooked.
		/// </summary>
		public override void HDDispose()
		{
			mGridControl.PrimaryView.RowCellStyle -= HandleRowCellStyle;
			for (int i = 0; i < mGridControl.DetailViewCount; i++)
			{
				((GridView)mGridControl.GetDetailView(i)).RowCellStyle -= HandleRowCellStyle;
			}
			mGridControl.PrintOptionsExChanged -= HandlePrintOptionsChanged;
			Variation.CustomColorsChanged -= HandleCustomColorsChanged;

			mGridControl.PrimaryView.GroupLevelStyleEx -= HandleGroupLevelStyleEx;

			base.HDDispose();
		}

		/// <summary>
		/// Forces a re-layout so every cell is styled again; skipped after disposal or before the
		/// grid has a window handle.
		/// </summary>
		public void Reset()
		{
			if (!IsHDDisposed && mGridControl.IsHandleCreated)
			{
				mGridControl.RefreshLayout();
			}
		}

		private void HandleCustomColorsChanged(object sender, EventArgs e)
		{
			Reset();
		}

		public int ColumnsToColorForLevels
		{
			get { return mColumnsToColorForLevels; }
			set { mColumnsToColorForLevels = value; }
		}

		public bool IsPrint
		{
			get { return mIsPrint; }
			set
			{
				// Print settings are reloaded only when the value actually changes.
				if (mIsPrint != value)
				{
					mIsPrint = value;
					HandlePrintOptionsChanged(null, null);
				}
			}
		}

		/// <summary>
		/// Also called with null arguments from the IsPrint setter; outside print mode it restores
		/// the defaults.
		/// </summary>
		private void HandlePrintOptionsChanged(object sender, EventArgs e)
		{
			if (mIsPrint)
			{
				mPrintFont = mGridControl.OptionsPrintEx.CustomFont;
				UseForeColor = mGridControl.OptionsPrintEx.UseForeColor;
				UseBackColor = mGridControl.OptionsPrintEx.UseBackColor;
			}
			else
			{
				mPrintFont = null;
				UseForeColor = true;
				UseBackColor = true;
			}
		}

		/// <summary>
		/// Changes e.Appearance in place, because result and backColorStyle are the same object,
		/// and returns it. The steps run in a fixed order: state backgrounds, read-only tint, fore
		/// colors and font flags, level colors, conflict, and then BackColor2. A later step
		/// overrides an earlier one.
		/// </summary>
		private AppearanceObject GetAppearanceObject(RowCellStyleEventArgs e, DisplayStyle ds, object row, GridViewEx view)
		{
			GridColumn column = e.Column;
			AppearanceObject result = e.Appearance;

			bool isLastRowCellStyleActive = view.BlockSelector.IsLastRowCellStyleActive;

			// Example: with removal allowed and ColumnsToColorForLevels at 2, a cell at
			// VisibleIndex 3 gives true and skips level colors, while VisibleIndex 1 gives false.
			bool canRemoveLevel = CanRemoveLevelFromDisplayStyle && !(column.VisibleIndex < ColumnsToColorForLevels);
			// When true, the Attention flag no longer makes the font bold.
			bool doAttention = (mIsPrint || CanRemoveAttentionFromDisplayStyle)
				&& (canRemoveLevel || column.AppearanceCell.TextOptions.HAlignment == HorzAlignment.Far)
				;

			// Keeps the starting background so the read-only step can tell whether an earlier step
			// changed it.
			Color backColor = result.BackColor;
			Color defaultBackColor = result.BackColor;
			AppearanceObject backColorStyle = result;

			bool isHighlighted = IsHighlighted(e);
			bool doCbsColors = true;
			// False only for a highlighted cell that is not selected; its background is then left
			// to the highlight step in HandleRowCellStyle.
			bool doSelectedBackground = !isHighlighted || (e.State & GridRowCellState.Selected) != 0;

			if (UseBackColor && doSelectedBackground)
			{
				if (!isLastRowCellStyleActive)
				{
					// Distribution and CostItemAssembly can both be set, and the later check wins.
					// Each is darkened by 0.2 when highlighted, and clearing doCbsColors
					// suppresses the read-only tint.
					if (CheckStyle(ds, DisplayStyle.Distribution))
					{
						backColorStyle.Options.UseBackColor = true;
						backColorStyle.BackColor = ColorUtils.AdjustColorBrightness(Variation.ColorA, isHighlighted ? -0.2f : 0.0f);
						doCbsColors = false;
					}

					if (CheckStyle(ds, DisplayStyle.CostItemAssembly))
					{
						backColorStyle.Options.UseBackColor = true;
						backColorStyle.BackColor = ColorUtils.AdjustColorBrightness(Variation.ColorCIA, isHighlighted ? -0.2f : 0.0f);
						doCbsColors = false;
					}

					// Overrun takes precedence over Underrun, and either is skipped when its
					// configured color is white. The read-only tint still applies afterwards only
					// if the cell is highlighted.
					if (CheckStyle(ds, DisplayStyle.Overrun))
					{
						if (Variation.ColorOR != Color.White)
						{
							backColorStyle.Options.UseBackColor = true;
							backColorStyle.BackColor = ColorUtils.AdjustColorBrightness(Variation.ColorOR, isHighlighted ? -0.2f : 0.0f);
							doCbsColors = isHighlighted;
						}
					}
					else if (CheckStyle(ds, DisplayStyle.Underrun))
					{
						if (Variation.ColorUR != Color.White)
						{
							backColorStyle.Options.UseBackColor = true;
							backColorStyle.BackColor = ColorUtils.AdjustColorBrightness(Variation.ColorUR, isHighlighted ? -0.2f : 0.0f);
							doCbsColors = isHighlighted;
						}
					}

					// Disabled, Adjustment and QuantityFlag exclude each other in that order;
					// Adjustment is skipped for highlighted cells and for rows that also carry
					// CostItemAssembly or Distribution.
					if (CheckStyle(ds, DisplayStyle.Disabled))
					{
						backColorStyle.Options.UseBackColor = true;
						backColorStyle.BackColor = isHighlighted ? Variation.ColorHD : Variation.ColorD;
					}
					else if (CheckStyle(ds, DisplayStyle.Adjustment))
					{
						if (!isHighlighted && !CheckStyles(ds, DisplayStyle.CostItemAssembly, DisplayStyle.Distribution))
						{
							backColorStyle.Options.UseBackColor = true;
							backColorStyle.BackColor = Variation.ColorADJ;
							doCbsColors = false;
						}
					}
					else if (CheckStyle(ds, DisplayStyle.QuantityFlag))
					{
						backColorStyle.Options.UseBackColor = true;
						backColorStyle.BackColor = Variation.ColorQF;
						doCbsColors = false;
					}

					// When several benchmark flags are set, the last one checked, Low, wins; rows
					// without an attached job get a transparent background.
					if (CheckStyle(ds, DisplayStyle.BenchmarkClassHigh) && row is BusinessObject)
					{
						var jobAttachedTo = ((BusinessObject)row).JobAttachedTo;
						backColorStyle.Options.UseBackColor = true;
						backColorStyle.BackColor = (jobAttachedTo == null) ? Color.Transparent : Color.FromArgb(jobAttachedTo.BenchmarkFlagColorHigh);
						doCbsColors = false;
					}
					if (CheckStyle(ds, DisplayStyle.BenchmarkClassMedium) && row is BusinessObject)
					{
						var jobAttachedTo = ((BusinessObject)row).JobAttachedTo;
						backColorStyle.Options.UseBackColor = true;
						backColorStyle.BackColor = (jobAttachedTo == null) ? Color.Transparent : Color.FromArgb(jobAttachedTo.BenchmarkFlagColorMed);
						doCbsColors = false;
					}
					if (CheckStyle(ds, DisplayStyle.BenchmarkClassLow) && row is BusinessObject)
					{
						var jobAttachedTo = ((BusinessObject)row).JobAttachedTo;
						backColorStyle.Options.UseBackColor = true;
						backColorStyle.BackColor = (jobAttachedTo == null) ? Color.Transparent : Color.FromArgb(jobAttachedTo.BenchmarkFlagColorLow);
						doCbsColors = false;
					}

					if (CheckStyle(ds, DisplayStyle.Protected) && !isHighlighted)
					{
						backColorStyle.BackColor = Variation.ColorP;
						backColorStyle.Options.UseBackColor = true;
					}
				}

				// Read-only tint has three cases: protected cells get the protected read-only
				// color, cells whose background is still the starting one get the plain read-only
				// color, and any other background is darkened by 0.2 so the earlier state color
				// stays visible.
				if (doCbsColors && CheckStyle(ds, DisplayStyle.ReadOnly))
				{
					backColorStyle.Options.UseBackColor = true;
					if (!isLastRowCellStyleActive && CheckStyle(ds, DisplayStyle.Protected))
					{
						backColorStyle.BackColor = isHighlighted ? Variation.ColorHPR : Variation.ColorPR;
					}
					else if (!isLastRowCellStyleActive && (backColor == backColorStyle.BackColor))
					{
						backColorStyle.BackColor = isHighlighted ? Variation.ColorHR : Variation.ColorR;
					}
					else
					{
						backColorStyle.BackColor = ColorUtils.AdjustColorBrightness(backColorStyle.BackColor, -0.2f);
					}
				}

				if (UseForeColor && !isHighlighted && !isLastRowCellStyleActive && backColorStyle.ForeColor != Variation.ColorS)
				{
					backColorStyle.Options.UseForeColor = true;
					backColorStyle.ForeColor = Variation.ColorS;
				}
			}

			// Set before the font style is read, so underline, italic and bold are added on top of
			// the print font.
			if (mPrintFont != null)
			{
				backColorStyle.Options.UseFont = true;
				backColorStyle.Font = mPrintFont;
			}
			FontStyle fontStyle = backColorStyle.Font.Style;

			if (UseForeColor && CheckStyle(ds, DisplayStyle.Negative) && !isHighlighted && !isLastRowCellStyleActive)
			{
				// Boolean columns show check boxes, which have no text to recolor, so they get a
				// background color instead.
				if (column.ColumnType == typeof(bool))
				{
					if (!isLastRowCellStyleActive)
					{
						backColorStyle.Options.UseBackColor = true;
						backColorStyle.BackColor = Variation.ColorN;
					}
				}
				else
				{
					backColorStyle.Options.UseForeColor = true;
					backColorStyle.ForeColor = Variation.ColorN;
				}
			}

			//actions
			if (CheckStyle(ds, DisplayStyle.ExcelLinked))
			{
				fontStyle |= FontStyle.Underline;

				if (UseForeColor)
				{
					backColorStyle.Options.UseForeColor = true;
					backColorStyle.ForeColor = (isHighlighted || isLastRowCellStyleActive) ? Variation.ColorHL : Variation.ColorL;
				}
			}

			if (CheckStyle(ds, DisplayStyle.ExcelLinkedPush))
			{
				fontStyle |= FontStyle.Underline;

				if (UseForeColor)
				{
					backColorStyle.Options.UseForeColor = true;
					backColorStyle.ForeColor = (isHighlighted || isLastRowCellStyleActive) ? Variation.ColorHL : Variation.ColorLP;
				}
			}

			// When several link flags are set, HyperLinked's fore color overrides ExcelLinkedPush,
			// which overrides ExcelLinked; all three underline.
			if (CheckStyle(ds, DisplayStyle.HyperLinked))
			{
				fontStyle |= FontStyle.Underline;

				if (UseForeColor)
				{
					backColorStyle.Options.UseForeColor = true;
					backColorStyle.ForeColor = (isHighlighted || isLastRowCellStyleActive) ? Variation.ColorHH : Variation.ColorH;
				}
			}

			if (CheckStyle(ds, DisplayStyle.Italic))
			{
				fontStyle |= FontStyle.Italic;
			}

			if (UseForeColor)
			{
				// Varies is checked last, so its color wins over AutoQuantityWarning, Warning and
				// ExcelLinkBroken.
				if (CheckStyle(ds, DisplayStyle.Warning) || CheckStyle(ds, DisplayStyle.ExcelLinkBroken))
				{
					backColorStyle.Options.UseForeColor = true;
					backColorStyle.ForeColor = Variation.ColorW;
				}
			}
			if (UseForeColor && CheckStyle(ds, DisplayStyle.AutoQuantityWarning))
			{
				backColorStyle.Options.UseForeColor = true;
				backColorStyle.ForeColor = Variation.ColorAQW;
			}
			if (UseForeColor && CheckStyle(ds, DisplayStyle.Varies))
			{
				backColorStyle.Options.UseForeColor = true;
				backColorStyle.ForeColor = Variation.ColorV;
			}

			if (!doAttention && CheckStyle(ds, DisplayStyle.Attention))
			{
				fontStyle |= FontStyle.Bold;
			}

			// Darkens by 0.15 whatever background the earlier steps left.
			if (CheckStyle(ds, DisplayStyle.Snapshot) && !isHighlighted)
			{
				backColorStyle.Options.UseBackColor = true;
				backColorStyle.BackColor = ColorUtils.AdjustColorBrightness(backColorStyle.BackColor, -0.15f);
			}

			// Background before level colors; used as the gradient end color in the BackColor2
			// step.
			defaultBackColor = backColorStyle.BackColor;
			BusinessObjectFactory factory = GetFactory((GridView)column.View);

			// Level colors apply only to cells that are not highlighted, not level-removable and
			// not under the block selector's last-row style, and only when background coloring is
			// on and the factory is absent or has display levels.
			if (canRemoveLevel == false
				&& UseBackColor
				&& isHighlighted == false
				&& (factory == null || factory.HasDisplayLevels)
				&& doSelectedBackground
				&& isLastRowCellStyleActive == false
				)
			{
				// An empty ColorL1 or HideCbsColors turns off the level colors; an empty ColorAL1
				// turns off the account level colors.
				bool doLevels = !HideCbsColors && Variation.ColorL1 != Color.Empty;
				bool doAccountLevels = Variation.ColorAL1 != Color.Empty;

				if (doLevels)
				{
					// The first matching level wins, so Level1 has the highest priority.
					if (CheckStyle(ds, DisplayStyle.Level1))
					{
						backColorStyle.Options.UseBackColor = true;
						backColorStyle.BackColor = Variation.ColorL1;
					}
					else if (CheckStyle(ds, DisplayStyle.Level2))
					{
						backColorStyle.Options.UseBackColor = true;
						backColorStyle.BackColor = Variation.ColorL2;
					}
					else if (CheckStyle(ds, DisplayStyle.Level3))
					{
						backColorStyle.Options.UseBackColor = true;
						backColorStyle.BackColor = Variation.ColorL3;
					}
					else if (CheckStyle(ds, DisplayStyle.Level4))
					{
						backColorStyle.Options.UseBackColor = true;
						backColorStyle.BackColor = Variation.ColorL4;
					}
					else if (CheckStyle(ds, DisplayStyle.Level5))
					{
						backColorStyle.Options.UseBackColor = true;
						backColorStyle.BackColor = Variation.ColorL5;
					}
				}

				// Runs after the level colors, so an account level color replaces a level color
				// when both flags are set.
				if (doAccountLevels)
				{
					if (CheckStyle(ds, DisplayStyle.AccountLevel1))
					{
						backColorStyle.Options.UseBackColor = true;
						backColorStyle.BackColor = Variation.ColorAL1;
					}
					else if (CheckStyle(ds, DisplayStyle.AccountLevel2))
					{
						backColorStyle.Options.UseBackColor = true;
						backColorStyle.BackColor = Variation.ColorAL2;
					}
					else if (CheckStyle(ds, DisplayStyle.AccountLevel3))
					{
						backColorStyle.Options.UseBackColor = true;
						backColorStyle.BackColor = Variation.ColorAL3;
					}
					else if (CheckStyle(ds, DisplayStyle.AccountLevel4))
					{
						backColorStyle.Options.UseBackColor = true;
						backColorStyle.BackColor = Variation.ColorAL4;
					}
					else if (CheckStyle(ds, DisplayStyle.AccountLevel5))
					{
						backColorStyle.Options.UseBackColor = true;
						backColorStyle.BackColor = Variation.ColorAL5;
					}
				}
			}

			// Runs after the level colors, so Conflict wins the background unless the last-row
			// style is active.
			if (!isLastRowCellStyleActive && CheckStyle(ds, DisplayStyle.Conflict))
			{
				backColorStyle.Options.UseBackColor = true;
				backColorStyle.BackColor = Variation.ColorC;
			}

			// A new Font is created only when the style really changed.
			if (fontStyle != backColorStyle.Font.Style)
			{
				backColorStyle.Options.UseFont = true;
				backColorStyle.Font = new Font(backColorStyle.Font, fontStyle);
			}

			// BackColor2 is Empty, meaning no gradient, except on benchmark cells and on the cell
			// at VisibleIndex ColumnsToColorForLevels - 1 that carries a level flag. With the
			// default 2 that is column 1, where the gradient runs from the level color to the
			// pre-level background.
			if (UseBackColor)
			{
				backColorStyle.Options.UseBackColor = true;
				if (!(CheckStyles(ds, DisplayStyle.BenchmarkClassLow, DisplayStyle.BenchmarkClassMedium, DisplayStyle.BenchmarkClassHigh)
					|| (column.VisibleIndex == ColumnsToColorForLevels - 1 && CheckStyles(ds, DisplayStyle.Level1, DisplayStyle.Level2, DisplayStyle.Level3, DisplayStyle.Level4, DisplayStyle.Level5, DisplayStyle.AccountLevel1, DisplayStyle.AccountLevel2, DisplayStyle.AccountLevel3, DisplayStyle.AccountLevel4, DisplayStyle.AccountLevel5))
					))
				{
					backColorStyle.BackColor2 = Color.Empty;
				}
				else
				{
					backColorStyle.BackColor2 = defaultBackColor;
				}
			}

			return backColorStyle;
		}
		public bool HideCbsColors { get; set; }

		/// <summary>
		/// True when any bit of check is set in fullStyle.
		/// </summary>
		private bool CheckStyle(DisplayStyle fullStyle, DisplayStyle check)
		{
			return (fullStyle & check) != 0;
		}

		/// <summary>
		/// True when any of the given flags overlaps fullStyle; an empty list gives false.
		/// </summary>
		private bool CheckStyles(DisplayStyle fullStyle, params DisplayStyle[] check)
		{
			foreach (var c in check)
			{
				if ((fullStyle & c) > 0)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Example: with two detail factories, level 1 returns the second one, while level 2 or a
		/// negative level falls back to mFactory.
		/// </summary>
		private BusinessObjectFactory GetFactory(GridView v)
		{
			BusinessObjectFactory result = mFactory;

			if (mDetailFactories != null && mDetailFactories.Length > 0)
			{
				int level = mGridControl.GetDetailViewLevel(v);
				if (level >= 0 && level < mDetailFactories.Length)
				{
					result = mDetailFactories[level];
				}
			}

			return result;
		}

		/// <summary>
		/// Group rows get the same color for BackColor and BackColor2, so no gradient. A focused
		/// group row uses the selected or unselected highlight colors, and any other group row is
		/// colored by its sub-level.
		/// </summary>
		private void HandleGroupLevelStyleEx(object sender, GridViewEx.GroupLevelStyleExEventArgs e)
		{
			GridViewEx view = (GridViewEx)sender;
			var isSelected = (e.State & GridRowCellState.Selected) > 0;
			if ((e.State & GridRowCellState.Focused) > 0)
			{
				if (isSelected)
				{
					e.LevelAppearance.BackColor = e.LevelAppearance.BackColor2 = Variation.ColorHSB;
					e.LevelAppearance.ForeColor = Variation.ColorHS;
				}
				else
				{
					e.LevelAppearance.BackColor = e.LevelAppearance.BackColor2 = Variation.ColorHSBX;
					e.LevelAppearance.ForeColor = VisualStyleHelper.Colors.Text;
				}
			}
			else
			{
				// Sub-level 0 uses the group background; deeper sub-levels cycle through the
				// account level colors.
				e.LevelAppearance.BackColor = e.LevelAppearance.BackColor2 = (e.SubLevel == 0 ? Variation.ColorGroupBackground : GetGroupColor(e.SubLevel - 1));
				e.LevelAppearance.ForeColor = VisualStyleHelper.Colors.Text;
			}
			e.LevelAppearance.FontStyleDelta = FontStyle.Bold;
		}

		/// <summary>
		/// Example: index 7 gives 7 % 5 = 2 and returns ColorAL3; a negative index gives a negative
		/// remainder and throws ArgumentException.
		/// </summary>
		private Color GetGroupColor(int groupIndex)
		{
			switch (groupIndex % 5)
			{
				case 0: return Variation.ColorAL1;
				case 1: return Variation.ColorAL2;
				case 2: return Variation.ColorAL3;
				case 3: return Variation.ColorAL4;
				case 4: return Variation.ColorAL5;
				default: throw new ArgumentException();
			}
		}

		private void HandleRowCellStyle(object sender, RowCellStyleEventArgs e)
		{
			GridViewEx view = (GridViewEx)sender;

			// The filter row gets a fixed color and skips all further styling.
			if (view.IsFilterRow(e.RowHandle))
			{
				e.Appearance.BackColor = Color.Cornsilk;
				return;
			}

			// Print mode is forced on while the view prints, which reloads the print options
			// through the setter; the previous value is restored at the end.
			bool wasPrint = IsPrint;
			IsPrint |= view.IsPrinting;

			object row = view.GetRow(e.RowHandle);
			DisplayStyle ds = DisplayStyle.Normal;

			// The check box selector column keeps the Normal style, though CustomizeDisplayStyle
			// still sees it.
			if (e.Column.FieldName != "DX$CheckboxSelectorColumn")
			{
				if (mIsBusinessObjectView && row != null && CustomDisplayStyle == null)
				{
					BusinessObject obj = (BusinessObject)row;
					// A disposed object keeps the Normal style and reaches IsColumnReadOnly as
					// null.
					if (obj.IsDisposed)
					{
						obj = null;
					}
					else
					{
						ds = obj.GetDisplayStyle(e.Column.FieldName);
					}

					if (IsColumnReadOnly != null)
					{
						bool readOnly = ((ds & DisplayStyle.ReadOnly) != 0);

						ColumnInfo columnInfo = GetFactory(view).GetColumnInfo(e.Column.FieldName);
						// A column the factory does not know is forced read-only without
						// consulting the handler.
						if (columnInfo == null)
						{
							readOnly = true;
						}
						else
						{
							IsColumnReadOnly(obj, columnInfo, ref readOnly);
						}

						if (readOnly)
						{
							ds |= DisplayStyle.ReadOnly;
						}
						else
						{
							ds &= ~DisplayStyle.ReadOnly;
						}
					}
					else if (view.ReadOnly)
					{
						ds |= DisplayStyle.ReadOnly;
					}
				}
				else if (row != null && CustomDisplayStyle != null)
				{
					ds = CustomDisplayStyle(e.Column, row);
				}
				else
				{
					// Fallback path: the style stays Normal or becomes exactly ReadOnly, dropping
					// any other flags.
					bool readOnly = view.ReadOnly;

					BusinessObjectFactory factory = GetFactory(view);
					if (factory != null)
					{
						ColumnInfo columnInfo = factory.GetColumnInfo(e.Column.FieldName);
						if (columnInfo != null)
						{
							readOnly = columnInfo.mIsReadOnly;
						}
					}

					// The insert overrides apply only on the primary view: write-when-insert
					// clears read-only, and read-only-when-insert sets it.
					if (!view.IsDetailView)
					{
						if (readOnly && mGridControl.IsColumnWriteWhenInsert(e.Column.FieldName))
						{
							readOnly = false;
						}
						else if (!readOnly && mGridControl.IsColumnReadOnlyWhenInsert(e.Column.FieldName))
						{
							readOnly = true;
						}
					}

					if (readOnly)
					{
						ds = DisplayStyle.ReadOnly;
					}
				}
			}

			if (CustomizeDisplayStyle != null)
			{
				CustomizeDisplayStyleEventArgs args = new CustomizeDisplayStyleEventArgs(view, e.Column, row, ds);
				CustomizeDisplayStyle(this, args);
				ds = args.Style;
			}

			// Captured before styling so a selected, highlighted cell keeps any background that
			// styling set and only receives the highlight color when its background is unchanged.
			Color oldBackColor = e.Appearance.BackColor;
			// Cells with the Normal style outside print mode skip GetAppearanceObject entirely.
			if (ds != DisplayStyle.Normal || IsPrint)
			{
				GetAppearanceObject(e, ds, row, view);
			}

			if (UseBackColor && IsHighlighted(e))
			{
				if ((e.State & GridRowCellState.Selected) == 0)
				{
					e.Appearance.BackColor = Variation.ColorHSBX;
				}
				else
				{
					e.Appearance.Options.UseForeColor = true;
					e.Appearance.ForeColor = Variation.ColorHS;
					if (oldBackColor == e.Appearance.BackColor)
					{
						e.Appearance.BackColor = Variation.ColorHSB;
					}
				}
				e.Appearance.Options.UseBackColor = true;
				e.Appearance.BackColor2 = Color.Empty;
			}

			// Under RowAutoHeight, text and check box glyphs are top-aligned so they line up in
			// taller rows.
			VertAlignment vertAlignment = view.OptionsView.RowAutoHeight ? VertAlignment.Top : VertAlignment.Default;
			e.Appearance.TextOptions.VAlignment = vertAlignment;

			if (e.Column.RealColumnEdit is RepositoryItemCheckEdit)
			{
				((RepositoryItemCheckEdit)e.Column.RealColumnEdit).GlyphVAlignment = vertAlignment;
			}

			if (CustomizeAppearance != null)
			{
				CustomizeAppearance(this, ds, e);
			}

			IsPrint = wasPrint;
		}

		/// <summary>
		/// True only for a focused cell whose row does not carry the FocusedRow state, in the
		/// grid's focused view, with block selection off and check box row selection not in use.
		/// </summary>
		public bool IsHighlighted(RowCellStyleEventArgs e)
		{
			return ((e.State & GridRowCellState.Focused) > 0 && (e.State & GridRowCellState.FocusedRow) == 0 && !mGridControl.IsBlockSelectEnabled
				&& mGridControl.PrimaryView.OptionsSelection.MultiSelectMode != GridMultiSelectMode.CheckBoxRowSelect
				&& e.Column.View == mGridControl.FocusedView
				);
		}
	}
}
