/*
 * Defines several WinForms dialogs and helpers for job registers and records. StatusInfo holds
 * four fixed values. StandardRegisterDialog builds a RegisterController over its grid when Init is
 * called, and TemplateJobRegisterDialog extends a job register: it reroutes action consumers to
 * its own grid and handles creating a template from an existing job. StartPageManager locates the
 * start page through a stored dialog type and a user preference, and its Init must run before its
 * other members. The conversion-factor dialog fills and normalizes a factor text box, and
 * UserTagRecordDialog binds its controls once and enables its buttons only while the code is
 * non-empty.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using ClosedXML.Excel;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using TalvoNix.SecurityServices;
using TalvoNix.UserInterface;
using TalvoNix.UtilityServices;
using TalvoNix.UtilityServices.Configuration;
using DevExpress.XtraRichEdit.API.Native;
using DevExpress.XtraSpreadsheet;
using System.Linq;
using Action = TalvoNix.SecurityServices.Action;
using DialogResult = System.Windows.Forms.DialogResult;
using TalvoNix.UnitConversionServices;


namespace TalvoNix.JobServices.GUI
{
	// Status info is a container for the data that is returned from the dependent services.
	public class StatusInfo
	{
		#region Constructors

		/// <summary>
		/// Stores the four values as given. The setters are private, so outside code cannot change
		/// them after construction.
		/// </summary>
		public StatusInfo( Guid requestUid, Guid dependentOnClientUid, string jobCode, string description )
		{
			this.RequestUid = requestUid;
			this.DependentOnClientUid = dependentOnClientUid;
			this.JobCode = jobCode;
			this.Description = description;
		}

		#endregion

		#region Properties

		public Guid RequestUid { get; private set; }

		public Guid DependentOnClientUid { get; private set; }

		public string JobCode { get; private set; }

		public string Description { get; private set; }

		#endregion
	} // class StatusInfo



	/// <summary>
	/// Init must be called before mRegisterController is used, because the controller is created
	/// there and not in a constructor.
	/// </summary>
	public class StandardRegisterDialog : StandardRegisterForm, IRegisterDialog
	{
		#region Instance Methods

		public virtual void Init( Job job, BusinessObjectFactory factory )
		{
			this.mJob = job;
			this.mFactory = factory;
			// IsRegisterReadOnly is read through the virtual property at this point, so a subclass
			// override decides the controller's read-only mode once, at Init time.
			mRegisterController = new RegisterController( mJob, this, mFactory, gridControl, null, IsRegisterReadOnly );
		}

		#endregion

		#region Properties

		/// <summary>
		/// Read only once, in Init. A subclass returning true gets a read-only register, but
		/// changing the value after Init has no effect on the existing controller.
		/// </summary>
		protected virtual bool IsRegisterReadOnly
		{
			get
			{
				return false;
			}
		}


		public override bool CanShowMenu
		{
			get
			{
				return true;
			}
		}		
		#endregion

		#region Instance Variables

		protected Job mJob;
		protected BusinessObjectFactory mFactory;
		protected RegisterController mRegisterController;

		#endregion
	}



	/// <summary>
	/// All members are static, and Show and FindStartDialog depend on the type stored by Init, so
	/// Init must run first.
	/// </summary>
	public class StartPageManager
	{
		public static void Init( Type startPageDialogType )
		{
			mStartPageDialogType = startPageDialogType;

			bool showStartPage;
			// The page is shown when the preference is missing or unparseable (TryParse fails) or
			// parses as true. Only an explicit false value suppresses it; for example, "False"
			// parses case-insensitively to false, so Show is skipped.
			if ( ! bool.TryParse( UserPreferences.GetUserPreference( PreferenceName ), out showStartPage ) || showStartPage )
			{
				Show();
			}
		}


		public static void Show()
		{
			DialogManager.Instance.ShowFormAndCache( BidMaster.Instance, mStartPageDialogType, false );
		}


		public static void Hide()
		{
			// Hide does nothing when no start page is open.
			Form startDialog = FindStartDialog();
			if ( startDialog != null )
			{
				startDialog.Close();
			}
		}


		public static bool Visible
		{
			get
			{
				// Computed on each read by scanning the open forms, so it reflects the current
				// state without any cached flag.
				return ( FindStartDialog() != null );
			}
		}


		public static void SetNewsFeedVisible( bool visible )
		{
			// Silently ignored when no start page is open or the found form does not implement
			// IStartPage.
			IStartPage startPage = FindStartDialog() as IStartPage;
			if ( startPage != null )
			{
				startPage.SetNewsFeedVisible( visible );
			}
		}


		private static Form FindStartDialog()
		{
			Form[] mainDialogs = GuiThreadInvoker.GetMainDialogs();

			foreach ( Form mainDialog in mainDialogs )
			{
				foreach ( Form mdiChildDialog in mainDialog.MdiChildren )
				{
					// The exact runtime type must equal the stored type, so an instance of a
					// subclass of that type is not matched. The first match across all main
					// dialogs wins.
					if ( mdiChildDialog.GetType() == mStartPageDialogType )
					{
						return mdiChildDialog;
					}
				}
			}

			return null;
		}


		public static void SaveSettings()
		{
			// Persists whether the page is open right now. Closing the start page before this runs
			// turns it off on the next Init.
			UserPreferences.SaveUserPreference( PreferenceName, Visible.ToString() );
		}

		private const string PreferenceName = "StartPageEnabled";
		private static Type mStartPageDialogType;
	} // class StartPageManager





	/// <summary>
	/// Differs from JobRecordDialog only by reporting IsTemplate as true.
	/// </summary>
	public sealed class TemplateJobRecordDialog : JobRecordDialog
	{
		#region Properties

		protected override bool IsTemplate
		{
			get
			{
				return true;
			}
		}


		#endregion Properties

	} // class TemplateJobRecordDialog





public class TemplateJobRegisterDialog : JobRegisterDialog
{
	#region Instance Methods

	public TemplateJobRegisterDialog() : base( true )
	{
	}


	public override void Init( Job job, BusinessObjectFactory factory )
	{
		// Base Init runs first so mRegisterController and GridView exist before the consumers
		// below are registered against them.
		base.Init( job, factory );
				
		// Don't allow invocation of registration report.
		ActionManager.RemoveActionConsumer( JobFactory.GetFactory().ActionConsumer );
		
		// Don't allow us to have double handlers for new, open, etc. (but allow the inherited methodsthese functions to be called).
		ActionManager.RemoveActionConsumer( this );

		// We don't want to export the register data of a TemplateJob to excel - as it will break
		// the code of the user that will change the template to a real job and run it.
		ActionManager.RemoveActionConsumer( ExcelRegisterExport.Instance );
		// The clipboard, export and print consumers are removed and then re-added with this
		// dialog's GridView and controller, so they act on this grid. The job factory consumer is
		// removed and not re-added here.
		ActionManager.RemoveActionConsumer( DirectReportPrintManager.Instance );
		ActionManager.AddActionConsumer( GridClipboardHelper.Instance, this.GridView, mRegisterController );
		ActionManager.AddActionConsumer( this, this.GridView, mRegisterController );
		ActionManager.AddActionConsumer( ExcelRegisterExport.Instance, this.GridView, mRegisterController );
		ActionManager.AddActionConsumer( DirectReportPrintManager.Instance, this.GridView, mRegisterController );

		// Change title
		mCaptionController.CustomizeFormCaption += this.CustomizeFormCaptionHandler;


	} // Init()


	protected override void Dispose( bool disposing )
	{
		// unsubscribe from this event during disposal and do not re-register it
		mCaptionController.CustomizeFormCaption -= this.CustomizeFormCaptionHandler;

		base.Dispose( disposing );
	}

	#endregion

			#region Action Event Handlers


			/// <summary>
			/// See whether an action is enabled by default or by our job factory action consumer.
			/// Base job register dialog can open job, but that's not allowed for a Template Job
			/// Registration.
			/// </summary>
			/// <param name="action"></param>
			/// <param name="e"></param>
			/// <returns></returns>
			public override bool IsActionEnabled( Action action, ActionEventArgs e )
			{
				// Get enabled state by default mode.
				//
				BusinessObjectActionEventArgs args = (BusinessObjectActionEventArgs)e;
				// The current grid selection is put on the args before DefaultIsEnabled runs,
				// because its open and delete checks read SelectedObjects. e must be a
				// BusinessObjectActionEventArgs, or the cast throws.
				args.SelectedObjects = this.mRegisterController.GetSelectedBusinessObjects();

				bool enabledByDefault = DefaultIsEnabled( action, args );

				// Allow factory action consumer to find out if action is active.
				//
				JobFactoryActionConsumer jobFactoryActionConsumer = (JobFactoryActionConsumer)JobFactory.GetFactory().ActionConsumer;
				// The factory consumer receives the default result as input and returns the final
				// enabled state.
				bool isEnabled = jobFactoryActionConsumer.IsActionEnabledByActionIdentifier( action.Identifier, enabledByDefault, args );

				return isEnabled;
			}


			public override bool IsActionVisible( Action action, ActionEventArgs e )
			{
				JobFactoryActionConsumer jobFactoryActionConsumer = (JobFactoryActionConsumer)JobFactory.GetFactory().ActionConsumer;
				// An action is visible only when both the base dialog and the factory consumer
				// report it as visible.
				return base.IsActionVisible( action, e ) && jobFactoryActionConsumer.IsActionVisible( action, e );
			}


			private void HandleActionNew( object sender, BusinessObjectActionEventArgs e )
			{
				JobFactoryActionConsumer.JobCreationHelper.CreateTemplateJob();
			}


			private void HandleActionOpen( object sender, BusinessObjectActionEventArgs e )
			{
				mRegisterController.OpenBusinessObjects( mRegisterController.GetSelectedBusinessObjects());
			}


			private void HandleActionLoad ( object sender, BusinessObjectActionEventArgs e )
			{
				// Uses an as-cast and returns quietly if the factory consumer has a different
				// type, whereas IsActionEnabled uses a hard cast.
				JobFactoryActionConsumer jobFactoryActionConsumer = JobFactory.GetFactory().ActionConsumer as JobFactoryActionConsumer;
				if ( jobFactoryActionConsumer == null )
				{
					return;
				}
				// The selection is filled in before delegating, because the factory consumer works
				// from e.SelectedObjects.
				e.SelectedObjects= mRegisterController.GetSelectedBusinessObjects();
				jobFactoryActionConsumer.HandleActionLoad( sender, e );
			}


			private void HandleActionDelete( object sender, BusinessObjectActionEventArgs e )
			{
				// Deletion goes through the template-specific prompt, using the current grid
				// selection.
				JobFactoryActionConsumer.JobDeleteHelper.PromptDeleteTemplateJobs( this.mRegisterController.GetSelectedBusinessObjects());
			}


			private void HandleActionClose( object sender, BusinessObjectActionEventArgs e )
			{
				JobFactoryActionConsumer jobFactoryActionConsumer = JobFactory.GetFactory().ActionConsumer as JobFactoryActionConsumer;
				if ( jobFactoryActionConsumer == null )
				{
					return;
				}
				e.SelectedObjects = mRegisterController.GetSelectedBusinessObjects();
				jobFactoryActionConsumer.HandleActionClose( sender, e );
			}


			private void HandleActionCreateTemplateFromJob( object sender, BusinessObjectActionEventArgs e )
			{
				// Does nothing when no library job is available. OpenJobRecordDialog applies the
				// same check.
				if ( JobFactory.LibraryJob == null )
				{
					return;
				}

				// The main dialog becomes the owner of the save prompt and the restore-as dialog
				// shown during the copy.
				IMainDialog mainDialog = (IMainDialog) e.GetMainDialog();
				Job referenceJob = PromptForTemplateSourceJob();

				if ( referenceJob != null )
				{
					bool openJobGui;
					Job job = CreateNewTemplateFromExistingJob( referenceJob, mainDialog, out openJobGui );

					// Open up a JobRecordDialog for the newly opened job.
					if ( openJobGui )
					{
						// Opened only when the copy was created and the user is authorized; a null
						// job is ignored by OpenJobRecordDialog.
						OpenJobRecordDialog( job );
					}
				}
			}


			private Job PromptForTemplateSourceJob()
			{
				Job referenceJob = null;

				try
				{
					// Tell the register dialog we're prompting for selection of copy source.
					JobRegisterDialog.SummaryOfPurpose = UIContent.BackupRestoreManagerPromptCopyJob;

					JobRegisterDialog jobRegisterDialog = (JobRegisterDialog) DialogManager.Instance.ShowSelectionRegisterDialog( BidMaster.Instance, JobFactory.GetFactory(), false, this );
					if ( ! jobRegisterDialog.Cancelled )
					{
						referenceJob = (Job) jobRegisterDialog.SelectedRow;
					}
				}
				finally
				{
					// Restore StatusBarText for normally functioning register dialogs.
					JobRegisterDialog.SummaryOfPurpose = string.Empty;
				}

				if ( referenceJob != null )
				{
					// All reasons are collected so the user sees every reason at once. For
					// example, with both flags true, the error details contain two lines joined by
					// a newline.
					List<string> cantCopyReasons = new List<string>();
					if ( referenceJob.IsOriginalBudgetEstablished )
						cantCopyReasons.Add( UIContent.TemplateJobRegisterDialogCreateNewTemplateFromJobReasonBudgetLocked );

					if ( referenceJob.IsJobTrackingActive )
						cantCopyReasons.Add( UIContent.TemplateJobRegisterDialogCreateNewTemplateFromJobReasonPublishedToTracking );

					if ( cantCopyReasons.Count > 0 )
					{
						ErrorHandler.Instance.ShowError( String.Format( UIContent.TemplateJobRegisterDialogCreateNewTemplateFromExistingJobError, referenceJob.ReadableCode ),
														 String.Join( Environment.NewLine, cantCopyReasons ) );
						// Returning null makes the caller skip the copy entirely.
						return null;
					}
				}

				return referenceJob;
			}


			private Job CreateNewTemplateFromExistingJob( Job sourceJob, IMainDialog mainDialog, out bool openJobGui )
			{
				// openJobGui starts true and becomes false only for an unauthorized copy. A
				// cancelled dialog leaves job null with openJobGui true, and the caller then
				// relies on the null check in OpenJobRecordDialog.
				openJobGui = true;
				Job job = null;

				try
				{
					if ( sourceJob != null )
					{
						// The save prompt appears only for a loaded job with unsaved changes.
						// Answering No skips the save and the copy continues.
						if ( sourceJob.IsLoaded && sourceJob.IsJobDirty )
						{
							string message = string.Format( UIContent.BackupRestoreManagerPromptSaveSourceBeforeCopy, sourceJob.Code );
							if ( DialogResult.Yes == Utility.MessageBoxShow( mainDialog, message, string.Format( UIContent.BackupRestoreManagerPromptSaveTitle, sourceJob.Code ), MessageBoxButtons.YesNo, MessageBoxIcon.Question ) )
							{
								sourceJob.Save();
							}
						}

						JobRestoreAsDialog jobRestoreAsDialog = new JobRestoreAsDialog( string.Format( UIContent.TemplateRegisterDialogPromptCopyTemplateFromJob, sourceJob.ReadableCode ), true );
						if ( DialogResult.OK == jobRestoreAsDialog.ShowDialog( mainDialog ) )
						{
							// The copy options come from the user's choices in the restore-as
							// dialog, and the new code becomes the job's code.
							job = JobFactory.GetFactory().CreateJobAsCopy( jobRestoreAsDialog.JobCode, sourceJob, jobRestoreAsDialog.CopyCostDetails, jobRestoreAsDialog.CopyPriceChanges, jobRestoreAsDialog.CopyQuoteRelated, true, false );

							if ( job != null && ! job.IsUserAuthorized )
							{
								// An unauthorized copy is closed but still returned non-null, so
								// the caller must check openJobGui rather than the return value.
								openJobGui = false;
								ErrorHandler.Instance.ShowError( UIContent.AccessDeniedTitle, UIContent.AccessDenied, UIContent.AccessDeniedDetails );
								job.Close();
							}
						}
					}
				}
				catch ( Exception ex )
				{
					// Any failure is logged and reported, then whatever job was assigned (possibly
					// null) is returned. openJobGui keeps its last value.
					LogManager.Log( ex );
					ErrorHandler.Instance.HandleException( ex );
				}

				return job;
			}


			private void OpenJobRecordDialog( Job job )
			{
				if ( job == null || JobFactory.LibraryJob == null )
				{
					return;
				}

				// ShowRecordDialog takes a list, so the single job is wrapped in a one-element
				// ArrayList.
				ArrayList jobList = new ArrayList();
				jobList.Add( job );

				DialogManager.Instance.ShowRecordDialog( BidMaster.Instance, jobList, false, false );
			}

			#endregion Action Event Handlers

			#region Local functions
			private String CustomizeFormCaptionHandler( CaptionController sender, Form form, String proposedCaption )
			{
				// The proposed caption is ignored; the form always shows the template register
				// title.
				return UIContent.TemplateJobRegisterDialogTitle;
			}

			/// <summary>
			/// Determines whether an action is enabled by default based on the
			/// action's reference and validity.
			/// </summary>
			/// <param name="action"></param>
			/// <param name="args"></param>
			/// <returns></returns>
			private bool DefaultIsEnabled( Action action, BusinessObjectActionEventArgs args )
			{
				// Actions will be disabled as much as possible. Actions will be shown whenever they are
				// supported by this specific type.
				bool isEnabled = base.IsActionEnabled( action, args );

				// Check the open action.
				//
				if ( args.Action.Identifier == "EditOpen" )
				{
					ArrayList row;
					// Open is enabled only with a non-empty selection that the controller can
					// open. The out row is discarded.
					isEnabled = ( ! args.IsEmptySelection && RegisterController.CanOpenBusinessObjects( args.SelectedObjects, out row ) );
				}
				// Check the delete action.
				//
				else if ( args.Action.Identifier == "EditDelete" )
				{
					// Delete is disabled for an empty selection, in block-select mode, or when any
					// selected object cannot be deleted. Actions other than open and delete keep
					// the base result.
					if ( args.IsEmptySelection )
					{
						isEnabled = false;
					}
					else if ( args.View != null && args.View.GridControlEx.IsBlockSelectEnabled )
					{
						isEnabled = false;
					}
					else
					{
						// Check to see if selected business objects can all be deleted.
						foreach ( BusinessObject bo in args.SelectedObjects )
						{
							if ( !bo.CanBeDeleted )
							{
								isEnabled = false;
								// The first non-deletable object decides the result, so the rest
								// are not checked.
								break;
							}
						}
					}
				}

				return isEnabled;
			}

			#endregion Local functions
		} // TemplateJobRegisterDialog



		public class UnitOfMeasureRequestConversionFactorDialog : UnitOfMeasureRequestConversionFactorForm
		{
			#region Instance Methods

			public UnitOfMeasureRequestConversionFactorDialog()
			{

			}

			public void Init (BusinessObject bo, bool isMultiple, UnitOfMeasure oldUM, UnitOfMeasure newUM )
			{
				
				// The default factor is 1. Convertible units replace it with the object's stored
				// factor and lock the box; otherwise the user edits a value starting at 1.
				double factorDefault = 1;
				if (oldUM.IsConvertible( newUM))
				{        	
					//If old UM is convertible to new UM then just use the conversion factor from the database
					factorDefault = bo.GetConversionFactor(oldUM,newUM);
					this.txtFactor.ReadOnly=true;
				}
				else
				{
					this.txtFactor.ReadOnly=false;
				}


				txtFactor.Text = factorDefault.ToString();
				// On validation, the text is rewritten from Factor, so invalid input is
				// normalized. For example, "abc" or "0" becomes "1", while "2.5" stays 2.5.
				this.txtFactor.Validating += new System.ComponentModel.CancelEventHandler(this.HandleEditValueChanged);
					PopulateLabels(bo, isMultiple, oldUM, newUM); 
				}

			private void HandleEditValueChanged (object sender, System.ComponentModel.CancelEventArgs e)
			{
				txtFactor.Text = this.Factor.ToString();
			}

			protected virtual void PopulateLabels(BusinessObject bo, bool isMultiple, UnitOfMeasure oldUM, UnitOfMeasure newUM)
			{
				// Chooses the plural or singular wording for the first label.
				string message1 = isMultiple? UIContent.ConfirmConvertUMDependentMultiple1 : UIContent.ConfirmConvertUMDependent1;

				// Format arguments in order: the object, the old unit name, the old measurement
				// type name, the new unit name and the new measurement type name.
				this.lblText1.Text = String.Format( message1, bo.ToString(), oldUM.GetDisplayColumnValue("Name").ToString(),oldUM.MeasurementType.GetDisplayColumnValue("Name").ToString(),newUM.GetDisplayColumnValue("Name").ToString(),newUM.MeasurementType.GetDisplayColumnValue("Name").ToString());
				this.lblText2.Text = String.Format( UIContent.ConfirmConvertUMDependent2, bo.ToString());
				this.lblOldUM.Text = String.Format( UIContent.UnitOfMeasureRequestConversionFactorDialogLabel,  oldUM.GetDisplayColumnValue("Name").ToString());
				this.lblNewUM.Text = newUM.GetDisplayColumnValue("Name").ToString();
				
			}

			#endregion

			#region Properties

			public double Factor
			{
				get 
				{
					double factor;
					// TryParse leaves factor at 0 on failure, so unparseable text falls into the
					// zero case and yields 1. Parse and ToString both use the current culture, so
					// the Validating round trip is consistent.
					double.TryParse(this.txtFactor.Text,out factor);
					// Zero, NaN and infinity all map to 1, so a caller never receives a factor
					// that would zero out or break a conversion.
					if (factor ==0 || Double.IsNaN(factor) || Double.IsInfinity(factor))
					{
						return 1;
					}
					else
					{
						return factor;
					}

				}

			}

			public bool NeverAskAgain
			{
				get
				{
					return cbNeverAskAgain.Checked;
				}
			}
			#endregion
		}

		/// <summary>
		/// Adds nothing, so it behaves exactly as StandardRegisterDialog, including the editable
		/// register.
		/// </summary>
		public class UserAccountRegisterDialog : StandardRegisterDialog
		{
		} // UserAccountRegisterDialog

   
	public class UserTagRecordDialog : UserTagRecordForm, IRecordDialog
	{
			#region Instance Methods
			public UserTagRecordDialog ()
			{
				// Both buttons start disabled because the code box is empty on construction.
				// HandleCodeTextChanged re-evaluates them on every edit.
				btnOk.Enabled = false;
				btnNew.Enabled = false;
				this.txtCode.TextChanged +=new EventHandler(HandleCodeTextChanged);
			}

			public void Init ( RecordDialogController controller )
			{
				mDialogController = controller;

				// Bindings are made only on the first call. Later calls replace mDialogController
				// but do not bind the controls to the new controller.
				if ( ! mInitialized )
				{
					mInitialized = true;

					mDialogController.BindControlToProperty( txtCode, "Code" );
					mDialogController.BindControlToProperty( txtDescription, "Description" );
					mDialogController.BindControlToProperty (lkUpRegister,"RegisterUID");
					mDialogController.BindControlToProperty (lkUpField,"FieldUID");
					
				}
			}
			#endregion

			#region Events
			/// <summary>
			/// If the txtCode box is empty, the ok button is not enabled.
			/// </summary>
			/// <param name="sender"></param>
			/// <param name="e"></param>
			private void HandleCodeTextChanged ( object sender, EventArgs e )
			{
				// Any non-empty text, including whitespace only, enables both buttons.
				if(txtCode.Text.Length == 0)
				{
					btnOk.Enabled = false;
					btnNew.Enabled = false;
				}
				else
				{
					btnOk.Enabled = true;
					btnNew.Enabled = true;
				}
			}
		#endregion

			#region Instance Variables

			private RecordDialogController mDialogController;
			private bool mInitialized;

			#endregion
	}
	// class UserTagRecordDialog
} // namespace TalvoNix.JobServices.GUI
