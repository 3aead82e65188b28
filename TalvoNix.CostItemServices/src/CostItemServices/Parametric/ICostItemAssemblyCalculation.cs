/*
 * Describes one named calculation: description, formula, a settable result text and its
 * sub-assembly relationship UID.
 */
using System;

using TalvoNix.JobServices;

namespace TalvoNix.CostItemServices.Parametric
{
    public interface ICostItemAssemblyCalculation
    {
        String Name { get;  }
        String Description { get; }
        String Formula { get; }
        String ResultText { get; set; }
        Guid CostItemSubAssemblyRelationshipUID { get; }
    }
}
