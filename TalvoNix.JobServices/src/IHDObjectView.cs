using System;
using TalvoNix.DataAccess;
using System.ComponentModel;
using DevExpress.Data;

namespace TalvoNix.JobServices
{
	/// <summary>
	/// Bindable, filterable view of one factory's business objects within a job, used as a grid
	/// data source.
	/// </summary>
	public interface IHDObjectView : IBusinessObjectDataSource, IFilterChangedProvider, IBindingList, ITypedList, IRelationList, IDisposable
	{
		Job	 Job	{get;}
		BusinessObjectFactory Factory	{get;}
		string FactoryTableName	{get;}

		/// <summary>
		/// BeforeReset and AfterReset bracket a reset of the view.
		/// </summary>
		event EventHandler BeforeReset;

		event EventHandler AfterReset;

		// Fired prior to changing the collection of objects cached in the view.
		event BusinessObjectViewUpdatedHandler BeforeBusinessObjectViewUpdated;

		// Fired when the view has updated its collection of cached business objects.
		event BusinessObjectViewUpdatedHandler BusinessObjectViewUpdated;

		// Fired when the view needs to determine the default parent objects of a
		// new business object.
		event GetDefaultParentBusinessObjectsHandler GetDefaultParentBusinessObjects;

		/// <summary>
		/// Raised after the filter has been fitted to added or removed objects.
		/// </summary>
		event FilterFitEventHandler FilterFit;

		// Fired when the view needs to fetch a cell value from a business object.
		event CustomRowValueHandler CustomRowValue;

		/// <summary>
		/// Return true to cancel the cell change.
		/// </summary>
		event CancelSetRowValueHandler CancelSetRowValue;
	}
}
