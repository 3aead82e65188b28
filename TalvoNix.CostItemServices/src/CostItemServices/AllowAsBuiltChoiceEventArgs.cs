namespace TalvoNix.CostItemServices
{
    using System;
    using System.Collections.Generic;
    using TalvoNix.JobServices;

    /// <summary>
    /// Provides data for <see cref="T:TalvoNix.CostItemServices.AllowAsBuiltChoiceEventArgs"/>.
    /// </summary>
    public class AllowAsBuiltChoiceEventArgs : EventArgs
    {
        /// <summary>
        /// Creates a new instance of <see cref="T:TalvoNix.CostItemServices.AllowAsBuiltChoiceEventArgs"/>.
        /// </summary>
        /// <param name="job">The <see cref="Job"/> that contains these events.</param>
        /// <param name="costItems">The <see cref="CostItem"/>s that are being changed to a certain As-Built status.</param>
        /// <param name="choice">A value that specifies which As-Built status is applying to the items.</param>
        /// <exception cref="ArgumentNullException"><paramref name="costItems"/> is null.</exception>
        public AllowAsBuiltChoiceEventArgs(Job job, IEnumerable<CostItem> costItems, CostItem.AllowAsBuiltChoices choice)
        {
            // Only the items are checked; a null job is accepted and stored as is.
            if (costItems == null)
            {
                throw new ArgumentNullException(nameof(costItems));
            }

            this.Job = job;
            // Copies the items into a private list once, so later changes to the caller's sequence
            // do not change what listeners see. A lazy sequence is enumerated here, exactly once.
            this.mCostItems.AddRange(costItems);
            this.AllowAsBuiltChoice = choice;
            // Starts as allowed so the change goes ahead unless some listener refuses it. Several
            // listeners share this one object, and any of them can overwrite what an earlier one
            // set.
            this.IsAllowed = true;
            // Stays null until a listener refuses and explains why.
            this.Message = null;
        }

        /// <summary>
        /// Gets the <see cref="Job"/> that contains these events.
        /// </summary>
        public Job Job
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the <see cref="CostItem"/>s that are being changed to a certain As-Built status.
        /// </summary>
        public CostItem[] CostItems
        {
            get
            {
                // Returns a new array on every call, so a listener that edits the array cannot
                // add, remove or reorder the items held by these arguments.
                return this.mCostItems.ToArray();
            }
        }

        /// <summary>
        /// Gets a value that specifies which As-Built status is applying to the items.
        /// </summary>
        public CostItem.AllowAsBuiltChoices AllowAsBuiltChoice
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets or sets a value that specifies whether the items are allowed to be changed to the new
        /// As-Built status.
        /// </summary>
        /// <remarks>
        /// Initially, this value is <see langword="true"/>, implying that all items are allowed to be
        /// changed to the new value.  It is the responsibility of the subscriber to fill out this
        /// property to tell the user whether or not a status change is allowed.
        /// </remarks>
        public bool IsAllowed
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a message detailing why certain items are not allowed to be changed to an As-Built status.
        /// </summary>
        public string Message
        {
            get;
            set;
        }

        /// <summary>
        /// The <see cref="CostItem"/>s that are being changed to a certain As-Built status.
        /// </summary>
        private readonly List<CostItem> mCostItems = new List<CostItem>();
    }
}
