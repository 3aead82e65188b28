/*
 * A business object carrying only a description, edited through PayrollCodeRecordDialog and built
 * by PayrollCodeFactory.
 */
using System;

using TalvoNix.JobServices.GUI;

namespace TalvoNix.JobServices
{
  [Serializable()]
  public class PayrollCode : BareDescription
  {
    protected internal PayrollCode()
    {
    }

    public override Type GetRecordDialogType()
    {
      return typeof(PayrollCodeRecordDialog);
    }

    protected internal PayrollCode(Job job, string description, PayrollCodeFactory factory)
      : base(job, description, factory)
    {
    }

    protected internal PayrollCode(Job job, object[] columnValues, PayrollCodeFactory factory)
      : base(job, columnValues, factory)
    {
    }

    /// <summary>
    /// Finds the payroll code in the given job that has the same description; the parent is
    /// ignored.
    /// </summary>
    public override BusinessObject GetLikeInstance(Job job, BusinessObject parent)
    {
      return ((PayrollCodeFactory)mFactory).GetPayrollCode(job, Description);
    }
  }
}
