/*
 * Holds a process-wide switch for user interaction and combines it with the current thread's
 * context. Interaction is allowed only while the switch is on, and only off the business-object
 * thread or while serving a work request from the local client.
 */
using System.Data.SqlClient;
using System.Windows.Forms;

using DevExpress.XtraRichEdit;
using DevExpress.XtraGrid.Views.Grid;

using TalvoNix;
using TalvoNix.JobServices;
using TalvoNix.DataAccess;
using TalvoNix.UserInterface;
using TalvoNix.UtilityServices;
using TalvoNix.NetworkServices.Common;

namespace TalvoNix.JobServices
{
    public class UIHelper
    {
        /// <summary>
        /// Starts true; only the two methods below change it.
        /// </summary>
        public static bool IsUserInteractionEnabled { get; private set; } = true;

        public static bool IsUserInteractionAllowed
        {
            get
            {
                return (IsUserInteractionEnabled &&
                        (BusinessObjectFactory.IsBusinessObjectThread == false ||
                         BusinessObjectFactory.IsCurrentWorkRequestFromLocalClient));
            }
        }

        public static void DisableUserInteraction()
        {
            IsUserInteractionEnabled = false;
        }

        public static void EnableUserInteraction()
        {
            IsUserInteractionEnabled = true;
        }
    }
}
