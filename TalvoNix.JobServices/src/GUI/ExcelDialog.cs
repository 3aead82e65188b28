/*
 * A base form that, when created, attaches itself to the dialog manager's active MDI parent.
 */
using TalvoNix.UserInterface;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.JobServices.GUI
{
    public class ExcelDialog : HDBaseForm
    {
        #region Constructors

        public ExcelDialog()
        {
            MdiParent = DialogManager.Instance.ActiveMdiParent;
        }

        #endregion
    }
}
