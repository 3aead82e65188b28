/*
 * Builds and refreshes the two tree lists on the cost summary and plug tabs of a cost item dialog
 * that can show one or several cost items at once, and tracks which employments are selected. Each
 * tree is bound to a DataTable with one row per cost category. The Create methods build the table
 * schema and bind it on the first call, and on later calls only clear and re-add the rows. The
 * Update methods then fill in the values. A cell keeps a value only while every shown cost item
 * agrees on it; otherwise it holds DBNull, which the display handler shows as variation text. Each
 * Create and Update method re-posts itself to the GUI thread when called from another thread.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using System.Collections;
using System.ComponentModel;
using System.Linq;
using DevExpress.XtraTreeList;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraTreeList.Nodes;
using DevExpress.XtraTreeList.Columns;
using DevExpress.XtraTab;
using DevExpress.Data;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using TalvoNix.UserInterface;
using TalvoNix.DataAccess;
using TalvoNix.JobServices;
using TalvoNix.JobServices.GUI;
using TalvoNix.UtilityServices;
using TalvoNix.UtilityServices.Configuration;
using TalvoNix.NetworkServices;

namespace TalvoNix.CostItemServices.GUI {
	/// <exclude/>
	public partial class CostItemDialog : CostItemRecordForm, IRecordDialog, ICostChangedHandler, IQuoteableRecordDialog, INavigableRecord {

		/// <summary>
		/// Keys of the billing rows of the plug tree. They are below -1 (the root), so they
		/// never equal the UID of a cost category.
		/// </summary>
		private enum CostCategoryUIDs {
			Rate = -2,
			RateMarkup = -3,
			/// <summary>
			/// The Tax row holds a percent rather than an amount, so the display handler formats
			/// its currency cells as a short percent number.
			/// </summary>
			Tax = -4,
		}

		#region Create and Modify Tree List Columns

		/// <summary>
		/// Appends a column at the end of the tree. Its precision depends on the field: totals use
		/// two decimals, percent fields use the short percent precision, and all other fields use
		/// the cost summary precision.
		/// </summary>
		private TreeListColumn AddTreeListColumn( TreeListEx treeListEx, string fieldName, string caption, RepositoryItem editor, FieldFormat fType, int minWidth ) {

			TreeListColumn treeListColumn = treeListEx.Columns.AddField( fieldName );
			treeListColumn.Caption = caption;
			// A null editor gives the column the dialog's shared read-only repository item.
			if( editor == null ) {
				treeListColumn.ColumnEdit = this.repositoryItemReadOnly;
			}
			else {
				treeListColumn.ColumnEdit = editor;
			}
			treeListColumn.VisibleIndex = treeListEx.Columns.Count;
			DecimalPrecision decPrecision = DecimalPrecision.CostSummary;
			if( TreeColumnNames.IsTotalField( fieldName ) ) {
				decPrecision = DecimalPrecision.Two;
			}
			else if( TreeColumnNames.IsPercentField( fieldName ) ) {
				decPrecision = DecimalPrecision.ShortPercent;
			}
			// Only currency columns are given the dialog's displayed currency.
			// RefreshCurrencyDependentTreeColumns is called on later refreshes to keep them in
			// step with that currency.
			if( fType == FieldFormat.Currency ) {
				mDpController.AddTreeListColumn( treeListColumn, decPrecision, fType, mDialogController.DisplayedCurrency );
			}
			else {
				mDpController.AddTreeListColumn( treeListColumn, decPrecision, fType );
			}
			SetTreeListColumnOptions( treeListColumn );
			// A minWidth of 80 sets both Width and MinWidth to 80. A value of -1 leaves the
			// default width, except that the "Cost Category" column gets 200.
			if( minWidth > -1 ) {
				treeListColumn.Width = treeListColumn.MinWidth = minWidth;
			}
			else if( fieldName == "Cost Category" ) {
				treeListColumn.Width = 200;
			}
			return treeListColumn;
		}

		/// <summary>
		/// Turns off moving, sorting and the customization form, so the row order and column set
		/// stay as the code builds them.
		/// </summary>
		private void SetTreeListColumnOptions( TreeListColumn column ) {
			column.OptionsColumn.AllowMove = false;
			column.OptionsColumn.AllowMoveToCustomizationForm = false;
			column.OptionsColumn.AllowSort = false;
			column.OptionsColumn.ShowInCustomizationForm = false;
		}

		#endregion

		#region TreeList Event Handlers

		/// <summary>
		/// Changes only the text shown in a cell, never the bound data. A DBNull or null cell,
		/// which marks values that differ between cost items, is shown as the variation text.
		/// </summary>
		private void HandleTreeListGetNodeDisplayValue( object sender, GetNodeDisplayValueEventArgs e ) {

			if( TreeColumnNames.IsIndicatorField( e.Column.FieldName ) ) {
				CostCategory category = e.Node["CostCategoryInstance"] as CostCategory;
				// Parent categories and billing rows have no indicator, so the cell is shown
				// blank.
				if( category == null || category.HasChildren ) {
					e.Value = null;
				}
				else if( e.Value == null || Convert.IsDBNull( e.Value ) ) {
					e.Value = Variation.VariationText;
				}
			}
			else if( TreeColumnNames.IsPercentField( e.Column.FieldName ) ) {
				if( e.Value == null || Convert.IsDBNull( e.Value ) ) {
					e.Value = Variation.VariationText;
				}
				else if( e.Value is double ) {
					double d = (double)e.Value;
					// A percent computed against a zero base can come out as Infinity or NaN, and
					// is shown as not applicable instead of a number.
					if( double.IsInfinity( d ) || double.IsNaN( d ) ) {
						e.Value = UIContent.NotApplicableAbbreviated;
					}
				}
			}
			else if( TreeColumnNames.IsCurrencyField( e.Column.FieldName ) ) {
				if( e.Value == null || Convert.IsDBNull( e.Value ) ) {
					e.Value = Variation.VariationText;
				}
				else if( e.Value is double && (CostCategoryUIDs)e.Node["CostCategoryUID"] == CostCategoryUIDs.Tax ) {
					e.Value = DecimalPrecisionController.FormatValue( DecimalPrecision.ShortPercent, FieldFormat.Number, null, (double)e.Value );
				}
			}
		}

		/// <summary>
		/// Colours the "Cost Category" cell when at least one shown cost item has an adjustment on
		/// that category. Cells holding DBNull are skipped.
		/// </summary>
		private void HandleCostSummaryGetCustomNodeCellStyle( object sender, GetCustomNodeCellStyleEventArgs e ) {
			if( !Convert.IsDBNull( e.Node[e.Column.FieldName] ) ) {
				if( e.Column.FieldName == "Cost Category" ) {
					CostCategory category = (CostCategory)e.Node["CostCategoryInstance"];
					foreach( CostItem ci in this.CostItems ) {
						// The search stops at the first adjusted item, because one is enough to
						// set the colour.
						if( ci.IsCategoryAdjusted( category ) ) {
							e.Appearance.Options.UseBackColor = true;
							e.Appearance.BackColor = Variation.ColorADJ;
							break;
						}
					}
				}
			}
		}

		#endregion

		#region Refresh Cost Summary and Plug

		/// <summary>
		/// Called from another thread, it only queues itself on the GUI thread. On the GUI thread
		/// it adds one row per cost category, carrying just the keys, the caption and the category
		/// object. UpdateCostSummary fills in the value columns afterwards.
		/// </summary>
		private void CreateCostSummaryTable() {
			if( IsAlive ) {
				if( GuiThreadInvoker.InvokeRequired ) {
					GuiThreadInvoker.BeginInvoke( new MethodInvoker( CreateCostSummaryTable ) );
				}
				else {
					if( !tlCostSummary.IsDisposed ) {
						ArrayList costItems = CostItems;
						tlCostSummary.BeginUpdate();
						#region Create Table
						// The schema is built once. Later calls keep the same DataTable so the
						// already bound tree sees the new rows.
						if( mIsFirstTime ) {
							mCostSummaryTable = new DataTable( "CostSummary" );
							mCostSummaryTable.Columns.Add( "CostCategoryUID", typeof( int ) );
							mCostSummaryTable.Columns.Add( "ParentUID", typeof( int ) );
							mCostSummaryTable.Columns.Add( "Cost Category", typeof( string ) );
							mCostSummaryTable.Columns.Add( "Unit Cost", typeof( double ) );
							mCostSummaryTable.Columns.Add( "Total Cost", typeof( double ) );
							mCostSummaryTable.Columns.Add( "Detail Cost Total", typeof( double ) );
							mCostSummaryTable.Columns.Add( "Adjustment Rate", typeof( double ) );
							mCostSummaryTable.Columns.Add( "Is Percent", typeof( bool ) );
							mCostSummaryTable.Columns.Add( "Adjustment Amount", typeof( double ) );
							mCostSummaryTable.Columns.Add( "Unit Cost Billing", typeof( double ) );
							mCostSummaryTable.Columns.Add( "Total Cost Billing", typeof( double ) );
							mCostSummaryTable.Columns.Add( "Detail Cost Total Billing", typeof( double ) );
							mCostSummaryTable.Columns.Add( "Adjustment Rate Billing", typeof( double ) );
							mCostSummaryTable.Columns.Add( "Is Percent Billing", typeof( bool ) );
							mCostSummaryTable.Columns.Add( "Adjustment Amount Billing", typeof( double ) );
							mCostSummaryTable.Columns.Add( "Billing Markup", typeof( double ) );
							mCostSummaryTable.Columns.Add( "Billing Markup Percent", typeof( double ) );
							mCostSummaryTable.Columns.Add( "CostCategoryInstance", typeof( CostCategory ) );
						}
						else {
							// clear the table
							mCostSummaryTable.Rows.Clear();
						}
						// BeginLoadData pauses notifications and constraint checks until
						// EndLoadData while the rows are added.
						mCostSummaryTable.BeginLoadData();
						bool currenciesEqual = !mDialogController.HaveDifferentValues( "CurrencyUID" );
						CostItem ci0 = (CostItem)costItems[0];
						foreach( CostCategory category in CostCategoryManager.CostCategories ) {
							int columnIndex = category.Index;
							DataRow row = mCostSummaryTable.NewRow();
							row["CostCategoryUID"] = category.UID;
							// A top-level category gets ParentUID -1, which matches RootValue
							// below, so it becomes a root node of the tree.
							row["ParentUID"] = category.Parent == null ? -1 : category.Parent.UID;
							row["Cost Category"] = category.Caption;
							row["CostCategoryInstance"] = category;
							mCostSummaryTable.Rows.Add( row );
						}
						mCostSummaryTable.EndLoadData();
						tlCostSummary.EndUpdate();

						// The key and parent field names must be set before DataSource, so that
						// the binding builds the hierarchy from them. Binding happens only on the
						// first call.
						if( mIsFirstTime ) {
							// order is important here
							tlCostSummary.ParentFieldName = "ParentUID";
							tlCostSummary.KeyFieldName = "CostCategoryUID";
							tlCostSummary.RootValue = -1;
							tlCostSummary.DataSource = mCostSummaryTable;
						}

						#endregion
					}
				}
			}
		}

		/// <summary>
		/// Reads each cost item's per-category value arrays, then for every row compares each
		/// item's value with the first item's. A value is written only when all items agree within
		/// the AreDifferent tolerance; otherwise the cell gets DBNull. Nothing happens when no cost
		/// items are shown.
		/// </summary>
		private void UpdateCostSummary() {
			if( IsAlive ) {
				if( GuiThreadInvoker.InvokeRequired ) {
					GuiThreadInvoker.BeginInvoke( new MethodInvoker( UpdateCostSummary ) );
				}
				else {
					List<CostItem> costItems = CostItems.Cast<CostItem>().ToList();
					if( costItems.Count > 0 ) {
						tlCostSummary.BeginUpdate();
						RefreshCurrencyDependentTreeColumns( tlCostSummary );

						#region Gather Arrays For Each Cost Item

						bool currenciesEqual = !mDialogController.HaveDifferentValues( "CurrencyUID" );
						mDialogController.HaveDifferentValues( "TakeOffQuantity" );
						bool sameSource = !mDialogController.HaveDifferentValues( "CostSourceUID" );
						// The lists run in parallel: element i belongs to costItems[i], and each
						// array in them is indexed by CostCategory.Index.
						List<double[]> adjustmentRates = new List<double[]>( costItems.Count );
						List<bool[]> isPercents = new List<bool[]>( costItems.Count );
						List<double[]> adjustmentAmounts = new List<double[]>( costItems.Count );
						List<double[]> detailCostTotals = new List<double[]>( costItems.Count );
						List<double[]> totals = new List<double[]>( costItems.Count );
						List<double[]> units = new List<double[]>( costItems.Count );
						List<double[]> adjustmentRatesBilling = new List<double[]>( costItems.Count );
						List<bool[]> isPercentsBilling = new List<bool[]>( costItems.Count );
						List<double[]> adjustmentAmountsBilling = new List<double[]>( costItems.Count );
						List<double[]> unadjustedTotalsBilling = new List<double[]>( costItems.Count );
						List<double[]> totalsBilling = new List<double[]>( costItems.Count );
						foreach( CostItem ci in costItems ) {
							adjustmentRates.Add( ci.GetAdjustmentRates() );
							isPercents.Add( ci.GetAdjustmentIsPercents() );
							adjustmentAmounts.Add( ci.GetAdjustmentAmounts() );
							detailCostTotals.Add( ci.GetImmediateCosts() );
							totals.Add( ci.GetDisplayedTotalCosts() );
							units.Add( ci.GetDisplayedUnitCosts() );
							adjustmentRatesBilling.Add( ci.GetAdjustmentRatesBilling() );
							isPercentsBilling.Add( ci.GetAdjustmentIsPercentsBilling() );
							adjustmentAmountsBilling.Add( ci.GetAdjustmentAmountsBilling() );
							unadjustedTotalsBilling.Add( ci.GetUnadjustedTotalCostsBilling() );
							totalsBilling.Add( ci.GetTotalCostsBilling() );
						}
						CostItem firstCi = costItems[0];
						double takeOffQuantity = firstCi.DisplayedTakeOffQuantity;

						#endregion

						#region Update Table Rows

						foreach( DataRow row in mCostSummaryTable.Rows ) {
							#region Determine Uniqueness
							// The category's Index selects this row's slot in every gathered
							// array.
							int columnIndex = ( (CostCategory)( row["CostCategoryInstance"] ) ).Index;
							// Despite the "Diff" names, a true flag means the value is still the
							// same for all items. Rate and percent flags start out requiring a
							// shared cost source. Money flags also require equal currencies, so
							// mixed currencies show variation text for amounts while rates can
							// still be shown.
							bool
								rAdjustmentDiff = sameSource,
								rIsPercentDiff = sameSource,
								rAdjustmentAmountDiff = sameSource && currenciesEqual,
								rDetailCostTotalDiff = sameSource && currenciesEqual,
								rUnadjustedTotalDiff = sameSource && currenciesEqual,
								rUnitDiff = sameSource && currenciesEqual,

								rAdjustmentRateDiffBilling = sameSource,
								rIsPercentDiffBilling = sameSource,
								rAdjustmentAmountDiffBilling = sameSource && currenciesEqual,
								rDetailedCostTotalDiffBilling = sameSource && currenciesEqual,
								rUnadjustedTotalDiffBilling = sameSource && currenciesEqual,
								rUnitDiffBilling = sameSource && currenciesEqual,

								rMarkupDiff = sameSource && currenciesEqual,
								rMarkupPercentDiff = sameSource && currenciesEqual;
							// The first item's values are the reference for the comparisons. Raw
							// amounts pass through GetDisplayedTotalCostValue so they are compared
							// as displayed.
							double value1 = adjustmentRates[0][columnIndex];
							bool ipVal1 = isPercents[0][columnIndex];
							double value2 = firstCi.GetDisplayedTotalCostValue( adjustmentAmounts[0][columnIndex] );
							double value3 = firstCi.GetDisplayedTotalCostValue( detailCostTotals[0][columnIndex] );
							double value4 = totals[0][columnIndex];
							double value5 = units[0][columnIndex];
							double value1b = adjustmentRatesBilling[0][columnIndex];
							bool ipVal1b = isPercentsBilling[0][columnIndex];
							double value2b = firstCi.GetDisplayedTotalCostValue( adjustmentAmountsBilling[0][columnIndex] );
							double value3b = firstCi.GetDisplayedTotalCostValue( unadjustedTotalsBilling[0][columnIndex] );
							double value4b = firstCi.GetDisplayedTotalCostValue( totalsBilling[0][columnIndex] );
							// The billing unit cost comes from the billing total divided by the
							// first item's TakeOffQuantity. For example, a total of 500 and a
							// quantity of 20 give 25 before GetGoodValue and the display
							// conversion.
							double value5b = firstCi.GetDisplayedUnitCostValue( firstCi.GetGoodValue( totalsBilling[0][columnIndex] / firstCi.TakeOffQuantity ) );

							// The markup is the billing total minus the cost total, and its
							// percent is taken against the cost total. For example, 500 against
							// 400 gives a markup of 100 and 25 percent.
							double markup = value4b - value4;
							double markup3 = firstCi.Factory.GetGoodValue( 100.0 * markup / value4 );

							// The loop ends early once the listed flags are all false. With a
							// single cost item the body never runs, and each cell keeps the first
							// item's value wherever its starting flag was true.
							for( int i = 1; ( rAdjustmentDiff || rIsPercentDiff || rAdjustmentAmountDiff || rDetailCostTotalDiff || rUnadjustedTotalDiff || rUnitDiff
								|| rAdjustmentRateDiffBilling || rIsPercentDiffBilling || rAdjustmentAmountDiffBilling || rDetailedCostTotalDiffBilling
								|| rUnadjustedTotalDiffBilling || rUnitDiffBilling )
								&& i < costItems.Count; ++i ) {
								CostItem ci = costItems[i];
								if( rAdjustmentDiff && AreDifferent( adjustmentRates[i][columnIndex], value1 ) ) {
									rAdjustmentDiff = false;
								}
								if( rIsPercentDiff && isPercents[i][columnIndex] != ipVal1 ) {
									rIsPercentDiff = false;
								}
								if( rAdjustmentAmountDiff && AreDifferent( ci.GetDisplayedTotalCostValue( adjustmentAmounts[i][columnIndex] ), value2 ) ) {
									rAdjustmentAmountDiff = false;
								}
								if( rDetailCostTotalDiff && AreDifferent( ci.GetDisplayedTotalCostValue( detailCostTotals[i][columnIndex] ), value3 ) ) {
									rDetailCostTotalDiff = false;
								}
								if( rUnadjustedTotalDiff && AreDifferent( totals[i][columnIndex], value4 ) ) {
									rUnadjustedTotalDiff = false;
								}
								if( rUnitDiff && AreDifferent( units[i][columnIndex], value5 ) ) {
									rUnitDiff = false;
								}
								if( rAdjustmentRateDiffBilling && AreDifferent( adjustmentRatesBilling[i][columnIndex], value1b ) ) {
									rAdjustmentRateDiffBilling = false;
								}
								if( rIsPercentDiffBilling && isPercentsBilling[i][columnIndex] != ipVal1b ) {
									rIsPercentDiffBilling = false;
								}
								if( rAdjustmentAmountDiffBilling && AreDifferent( ci.GetDisplayedTotalCostValue( adjustmentAmountsBilling[i][columnIndex] ), value2b ) ) {
									rAdjustmentAmountDiffBilling = false;
								}
								if( rDetailedCostTotalDiffBilling && AreDifferent( ci.GetDisplayedTotalCostValue( unadjustedTotalsBilling[i][columnIndex] ), value3b ) ) {
									rDetailedCostTotalDiffBilling = false;
								}
								if( rUnadjustedTotalDiffBilling && AreDifferent( ci.GetDisplayedTotalCostValue( totalsBilling[i][columnIndex] ), value4b ) ) {
									rUnadjustedTotalDiffBilling = false;
								}
								if( rUnitDiffBilling && AreDifferent( ci.GetDisplayedUnitCostValue( ci.GetGoodValue( totalsBilling[i][columnIndex] / firstCi.TakeOffQuantity ) ), value5b ) ) {
									rUnitDiffBilling = false;
								}

								// Each item's markup and markup percent are computed the same way
								// as the reference values, from that item's own totals.
								double markup1 = ci.GetDisplayedTotalCostValue( totalsBilling[i][columnIndex] ) - totals[i][columnIndex];
								double markup2b = ci.Factory.GetGoodValue( 100.0 * markup1 / totals[i][columnIndex] );
								if( rMarkupDiff && AreDifferent( markup1, markup ) ) {
									rMarkupDiff = false;
								}
								if( rMarkupPercentDiff && AreDifferent( markup2b, markup3 ) ) {
									rMarkupPercentDiff = false;
								}
							}
							#endregion

							#region Assign Values To Row

							// A DBNull written here is shown as the variation text by
							// HandleTreeListGetNodeDisplayValue.
							row["Adjustment Rate"] = rAdjustmentDiff ? value1 : Convert.DBNull;
							row["Is Percent"] = rIsPercentDiff ? ipVal1 : Convert.DBNull;
							row["Adjustment Amount"] = rAdjustmentAmountDiff ? value2 : Convert.DBNull;
							row["Detail Cost Total"] = rDetailCostTotalDiff ? value3 : Convert.DBNull;
							row["Total Cost"] = rUnadjustedTotalDiff ? value4 : Convert.DBNull;
							row["Unit Cost"] = rUnitDiff ? value5 : Convert.DBNull;

							row["Adjustment Rate Billing"] = rAdjustmentRateDiffBilling ? value1b : Convert.DBNull;
							row["Is Percent Billing"] = rIsPercentDiffBilling ? ipVal1b : Convert.DBNull;
							row["Adjustment Amount Billing"] = rAdjustmentAmountDiffBilling ? value2b : Convert.DBNull;
							row["Detail Cost Total Billing"] = rDetailedCostTotalDiffBilling ? value3b : Convert.DBNull;
							row["Total Cost Billing"] = rUnadjustedTotalDiffBilling ? value4b : Convert.DBNull;
							row["Unit Cost Billing"] = rUnitDiffBilling ? value5b : Convert.DBNull;

							row["Billing Markup"] = rMarkupDiff ? markup : Convert.DBNull;
							row["Billing Markup Percent"] = rMarkupPercentDiff ? markup3 : Convert.DBNull;

							#endregion
						}// next DataRow row

						#endregion

						tlCostSummary.EndUpdate();
					}// end if costItems.Count > 0
				}// end if IL thread
			}// end if IsAlive
		}

		/// <summary>
		/// Called off the GUI thread, it re-posts itself only if the tree's handle already exists;
		/// otherwise the call is dropped. Either way it returns. On the GUI thread it rebuilds the
		/// plug rows: one per cost category plus three billing rows.
		/// </summary>
		private void CreatePlugTable() {
			if( IsAlive ) {
				if( GuiThreadInvoker.InvokeRequired ) {
					if( tlPlug.IsHandleCreated ) {
						GuiThreadInvoker.BeginInvoke( new MethodInvoker( CreatePlugTable ) );
					}
					return;
				}
				ArrayList costItems = CostItems;

				tlPlug.BeginUpdate();
				#region Create Table
				if( mIsFirstTime ) {
					this.mPlugTable = new DataTable( "Plug" );

					DataColumn column = new DataColumn( "CostCategoryUID", typeof( int ) );
					this.mPlugTable.Columns.Add( column );

					column = new DataColumn( "ParentUID", typeof( int ) );
					this.mPlugTable.Columns.Add( column );

					column = new DataColumn( "Cost Category", typeof( string ) );
					this.mPlugTable.Columns.Add( column );

					column = new DataColumn( "Unit Cost", typeof( double ) );
					this.mPlugTable.Columns.Add( column );

					column = new DataColumn( "Total Cost", typeof( double ) );
					this.mPlugTable.Columns.Add( column );

					column = new DataColumn( "CostCategoryInstance", typeof( CostCategory ) );
					this.mPlugTable.Columns.Add( column );

					// With CostCategoryUID as the primary key, the negative billing keys must stay
					// clear of every category UID.
					this.mPlugTable.PrimaryKey = new DataColumn[] { this.mPlugTable.Columns["CostCategoryUID"] };
				}
				else {
					// clear the table
					this.mPlugTable.Rows.Clear();
				}// end if mIsFirstTime
				this.mPlugTable.BeginLoadData();

				foreach( CostCategory category in CostCategoryManager.CostCategories ) {
					int columnIndex = category.Index;
					AddPlugRow( mPlugTable,
						category.UID,
						category.Parent == null ? -1 : category.Parent.UID,
						category.Caption,
						category );
				}
				// The billing rows sit at the root and carry a null category. UpdatePlug relies on
				// that null to tell them apart from category rows.
				AddPlugRow( mPlugTable, (int)CostCategoryUIDs.Rate, -1, BillingRateUtil.GetCaption( BillingInfoDrivers.Rate ), null );
				AddPlugRow( mPlugTable, (int)CostCategoryUIDs.RateMarkup, -1, BillingRateUtil.GetCaption( BillingInfoDrivers.MarkupAmount ), null );
				AddPlugRow( mPlugTable, (int)CostCategoryUIDs.Tax, -1, BillingRateUtil.GetCaption( BillingInfoDrivers.Tax ), null );

				mPlugTable.EndLoadData();
				#endregion

				if( mIsFirstTime ) {
					// order is important here
					tlPlug.ParentFieldName = "ParentUID";
					tlPlug.KeyFieldName = "CostCategoryUID";
					tlPlug.RootValue = -1;
					tlPlug.DataSource = mPlugTable;

					// Replaces the tree's columns with exactly three read-only columns, then
					// applies the custom captions and the saved layout stored under
					// mTreeLayoutKeyPlug.
					tlPlug.Columns.Clear();

					TreeListEx.SetColumnReadOnly( AddTreeListColumn( tlPlug, "Cost Category", TreeListColumnCaptionCostCategory,
						null, FieldFormat.Text ), true );
					TreeListEx.SetColumnReadOnly( AddTreeListColumn( tlPlug, "Unit Cost", TreeListColumnCaptionUnitCost,
						this.repositoryItemTextEdit2, FieldFormat.Currency ), true );
					TreeListEx.SetColumnReadOnly( AddTreeListColumn( tlPlug, "Total Cost", TreeListColumnCaptionTotalCost,
						this.repositoryItemTextEdit2, FieldFormat.Currency ), true );

					tlPlug.InitCustomCaptions( mTreeLayoutKeyPlug );
					tlPlug.InitLayout( mTreeLayoutKeyPlug );
				}
				else {
					// On later calls the columns already exist, and only their currency formatting
					// is refreshed.
					RefreshCurrencyDependentTreeColumns( this.tlPlug );
				}
				tlPlug.EndUpdate();
			}// end if IsAlive
		}

		/// <summary>
		/// Sets only the key, parent, caption and category columns. Unit Cost and Total Cost stay
		/// DBNull until UpdatePlug fills them.
		/// </summary>
		DataRow AddPlugRow( DataTable table, int uid, int parentUID, string caption, CostCategory category ) {
			DataRow row = table.NewRow();
			row["CostCategoryUID"] = uid;
			row["ParentUID"] = parentUID;
			row["Cost Category"] = caption;
			row["CostCategoryInstance"] = category;
			table.Rows.Add( row );
			return row;
		}

		/// <summary>
		/// Fills the plug tree's Unit Cost and Total Cost cells. Category rows and billing rows are
		/// compared in different ways. It then records the billing driver shared by all items and
		/// shows the billing rows only when the billing view is enabled.
		/// </summary>
		private void UpdatePlug() {
			if( IsAlive ) {
				if( GuiThreadInvoker.InvokeRequired ) {
					GuiThreadInvoker.BeginInvoke( new MethodInvoker( UpdatePlug ) );
				}
				else {
					ArrayList costItems = this.CostItems;

					if( costItems.Count > 0 ) {
						tlPlug.BeginUpdate();
						RefreshCurrencyDependentTreeColumns( tlPlug );
						#region Determine Uniqueness and Compute Value
						// Test for same currency before doing anything
						bool currenciesEqual = !mDialogController.HaveDifferentValues( "CurrencyUID" );
						bool quantitiesEqual = !mDialogController.HaveDifferentValues( "TakeOffQuantity" );
						CostItem firstCi = (CostItem)costItems[0];
						double firstQuantity = firstCi.DisplayedTakeOffQuantity;
						foreach( DataRow row in this.mPlugTable.Rows ) {
							CostCategory category = row["CostCategoryInstance"] as CostCategory;
							if( category != null ) {
								int columnIndex = category.Index;
								// standard cost category
								#region Diff Flags
								bool
									rUnitDiff = currenciesEqual,
									rTotalDiff = currenciesEqual;
								#endregion
								// The reference unit is the first item's plugged value. The
								// reference total is that unit times the first item's displayed
								// quantity.
								double unitValue = firstCi.GetDisplayedPluggedValue( columnIndex );
								double totalValue = unitValue * firstQuantity;
								for( int i = 1; ( rUnitDiff || rTotalDiff ) && i < costItems.Count; ++i ) {
									CostItem ci = (CostItem)costItems[i];
									double totalValue2 = ci.GetDisplayedPluggedValue( columnIndex );
									if( rUnitDiff && AreDifferent( totalValue2, unitValue ) ) {
										rUnitDiff = false;
									}
									if( rTotalDiff ) {
										double quantity = ci.DisplayedTakeOffQuantity;
										// The && binds tighter than the ||. The total counts as
										// different when the quantities are equal and the units
										// differ, or when the products differ. Units of 10 and 25
										// with quantities 5 and 2 both give 50, so the total shows
										// 50 while the unit shows variation text.
										if( quantitiesEqual && !rUnitDiff || AreDifferent( totalValue2 * quantity, unitValue * firstQuantity ) ) {
											rTotalDiff = false;
										}
									}
								}
								row["Unit Cost"] = rUnitDiff ? unitValue : Convert.DBNull;
								row["Total Cost"] = rTotalDiff ? totalValue : Convert.DBNull;
							}
							else {
								// usage period cost category
								// query each cost item for usage period cost category available
								int cuid = (int)row["CostCategoryUID"];
								bool
									rUnitDiff = currenciesEqual,
									rTotalDiff = currenciesEqual;
								double? unit1 = null, total1 = null;
								double unitValue;
								double totalValue;
								// Each billing value is checked for exact equality with the
								// previous item's value, which by chaining means all items agree.
								// The loop leaves unit1 and total1 holding the last item's values.
								for( int i = 0; i < this.CostItems.Count && ( rUnitDiff || rTotalDiff ); ++i ) {
									CostItem ci = (CostItem)costItems[i];
									CostItemPlug plug = ci.CostItemPlug;
									switch( cuid ) {
										case (int)CostCategoryUIDs.Rate:
											// An item with no plug counts as 0. The total uses
											// each item's own quantity, not the first item's.
											unitValue = ( plug == null ) ? 0 : ci.GetDisplayedUnitCostValue( plug.BillingRate );
											totalValue = unitValue * ci.DisplayedTakeOffQuantity;
											break;
										case (int)CostCategoryUIDs.RateMarkup:
											unitValue = ( plug == null ) ? 0 : ci.GetDisplayedUnitCostValue( plug.BillingRateMarkup );
											totalValue = unitValue * ci.DisplayedTakeOffQuantity;
											break;
										case (int)CostCategoryUIDs.Tax:
											// The Tax row shows the same percent in both cells,
											// and it is not multiplied by any quantity.
											double ep = ( plug == null ) ? 0 : plug.BillingRateMarkupPercent;
											totalValue = ep;
											unitValue = ep;
											break;
										default:
											totalValue = unitValue = 0;
											break;
									}
									if( rUnitDiff && unit1.HasValue ) {
										rUnitDiff = unitValue == unit1.GetValueOrDefault();
									}
									if( rTotalDiff && total1.HasValue ) {
										rTotalDiff = totalValue == total1.GetValueOrDefault();
									}
									unit1 = unitValue;
									total1 = totalValue;
								}
								#region Assign Values
								row["Unit Cost"] = rUnitDiff ? unit1 : Convert.DBNull;
								row["Total Cost"] = rTotalDiff ? total1 : Convert.DBNull;
								#endregion
							}// end switch category type
						}// next DataRow
						// Get Active Billing Rate Driver
						bool rBrDiff = currenciesEqual;
						BillingInfoDrivers? brTest = null;
						for( int i = 0; i < this.CostItems.Count && rBrDiff; ++i ) {
							CostItemPlug plug = ( (CostItem)costItems[i] ).CostItemPlug;
							BillingInfoDrivers br = (BillingInfoDrivers)( ( plug == null ) ? 0 : plug.BillingInfoDriver );
							if( rBrDiff && brTest.HasValue ) {
								rBrDiff = br == brTest.GetValueOrDefault();
							}
							brTest = br;
							mActivePlugBillingRateDriver = rBrDiff ? br : BillingInfoDrivers.None;
						}
						#endregion

						// check if appropriate layout setting is on and if not 
						// set billing fields to not visible
						bool billingViewEnabled = GetIsBillingViewEnabled();
						// Only root nodes are walked, which is where the three billing rows sit.
						// Category nodes are left as they are.
						foreach( TreeListNode node in tlPlug.Nodes ) {
							CostCategoryUIDs nodeUID = (CostCategoryUIDs)node.GetValue( "CostCategoryUID" );
							switch( nodeUID ) {
								case CostCategoryUIDs.Rate:
								case CostCategoryUIDs.Tax:
								case CostCategoryUIDs.RateMarkup:
									node.Visible = billingViewEnabled;
									break;
							}
						}
						tlPlug.EndUpdate();
					}// end if count > 0
				}// end if IL
			}// end if IsAlive
		}

		/// <summary>
		/// The tolerance is 1e-8 in absolute terms. For example, 1.000000001 and 1 count as equal,
		/// while 1.0000001 and 1 do not.
		/// </summary>
		private bool AreDifferent( double v1, double v2 ) {
			double d = v2 - v1;
			return Math.Abs( d ) >= 0.00000001;
		}

		#endregion

		private void UpdateCostItemAssemblyReadOnlyComponents() {
			// Assembly components, assembly employments and merge previews are read-only, so the
			// schedule, benchmark and allocation controls are disabled for them.
			bool editable = ( !this.CostItem.IsCostItemAssemblyComponent &&
				!this.CostItem.IsCostItemAssemblyEmployment &&
				!this.CostItem.IsMergePreview );

			this.mScheduleSetupControl.Enabled = editable;
			this.mBenchmarkControl.Enabled = editable;
			this.mAllocationControl.Enabled = editable;
			this.mAllocationControl.gridAllocation.Enabled = editable;
		}

		private ArrayList GetSelectedResourceEmployments( bool includeFocused ) {
			return GetSelectedEmployments( includeFocused, true );
		}

		private ArrayList GetSelectedEmployments( bool includeFocused ) {
			return GetSelectedEmployments( includeFocused, false );
		}

		/// <summary>
		/// Uses the register's selection, but when onlyResources is set a single non-resource entry
		/// discards the whole selection. An empty result is never null. When includeFocused is set
		/// and there is no usable selection, the focused rows of both employment views are added
		/// instead, subject to the same resource filter.
		/// </summary>
		private ArrayList GetSelectedEmployments( bool includeFocused, bool onlyResources ) {
			ArrayList employments = mEmploymentRegisterController.GetSelectedBusinessObjects( true, false );
			if( employments != null ) {
				for( int i = 0; i < employments.Count; ++i ) {
					if( onlyResources ) {
						if( !( employments[i] is ResourceEmployment ) ) {
							employments = null;
							break;
						}
					}
				}
			}
			if( employments == null ) {
				employments = new ArrayList();
				// if including the focused object, add it in if the IList does not already contain it
				if( includeFocused ) {
					Employment bo = (Employment)RegisterController.GetBusinessObjectFromRowHandle( this.DetailView, this.DetailView.FocusedRowHandle );
					if( bo != null ) {
						// if filtering by resource, make sure BO is a resource employment
						if( !onlyResources || bo is ResourceEmployment ) {
							employments.Add( bo );
						}
					}
					bo = (Employment)RegisterController.GetBusinessObjectFromRowHandle( (GridView)this.gridEmployment.PrimaryView, ( (ColumnView)this.gridEmployment.PrimaryView ).FocusedRowHandle );
					if( bo != null ) {
						// if filtering by resource, make sure BO is a resource employment
						if( !onlyResources || bo is ResourceEmployment ) {
							employments.Add( bo );
						}
					}
				}
			}
			return employments;
		}

		/// <summary>
		/// A change of focus is handled the same way as a change of selection, with null event
		/// arguments.
		/// </summary>
		private void HandleEmploymentFocusedRowChanged( object sender, FocusedRowChangedEventArgs e ) {
			HandleEmploymentSelectionChanged( sender, null );
		}

		/// <summary>
		/// Only acts when a single cost item is shown. The focused and selected employments go to
		/// the setup controller, and only the resource employments go to the breakdown controller.
		/// </summary>
		private void HandleEmploymentSelectionChanged( object sender, SelectionChangedEventArgs args ) {
			if( !mIsMultiselect && this.CostItem != null ) {
				ArrayList employments = GetSelectedEmployments( true );
				ArrayList resources = (ArrayList)employments.Clone();
				for( int i = 0; i < resources.Count; ++i ) {
					if( !( resources[i] is ResourceEmployment ) ) {
						// The index is stepped back after a removal, so the entry that moves into
						// the freed slot is still checked.
						resources.RemoveAt( i-- );
					}
				}
				foreach( Employment em in GetEmployments( this.CostItem ) ) {
					// Each employment is first unsubscribed and then resubscribed only if it is
					// one of the selected resources. This keeps at most one CostsUpdated handler
					// per employment across repeated calls.
					em.CostsUpdated -= this.CostsUpdatedHandler;
					if( resources.Contains( em ) ) {
						em.CostsUpdated += this.CostsUpdatedHandler;
					}
				}
				this.mEmploymentSetupController.SetBusinessObjects( employments, false );
				this.mResourceBreakdownController.SetCostItems( resources );
				RefreshEmploymentTabColors();
			}
		}
	}
}
