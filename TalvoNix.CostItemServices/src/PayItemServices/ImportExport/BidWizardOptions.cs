using TalvoNix.CostItemServices;
using TalvoNix.JobServices;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace TalvoNix.PayItemServices.ImportExport
{
    [Serializable]
    public class BidWizardOptions
    {
        public BidWizardOptions()
        {
        }

        public BidWizard.WizardType StartWizardType;
        public BidWizard.WizardType WizardType;
        public BidWizard.WizardSubType WizardSubType;
        [NonSerialized]
        public object[] OptionalParameters;
        public string PreviousCurrentOpenJobCode;

        // Job
        public string DestinationJobCode;
        public string NewJobCode;
        public string NewJobDescription;
        public string CustomJobFolder;

        // Pay Items
        public string SourceJobCodePayItems;
        public bool CopyPayItemSubtotals;
        public BidWizard.MatchOption PayItemMatchOption = BidWizard.MatchOption.PayItemID;
        public bool ImportPayItemsFromFile;
        [NonSerialized]
        private ImportExportFormat mPayItemImportFormat;
        private string mPayItemImportAgency;
        public string PayItemImportPath = @"C:\";
        public System.Collections.ArrayList PayItemsToImport;

        // Cost Items
        public bool ReproduceCostItems = true;
        public string[] SourceJobCodesCostItems;
        public bool KeepCostItemPayRules = true;
        public bool KeepCostItemQuantity = true;
        public bool IsImportingNonUtilizedResources;
        public string SourceDefaultJobCodeCostItemSubs;
        public bool KeepCostItemDefaultProperties = true;
        public Hashtable CostItemsToImportByJobCode;
        public System.Collections.ArrayList CostItemsToSub;
        // Job Properties
        public bool IsJobPropertiesUsingLibrary = true;
        // Foundation Data (codes, measures, pay rules...)
        public bool IsFoundationDataUsingLibrary = true;
        // UnAssigned Cost Items
        public bool IsUnassignedCostItemsUsingLibrary = true;
        // Job Workbook
        public bool CopySourceJobWorkbook;
        // Proposal Items
        public bool CopyMarkup = true;

        public ImportExportFormat PayItemImportFormat
        {
            get { return mPayItemImportFormat; }
            set
            {
                mPayItemImportFormat = value;
                // The agency code is cached next to the format because the format is marked
                // NonSerialized. After deserialization the format is null, but PayItemImportAgency
                // still returns the last code.
                mPayItemImportAgency = value == null ? null : mPayItemImportFormat.Code;
            }
        }

        public string PayItemImportAgency
        {
            get { return mPayItemImportAgency; }
        }

        public string SourceJobCodeCostItems
        {
            // Only the first of several cost item source jobs is exposed here. Setting it replaces
            // the whole array with a single element, and setting null clears it.
            get { return ((SourceJobCodesCostItems != null && SourceJobCodesCostItems.Length > 0) ? SourceJobCodesCostItems[0] : null); }
            set { SourceJobCodesCostItems = ((value == null) ? null : new string[] { value }); }
        }

        public string[] SourceJobCodesResources
        {
            // Returns null unless non-utilized resources are being imported. The resources then
            // come from the cost item sources when cost items are reproduced, or else from the pay
            // item source job.
            get
            {
                string[] sourceJobCodes = null;
                if (this.IsImportingNonUtilizedResources)
                {
                    // Clone throws if cost items are reproduced but no cost item source jobs are
                    // set. The clone keeps callers from changing the stored array.
                    if (this.ReproduceCostItems)
                        sourceJobCodes = (string[])this.SourceJobCodesCostItems.Clone();
                    else
                        sourceJobCodes = new string[] { this.SourceJobCodePayItems };
                }
                return sourceJobCodes;
            }
        }

        /// <summary>
        /// Get the source job which Job Properties should be copied or transferred from
        /// </summary>
        public string SourceJobCodeJobProperties
        {
            // With the library option on, the library job is used. Otherwise the source is the
            // first cost item source job when cost items are reproduced, or else the pay item
            // source job.
            get { return this.IsJobPropertiesUsingLibrary ? "HDLibrary" : (this.ReproduceCostItems ? this.SourceJobCodeCostItems : this.SourceJobCodePayItems); }
        }

        /// <summary>
        /// Get the source job which Foundation Data (codes, measures, pay rules...) should be copied or transfered from
        /// </summary>
        public string SourceJobCodeFoundationData
        {
            get { return this.IsFoundationDataUsingLibrary ? "HDLibrary" : (this.ReproduceCostItems ? this.SourceJobCodeCostItems : this.SourceJobCodePayItems); }
        }

        /// <summary>
        /// Get the source job which UnAssigned Cost Items are on, if the destination job won't have unassigned cost items
        /// </summary>
        public string SourceJobCodeUnassignedCostItems
        {
            get { return this.IsUnassignedCostItemsUsingLibrary ? "HDLibrary" : (this.ReproduceCostItems ? this.SourceJobCodeCostItems : this.SourceJobCodePayItems); }
        }

        /// <summary>
        /// Get list of info for cost items to import from the current source job code to the destination job code.
        /// </summary>
        public ArrayList CostItemsToImport
        {
            get { return GetCostItemsToImport(SourceJobCodeCostItems); }
        }

        /// <summary>
        /// Get list of info for cost items to import from the source job code passed in to the destination job code.
        /// </summary>
        /// <param name="jobCode">The source job code for which to return cost items to import.</param>
        public ArrayList GetCostItemsToImport(string jobCode)
        {
            ArrayList costItemsToImport = null;
            // Returns null when no job code is given, when the map is unset, or when the job has
            // no entry.
            if ((jobCode != null) && (CostItemsToImportByJobCode != null))
                costItemsToImport = (ArrayList)CostItemsToImportByJobCode[jobCode];
            return costItemsToImport;
        }

        /// <summary>
        /// Add a mapping from the source cost item UID to the destination cost item UID if the source cost item is unassigned.
        /// </summary>
        public void AddToReproducedCostItemMap(CostItem srcCostItem, CostItem dstCostItem)
        {
            if ((srcCostItem != null) && (dstCostItem != null))
            {
                    // Only cost items from the job that supplies unassigned cost items are mapped.
                    // The map is created lazily, and a repeated source UID overwrites its earlier
                    // destination.
                    if (srcCostItem.JobAttachedTo.Code == this.SourceJobCodeUnassignedCostItems)
                    {
                        if (this.ReproducedCostItemUidMap == null)
                            this.ReproducedCostItemUidMap = new Dictionary<Guid, Guid>();

                        this.ReproducedCostItemUidMap[srcCostItem.UID] = dstCostItem.UID;
                    }
            }
        }
        public Dictionary<Guid, Guid> ReproducedCostItemUidMap;

        public bool AutoUpdateJobToConnectedAnalytics;

        /// <summary>
        /// Restores saved settings, then drops any job codes that no longer exist, with the library
        /// job always counted as available. PreviousCurrentOpenJobCode is never copied, so it is
        /// always null here. Pay item lists, cost item maps and several flags keep their defaults.
        /// </summary>
        public BidWizardOptions(BidWizardOptions savedOptions)
        {
            if(savedOptions != null)
            {
                this.DestinationJobCode = savedOptions.DestinationJobCode;
                this.IsJobPropertiesUsingLibrary = savedOptions.IsJobPropertiesUsingLibrary;
                this.IsFoundationDataUsingLibrary = savedOptions.IsFoundationDataUsingLibrary;
                this.IsImportingNonUtilizedResources = savedOptions.IsImportingNonUtilizedResources;
                this.IsUnassignedCostItemsUsingLibrary = savedOptions.IsUnassignedCostItemsUsingLibrary;
                this.CopyMarkup = savedOptions.CopyMarkup;
                this.SourceJobCodePayItems = savedOptions.SourceJobCodePayItems;
                this.CopyPayItemSubtotals = savedOptions.CopyPayItemSubtotals;
                this.PayItemMatchOption = savedOptions.PayItemMatchOption;
                this.ImportPayItemsFromFile = savedOptions.ImportPayItemsFromFile;
                // The setter also refreshes the cached agency code. A deserialized saved format is
                // null here, so the agency code becomes null too.
                this.PayItemImportFormat = savedOptions.PayItemImportFormat;
                this.PayItemImportPath = savedOptions.PayItemImportPath;
                this.ReproduceCostItems = savedOptions.ReproduceCostItems;
                this.SourceJobCodesCostItems = savedOptions.SourceJobCodesCostItems;
                this.KeepCostItemPayRules = savedOptions.KeepCostItemPayRules;
                this.KeepCostItemQuantity = savedOptions.KeepCostItemQuantity;
                this.SourceDefaultJobCodeCostItemSubs = savedOptions.SourceDefaultJobCodeCostItemSubs;
                this.CopySourceJobWorkbook = savedOptions.CopySourceJobWorkbook;

                // Check all available job codes
                ArrayList availableJobCodes = new ArrayList(JobFactory.GetFactory().GetAllJobCodes());
                availableJobCodes.Add("HDLibrary");

                // Destination job code
                if (!availableJobCodes.Contains(this.DestinationJobCode))
                    this.DestinationJobCode = null;

                // Previously opened job code
                if (!availableJobCodes.Contains(this.PreviousCurrentOpenJobCode))
                    this.PreviousCurrentOpenJobCode = null;

                // Source job codes for importing cost items
                if (this.SourceJobCodesCostItems != null)
                {
                    var costItemImportJobCodes = new ArrayList();
                    foreach (string jobCode in this.SourceJobCodesCostItems)
                    {
                        if (availableJobCodes.Contains(jobCode))
                            costItemImportJobCodes.Add(jobCode);
                    }

                    // An empty filtered list becomes null rather than an empty array, so
                    // SourceJobCodeCostItems reads as null.
                    this.SourceJobCodesCostItems = costItemImportJobCodes.Count == 0 ? null : (string[])costItemImportJobCodes.ToArray(typeof(string));
                }

                // Source job code for importing pay items
                if (!availableJobCodes.Contains(this.SourceJobCodePayItems))
                    this.SourceJobCodePayItems = null;

                // Source job code for defaulting cost item subs
                if (!availableJobCodes.Contains(this.SourceDefaultJobCodeCostItemSubs))
                    this.SourceDefaultJobCodeCostItemSubs = null;
            }
        }
    }
}
