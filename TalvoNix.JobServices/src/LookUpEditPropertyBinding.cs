/*
 * Binds a DevExpress LookUpEdit through a BusinessObjectLookUpController held by the
 * RecordDialogController. PostCreate registers the edit with the controller and Remove unregisters
 * it. DisplayValue resolves a Guid to a BusinessObject using the column's factory and the lookup's
 * Job, then selects it. The Job property reads and writes through to the lookup controller.
 */
using System;
using System.Windows.Forms;
using TalvoNix.UserInterface;
using DxEdit = DevExpress.XtraEditors;

namespace TalvoNix.JobServices{
    public class LookUpEditPropertyBinding : ControlPropertyBinding{
        private DxEdit.LookUpEdit mLookUpEdit;

        protected override void PostCreate(){
            mLookUpEdit = (DxEdit.LookUpEdit) mControl;
            // base.PostCreate is skipped, so no Validating hook is added here.
            mRecordDialogController.AddLookUpEdit( mLookUpEdit, mColumnInfo );
        }

        protected override void Remove(){
            mRecordDialogController.RemoveLookUpEdit( mLookUpEdit );
        }

        public override void DisplayValue( object value, DisplayStyle style ){
            BusinessObjectLookUpController lookUpController = this.LookUpController;
            // When no lookup controller is registered for this edit, nothing is displayed, not
            // even the style.
            if( lookUpController == null ){
                return;
            }

            BusinessObject bo;

            // Any value that is not a Guid, including null, clears the selection.
            if( value is Guid ){
                bo = mColumnInfo.Factory.GetBusinessObject( lookUpController.Job, (Guid) value );
            }
            else{
                bo = null;
            }

            // The object-changed handler is detached while SelectedValue is assigned, so any
            // BusinessObjectChanged raised by this assignment never reaches the controller. It is
            // reattached afterwards.
            lookUpController.BusinessObjectChanged -= mRecordDialogController.mObjectChangedHandler;
            lookUpController.RefreshValidChoicesFilter();
            lookUpController.SelectedValue = bo;
            Variation.SetControlStyle( mLookUpEdit, false, style );
            lookUpController.BusinessObjectChanged += mRecordDialogController.mObjectChangedHandler;
        }

        public override void DisplayVaries( DisplayStyle style ){
            // The null-conditional skips the filter refresh when no lookup controller exists, but
            // the varies style is still applied.
            this.LookUpController?.RefreshValidChoicesFilter();

            base.DisplayVaries( style );
        }

        public BusinessObjectLookUpController LookUpController{
            get{ return mRecordDialogController.GetLookUpController( mLookUpEdit ); }
        }

        public Job Job{
            get{ 
                BusinessObjectLookUpController lookUpController = this.LookUpController;
                return (lookUpController == null) ? null : lookUpController.Job;
            }
            // Without a lookup controller, the assignment is silently ignored.
            set{ 
                BusinessObjectLookUpController lookUpController = this.LookUpController;
                if( lookUpController != null ){
                    lookUpController.Job = value; 
                }
            }
        }
    }
}
