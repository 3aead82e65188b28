/*
 * Carries a request to close open dialogs, optionally limited to one job code and to library
 * forms, and lets a handler veto the close by setting CanBeClosed to false, which every
 * constructor initialises to true.
 */
using System;
using System.Windows.Forms;
using Microsoft.VisualBasic;

namespace TalvoNix.JobServices
{
    [Serializable]
    public class CloseAllDialogsEventArgs : EventArgs
    {
        private string mJobCode;
        private bool mCloseLibraryForms;
        private bool mCanBeClosed;

        /// <summary>
        /// Defaults to no particular job code (null) with library forms included.
        /// </summary>
        public CloseAllDialogsEventArgs() : this(null, true)
        {
        }

        public CloseAllDialogsEventArgs(string jobCode, bool closeLibraryForms)
        {
            mJobCode = jobCode;
            mCloseLibraryForms = closeLibraryForms;
            mCanBeClosed = true;
        }

        public string JobCode
        {
            get { return mJobCode; }
            set { mJobCode = value; }
        }

        public bool CanBeClosed
        {
            get { return mCanBeClosed; }
            set { mCanBeClosed = value; }
        }

        public bool CloseLibraryForms
        {
            get { return mCloseLibraryForms; }
            set { mCloseLibraryForms = value; }
        }
    }
}
