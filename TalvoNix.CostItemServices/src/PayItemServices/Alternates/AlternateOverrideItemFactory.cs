using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TalvoNix.CostItemServices;
using TalvoNix.JobServices;
using TalvoNix.NetworkServices.Common;
using TalvoNix.PayItemServices.GUI;
using TalvoNix.SecurityServices;
using TalvoNix.UserInterface;
using Action = TalvoNix.SecurityServices.Action;

namespace TalvoNix.PayItemServices.Alternates
{
	/// <summary>
	/// Base class for alternate override factory
	/// </summary>
	/// <typeparam name="TItemType">The item type</typeparam>
	/// <typeparam name="TBusinessObjectType">Override business object type</typeparam>
	public abstract class AlternateOverrideItemFactory<TItemType, TBusinessObjectType> : BusinessObjectFactory
		where TItemType : BusinessObject, IAlternateItem where TBusinessObjectType : AlternateOverrideItem<TItemType, TBusinessObjectType>
	{
		/// <summary>
		/// The item factory
		/// </summary>
		internal BusinessObjectFactory ItemFactory { get; private set; }
		private Func<Job, object[], BusinessObject> mCreateExistingObjectFunction;
		private Func<Job, Alternate, TItemType, BusinessObjectFactory, BusinessObject> mCreateNewObjectFunction;

		/// <summary>
		/// The type-specific constructor
		/// </summary>
		protected AlternateOverrideItemFactory()
			: base()
		{
		}

		/// <summary>
		/// The initialization type-specific process for the alternate overrides. Called by the concrete type-specific factory constructor.
		/// </summary> 
		/// <param name="itemFactory">The item factory</param>
		/// <param name="createExistingObjectFunction">Delegate function to create a type specific class from db values</param>
		/// <param name="createNewObjectFunction">Delegate function to create a type specific class from a new object</param> 
		protected void InitAlternateOverrideItemFactory(BusinessObjectFactory itemFactory,
			Func<Job, object[], BusinessObject> createExistingObjectFunction,
			Func<Job, Alternate, TItemType, BusinessObjectFactory, BusinessObject> createNewObjectFunction)
		{
			ItemFactory = itemFactory;
			mCreateExistingObjectFunction = createExistingObjectFunction;
			mCreateNewObjectFunction = createNewObjectFunction;

			// The factories are singletons, so these subscriptions are made once and never
			// removed.
			ItemFactory.BusinessObjectsDeleted += HandleAlternateItemsDeleted;
			AlternateFactory.GetFactory().BusinessObjectsUpdated += HandleAlternatesUpdated;
		}

		/// <summary>
		/// Turning an alternate on or off raises an ItemUID update on each of its overrides, so
		/// listeners recompute the suspended state of the linked items.
		/// </summary>
		private void HandleAlternatesUpdated(BusinessObjectsUpdatedEventArgs arg)
		{
			using (var batchHelper = new BatchHelper(arg.Job, true, this))
			{
				foreach (var alternate in arg.UpdatedArgsList.OfType<BusinessObjectUpdatedEventArgs>()
					.Where(x => x.IsChanged("IsActive")).Select(x => (Alternate)x.UpdatedObject))
				{
					foreach (var overrideItem in GetAlternateOverrideItems(alternate))
					{
						// A batch operation is opened only when there is an override to touch, so
						// alternates without overrides start no batch.
						batchHelper.BeginBatchOperation();
						overrideItem.OnBusinessObjectUpdated("ItemUID", overrideItem.ItemUID);
					}
				}
			}
		}

		/// <summary>
		/// Called to do type specific processing after a job is loaded.
		/// </summary>
		/// <param name="job">The job opened</param>
		public override void PostJobLoaded(Job job)
		{
			base.PostJobLoaded(job);

			AddBusinessObjectsChangedEventHandler(job, HandleOverrideItemsChanged);
		}

		/// <summary>
		/// Called to do type-specific processing before a job will be closed.
		/// </summary>
		/// <param name="job">The job to be closed</param>
		public override void HandleJobClosing(Job job)
		{
			RemoveBusinessObjectsChangedEventHandler(job, HandleOverrideItemsChanged);
			base.HandleJobClosing(job);
		}

		/// <summary>
		/// Creating or deleting an override marks the item's alternate status dirty. This happens
		/// only for active alternates whose item still exists, and all items are marked inside one
		/// cost item batch.
		/// </summary>
		private void HandleOverrideItemsChanged(BusinessObjectsChangedEventArgs args)
		{
			var affectedBusinessObjects = args.CreatedArgsList.OfType<BusinessObjectEventArgs>()
				.Concat(args.DeletedArgsList.OfType<BusinessObjectEventArgs>())
				.Select(x => (TBusinessObjectType)x.AffectedBusinessObject).Where(x => x.Alternate != null
				&& x.Item != null && x.Alternate.IsActive)
				.Select(x => x.Item).ToList();

			if (!affectedBusinessObjects.Any())
			{
				return;
			}

			using (new BatchHelper(args.Job, CostItemFactory.GetFactory()))
			{
				foreach (var item in affectedBusinessObjects)
				{
					item.SetAlternateStatusDirty();
				}
			}
		}

		/// <summary>
		/// Catch alternate item deletes and remove any alternate override items assignments for the ones deleted
		/// </summary>
		/// <param name="arg">Event argument parameter</param>
		private void HandleAlternateItemsDeleted(BusinessObjectsDeletedEventArgs arg)
		{
			using (BatchHelper batchHelper = new BatchHelper(arg.Job, true, this))
			{
				// The cast assumes the item factory deletes only objects of type TItemType.
				foreach (BusinessObject deletedItem in arg.DeletedArgsList.OfType<BusinessObjectEventArgs>().Select(x => x.AffectedBusinessObject))
				{
					TItemType item = (TItemType)deletedItem;
					IEnumerable<TBusinessObjectType> overrideItems = GetAlternateOverrideItems(item);
					if (overrideItems.Any())
					{
						batchHelper.BeginBatchOperation();
						// The list is copied first because each Delete changes the set being
						// enumerated.
						foreach (TBusinessObjectType overrideItem in overrideItems.ToList())
						{
							overrideItem.Delete(this, true);
						}
					}
				}
			}
		}

		internal void DeleteOverrideItems(Alternate alternate)
		{
			IEnumerable<TBusinessObjectType> overrideItems = GetAlternateOverrideItems(alternate);
			if (overrideItems.Any())
			{
				using (new BatchHelper(alternate.JobAttachedTo, this))
				{
					foreach (TBusinessObjectType overrideItem in overrideItems.ToList())
					{
						overrideItem.Delete(this, true);
					}
				}
			}
		}

		internal void CloneOverrideItems(TItemType item, TItemType clone)
		{
			using (new BatchHelper(clone.JobAttachedTo, this))
			{
				foreach (var overrideItem in GetAlternateOverrideItems(item))
				{
					// Each override is copied with ItemUID pointing at the clone. The original's
					// links stay in place.
					overrideItem.CloneTo(clone.JobAttachedTo, false, out var aborted, "ItemUID", clone);
				}
			}
		}

		/// <summary>
		/// Creates an empty object regardless of whether the data is
		/// actually available or not.  ApplicationUserName has already
		/// been set.
		/// </summary>
		/// <param name="job">The job object</param>
		/// <returns>An empty BusinessObject</returns>
		protected override BusinessObject CreateDefaultBusinessObject(Job job)
		{
			// No default object exists. New overrides are built only through CreateCommand with an
			// alternate and an item.
			return null;
		}

		/// <summary>
		/// Create an alternate override item
		/// </summary>
		/// <param name="job">Job</param>
		/// <param name="alternate">The alternate to create with</param>
		/// <param name="item">The item to override with</param>
		/// <returns>The business object created or null otherwise</returns>
		public TBusinessObjectType CreateAlternateOverrideItem(Job job, Alternate alternate, TItemType item)
		{
			// Validation runs silently here. An ineligible or circular pair returns null instead
			// of showing an error.
			if (!ValidateCreateOverrideItems(alternate, new[] { item }, false))
			{
				return default(TBusinessObjectType);
			}

			// The get command identifies the record by the alternate and item pair.
			return (TBusinessObjectType)CreateBusinessObject(job, new CreateCommand(job, alternate, item, mCreateNewObjectFunction),
				new GetCommand(alternate, item, "ItemUID"));
		}

		/// <summary>
		/// Get an alternate override item
		/// </summary>
		/// <param name="job">Job</param>
		/// <param name="alternate">The alternate to look for an override item</param>
		/// <param name="item">The item that is used as an override in the given alternate</param>
		/// <returns>The business object or null</returns>
		public TBusinessObjectType GetAlternateOverrideItem(Job job, Alternate alternate, TItemType item)
		{
			return (TBusinessObjectType)GetBusinessObject(job, new GetCommand(alternate, item, "ItemUID"));
		}

		/// <summary>
		/// Get all override item for the given alternate
		/// </summary>
		/// <param name="alternate">The alternate to look for</param>
		/// <returns>All business objects in there</returns>
		public IEnumerable<TBusinessObjectType> GetAlternateOverrideItems(Alternate alternate)
		{
			return GetBusinessObjects(alternate.JobAttachedTo, "AlternateUID", alternate.UID).OfType<TBusinessObjectType>();
		}

		/// <summary>
		/// Get all override item for the given item
		/// </summary>
		/// <param name="item">The item to look for</param>
		/// <returns>All business objects in there</returns>
		public IEnumerable<TBusinessObjectType> GetAlternateOverrideItems(TItemType item)
		{
			return GetBusinessObjects(item.JobAttachedTo, "ItemUID", item.UID).OfType<TBusinessObjectType>();
		}

		/// <summary>
		/// Get an alternate override item by its UID
		/// </summary>
		/// <param name="job">Job</param>
		/// <param name="UID">The UID of the override item</param>
		/// <returns>The business object or null</returns>
		public TBusinessObjectType GetAlternateOverrideItem(Job job, Guid UID)
		{
			return (TBusinessObjectType)GetBusinessObject(job, UID);
		}

		/// <summary>
		/// Create an object based on information we get back from the database.
		/// </summary>
		/// <param name="job">The job for this object</param>
		/// <param name="columnValues">The column that the database sent back to us</param>
		/// <returns>The new object from the database</returns>
		protected override BusinessObject CreateExistingBusinessObject(Job job, object[] columnValues)
		{
			return mCreateExistingObjectFunction.Invoke(job, columnValues);
		}

		/// <summary>
		/// Get an new object that has been initialized with the passed in
		/// value.
		/// </summary>
		/// <param name="job">The job to create new object in</param>
		/// <param name="defaultParents">The parent object we are going to add this business object to</param>
		/// <param name="columnName">The name of the column we are doing the operation on</param>
		/// <param name="proposedValue">The proposed value user gave us</param>
		/// <param name="aborted">An in/out param letting the caller know if the operation has been aborted</param>
		/// <returns>A business object with proposed value</returns>
		protected override List<BusinessObject> PreCreateBusinessObjects(Job job, ArrayList defaultParents,
			string columnName, ref object proposedValue, out bool aborted)
		{
			// Only the ItemUID column can create rows here. An empty GUID, no parent, or an
			// unknown item aborts the create.
			if (columnName == "ItemUID")
			{
				Guid emptyGuid = Guid.Empty;
				if (!emptyGuid.Equals(proposedValue) && defaultParents != null && defaultParents.Count > 0)
				{
					// Only the first parent is used as the alternate.
					var alternate = (Alternate)defaultParents[0];
					BusinessObject itemObject = ItemFactory.GetBusinessObject(job, (Guid)proposedValue);
					if (alternate != null && itemObject != null)
					{
						ArrayList result = base.InsertBusinessObjects(job, defaultParents, new ArrayList { itemObject }, InsertActionFlags.RequiredAction, false);
						if (result != null)
						{
							aborted = false;
							return result.OfType<BusinessObject>().ToList();
						}
					}
				}
			}
			aborted = true;
			return null;
		}

		protected class GetCommand : GetBusinessObjectCommand
		{
			public GetCommand(Alternate alternate, TItemType item, string itemColumnName)
				: base()
			{
				mColumnValues["AlternateUID"] = alternate.UID;
				mColumnValues[itemColumnName] = item.UID;
			}
		}

		protected class CreateCommand : CreateBusinessObjectCommand
		{
			private Job mJob;
			private Alternate mAlternate;
			private TItemType mItem;
			private Func<Job, Alternate, TItemType, BusinessObjectFactory, BusinessObject> mCreateNewObjectFunction;

			public CreateCommand(Job job, Alternate alternate, TItemType item,
				Func<Job, Alternate, TItemType, BusinessObjectFactory, BusinessObject> createNewObjectFunction)
				: base()
			{
				mJob = job;
				mAlternate = alternate;
				mItem = item;
				mCreateNewObjectFunction = createNewObjectFunction;
			}

			protected Job GetJob()
			{
				return mJob;
			}

			public override BusinessObject NewBusinessObject(BusinessObjectFactory factory)
			{
				return mCreateNewObjectFunction.Invoke(mJob, mAlternate, mItem, factory);
			}
		}

		/// <summary>
		/// Override to do any additional adjustments to the action state; based on the verification criteria determined by the business objects themselves.
		/// </summary>
		/// <param name="action">The action to check</param>
		/// <param name="isDetail">Indicates whether the query is occurring in a detail view or not.</param>
		/// <param name="chosenInterface">The currently chosen interface flag</param>
		/// <param name="isVisible">default is the current visibility</param>
		protected override void VerifyIsActionVisible(Action action, bool isDetail, InterfaceFlags chosenInterface,
			ref bool isVisible)
		{
			// New-row and fill-down actions are hidden, so overrides are added only by inserting
			// items onto an alternate.
			if (action.Identifier == "EditNew" ||
				action.Identifier == "EditFillDown")
			{
				isVisible = false;
			}

			base.VerifyIsActionVisible(action, isDetail, chosenInterface, ref isVisible);
		}

		/// <summary>
		/// Indicates if Excel Linking is allowed to be used for factory.
		/// </summary>
		public override bool IsExcelLinkingAllowed => false;

		/// <summary>
		/// Gets indicator if determining allowed insert should base decision by using business object objects (false)
		/// or array list (true)
		/// </summary>
		public override bool UseArrayListInGetAllowedInsertAction => true;

		/// <summary>
		/// This returns which insert actions are allowed, for the possible sub-str that is being passed back to
		/// the factory with HasAuthorization() call. 
		/// </summary>
		/// <param name="job">Informs method which job data to use for business rule validation</param>
		/// <param name="source">The source object</param>
		/// <param name="dest">The destination object</param>
		/// <returns>Any decision that is coded in business rules, which tell whether the action is allowed or not allowed for the object.</returns>
		public override InsertActionFlags GetAllowedInsertAction(Job job, object source, object dest)
		{
			InsertActionFlags action = InsertActionFlags.None;

			var alternate = dest as Alternate;
			ArrayList arrayList = source as ArrayList;
			// An insert is allowed only when every business object in the list is a TItemType from
			// the alternate's job. Any other object in the list blocks the insert.
			if (alternate != null && arrayList != null && arrayList.Count > 0 && arrayList.Cast<object>().All(x => x is TItemType item && item.JobAttachedTo == alternate.JobAttachedTo))
			{
				action = InsertActionFlags.RequiredAction;
			}

			return action;
		}

		/// <summary>
		/// This returns false when the item already overrides this alternate, so the same pair
		/// cannot be assigned twice.
		/// </summary>
		internal bool ValidateAlternateAssignmentOverrideCircularReferences(Alternate alternate, TItemType item, bool showPromptsAndErrors)
		{
			if (GetAlternateOverrideItems(item).Where(x => x.AlternateUID.Equals(alternate.UID)).Any())
			{
				if (showPromptsAndErrors)
				{
					var errorMessage = UIContent.ValidationErrorCircularReference;
					var errorDetails = new StringBuilder();
					errorDetails.AppendLine(string.Format(UIContent.AlternateOverrideValidationErrorDetailsAssignCircularReference,
						item, PrototypeInstance.ReadableName, alternate));
					ErrorHandler.Instance.ShowError(errorMessage, errorDetails.ToString());
				}
				return false;
			}
			return true;
		}

		internal virtual bool ValidateCreateOverrideItems(Alternate alternate, IEnumerable<IAlternateItem> items, bool showPromptsAndErrors)
		{
			// An item that belongs to this same alternate cannot also be suspended under it.
			var itemInNewRelationship = items.OfType<TItemType>().Where(x => x.Alternate == alternate);
			if (itemInNewRelationship.Any())
			{
				if (showPromptsAndErrors)
				{
					var errorMessage = UIContent.ValidationErrorCircularReference;
					var errorDetails = new StringBuilder();
					foreach (var item in itemInNewRelationship)
					{
						errorDetails.AppendLine(string.Format(UIContent.AlternateOverrideValidationErrorDetailsCreateCircularReference,
							item, PrototypeInstance.ReadableName, alternate));
					}
					ErrorHandler.Instance.ShowError(errorMessage, errorDetails.ToString());
				}
				return false;
			}

			// Suspension rules are checked only when the alternate is active. An inactive
			// alternate accepts the link without them.
			if (alternate.IsActive && !AlternateFactory.GetFactory().ValidateSuspendAlternateItems(items, showPromptsAndErrors))
			{
				return false;
			}

			return true;
		}

		protected override bool PreInsertBusinessObjects(Job job, ArrayList parentObjects, ArrayList objects,
			InsertActionFlags action, Hashtable userResponses)
		{
			foreach (object parentObject in parentObjects)
			{
				var alternate = parentObject as Alternate;
				// One failing parent cancels the insert for all parents.
				if (!ValidateCreateOverrideItems(alternate, objects.OfType<IAlternateItem>(), true))
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Insert the request objects(s) in the underlying storage and return an ArrayList of the BusinessObject instances after
		/// the object is inserted.  Note that behavior is undefined if the given object has already been inserted.
		/// </summary>
		/// <param name="job">The job the object rests in.</param>
		/// <param name="parentObjects">The relationship flag to insert the objects under.</param>
		/// <param name="objects">The object being asked to insert.</param>
		/// <param name="action">The identifier with which to determine </param>
		/// <param name="userResponses">user response dictionary</param>
		/// <returns>If insert successful, the BusinessObjects inserted newly assigned handle; null otherwise.</returns>
		protected override ArrayList InsertBusinessObjects(Job job, ArrayList parentObjects, ArrayList objects, InsertActionFlags action, Hashtable userResponses)
		{
			ArrayList returnArray = new ArrayList();

			// The alternate factory shares the batch, so its listeners see a single change set.
			using (new BatchHelper(job, this, AlternateFactory.GetFactory()))
			{
				foreach (Alternate alternate in parentObjects)
				{
					foreach (TItemType item in objects)
					{
						// Pairs that fail validation are skipped silently, and only the overrides
						// that were created are returned.
						TBusinessObjectType overrideItem = CreateAlternateOverrideItem(job, alternate, item);
						if (overrideItem != null)
						{
							returnArray.Add(overrideItem);
						}
					}
				}
			}

			// For example, one item on one alternate gives "Assign <item> as Suspended on
			// <alternate>". Several items use the factory name plus "s".
			if (CurrentWorkRequest != null)
			{
				((WorkRequest)CurrentWorkRequest).TaskName =
					$"Assign {(objects.Count == 1 ? objects[0].ToString() : ItemFactory + "s")} as Suspended on {(parentObjects.Count == 1 ? parentObjects[0].ToString() : AlternateFactory.GetFactory() + "s")}";
			}

			return returnArray;
		}

		internal void RestoreDeletedObjectsInternal(IEnumerable<UndeleteInfo> undeleteInfos)
		{
			// An empty set is skipped because RestoreDeletedObjects reads the job from the first
			// entry.
			if (undeleteInfos.Any())
			{
				RestoreDeletedObjects(new ArrayList(undeleteInfos.ToArray()));
			}
		}

		/// <summary>
		/// Restores the object(s) identified by the parameters from the deleted objects tables as if they were never deleted.
		/// </summary>
		/// <param name="undeleteInfos">UndeleteInfo objects with information on how to undelete a record</param>
		protected override void RestoreDeletedObjects(ArrayList undeleteInfos)
		{
			// All entries are assumed to belong to the job of the first one.
			Job job = ((UndeleteInfo)undeleteInfos[0]).Job;

			using (new BatchHelper(job, this, CostItemFactory.GetFactory()))
			{
				foreach (UndeleteInfo info in undeleteInfos)
				{
					// The override is created again through CreateAlternateOverrideItem, so
					// validation applies again. An entry whose alternate or item no longer exists
					// is dropped.
					Guid alternateUID = (Guid)info.ColumnValues[GetColumnInfo("AlternateUID").mColumnIndex];
					Alternate alternate = AlternateFactory.GetFactory().GetAlternate(job, alternateUID);
					if (alternate != null)
					{
						Guid itemUID = (Guid)info.ColumnValues[GetColumnInfo("ItemUID").mColumnIndex];
						TItemType item = (TItemType)ItemFactory.GetBusinessObject(job, itemUID);
						if (item != null)
						{
							CreateAlternateOverrideItem(job, alternate, item);
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Allow the BusinessObjectFactory to provide the correct caption for the given column.
		/// </summary>
		/// <param name="job">The currently active job</param>
		/// <param name="columnName">The name of the column.</param>
		/// <returns>The caption or empty if the BusinessObjectFactory doesn't manage this column</returns>
		public override string GetCaption(Job job, string columnName)
		{
			if (columnName == "ItemUID")
			{
				// The ItemUID caption follows the caption of the item's display column.
				return ItemFactory.GetCaption(ItemFactory.ColumnNameToDisplay);
			}
			return base.GetCaption(job, columnName);
		}

		/// <summary>
		/// Returns the string representation
		/// </summary>
		/// <returns>The string representation</returns>
		public override string ToString()
		{
			return $"Alternate Suspended {ItemFactory}";
		}
	}
}
