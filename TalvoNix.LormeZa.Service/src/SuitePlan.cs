/*
 * Models a plan as a tree in which a plan holds tasks and each task holds resources with hour and
 * quantity figures; only code in the same assembly can read or set these members.
 */
using System;
using System.Collections.Generic;

namespace TalvoNix.LormeZa.Service
{
    public class SuitePlan
    {
        internal int Id { get; set; }

        internal string Description { get; set; }

        internal DateTime Date { get; set; }

        internal string LEMNumber { get; set; }

        internal string PurchaseOrderNumber { get; set; }

        internal string CCNNumber { get; set; }

        internal string CORNumber { get; set; }

        /// <summary>
        /// Starts as an empty list, so tasks can be added straight after construction.
        /// </summary>
        internal List<SuitePlanTask> Tasks { get; set; } = new List<SuitePlanTask>();
    }

    internal class SuitePlanTask
    {
        internal string Code { get; set; }

        internal double Quantity { get; set; }

        internal List<SuitePlanResource> Resources { get; set; }

        /// <summary>
        /// Creates the resource list here so a new task never starts with a null list.
        /// </summary>
        internal SuitePlanTask()
        {
            Resources = new List<SuitePlanResource>();
        }
    }

    internal class SuitePlanResource
    {
        internal string Code { get; set; }

        internal string IdentificationNumber { get; set; }

        internal string Name { get; set; }

        internal bool IsEmployeeMachine { get; set; }

        internal double Hours1 { get; set; }

        internal double Hours2 { get; set; }

        internal double Hours3 { get; set; }

        internal double Quantity { get; set; }
    }
}
