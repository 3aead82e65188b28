using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Data;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Nodes;

using TalvoNix.UserInterface;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.JobServices
{
	/// <summary>
	/// Class to help with drag-drop, mainly with grids.
	/// </summary>
	public class DragDropHelper : DisposableBaseController
	{
		#region Fields

		public const int KeyStateShift = 4;
		public const int KeyStateControl = 8;

		private bool mIsEnabled = true;
		private bool mIsMouseDown;
		private bool mIsDragging;
		private Point mMouseDownPos;
		private Point mBlockDragOffset;	// For block selection

		private Job mJob;
		private GridControlEx mGridControl;
		private BusinessObjectFactory mPrimaryFactory;
		private BusinessObjectFactory[] mDetailFactories;
		private ArrayList mRecordBusinessObjects;
		private BlockSelectionInfo mBlockSelectionInfo;

		#endregion

		#region Private Methods - Events

		/// <summary>
		/// Class to hold information about when business objects are requested through a drag-drop event.
		/// </summary>
		public class BusinessObjectsRequestEventArgs
		{
			private ArrayList mBusinessObjects;
			private Point mMouseDownPoint;

			/// <summary>
			/// Creates a new instance of BusinessObjectsRequestEventArgs
			/// </summary>
			/// <param name="mouseDownPoint">the location (in client coordinates) where the drag request originated</param>
			public BusinessObjectsRequestEventArgs(Point mouseDownPoint)
			{
				mBusinessObjects = new ArrayList();
				mMouseDownPoint = mouseDownPoint;
			}

			#region Properties

			/// <summary>
			/// Gets or sets the collection of business objects that will be the target of a drag-drop event
			/// </summary>
			public ArrayList BusinessObjects
			{
				get { return mBusinessObjects; }
				set { mBusinessObjects = value; }
			}

			/// <summary>
			/// Gets the location (in client coordinates) where the drag request originated
			/// </summary>
			public Point MouseDownPoint
			{
				get { return mMouseDownPoint; }
			}

			#endregion

		}

		/// <summary>
		/// Delegate for the event that is fired when business objects are requested for a drag-drop.
		/// </summary>
		public delegate void BusinessObjectsRequestEventHandler(object sender, BusinessObjectsRequestEventArgs e);

		/// <summary>
		/// Occurs when the list of selected business objects is requested. (Start Drag-Drop)
		/// </summary>
		public event BusinessObjectsRequestEventHandler RequestSelectedBusinessObjects;


		/// <summary>
		/// Delegate for the event handler that fires when business objects have been inserted normally.
		/// </summary>
		public delegate void BusinessObjectsInsertedEventHandler(ArrayList insertedObjects);

		/// <summary>
		/// Occurs when business objects have been inserted normally
		/// </summary>
		public event BusinessObjectsInsertedEventHandler BusinessObjectsInserted;

		/// <summary>
		/// Occurs when an undo-redo command needs to be recorded
		/// </summary>
		public event NetworkServices.Common.RequestEventHandler UndoRequest;

		/// <summary>
		/// Delegate for the event handler that fires when the drag drop action is being determined.
		/// </summary>
		public delegate void ModifyDragActionEventHandler(object sender, DragEventArgs e, BusinessObjectFactory factory, BusinessObject source, BusinessObject destination);

		/// <summary>
		/// Occurs when the drag-drop action is being determined
		/// </summary>
		public event ModifyDragActionEventHandler ModifyDragAction;

		/// <summary>
		/// Occurs when a drag-drop is about to execute (after drag source has been established)
		/// </summary>
		public event EventHandler BeforeDragDrop;

		/// <summary>
		/// Occurs when a drag-drop is finished
		/// </summary>
		public event EventHandler AfterDragDrop;

		#endregion

		#region Public Methods - General

		public DragDropHelper(Job job, ArrayList recordBusinessObjects, params object[] factories)
		{
			mJob = job;
			// The first factory serves the primary view. The rest serve the detail views, indexed
			// by detail level. At least one factory must be passed.
			mPrimaryFactory = (BusinessObjectFactory)factories[0];
			mDetailFactories = new BusinessObjectFactory[factories.Length-1];
			if (factories.Length > 1)
			{
				Array.Copy(factories, 1, mDetailFactories, 0, mDetailFactories.Length);
			}
			mRecordBusinessObjects = recordBusinessObjects;
		}

		#endregion

		#region Properties

		/// <summary>
		/// Get/set the record-level business objects to use when inserting a DetailToRecord drag.
		/// </summary>
		public ArrayList RecordBusinessObjects
		{
			get	{ return mRecordBusinessObjects; }
			set { mRecordBusinessObjects = value; }
		}

		/// <summary>
		/// Gets whether the mouse button is currently held down for a potential drag.
		/// </summary>
		public bool IsMouseDown
		{
			get { return mIsMouseDown; }
		}

		/// <summary>
		/// Gets whether a drag is currently in progress.
		/// </summary>
		public bool IsDragging
		{
			get { return mIsDragging; }
		}

		/// <summary>
		/// Gets the location where the mouse button was pressed.
		/// </summary>
		public Point MouseDownPosition
		{
			get { return mMouseDownPos; }
		}

		#endregion

		#region Public Methods - Drag

		/// <summary>
		/// Initializes the event handlers needed for dragging.
		/// </summary>
		/// <param name="c">Any type of control that will trigger a drag request.</param>
		public void EnableBeginDrag(Control c)
		{
			c.MouseDown  += new MouseEventHandler(MouseDownHandler);
			c.MouseMove  += new MouseEventHandler(MouseMoveHandler);
			c.MouseUp += new MouseEventHandler(MouseUpHandler);
			c.MouseLeave += new EventHandler(HandleMouseLeave);
		}

		private void MouseDownHandler(object sender, MouseEventArgs e)
		{
			if (mGridControl != null && mGridControl.IsBlockSelectEnabled)
			{
				bool isInBlockSelection = false;
				Point p = new Point(e.X, e.Y);
				GridViewEx v = mGridControl.GetViewAt(p);
				if (v != null)
				{
					GridHitInfo ghi = v.CalcHitInfo(p);
					if (ghi.HitTest == GridHitTest.GroupRowIndent)
					{
						// Temporary workaround for bug in DevExpress; while in indent area, we get the same
						// hitinfo no matter where we hover, even across groups.  So find a row and check there.
						p = new Point(e.X, e.Y-2);
						ghi = v.CalcHitInfo(p);
					}
					if (ghi.InRowCell && v.BlockSelector.Block.Contains(ghi.Column.VisibleIndex, ghi.RowHandle))
					{
						isInBlockSelection = true;
					}
				}

				// A press outside the current block never arms a drag. The grid then handles it as
				// an ordinary block-selection click.
				if (!isInBlockSelection)
				{
					return;
				}
			}

			if (e.Button == MouseButtons.Left)
			{
				mIsMouseDown = true;
				mMouseDownPos = new Point(e.X, e.Y);
			}
		}

		private void MouseMoveHandler(object sender, MouseEventArgs e)
		{
			if (ShouldDraggingBegin(sender, e.X, e.Y))
			{
				mIsDragging = true;
				// Create new event args for the sake of BeginDrag-- otherwise the event won't fire
				MouseEventArgs m = new MouseEventArgs(e.Button, e.Clicks, mMouseDownPos.X, mMouseDownPos.Y, e.Delta);
				BeginDrag(sender, m);
				// BeginDrag runs the modal DoDragDrop. By the time it returns the drag is over, so
				// both flags can be cleared.
				mIsMouseDown = false;
				mIsDragging = false;
			}
		}

		private void HandleMouseLeave(object sender, EventArgs e)
		{
			mIsMouseDown = false;
		}

		public bool IsEnabled
		{
			get { return mIsEnabled; }
			set { mIsEnabled = value; }
		}

		private bool ShouldDraggingBegin(object sender, int x, int y)
		{
			// Only do drag/drop when the mouse has actually moved to a new location

			bool shouldBegin = false;
			if (mIsMouseDown && mIsEnabled && !mIsDragging)
			{
				// With block select on, a drag starts only once a BlockSelectView exists, because
				// BeginDrag hit-tests against it.
				if (mGridControl == null || !mGridControl.IsBlockSelectEnabled || mGridControl.BlockSelectView != null)
				{
					// A drag starts only after the mouse moves more than the system drag size from
					// the press point. For example, with a 4x4 size, the mouse must move 5 pixels
					// on either axis.
					if (Math.Abs(x - mMouseDownPos.X) > SystemInformation.DragSize.Width ||
						Math.Abs(y - mMouseDownPos.Y) > SystemInformation.DragSize.Height)
					{
						shouldBegin = true;
					}
					else if(x == 0 || y == 0 || // Apparently it's very popular not to have x or y value which falls back here.  If you never determine why x or y is zero then a freeze can occur where the mouse will no longer drag.
						((sender is Control) && (((Control)sender).Width == x || ((Control)sender).Height == y)))
					{
						shouldBegin = true;
					}
				}
			}
			return shouldBegin;
		}


		private void MouseUpHandler(object sender, MouseEventArgs e)
		{
			mIsMouseDown = false;
			mIsDragging = false;
		}

		#endregion

		#region Public Methods - DragDrop

		public void EnableGridDragDrop(GridControlEx gridControl, bool handleDropForMe)
		{
			mGridControl = gridControl;
			mGridControl.AllowDrop = true;
			mGridControl.GiveFeedback += new GiveFeedbackEventHandler(Grid_GiveFeedback);
			mGridControl.DragEnter += new DragEventHandler(Grid_DragEnter);
			mGridControl.DragOver += new DragEventHandler(Grid_DragOver);
			mGridControl.DragLeave += new EventHandler(Grid_DragLeave);
			if (handleDropForMe)
			{
				mGridControl.DragDrop += new DragEventHandler(Grid_DragDrop);
			}
		}

		private void BeginDrag(object sender, MouseEventArgs e)
		{
			if (mGridControl != null)
			{
				Form parentForm = mGridControl.FindForm();
				// Disallow drag/drop from a SelectionRegister during selection mode.
				if (parentForm is SelectionRegister && ((SelectionRegister)parentForm).IsSelectionModeActive)
				{
					return;
				}
			}

			if (this.RequestSelectedBusinessObjects != null)
			{
				// Get the list of objects being dragged
				BusinessObjectsRequestEventArgs boargs = new BusinessObjectsRequestEventArgs(mMouseDownPos);
				RequestSelectedBusinessObjects(sender, boargs);

				if (boargs.BusinessObjects != null && boargs.BusinessObjects.Count > 0)
				{
					// Add them to the data object
					DataObject data = new DataObject();
					DragDropData dragData = new DragDropData();
					dragData.DragFromControl = sender as Control;
					dragData.DragFromForm = dragData.DragFromControl.FindForm();
					dragData.BusinessObjects = boargs.BusinessObjects;

					if (mGridControl != null && mGridControl.IsBlockSelectEnabled)
					{
						// Get the block selection
						GridHitInfo ghi = mGridControl.BlockSelectView.CalcHitInfo(new Point(e.X, e.Y));
						if (ghi.HitTest == GridHitTest.GroupRowIndent)
						{
							// Temporary workaround for bug in DevExpress; while in indent area, we get the same
							// hitinfo no matter where we hover, even across groups.  So find a row and check there.
							ghi = mGridControl.BlockSelectView.CalcHitInfo(new Point(e.X, e.Y-2));
						}
						// This is how far the grabbed cell lies from the block's top-left corner.
						// For example, grabbing visible column 4 of a block whose MinX is 2 gives
						// X = 2. Drop handling subtracts this so the block lands where its
						// top-left would be, not where the cursor is.
						mBlockDragOffset = new Point(ghi.Column.VisibleIndex - mGridControl.BlockSelectView.BlockSelector.Block.MinX,
							ghi.RowHandle - mGridControl.BlockSelectView.BlockSelector.Block.MinY);

						dragData.IsBlock = true;
						// The same format key is read by the static helpers and the drop handlers.
						data.SetData("BidBuildDragAndDropData", dragData);
						List<string[]> columns = mGridControl.BlockSelectView.BlockSelector.GetColumns();
						// Tells the target the block's size, so the highlight and drop can cover
						// rows by columns without parsing the text.
						data.SetData("BidBuildBlockSelectionInfo", new BlockSelectionInfo(dragData.BusinessObjects.Count, columns.Count));

						ArrayList columnNames = null;
						if (columns != null)
						{
							columns.ForEach(column =>
								{
									// The list is created on first use and stays null when there
									// are no columns. It takes the first entry of each column
									// array.
									if (columnNames == null) { columnNames = new ArrayList(columns.Count); }
									columnNames.Add(column[0]);
								});
						}
						BusinessObjectManager.Instance.AddExternalFormatsToDataObject(data, boargs.BusinessObjects, columnNames);
						BeginBlockDrag(data, dragData);
						// DoDragDrop returns only when the drag ends, so the offset is in force
						// for the whole drag. It must be reset so later drags from outside are not
						// shifted.
						mBlockDragOffset = Point.Empty; // Unset the drag offset
					}
					else
					{
						data.SetData("BidBuildDragAndDropData", dragData);
						BusinessObjectManager.Instance.AddExternalFormatsToDataObject(data, boargs.BusinessObjects, null);
						BeginNormalDrag(sender, data, dragData);
					}
				}
			}
		}

		private void BeginBlockDrag(DataObject d, DragDropData dragData)
		{
			// Block drags offer Copy only, since cells are written into the target rather than
			// moved.
			mGridControl.DoDragDrop(d, DragDropEffects.Copy);
			SetCursorDefault();
			// Dispose only after DoDragDrop returns, when no handler can still read the data.
			dragData.Dispose();
		}

		private void BeginNormalDrag(object sender, DataObject d, DragDropData dragData)
		{
			if (this.BeforeDragDrop != null)
			{
				this.BeforeDragDrop(this, EventArgs.Empty);
			}

			if (sender is GridControlEx)
			{
				mGridControl.DoDragDrop(d, DragDropEffects.Copy | DragDropEffects.Move | DragDropEffects.Link | DragDropEffects.Scroll);
				SetCursorDefault();
			}
			else if (sender is TreeList)
			{
				TreeList tl = (TreeList)sender;
				int topIndex = tl.TopVisibleNodeIndex;
				TreeListNode focusedNode = tl.FocusedNode;
				tl.DoDragDrop(d, DragDropEffects.Copy | DragDropEffects.Move | DragDropEffects.Link | DragDropEffects.Scroll);
				// Restore focus and scroll state
				tl.TopVisibleNodeIndex = topIndex;
				tl.FocusedNode = focusedNode;
			}
			else
			{
				((Control)sender).DoDragDrop(d, DragDropEffects.Copy | DragDropEffects.Move | DragDropEffects.Link | DragDropEffects.Scroll);
			}

			if (this.AfterDragDrop != null)
			{
				this.AfterDragDrop(this, EventArgs.Empty);
			}

			dragData.Dispose();
		}

		private void Grid_DragEnter(object sender, DragEventArgs e)
		{
			foreach (string format in e.Data.GetFormats())
			{
				// Spreadsheet data turns on block select so that DragDropBlock, which requires it,
				// accepts the drop. The drop and DragLeave put the default back.
				if (format == "Biff8") // Excel format
				{
					Point p = mGridControl.PointToClient(new Point(e.X, e.Y));
					mGridControl.GetViewAt(p);
					mGridControl.IsBlockSelectEnabled = true;
					break;
				}
			}
			// This clears the cached size of outside data, so each drag into the grid measures its
			// own text again.
			mBlockSelectionInfo = null;
		}

		private void Grid_DragOver(object sender, DragEventArgs e)
		{
			// Starts at None. Only an allowed action raises it, and None ends with the no-drop
			// cursor.
			e.Effect = DragDropEffects.None;

			if (!e.Data.GetDataPresent("BidBuildDragAndDropData"))
			{
				// If there's no BidBuildDragAndDropData, this is dragging from an external source (e.g., Excel)
				Grid_DragOverBlock(e);
			}
			else
			{
				DragDropData dragData = GetDragDropDataFromArgs(e);
				if (dragData.IsBlock)
				{
					Grid_DragOverBlock(e);
				}
				else
				{
					GridControlEx c = (GridControlEx)sender;
					BusinessObjectFactory f = null;
					Point p = c.PointToClient(new Point(e.X, e.Y));
					GridViewEx v = null;
					int level = c.GetDetailViewLevel(p);
					if (level < 0)
					{
						v = c.PrimaryView;
						f = this.mPrimaryFactory;
					}
					else
					{
						v = c.GetDetailView(level);
						f = (level < this.mDetailFactories.Length) ? this.mDetailFactories[level] : this.mPrimaryFactory;
					}

					if (!v.ReadOnly) // should be redundant, but just to be safe..
					{
						BusinessObject sourceBusinessObject = (BusinessObject)dragData.BusinessObjects[0];
						bool shouldInsert = IsControlHeld(e.KeyState);
						BusinessObject destination = (BusinessObject)c.GetRowAt(p);
						// Worked out before the fallback below, so the factory sees a null
						// destination when the pointer is over empty space.
						bool isDefaultDragMove = f.IsDefaultDragMove(sourceBusinessObject, destination);
						if (destination == null && mRecordBusinessObjects != null)
						{
							// Over empty space, the first record-level object becomes the
							// destination.
							destination = (BusinessObject)mRecordBusinessObjects[0];
						}
						BusinessObjectFactory.InsertActionFlags flags =
							(f.UseArrayListInGetAllowedInsertAction) ?
							f.GetAllowedInsertAction(mJob, GetArrayListFromArgs(e), destination, shouldInsert) :
							f.GetAllowedInsertAction(mJob, sourceBusinessObject, destination, shouldInsert);

						if (flags > BusinessObjectFactory.InsertActionFlags.None)
						{
							// Interpret the key states into the correct action
							if (IsActionActive(BusinessObjectFactory.InsertActionFlags.Link, flags))
							{
								e.Effect = DragDropEffects.Link;
							}
							else if (IsActionActive(BusinessObjectFactory.InsertActionFlags.Copy, flags))
							{
								// NOTE: Drag from a dialog to another different job is allowed to move.
								if (!isDefaultDragMove || shouldInsert || mJob != sourceBusinessObject.JobAttachedTo)
								{
									e.Effect = DragDropEffects.Copy;
								}
							}
							else if (IsActionActive(BusinessObjectFactory.InsertActionFlags.Move, flags))
							{
								// NOTE: Drag from a dialog to another different job is allowed to move.
								if (((isDefaultDragMove && mJob == sourceBusinessObject.JobAttachedTo) || IsShiftHeld(e.KeyState)) && !shouldInsert)
								{
									e.Effect = DragDropEffects.Move;
								}
								else if (!isDefaultDragMove || shouldInsert || mJob != sourceBusinessObject.JobAttachedTo)
								{
									e.Effect = DragDropEffects.Copy;
								}
							}

							// Figure out what cue to show the user, based on the situation
							if (e.Effect != DragDropEffects.None)
							{
								// An insert is shown only when the factory allows it and the
								// pointer is on a row edge.
								bool isInsert = IsActionActive(BusinessObjectFactory.InsertActionFlags.Insert, flags) && c.IsOnRowEdge(p);

								// This does not apply to links. A source that cannot be inserted
								// is forced to insert when the target is empty space or a record
								// of the same type.
								if (!isInsert && !sourceBusinessObject.CanBeInserted && e.Effect != DragDropEffects.Link)
								{
									// Force an insert cursor if the record at the target respresents a new record.
									if (destination == null || destination.GetType() == sourceBusinessObject.GetType())
									{
										isInsert = true;
									}
								}

								// Give the business object the chance to override our destination logic
								if (!isInsert)
								{
									isInsert = f.UseInsertWhenDragDrop(sourceBusinessObject, destination, e.Effect == DragDropEffects.Copy);
								}
								if (isInsert)
								{
									if (e.Effect == DragDropEffects.Move)
										Cursor.Current = this.mGridControl.MoveInsert;
									else
										Cursor.Current = this.mGridControl.CopyInsert;
								}
								else
								{
									// Without the insert cue the drop would make the records
									// subordinates. Factories that forbid subordinates reject the
									// drop here.
									if ((flags & BusinessObjectFactory.InsertActionFlags.NoSubordinates) != 0)
									{
										e.Effect = DragDropEffects.None;
									}
									else
									{
										if (e.Effect == DragDropEffects.Move)
											Cursor.Current = this.mGridControl.MoveSubordinate;
										else
											Cursor.Current = this.mGridControl.CopySubordinate;
									}
								}
							}
							else
							{
								SetCursorDefault();
							}
						}

						// Subscribers run last and may change e.Effect. Setting it to None gives
						// the no-drop cursor below.
						if (ModifyDragAction != null)
						{
							ModifyDragAction(this, e, f, sourceBusinessObject, destination);
						}
					}
				}
			}

			if (e.Effect == DragDropEffects.None)
			{
				Cursor.Current = Cursors.No;
			}
		}

		private void Grid_DragOverBlock(DragEventArgs e)
		{
			string block;
			Point p;
			BusinessObjectFactory f;
			GridViewEx v;
			GridHitInfo ghi;
			BlockSelectionInfo bsi = null;

			if (DragDropBlock(e, false, out block, out p, out f, out v, out ghi, out bsi) && !v.ReadOnly)
			{
				// The highlight spans the dragged size from the top-left cell. For example, 3 rows
				// by 2 columns at column 4, row 7 covers columns 4 to 5 and rows 7 to 9.
				int startCol = ghi.Column.VisibleIndex;
				int startRow = ghi.RowHandle;
				v.SetHighlightBlock(
					startCol, startCol + bsi.Columns - 1,
					startRow, startRow + bsi.Rows - 1);
				e.Effect = DragDropEffects.Copy;
			}
		}

		private void Grid_GiveFeedback(object sender, GiveFeedbackEventArgs e)
		{
			// Default cursors are used only for block drags. Record drags keep the insert and
			// subordinate cursors that DragOver sets.
			e.UseDefaultCursors = sender is GridControlEx && ((GridControlEx)sender).IsBlockSelectEnabled;
		}

		private void Grid_DragLeave(object sender, EventArgs e)
		{
			mGridControl.IsBlockSelectEnabled = GridControlEx.IsDefaultBlockSelect;
			Cursor.Current = Cursors.No;
			// Clear any drag-drop highlighting
			foreach (GridViewEx v in mGridControl.Views)
			{
				v.ClearHighlightBlock();
			}
		}

		private void SetCursorDefault()
		{
			if (!Cursor.Current.Equals(Cursors.Default))
				Cursor.Current = Cursors.Default;
		}

		// Default drag and drop handler, async. actions are applied directly to the instances.
		private void Grid_DragDrop(object sender, DragEventArgs e)
		{
			try
			{
				if (!e.Data.GetDataPresent("BidBuildDragAndDropData"))
				{
					Grid_DragDropBlock(e);
					return;
				}

				DragDropData dragData = GetDragDropDataFromArgs(e);

				if (dragData.IsBlock)
				{
					Grid_DragDropBlock(e);
					return;
				}

				if (dragData.CancelOperation)
				{
					return;
				}

				Point p = this.mGridControl.PointToClient(new Point(e.X, e.Y));
				BusinessObject c = (BusinessObject)this.mGridControl.GetRowAt(p);
				BusinessObjectFactory f = mPrimaryFactory;
				ArrayList parents = null;
				int level = mGridControl.GetDetailViewLevel(p);
				// A level outside the detail factories falls back to the primary factory.
				if (level >= 0 && level < mDetailFactories.Length)
					f = this.mDetailFactories[level];

				// Insert mode is read back from the cursor that DragOver chose. The cursor choices
				// there and this test must stay in step.
				bool makeInsert = Cursor.Current == this.mGridControl.MoveInsert || Cursor.Current == this.mGridControl.CopyInsert;

				BusinessObjectFactory.InsertActionFlags action = GetActionFromEffect(e.Effect);
				if (makeInsert)
				{
					action |= BusinessObjectFactory.InsertActionFlags.Insert;
				}

				// A drop on empty space uses the record-level parents, and a drop on a row uses
				// that row alone.
				if (c == null)
				{
					// Use the standard parents when the drag-drop doesn't go to a specific child
					// required by its parent.
					parents = this.mRecordBusinessObjects;
				}
				else
				{
					parents = new ArrayList();
					parents.Add(c);
				}

				Cursor.Current = Cursors.WaitCursor;

				dragData.Job = mJob;
				dragData.ParentBusinessObjects = parents;
				dragData.InsertAction = action;
				dragData.DragToControl = mGridControl;
				dragData.DragToForm = mGridControl.FindForm();

				ArrayList insertedObjects = f.ProcessDragDrop(dragData);

				if (BusinessObjectsInserted != null && insertedObjects != null && insertedObjects.Count > 0)
				{
					BusinessObjectsInserted(insertedObjects);
				}
			}
			catch (Exception x)
			{
				LogManager.Log(x);
				throw;
			}
			finally
			{
				// Always restore the default block-select mode, since DragEnter may have switched
				// it on for spreadsheet data.
				mGridControl.IsBlockSelectEnabled = GridControlEx.IsDefaultBlockSelect;
				Cursor.Current = Cursors.Default;
			}
		}

		private void Grid_DragDropBlock(DragEventArgs e)
		{
			string block = null;
			Point p;
			BusinessObjectFactory f;
			GridViewEx v;
			GridHitInfo ghi;
			BlockSelectionInfo bsi;
			if (DragDropBlock(e, true, out block, out p, out f, out v, out ghi, out bsi))
			{
				try
				{
					if (!v.ReadOnly)
					{
						int startCol = ghi.Column.VisibleIndex;
						int startRow = ghi.RowHandle;
						List<string[]> columnNames = v.GetBlockColumns(startCol, startCol + bsi.Columns - 1);
						ArrayList rows = v.GetBlockRows(startRow, startRow + bsi.Rows - 1);
						// The factory is told whether the view shows a new-item row, so its block
						// rows can be handled.
						bool hasNewItemRow = v.OptionsView.NewItemRowPosition != NewItemRowPosition.None;
						ArrayList undoRequests = f.InsertBlock(mJob, hasNewItemRow,	mRecordBusinessObjects, rows, columnNames, block);
						if (undoRequests != null && UndoRequest != null)
						{
							// Each undo request from the block insert is raised in the order the
							// factory returned them.
							foreach (NetworkServices.Common.IRequest req in undoRequests)
							{
								UndoRequest(req);
							}
						}
					}
				}
				finally
				{
					// The highlight is cleared even when the insert throws.
					v.ClearHighlightBlock();
				}
			}
		}

		private bool DragDropBlock(DragEventArgs e, bool wantBlock, out string block, out Point p, out BusinessObjectFactory f, out GridViewEx v, out GridHitInfo ghi, out BlockSelectionInfo bsi)
		{
			block = null;
			p = Point.Empty;
			f = null;
			v = null;
			ghi = null;
			bsi = null;

			if (mGridControl.IsBlockSelectEnabled && e.Data.GetDataPresent(DataFormats.UnicodeText))
			{
				p = mGridControl.PointToClient(new Point(e.X, e.Y));
				v = mGridControl.GetViewAt(p);
				int level = mGridControl.GetDetailViewLevel(v);
				f = (level >= 0 && level < mDetailFactories.Length) ? mDetailFactories[level] : mPrimaryFactory;
				ghi = v.CalcHitInfo(p);
				if (ghi.HitTest == GridHitTest.GroupRowIndent)
				{
					// Temporary workaround for bug in DevExpress; while in indent area, we get the same
					// hitinfo no matter where we hover, even across groups.  So find a row and check there.
					ghi = v.CalcHitInfo(mGridControl.PointToClient(new Point(e.X, e.Y-2)));
				}
				if (wantBlock)
				{
					block = (string)e.Data.GetData(DataFormats.UnicodeText);
				}

				if (!e.Data.GetDataPresent("BidBuildBlockSelectionInfo"))
				{
					// If we're dragging from an external data source, assume all columns are
					// desired until the user actually drops the data.

					if (mBlockSelectionInfo == null)
					{
						if (!wantBlock)
						{
							// Only look at block if we didn't already retrieve it
							block = (string)e.Data.GetData(DataFormats.UnicodeText);
						}
						// The size is worked out once per drag entry and reused on every DragOver.
						// It assumes all columns of the text until the drop.
						mBlockSelectionInfo = new BlockSelectionInfo(block);
					}
					bsi = mBlockSelectionInfo;
				}
				else
				{
					bsi = (BlockSelectionInfo)e.Data.GetData("BidBuildBlockSelectionInfo");
				}

				if (ghi.InRowCell)
				{
					// Take drag offset into account for the highlight block
					int colIndex = ghi.Column.VisibleIndex-mBlockDragOffset.X;
					if (colIndex < 0 || (mBlockDragOffset.Y != 0 && ghi.RowHandle-mBlockDragOffset.Y < 0))
					{
						return false;
					}
					ghi.Column = v.VisibleColumns[colIndex];
					// Shift the hovered cell back by the grabbed cell's offset so the hit info
					// names the block's top-left cell. For example, with offset (2,1), hovering
					// column 5, row 10 gives a top-left of column 3, row 9. Drags from outside
					// have an offset of (0,0), so the hovered cell is the top-left.
					ghi.RowHandle = ghi.RowHandle-mBlockDragOffset.Y;
					// If we have valid dimensions, return true
					return (bsi.Rows > 0 && bsi.Columns > 0);
				}
			}
			return false;
		}

		#endregion

		#region Static Methods

		/// <summary>
		/// Check the key states to see if the Control key is currently held.
		/// </summary>
		/// <param name="keyState">Key state integer from DragDropEventArgs</param>
		/// <returns></returns>
		public static bool IsControlHeld(int keyState)
		{
			// Bit 8 of a WinForms drag key state marks Control, and bit 4 marks Shift.
			return ((keyState & KeyStateControl) == KeyStateControl);
		}

		/// <summary>
		/// Check the key states to see if the Shift key is currently held.
		/// </summary>
		/// <param name="keyState">Key state integer from DragDropEventArgs</param>
		/// <returns></returns>
		public static bool IsShiftHeld(int keyState)
		{
			return ((keyState & KeyStateShift) == KeyStateShift);
		}

		/// <summary>
		/// Check the key states to see if the InsertActionFlags action is active.
		/// </summary>
		/// <param name="testFor">Desired InsertActionFlags to check</param>
		/// <param name="myActions">Current InsertActionFlags of the key states</param>
		/// <returns>True if the desired InsertActionFlags is currently active</returns>
		public static bool IsActionActive(BusinessObjectFactory.InsertActionFlags testFor, BusinessObjectFactory.InsertActionFlags myActions)
		{
			return (myActions & testFor) == testFor;
		}

		/// <summary>
		/// Dig the list of objects out of a DragEventArgs
		/// </summary>
		/// <param name="e">Argument from DoDragDrop</param>
		/// <returns>ArrayList of IBusinessObject</returns>
		public static ArrayList GetArrayListFromArgs(DragEventArgs e)
		{
			ArrayList list = null;
			object o = e.Data.GetData("BidBuildDragAndDropData");
			if (o is DragDropData)
				list = ((DragDropData)o).BusinessObjects;
			return list;
		}

		/// <summary>
		/// Dig the DragDropData out of a DragEventArgs
		/// </summary>
		/// <param name="e">Argument from DoDragDrop</param>
		/// <returns>DragDropData</returns>
		public static DragDropData GetDragDropDataFromArgs(DragEventArgs e)
		{
			DragDropData data = null;
			object o = e.Data.GetData("BidBuildDragAndDropData");
			if (o is DragDropData)
				data = (DragDropData)o;
			return data;
		}

		/// <summary>
		/// Dig the first business object out of a DragEventArgs
		/// </summary>
		/// <param name="e">Argument from DoDragDrop</param>
		/// <returns>First IBusinessObject in the DragDropData</returns>
		public static object GetFirstObjectFromArgs(DragEventArgs e)
		{
			object o = null;
			object objs = e.Data.GetData("BidBuildDragAndDropData");
			if (objs is DragDropData)
				o = ((DragDropData)objs).BusinessObjects[0];
			return o;
		}

		/// <summary>
		/// Convert a HD InsertActionFlags into a System.Windows.Forms.DragDropEffects (mutually exclusive).
		/// </summary>
		/// <param name="action">HD InsertActionFlags</param>
		/// <returns>Translated .NET DragDropEffects</returns>
		public static DragDropEffects GetEffectFromAction(BusinessObjectFactory.InsertActionFlags action)
		{
			DragDropEffects effect = DragDropEffects.None;
			// Only an exact single flag maps to an effect. Combined flags such as Copy with Insert
			// yield None.
			switch (action)
			{
				case BusinessObjectFactory.InsertActionFlags.Link:
					effect = DragDropEffects.Link;
					break;
				case BusinessObjectFactory.InsertActionFlags.Copy:
					effect = DragDropEffects.Copy;
					break;
				case BusinessObjectFactory.InsertActionFlags.Move:
					effect = DragDropEffects.Move;
					break;
				case BusinessObjectFactory.InsertActionFlags.None:
					effect = DragDropEffects.None;
					break;
			}
			return effect;
		}

		/// <summary>
		/// Convert a System.Windows.Forms.DragDropEffects into a HD InsertActionFlags (mutually exclusive).
		/// </summary>
		/// <param name="effect">System.Windows.Forms.DragDropEffects</param>
		/// <returns>Translated HD InsertActionFlags</returns>
		public static BusinessObjectFactory.InsertActionFlags GetActionFromEffect(DragDropEffects effect)
		{
			BusinessObjectFactory.InsertActionFlags action = BusinessObjectFactory.InsertActionFlags.None;
			// Only an exact single effect maps. Combined effects yield None.
			switch (effect)
			{
				case DragDropEffects.Link:
					action = BusinessObjectFactory.InsertActionFlags.Link;
					break;
				case DragDropEffects.Copy:
					action = BusinessObjectFactory.InsertActionFlags.Copy;
					break;
				case DragDropEffects.Move:
					action = BusinessObjectFactory.InsertActionFlags.Move;
					break;
				case DragDropEffects.None:
					action = BusinessObjectFactory.InsertActionFlags.None;
					break;
			}
			return action;
		}

		#endregion

		/// <summary>
		/// Detaches the grid handlers attached by EnableGridDragDrop before the base disposal.
		/// </summary>
		public override void HDDispose()
		{
			if (mGridControl != null)
			{
				mGridControl.GiveFeedback -= new GiveFeedbackEventHandler(Grid_GiveFeedback);
				mGridControl.DragOver -= new DragEventHandler(Grid_DragOver);
				mGridControl.DragLeave -= new EventHandler(Grid_DragLeave);
				mGridControl.DragDrop -= new DragEventHandler(Grid_DragDrop);
			}
			base.HDDispose();
		}
	}
}
