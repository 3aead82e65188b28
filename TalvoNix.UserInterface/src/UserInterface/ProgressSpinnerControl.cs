/*
 * Draws a step marker from two flags. BeginAnimation and EndAnimation set the flags, start or stop
 * the timer and repaint. OnPaint reads the flags to pick the circle size, the colour and whether
 * to draw the arc, while the timer's tick only turns the arc.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace TalvoNix.UserInterface
{
	/// <summary>
	/// A numbered step of a progress list: a circle with its Text (the step number) that, while
	/// animated, grows to AnimatedSize and shows a turning arc; EndAnimation shrinks it back and
	/// marks it done.
	/// </summary>
	public class ProgressSpinnerControl : Control
	{
		public static readonly Size AnimatedSize = new Size(40, 40);
		public static readonly Size NonAnimatedSize = new Size(28, 28);
		public static readonly Color StartTextColor = Color.SteelBlue;
		private static readonly Color DoneColor = Color.SeaGreen;

		private readonly Timer mTimer = new Timer { Interval = 80 };
		private int mAngle;
		private bool mAnimating;
		private bool mDone;

		public ProgressSpinnerControl()
		{
			SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint | ControlStyles.SupportsTransparentBackColor, true);
			BackColor = Color.Transparent;
			// The shown code never resizes the control, so a 28 px circle is drawn 6 px in from
			// each edge of the 40 px area.
			Size = AnimatedSize;
			Font = new Font("Tahoma", 10f, FontStyle.Bold);
			mTimer.Tick += (sender, e) =>
			{
				// At 80 ms per tick, each 30-degree step makes a full turn in 12 ticks (960 ms);
				// the modulo keeps the angle within 0 to 330.
				mAngle = (mAngle + 30) % 360;
				Invalidate();
			};
		}

		public void BeginAnimation()
		{
			mAnimating = true;
			mDone = false;
			mTimer.Start();
			Invalidate();
		}

		public void EndAnimation()
		{
			mAnimating = false;
			mDone = true;
			mTimer.Stop();
			Invalidate();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
			Size size = mAnimating ? AnimatedSize : NonAnimatedSize;
			Rectangle circle = new Rectangle((Width - size.Width) / 2, (Height - size.Height) / 2, size.Width - 1, size.Height - 1);
			Color color = mDone ? DoneColor : StartTextColor;
			using (Pen pen = new Pen(color, 2))
				e.Graphics.DrawEllipse(pen, circle);
			if (mAnimating)
			{
				// The arc is inset 2 px so its wider pen stays inside the outline.
				using (Pen arc = new Pen(color, 4))
					e.Graphics.DrawArc(arc, Rectangle.Inflate(circle, -2, -2), mAngle, 90);
			}
			TextRenderer.DrawText(e.Graphics, Text, Font, circle, color, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				mTimer.Dispose();
			base.Dispose(disposing);
		}
	}
}
