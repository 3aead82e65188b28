using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using System.Data;

namespace TalvoNix.JobServices
{
	/// <summary>	
	/// This is the generated class representing the scope item tag on a quote group.
	/// </summary>
    [Serializable]
	public class QuoteGroupScopeItem : BusinessObject 
	{
		#region Constructors

		protected internal QuoteGroupScopeItem() 
		{
			//everybody requires this constructor for deserialization
		}

		protected internal QuoteGroupScopeItem(Job job, QuoteGroupScopeItemFactory factory) : base(job, factory)
		{
		}

		protected internal QuoteGroupScopeItem(Job job, object[] columnValues, QuoteGroupScopeItemFactory factory) : base(job, columnValues, factory)
		{
		}

		#endregion

		#region BusinessObject implementation

		/// <summary>	
		/// Overridden.  Does not provide a like instance.
		/// </summary>
		/// <param name="job">The owning job.</param>
		/// <param name="parent">Our parent object.</param>
		/// <returns>Always null.</returns>
		public override BusinessObject GetLikeInstance(Job job, BusinessObject parent)
		{
            // No like instance is offered for this line.
            return null;
		}

		/// <summary>	
		/// Overridden.  Sets our column default values.
		/// </summary>
		protected override void SetDefaultValues()
		{
			// The default values are set inside one batch operation, so these several column
			// writes are grouped together.
			this.mFactory.BeginBatchOperation(this.mJob);

			//set base class default values
			base.SetDefaultValues();

			//set our own
			if (mFactory.DefaultParentBusinessObjects != null && mFactory.DefaultParentBusinessObjects.Count > 0)
				SetColumnValueDirect("QuoteGroupUID", ((QuoteGroupTag) this.mFactory.DefaultParentBusinessObjects[0]).UID);
			
			// Int32.MaxValue asks for the last position: once the item has a quote group,
			// SetRowNumber clamps it to the item count, so a new line lands at the end.
			this.SetRowNumber(Int32.MaxValue, false);

            IsInclusion = true;
            
            this.mFactory.EndBatchOperation(this.mJob);
		}

		internal void SetRowNumber(int rowNumber, bool force)
		{
            //we're being set up for initial load so just set the row number
            if (QuoteGroup == null)
            {
                SetColumnValueDirect("RowNumber", rowNumber);
                return;
            }

			List<QuoteGroupScopeItem> items = QuoteGroup.GetScopeItems();

            //adjust row number to be valid
            if (rowNumber > items.Count)
            {
                rowNumber = items.Count;
            }
            else if (rowNumber < 1)
            {
                rowNumber = 1;
            }

            //if row number has changed, move ourselves in the list and update all the row numbers
			if (force || rowNumber != RowNumber)
			{
				// Removes this item and inserts it again at the zero-based index, then renumbers
				// the whole list so the row numbers stay consecutive.
				items.Remove(this);
				items.Insert(rowNumber - 1, this);
				QuoteGroup.UpdateRowNumbers(items);
			}
            else //just set new row number
            {
                this.SetColumnValueDirect("RowNumber", rowNumber, true);
            }
		}

        /// <summary>
        /// Narrows the list step by step and returns the narrowest non-empty set. The steps are
        /// description (case-insensitive), inclusion or exclusion, percent or amount, then the
        /// exact value. Returns null when no description matches.
        /// </summary>
        public List<QuoteGroupScopeItem> FindMatchingScopeItem(List<QuoteGroupScopeItem> items)
        {
            List<QuoteGroupScopeItem> matchingScopeItems = items.Where(x => string.Compare(x.Description, this.Description, StringComparison.InvariantCultureIgnoreCase) == 0).ToList();
            if (matchingScopeItems.Any())
            {
                List<QuoteGroupScopeItem> matchOnConditionType = matchingScopeItems.Where(x => x.IsInclusion == this.IsInclusion).ToList();
                if (matchOnConditionType.Any())
                {
                    List<QuoteGroupScopeItem> matchOnPercentOrAmount = matchOnConditionType.Where(x => x.IsPercent == this.IsPercent).ToList();
                    if (matchOnPercentOrAmount.Any())
                    {
                        // Values are compared with exact double equality. For example, 2.5 percent
                        // matches only 2.5 percent, and 100.00 matches only 100.00.
                        IEnumerable<QuoteGroupScopeItem> exactMatch = matchOnPercentOrAmount.Where(x => (this.IsPercent && x.ConditionPercent == this.ConditionPercent) || (!this.IsPercent && x.ConditionAmount == this.ConditionAmount));
                        if (exactMatch.Any())
                        {
                            return exactMatch.ToList();
                        }
                        else
                        {
                            return matchOnPercentOrAmount.ToList();
                        }
                    }

                    return matchOnConditionType.ToList();
                }

                return matchingScopeItems.ToList();
            }

            return null;
        }

		#endregion

		#region IDragDropAware implementation

		/// <summary>
		/// Overridden.  Returns true to indicate that an invalid drag of this instance indicates user is trying to drag outside parent.
		/// </summary>
		public override bool IsDefaultDragMove
		{
			get
			{
				return true;
			}
		}

		#endregion

		#region Hooks

		/// <summary>
		/// Overridden.  Includes our quote group tag in delete arguments.
		/// </summary>
		/// <param name="caller">The business object that initiated the save.</param>
		/// <returns>A set of arguments describing changes to be made to the database at the end of the save.</returns>
		protected override object[] DeleteEx(object caller)
		{
			// Only a delete of this line on its own passes the quote group on. When another object
			// starts the delete, there is nothing to renumber here.
			if (caller != null)
				return null;
			
			return new object[] {this.QuoteGroup};
		}

        /// <summary>
        /// Overridden.  Updates the row numbers for the quote group's scope items.
        /// </summary>
        /// <param name="caller">The business object that initiated the save.</param>
        /// <param name="args">The original set of arguments describing changes to be made to the database at the end of the save.</param>
        protected override void PostDelete(object caller, object[] args)
        {
            if (caller == null)
            {
                QuoteGroupTag qgTag = args[0] as QuoteGroupTag;
                // If the group itself is being deleted, its remaining lines are not renumbered.
                if (qgTag != null && !qgTag.IsDeleted)
                {
                    qgTag.UpdateRowNumbers(qgTag.GetScopeItems());
                }
            }
        }

        /// <summary>
        /// Overridden.  Provides custom display logic for ConditionAmount and ConditionPercent columns.
        /// </summary>
        /// <param name="info">Info about the column being queried.</param>
        /// <param name="columnName">The name of the column requested.</param>
        /// <returns>The column value.</returns>
        protected override object GetDisplayColumnValueEx(ColumnInfo info, string columnName)
        {
            // Only the active value is shown. The other column is hidden even though its stored
            // value is zero.
            if ((columnName == "ConditionAmount" && IsPercent) || (columnName == "ConditionPercent" && !IsPercent))
            {
                return null;
            }

            return base.GetDisplayColumnValueEx(info, columnName);
        }

        #endregion

        #region Properties

		/// <summary>
		/// The quote group tag who owns this scope item tag.
		/// </summary>
		public QuoteGroupTag QuoteGroup
		{
			// The quote group is looked up through its factory on every access, and the result is
			// null when the group is not loaded. SetRowNumber relies on that null.
			get {return (QuoteGroupTag) QuoteGroupTagFactory.GetFactory().GetBusinessObject(mJob, this.QuoteGroupUID);}
		}

		#endregion

		#region Database Columns

		/// <summary>
		/// The id of the quote group tag who owns this scope item tag.
		/// </summary>
		[DatabaseColumn("QuoteGroupUID", SqlDbType.UniqueIdentifier, 16, FactoryName="TalvoNix.JobServices.QuoteGroupTagFactory", IsMainRelation=true)]
		public Guid QuoteGroupUID
		{
			get {return this.GetColumnGuid("QuoteGroupUID");}
			set {SetSafeDbGuidDirect("QuoteGroupUID", value);}
		}
        
		/// <summary>
		/// The quote group scope item's row number.
		/// </summary>
        [DatabaseColumn("RowNumber", SqlDbType.Int, 4, Fixed=FixedColumn.Left, HumanReadableIndex=0.0f)]
		public int RowNumber
		{
			get {return this.GetColumnInt("RowNumber");}
			set {this.SetRowNumber(value, false);}
		}

        /// <summary>
        /// The quote group scope item description.
        /// </summary>
        [DatabaseColumn("Description", SqlDbType.NVarChar, 100, HumanReadableIndex = 1.0f, IsDisplayField = true)]
        public virtual string Description
        {
            get { return this.GetColumnString("Description"); }
            set { this.SetColumnValueDirect("Description", value); }
        }
         
		/// <summary>
		/// The quote group scope item is inclusion.
		/// </summary>
        [DatabaseColumn("IsInclusion", SqlDbType.Bit, 1, HumanReadableIndex=2.0f)]
        public bool IsInclusion
		{
			get {return this.GetColumnBool("IsInclusion");}
			set {this.SetColumnValueDirect("IsInclusion", value);}
		}

        /// <summary>
        /// The condition amount.
        /// </summary>
        [DatabaseColumn("ConditionAmount", SqlDbType.Float, 8, HumanReadableIndex = 3.0f, DecimalPrecision=UserInterface.DecimalPrecision.Two, FieldFormat = UserInterface.FieldFormat.Currency)]
        [ViewDependentColumn("ConditionAmount", ViewDependency.Currency)]
        public double ConditionAmount
        {
            get { return this.GetColumnDouble("ConditionAmount"); }
            set 
            {
                this.SetColumnValueDirect("ConditionAmount", value);

                // The old percent and the old mode must be read before they are overwritten,
                // because the undo entry below needs the value being cleared.
                double conditionPercent = ConditionPercent;
                this.SetColumnValueDirect("ConditionPercent", (double)0); //mutually exclusive
                bool isPercent = IsPercent;

                IsPercent = false;

                // An undo entry for the cleared percent is only recorded when the line switches
                // from percent to amount, and not while an undo is being replayed, so replaying
                // does not record more undo entries.
                if (isPercent && BusinessObjectFactory.CurrentColumnChangeRequest != null && BusinessObjectFactory.CurrentColumnChangeRequest.UndoOfRequestUID == Guid.Empty)
                    this.mFactory.OnUndoCustomColumnChangeRequest(this.mJob, BusinessObjectFactory.CurrentRequest.UID, this.UID, "ConditionPercent", ConditionPercent, conditionPercent);
            }
        }

        /// <summary>
        /// The condition percent.
        /// </summary>
        [DatabaseColumn("ConditionPercent", SqlDbType.Float, 8, HumanReadableIndex = 4.0f, DecimalPrecision = UserInterface.DecimalPrecision.Four, FieldFormat = UserInterface.FieldFormat.AlwaysSignedPercent)]
        public double ConditionPercent
        {
            get { return this.GetColumnDouble("ConditionPercent"); }
            set
            {
                this.SetColumnValueDirect("ConditionPercent", value);

                // The old amount and the old mode must be read before they are overwritten,
                // because the undo entry below needs the value being cleared.
                double conditionAmount = ConditionAmount;
                this.SetColumnValueDirect("ConditionAmount", (double)0); //mutually exclusive
                bool isPercent = IsPercent;

                IsPercent = true;

                // An undo entry for the cleared amount is only recorded when the line switches
                // from amount to percent, and not while an undo is being replayed.
                if (!isPercent && BusinessObjectFactory.CurrentColumnChangeRequest != null && BusinessObjectFactory.CurrentColumnChangeRequest.UndoOfRequestUID == Guid.Empty)
                    this.mFactory.OnUndoCustomColumnChangeRequest(this.mJob, BusinessObjectFactory.CurrentRequest.UID, this.UID, "ConditionAmount", ConditionAmount, conditionAmount);
            }
        }

        /// <summary>
        /// Whether the condition is a percent rather than an amount.
        /// </summary>
        [DatabaseColumn("IsPercent", SqlDbType.Bit, 1)]
        public bool IsPercent
        {
            get { return this.GetColumnBool("IsPercent"); }
            set { this.SetColumnValueDirect("IsPercent", value); }
        }

        /// <summary>
        /// The unique id of the currency of this object.
        /// </summary>
        /// <remarks>
        /// This is a pseudo column.  
        /// HOWEVER, the db column corresponding to this pseudo column MUST EXIST
        /// or errors will occur if this bo is saved or loaded.
        /// </remarks>
        [DatabaseColumn("CurrencyUID", SqlDbType.UniqueIdentifier, 16, IsDatabaseColumn=false, FactoryName="TalvoNix.UnitConversionServices.CurrencyFactory", IsReadOnly=true, IsNullAllowed=false, IsCurrencyColumn=true)]
        public override Guid CurrencyUID
        {
            // The currency always follows the job's default currency and is never stored on the
            // line itself.
            get {return this.mJob.DefaultCurrencyUID;}
        }

        #endregion

        #region Hooks

        public override void VerifyCanBeDeleted()
        {
            base.VerifyCanBeDeleted();

            // A quote with commitments is checked first, so its message wins over the message
            // about lines that contribute to a quote total.
            List<IQuoteScopeItem> quoteScopeItems = GetQuoteScopeItems();

            List<IQuoteScopeItem> quoteScopeItemsWithCommitments = quoteScopeItems.Where(s => s.QuoteHasCommitments).ToList();
            if (quoteScopeItemsWithCommitments.Count > 0)
            {
                throw new BusinessObjectDeleteException(UserInterface.UIContent.JobPropertiesValidation, GetQuoteDescriptions(UserInterface.UIContent.ScopeItemDeleteCommitmentExists, quoteScopeItemsWithCommitments));
            }

            List<IQuoteScopeItem> quoteScopeItemsUsedInContributes = quoteScopeItems.Where(s => s.ContributesToQuoteTotal).ToList();
            if (quoteScopeItemsUsedInContributes.Count > 0)
            {
                throw new BusinessObjectDeleteException(UserInterface.UIContent.JobPropertiesValidation, GetQuoteDescriptions(UserInterface.UIContent.ScopeItemDeleteContributes, quoteScopeItemsUsedInContributes));
            }
        }

        private string GetQuoteDescriptions(string message, IEnumerable<IQuoteScopeItem> quoteScopeItems)
        {
            // Lists each quote description once, sorted, below the message. A quote that cannot be
            // found gives an empty line.
            return message + "\r\n\r\n" + string.Join("\r\n", quoteScopeItems.Select(s => s.GetQuote()?.Description).Distinct().OrderBy(s => s));
        }

        /// <summary>
        /// Overridden.  Determines whether a column should be read-only.
        /// </summary>
        /// <param name="columnName">The name of the column being queried.</param>
        /// <param name="inputSource">Input source.</param>
        /// <returns>flag</returns>
        public override bool IsColumnReadOnly(string columnName, InputSource inputSource)
        {
            bool readOnly = base.IsColumnReadOnly(columnName, inputSource);

            if (!readOnly)
            {
                // If a quote using it has commitments, disable it.
                List<IQuoteScopeItem> scopeItems = GetQuoteScopeItems();
                // Only commitments make the line read-only. Lines that contribute to a quote total
                // stay editable, but they still cannot be deleted.
                if (scopeItems.Any(s => s.QuoteHasCommitments))
                    readOnly = true;
            }

            return readOnly;
        }

        private List<IQuoteScopeItem> GetQuoteScopeItems()
        {
            // Looks up the quote scope items by this line's UID, so a delete or edit check sees
            // every quote that uses the line.
            return BusinessObjectManager.Instance.GetFactory("QuoteScopeItems").GetBusinessObjects(mJob, "QuoteGroupScopeItemUID", this.UID).Cast<IQuoteScopeItem>().ToList();
        }

        #endregion

        #region CloneTo and QuoteGroup

        /// <summary>
        /// Overridden.  Determines our instance specific cloning behavior.
        /// </summary>
        /// <param name="job">The job to clone to.</param>
        /// <param name="isMove">True if operation is a move of all the children, false if only a subset are being moved.</param>
        /// <param name="cloned"> True if cloning was actually performed, false if an existing object was matched.</param>
        /// <param name="parentColumnName">The column containing the parent business object (null if no dependency.</param>
        /// <param name="newParent">The new parent business object (null if no dependency).</param>
        /// <returns>The cloned business object.</returns>
        public override BusinessObject CloneTo(Job job, bool isMove, out bool cloned, string parentColumnName, BusinessObject newParent)
        {
            // Cloning is limited to the same job. For any other job no copy is made, and cloned is
            // false.
            if (!object.ReferenceEquals(job, this.mJob))
            {
                cloned = false;
                return null;
            }

            return base.CloneTo(job, isMove, out cloned, parentColumnName, newParent);
        }

        #endregion
    }
}
