/*
 * Holds the state passed to input-control events: the control, its owning form, a column and field
 * identifier, an enabled flag, and a list of business objects. Reset prepares the object for reuse
 * with a new control and restores the default job code. Setting BusinessObjects, directly or
 * through SetBusinessObject, works out JobCode and JobCodes from the first object: a Job
 * contributes every element's Code, while any other object contributes its attached job's single
 * code.
 */
using System;
using System.Collections;
using System.Windows.Forms;

namespace TalvoNix.JobServices
{
	/// <summary>
	/// arguments object used by NewButtonRequired, Validating, and other logic within the 
	/// InputControlDispatcher.
	/// </summary>
	public class InputControlEventArgs : EventArgs
	{
		/// <summary>
		/// Reset assigns this shared array itself, so JobCodes returns the same instance to every
		/// caller until objects are set.
		/// </summary>
		private readonly static string[] mDefaultJobCodes = { "HDLibrary" };

		public Control Control;
		public Form OwnerForm;
		public string ColumnName;
		public string FieldIdentifier;

		private ArrayList mBusinessObjects;
		private string mJobCode;
		private string[] mJobCodes;
		public bool Enabled = true;

		public InputControlEventArgs()
		{

		}

		public void Reset(Control control)
		{
			Control = control;

			mJobCode = "HDLibrary";
			mJobCodes = mDefaultJobCodes;

			if( Control != null )
			{
				OwnerForm = Control.FindForm();
			}
			else
			{
				OwnerForm = null;
			}

			mBusinessObjects = null;

			ColumnName = FieldIdentifier = null;

			Enabled = true;
		}

		public ArrayList BusinessObjects
		{
			get { return mBusinessObjects; }

			set
			{
				mBusinessObjects = value;

				BusinessObject first = FirstObject;

				// Both codes are cleared first, so a null or empty list leaves them null rather
				// than restored to the defaults.
				mJobCode = null;
				mJobCodes = null;

				// If the BusinessObject is from outside the factory (i.e. a Job), use it's
				// Code as the primary JobCode.  Otherwise use the BusinessObject's attached Job.

				if( first is Job )
				{
					mJobCode = ((Job) first).Code;
					ArrayList jobCodes = new ArrayList();
					// Every element must be a Job when the first one is; for example, jobs A, B, C
					// give JobCode A and JobCodes [A, B, C].
					foreach( Job job in mBusinessObjects )
					{
						jobCodes.Add(job.Code);
					}
					mJobCodes = (string[])jobCodes.ToArray(typeof(string));
				}
				else if( first != null)
				{
					mJobCode = first.JobAttachedTo.Code;
					mJobCodes = new string[] { mJobCode };
				}
			}
		}

		public bool IsBusinessObjectColumn
		{
			// True only when there is at least one object and a column name.
			get { return mBusinessObjects != null && mBusinessObjects.Count > 0 && ColumnName != null; }
		}

		public BusinessObject FirstObject
		{
			get
			{
				BusinessObject firstObject = null;
				if( mBusinessObjects != null && mBusinessObjects.Count > 0 )
				{
					firstObject = (BusinessObject) mBusinessObjects[0];
				}

				return firstObject;
			}
		}

		public void SetBusinessObject(BusinessObject businessObject)
		{
			ArrayList objects = new ArrayList();
			objects.Add(businessObject);
			BusinessObjects = objects;
		}

		public string JobCode
		{
			get { return mJobCode; }
		}

		public string[] JobCodes
		{
			get { return mJobCodes; }
		}
	}
}
