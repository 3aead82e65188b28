/*
 * Runs one batch operation for a job across a set of business object factories. The constructor
 * uses the factories it is given, or every registered factory when none are given, and starts the
 * batch at once unless delay is true. BeginBatchOperation tells each factory whether its
 * constraints are disabled, and EndBatchOperation closes the factories in reverse order. Dispose
 * ends the batch and then drops both collections, so the helper suits a using block.
 */
using System;
using System.Collections.Generic;

namespace TalvoNix.JobServices
{
	public class BatchHelper : IDisposable
	{
        #region Constructors

        public BatchHelper(Job job, params BusinessObjectFactory[] factories) : this(job, false, factories)
		{
		}

        public BatchHelper(Job job, bool delay, params BusinessObjectFactory[] factories)
        {
            mJob = job;
            mDisabledConstraints = new HashSet<BusinessObjectFactory>();
            mFactories = new List<BusinessObjectFactory>();

            // A null or empty factories array means every factory that BusinessObjectManager
            // returns takes part.
            if (factories == null || factories.Length == 0)
            {
                //all
                foreach (BusinessObjectFactory factory in BusinessObjectManager.Instance.GetAllFactories())
                {
                    mFactories.Add(factory);
                }
            }
            else
            {
                foreach (BusinessObjectFactory factory in factories)
                {
                    mFactories.Add(factory);
                }
            }

            // With delay set, the caller can call DisableConstraints for chosen factories before
            // starting the batch.
            if (!delay)
            {
                BeginBatchOperation();
            }
        }

        #endregion

        #region Methods

        public void DisableConstraints(BusinessObjectFactory factory)
        {
            // Only read when BeginBatchOperation runs, so adding a factory after the batch has
            // started has no effect on it.
            mDisabledConstraints.Add(factory);
        }

        public void BeginBatchOperation()
        {
            if (!mIsBatch && mJob != null)
            {
                // If the job is neither loaded nor loading, nothing starts and IsBatching stays
                // false.
                if (mJob.IsLoaded || mJob.IsLoading)
                {
                    mIsBatch = true;

                    foreach (BusinessObjectFactory factory in mFactories)
                    {
                        factory.BeginBatchOperation(mJob, mDisabledConstraints.Contains(factory));
                    }
                }
            }
        }

        public void EndBatchOperation()
        {
            if (mIsBatch && mJob != null)
            {
                // If the job stopped being loaded or loading, the factories are not ended and
                // mIsBatch stays true.
                if (mJob.IsLoaded || mJob.IsLoading)
                {
                    // Reverse order unwinds the factories opposite to how BeginBatchOperation
                    // started them, so with factories A, B, C the end calls run C, B, A.
                    for (int i = mFactories.Count - 1; i >= 0 ; i--)
                    {
                        mFactories[i].EndBatchOperation(mJob);
                    }

                    mIsBatch = false;
                }
            }
        }

        #endregion

        #region Properties

        public bool IsBatching { get { return mIsBatch; }}

        #endregion

        #region IDisposable Impl

        #region IDisposable Members

        public void Dispose()
        {
            // The batch is ended first because the lists it walks are set to null just after.
            EndBatchOperation();

            mFactories = null;
            mDisabledConstraints = null;
        }

        #endregion

        #endregion
        #region Fields

        List<BusinessObjectFactory> mFactories;
		Job mJob;
        bool mIsBatch;
        HashSet<BusinessObjectFactory> mDisabledConstraints;
        #endregion
    }
}
