using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Utils.Svg;

namespace TalvoNix.UserInterface
{
	/// <summary>
	/// A page of the File (backstage) view that holds command buttons; the action manager
	/// enables and shows them with their actions.
	/// </summary>
	public interface IBackstageViewContentContainer
	{
		IEnumerable<Control> GetButtons();
	}

	/// <summary>
	/// A File view page: a title over a column of command buttons, one per sub-command of the
	/// page's File menu entry.
	/// </summary>
	public class BackstageViewContentPanel : UserControl, IBackstageViewContentContainer
	{
		private readonly Label mTitleLabel;
		private readonly FlowLayoutPanel mButtonPanel;

		public BackstageViewContentPanel()
		{
			mButtonPanel = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoScroll = true };
			mTitleLabel = new Label { Dock = DockStyle.Top, Height = 40, Font = new Font(Font.FontFamily, 16f) };
			Controls.Add(mButtonPanel);
			Controls.Add(mTitleLabel);
		}

		public string Title
		{
			get { return mTitleLabel.Text; }
			set { mTitleLabel.Text = value; }
		}

		/// <summary>Adds a command button (named name) at the end of the page.</summary>
		public Control AddNewItem(string name, string caption, SvgImage image)
		{
			Button button = CreateButton(name, caption, image);
			mButtonPanel.Controls.Add(button);
			return button;
		}

		public IEnumerable<Control> GetButtons()
		{
			return mButtonPanel.Controls.Cast<Control>().ToList();
		}

		internal static Button CreateButton(string name, string caption, SvgImage image)
		{
			return new Button
			{
				Name = name,
				Text = caption,
				Image = image == null ? null : image.Image,
				ImageAlign = ContentAlignment.MiddleLeft,
				TextAlign = ContentAlignment.MiddleLeft,
				TextImageRelation = TextImageRelation.ImageBeforeText,
				FlatStyle = FlatStyle.Flat,
				AutoSize = true,
				MinimumSize = new Size(300, 40)
			};
		}
	}
}
