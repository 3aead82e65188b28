/*
 * Decides when expand-all and collapse-all actions are visible, and expands or collapses every row
 * of either a grid or a tree list. The controller is built either empty or around one tree list;
 * when a tree list is set, the actions always show and always act on that tree. Otherwise the grid
 * carried in the event arguments is the target. Visibility is computed first, and subscribers of
 * IsExpandCollapseActionVisible may then overrule it. Expanding a grid with more than 1000 rows
 * first asks the user for confirmation, and the user can keep that answer for later.
 */
using System;
using System.Windows.Forms;
using TalvoNix.UserInterface;
using TalvoNix.SecurityServices;
using Action = TalvoNix.SecurityServices.Action;

namespace TalvoNix.JobServices.GUI
{
	public class ExpandCollapseController : Object, IActionConsumer
	{
		/// <summary>
		/// Optional target. When it is null, the actions work on the grid supplied by each action
		/// event instead.
		/// </summary>
		TalvoNix.UserInterface.TreeListEx mTreeList;
		public ExpandCollapseController()
		{
		}

		public ExpandCollapseController( TalvoNix.UserInterface.TreeListEx treeList ) : base()
		{
			mTreeList = treeList;
		}

		#region IActionHandler Members

		public bool IsFocusRequired
		{
			get
			{
				return false;
			}
		}

        public bool IsActionAvailable(Action action)
		{
			return true;
		}

        public bool IsActionEnabled(Action action, TalvoNix.SecurityServices.ActionEventArgs e)
		{
			return true;
		}

		public event ActionManager.BooleanActionEventHandler IsExpandCollapseActionVisible;

		/// <summary>
		/// With no tree list, the action shows only on IRegisterForm parents, and ViewOpenAllLevels
		/// shows only if the controller's factory can expand all levels. Any other ActionEventArgs
		/// type makes the cast throw.
		/// </summary>
		public bool IsActionVisible( Action action, TalvoNix.SecurityServices.ActionEventArgs e )
		{
			bool isVisible = false;
			BusinessObjectActionEventArgs beArgs = (BusinessObjectActionEventArgs)e;
			if ( mTreeList != null ||
				 ( beArgs.ParentForm is IRegisterForm && 
				   ( action.Identifier != "ViewOpenAllLevels" || beArgs.Controller.Factory.CanExpandAllLevels ) ) )
			{
				isVisible = true;
			}

			// Subscribers get the computed value by ref and can switch it either way; the last
			// subscriber to write it wins.
			if ( IsExpandCollapseActionVisible != null )
			{
				IsExpandCollapseActionVisible( e as BusinessObjectActionEventArgs, ref isVisible );
			}

			return isVisible;
		}

		public Type GetDestinationDialogType( Action action, System.Collections.ArrayList selectedObjects, System.Collections.ArrayList selectedColumnNames )
		{
			return action.DestinationDialogType;
		}
		#endregion

		private void HandleExpand( object sender, BusinessObjectActionEventArgs e )
		{
			bool proceed = true;

			GridControlEx gridControlEx = e.Grid;
			// The warning applies only to grids with more than 1000 data rows; a tree list target,
			// or a null grid, never prompts.
			if ( gridControlEx != null && gridControlEx.PrimaryView.DataRowCount > 1000 )
			{
				const string NeverAskAgainIdentifier = "ConfirmExpandMultipleDetails";
				bool[] answer = UserPreferences.GetUserResponse( NeverAskAgainIdentifier );
				// No stored answer means the user has not chosen "don't ask again", so the prompt
				// is shown; a stored answer skips the prompt and is used as the choice.
				if ( answer == null || answer.Length == 0 )
				{
					proceed = BusinessObjectManager.Instance.GetConfirmationFromUser( NeverAskAgainIdentifier,
												UIContent.ExpandCollapseWarnMultipleDetails,
													null,
													true, // Allow 'Don't ask me again?'
													true ); // Yes/No prompt, not OK/Cancel prompt
				}
				else
				{
					proceed = answer[0];
				}
			}

			if ( proceed )
			{
				Control ctrl;
				// The tree list is preferred over the event's grid, so a tree-backed controller
				// ignores the grid completely.
				if ( mTreeList != null ) 
				{
					ctrl = mTreeList;
				}
				else
				{
					ctrl = e.Grid;
				}
				SetExpanded( ctrl, true );
			}
		}

		private void HandleCollapse( object sender, BusinessObjectActionEventArgs e )
		{
			Control ctrl;
			if ( mTreeList != null ) 
			{
				ctrl = mTreeList;
			}
			else
			{
				ctrl = e.Grid;
			}
			SetExpanded( ctrl, false );
		}

		/// <summary>
		/// Dispatches on the runtime type of c. A grid expands or collapses all its details, a tree
		/// list all its nodes, and anything else, including null, is left unchanged.
		/// </summary>
		public void SetExpanded( Control c, bool expanded )
		{
			Cursor prevCursor = Cursor.Current;
			Cursor.Current = Cursors.WaitCursor;
			try
			{
				if ( expanded )
				{
					GridControlEx gridControlEx = c as GridControlEx;
					if ( gridControlEx != null ) 
					{
						gridControlEx.ExpandAllDetails();
						return;
					}
					TalvoNix.UserInterface.TreeListEx tree = c as TalvoNix.UserInterface.TreeListEx;
					if ( tree != null )
					{
						tree.ExpandAll();
						return;
					}
				}
				else
				{
					GridControlEx gridControlEx = c as GridControlEx;
					if ( gridControlEx != null ) 
					{
						gridControlEx.CollapseAllDetails();
						return;
					}
					TalvoNix.UserInterface.TreeListEx tree = c as TalvoNix.UserInterface.TreeListEx;
					if ( tree != null )
					{
						tree.CollapseAll();
						return;
					}
				}
			}
			finally
			{
				// Runs on every path, including the early returns, so the wait cursor never
				// sticks.
				Cursor.Current = prevCursor;
            }
        }
    }
}
