/*
 * Event data carrying one form, which is set only in the constructor.
 */
using System.Windows.Forms;

namespace TalvoNix.JobServices
{
    public class FormShowingEventArgs
    {
        public Form Form { get; private set; }

        public FormShowingEventArgs(Form form)
        {
            Form = form;
        }
    }
}
