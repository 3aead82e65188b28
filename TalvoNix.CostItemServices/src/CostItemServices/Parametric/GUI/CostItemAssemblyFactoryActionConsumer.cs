/*
 * Hides the "EditNew" action while the parent form is a SelectionRegister in selection mode. Every
 * other action and case uses the base factory consumer's rule.
 */
using TalvoNix.JobServices.GUI;
using TalvoNix.SecurityServices;

namespace TalvoNix.CostItemServices.Parametric.GUI
{
  public class CostItemAssemblyFactoryActionConsumer : BusinessObjectFactoryActionConsumer
  {
    public CostItemAssemblyFactoryActionConsumer(CostItemAssemblyFactory factory)
      : base(factory)
    {
    }

    public override bool IsActionVisible(Action action, ActionEventArgs e)
    {
      if (e.Action.Identifier == "EditNew")
      {
        // A parent form that is not a SelectionRegister yields null, which becomes false, so the
        // base rule applies.
        if (((e.ParentForm as TalvoNix.UserInterface.SelectionRegister)?.IsSelectionModeActive) ?? false)
        {
          return false;
        }
      }

      return base.IsActionVisible(action, e);
    }

  }
}
