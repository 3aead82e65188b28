using System.Drawing;
using System.Windows.Forms;

namespace TalvoNix.UserInterface
{
	/// <summary>
	/// A text box that can be given its own back and fore colours (shown while not Color.Empty,
	/// else the ordinary ones come back) and a small image at its right edge. CustomImageRequest
	/// lets the owner supply the image when the box is refreshed.
	/// </summary>
	public class TextBoxEx : TextBox
	{
		public delegate Image CustomImageRequestHandler(TextBoxEx sender);

		public event CustomImageRequestHandler CustomImageRequest;

		private Color mCustomBackColor = Color.Empty;
		private Color mCustomForeColor = Color.Empty;
		private Color mNormalBackColor = Color.Empty;
		private Color mNormalForeColor = Color.Empty;
		private readonly PictureBox mImageBox = new PictureBox { Visible = false, SizeMode = PictureBoxSizeMode.CenterImage, Dock = DockStyle.Right, Width = 18 };

		public TextBoxEx()
		{
			Controls.Add(mImageBox);
		}

		public Color CustomBackColor
		{
			get { return mCustomBackColor; }
			set
			{
				if (mCustomBackColor.IsEmpty && !value.IsEmpty)
					mNormalBackColor = BackColor;
				mCustomBackColor = value;
				BackColor = value.IsEmpty ? (mNormalBackColor.IsEmpty ? SystemColors.Window : mNormalBackColor) : value;
			}
		}

		public Color CustomForeColor
		{
			get { return mCustomForeColor; }
			set
			{
				if (mCustomForeColor.IsEmpty && !value.IsEmpty)
					mNormalForeColor = ForeColor;
				mCustomForeColor = value;
				ForeColor = value.IsEmpty ? (mNormalForeColor.IsEmpty ? SystemColors.WindowText : mNormalForeColor) : value;
			}
		}

		public Image CustomImage
		{
			get { return mImageBox.Image; }
			set
			{
				mImageBox.Image = value;
				mImageBox.Visible = value != null;
			}
		}

		/// <summary>
		/// Asks CustomImageRequest for the image before redrawing.
		/// </summary>
		public override void Refresh()
		{
			if (CustomImageRequest != null)
				CustomImage = CustomImageRequest(this);
			base.Refresh();
		}
	}
}
