/*
 * Passes a business object to handlers, which may set IsFilterFit to false; it starts true, so the
 * object fits unless a handler clears it.
 */
using System;

using DevExpress.XtraEditors;

namespace TalvoNix.JobServices
{
	public class FilterFitEventArgs : EventArgs
	{
		private bool mIsFilterFit;
		private BusinessObject mBusinessObject;

		public FilterFitEventArgs(BusinessObject bo)
		{
			mBusinessObject = bo;
			mIsFilterFit = true;
		}

		public bool IsFilterFit
		{
			get{return mIsFilterFit;}
			set{mIsFilterFit = value;}
		}

		public BusinessObject BusinessObject
		{
			get{return mBusinessObject;}
		}
	}
}
