/*
 * Serializable business object that adds no fields; its constructors pass straight to
 * BusinessObject, the second with saved column values.
 */
using System;
using TalvoNix.JobServices;
using TalvoNix.DataFoundationServices;
using TalvoNix.CostItemServices;

namespace TalvoNix.PayItemServices.Budget
{
  [Serializable]
  public class BudgetItem : BusinessObject
  {
    protected internal BudgetItem()
    { }
    
    protected internal BudgetItem(Job job, object[] columnValues, BudgetItemFactory factory)
      : base(job, columnValues, factory)
    { }
  }
}
