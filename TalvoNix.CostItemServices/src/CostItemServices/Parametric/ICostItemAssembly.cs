/*
 * Declares a job-attached assembly that exposes its UID, inputs, calculations and
 * CostItemAssembly, and returns its sub-assembly relationships with an out flag marking a
 * definition.
 */
using System;
using System.Collections.Generic;

using TalvoNix.JobServices;

namespace TalvoNix.CostItemServices.Parametric
{
    public interface ICostItemAssembly
    {
        Job JobAttachedTo { get; }
        Guid UID { get; }
        IEnumerable<ICostItemAssemblyInput> GetInputs();
        IEnumerable<ICostItemAssemblyCalculation> GetCalculations();
        CostItemAssembly GetCostItemAssembly();
        List<CostItemSubAssemblyRelationship> GetSortedCostItemSubAssemblyRelationships(out bool isCostItemAssemblyDefinition);
    }
}
