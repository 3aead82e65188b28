using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using TalvoNix.UserInterface;

namespace TalvoNix.JobServices.GUI
{
	/// <summary>
	/// Lists rows of values for the user to review (one row per resource found), with the
	/// columns the caller adds.
	/// </summary>
	public class ResourceReviewForm : Form
	{
		private readonly ListView mListView;

		public ResourceReviewForm()
		{
			Text = UIContent.Attention;
			StartPosition = FormStartPosition.CenterParent;
			ShowInTaskbar = false;
			ClientSize = new Size(760, 360);

			mListView = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, GridLines = true };
			Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
			Controls.Add(mListView);
			Controls.Add(ok);
			AcceptButton = ok;
			CancelButton = ok;
		}

		public void AddColumn(string caption, int width)
		{
			mListView.Columns.Add(caption, width);
		}

		/// <summary>Adds a row: the values in column order.</summary>
		public void AddData(ArrayList values)
		{
			ListViewItem item = null;
			foreach (object value in values)
			{
				string text = value == null ? string.Empty : value.ToString();
				if (item == null)
					item = new ListViewItem(text);
				else
					item.SubItems.Add(text);
			}
			if (item != null)
				mListView.Items.Add(item);
		}
	}
}
