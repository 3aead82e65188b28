using System;
using System.Drawing;
using System.Windows.Forms;

namespace TalvoNix.UserInterface
{
	/// <summary>
	/// Draws the cross-section of a trench and works out its volumes. The trench is TrenchWidth
	/// wide at the bottom and TrenchDepth deep (feet); its walls stand vertical up to
	/// HingeElevation (feet above the bottom) and above that lean out by TrenchSlope degrees from
	/// the vertical. The pipe (PipeDiameter inches) lies with its bottom PipeElevation inches
	/// above the trench bottom. Up to four bedding lifts are filled from the bottom, each up to
	/// its BeddingNElevation (inches above the bottom). TrenchVolume and LiftNVolume are cubic
	/// feet over TrenchLength (feet); a lift's volume leaves out the part of the pipe inside it.
	/// </summary>
	public class TrenchRendererControl : Control
	{
		private const float InchesPerFoot = 12f;

		private float mTrenchWidth;
		private float mTrenchDepth;
		private float mTrenchLength;
		private float mTrenchSlope;
		private float mHingeElevation;
		private float mPipeDiameter;
		private float mPipeElevation;
		private readonly float[] mBeddingElevations = new float[4];

		public TrenchRendererControl()
		{
			SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.UserPaint, true);
			BackColor = Color.White;
		}

		public float TrenchWidth { get { return mTrenchWidth; } set { mTrenchWidth = value; Invalidate(); } }
		public float TrenchDepth { get { return mTrenchDepth; } set { mTrenchDepth = value; Invalidate(); } }
		public float TrenchLength { get { return mTrenchLength; } set { mTrenchLength = value; Invalidate(); } }
		public float TrenchSlope { get { return mTrenchSlope; } set { mTrenchSlope = value; Invalidate(); } }
		public float HingeElevation { get { return mHingeElevation; } set { mHingeElevation = value; Invalidate(); } }
		public float PipeDiameter { get { return mPipeDiameter; } set { mPipeDiameter = value; Invalidate(); } }
		public float PipeElevation { get { return mPipeElevation; } set { mPipeElevation = value; Invalidate(); } }
		public float Bedding1Elevation { get { return mBeddingElevations[0]; } set { mBeddingElevations[0] = value; Invalidate(); } }
		public float Bedding2Elevation { get { return mBeddingElevations[1]; } set { mBeddingElevations[1] = value; Invalidate(); } }
		public float Bedding3Elevation { get { return mBeddingElevations[2]; } set { mBeddingElevations[2] = value; Invalidate(); } }
		public float Bedding4Elevation { get { return mBeddingElevations[3]; } set { mBeddingElevations[3] = value; Invalidate(); } }

		/// <summary>The volume dug out, in cubic feet.</summary>
		public float TrenchVolume
		{
			get { return AreaBetween(0f, mTrenchDepth) * mTrenchLength; }
		}

		public float Lift1Volume { get { return LiftVolume(0); } }
		public float Lift2Volume { get { return LiftVolume(1); } }
		public float Lift3Volume { get { return LiftVolume(2); } }
		public float Lift4Volume { get { return LiftVolume(3); } }

		private float SlopeRun
		{
			get { return (float)Math.Tan(Math.Max(0f, mTrenchSlope) * Math.PI / 180.0); }
		}

		private float HingeHeight
		{
			get { return Math.Max(0f, Math.Min(mHingeElevation, mTrenchDepth)); }
		}

		/// <summary>The width of the trench at a height (feet) above its bottom.</summary>
		private float WidthAt(float height)
		{
			return mTrenchWidth + 2f * Math.Max(0f, height - HingeHeight) * SlopeRun;
		}

		/// <summary>The cross-section area (square feet) of the trench between two heights.</summary>
		private float AreaBetween(float bottom, float top)
		{
			bottom = Math.Max(0f, bottom);
			top = Math.Min(mTrenchDepth, top);
			if (top <= bottom)
				return 0f;
			// The width grows linearly above the hinge, so the mean of the end widths is exact
			// on each side of it.
			float hinge = HingeHeight;
			float area = 0f;
			if (bottom < hinge)
				area += (Math.Min(top, hinge) - bottom) * mTrenchWidth;
			if (top > hinge)
			{
				float from = Math.Max(bottom, hinge);
				area += (top - from) * (WidthAt(from) + WidthAt(top)) / 2f;
			}
			return area;
		}

		/// <summary>The area (square feet) of the pipe's circle between two heights.</summary>
		private float PipeAreaBetween(float bottom, float top)
		{
			float radius = mPipeDiameter / InchesPerFoot / 2f;
			if (radius <= 0f)
				return 0f;
			float center = mPipeElevation / InchesPerFoot + radius;
			return CircleAreaBelow(top - center, radius) - CircleAreaBelow(bottom - center, radius);
		}

		/// <summary>The area of a circle of the radius below the height (measured from its center).</summary>
		private static float CircleAreaBelow(float height, float radius)
		{
			if (height <= -radius)
				return 0f;
			if (height >= radius)
				return (float)(Math.PI * radius * radius);
			double d = -height;
			double segment = radius * radius * Math.Acos(d / radius) - d * Math.Sqrt(radius * radius - d * d);
			return (float)segment;
		}

		/// <summary>
		/// The volume (cubic feet) of a bedding lift: from the top of the lift below (or the
		/// trench bottom) up to its own elevation, without the pipe.
		/// </summary>
		private float LiftVolume(int index)
		{
			float bottom = 0f;
			for (int i = 0; i < index; i++)
				bottom = Math.Max(bottom, mBeddingElevations[i] / InchesPerFoot);
			float top = mBeddingElevations[index] / InchesPerFoot;
			if (top <= bottom)
				return 0f;
			float area = AreaBetween(bottom, top) - PipeAreaBetween(bottom, Math.Min(top, mTrenchDepth));
			return Math.Max(0f, area) * mTrenchLength;
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			float topWidth = WidthAt(mTrenchDepth);
			if (mTrenchDepth <= 0f || topWidth <= 0f)
				return;
			Graphics g = e.Graphics;
			float scale = Math.Min((Width - 20) / topWidth, (Height - 20) / mTrenchDepth);
			float centerX = Width / 2f;
			float bottomY = 10f + mTrenchDepth * scale;
			Func<float, float> toY = height => bottomY - height * scale;
			Func<float, float, PointF[]> band = (from, to) => new[]
			{
				new PointF(centerX - WidthAt(from) * scale / 2f, toY(from)),
				new PointF(centerX - WidthAt(Math.Min(to, HingeHeight)) * scale / 2f, toY(Math.Min(to, HingeHeight))),
				new PointF(centerX - WidthAt(to) * scale / 2f, toY(to)),
				new PointF(centerX + WidthAt(to) * scale / 2f, toY(to)),
				new PointF(centerX + WidthAt(Math.Min(to, HingeHeight)) * scale / 2f, toY(Math.Min(to, HingeHeight))),
				new PointF(centerX + WidthAt(from) * scale / 2f, toY(from)),
			};
			float liftBottom = 0f;
			Color[] beddingColors = { Color.Khaki, Color.Tan, Color.BurlyWood, Color.Wheat };
			for (int i = 0; i < 4; i++)
			{
				float liftTop = Math.Min(mTrenchDepth, mBeddingElevations[i] / InchesPerFoot);
				if (liftTop > liftBottom)
				{
					using (Brush brush = new SolidBrush(beddingColors[i]))
						g.FillPolygon(brush, band(liftBottom, liftTop));
					liftBottom = liftTop;
				}
			}
			g.DrawPolygon(Pens.SaddleBrown, band(0f, mTrenchDepth));
			float diameter = mPipeDiameter / InchesPerFoot * scale;
			if (diameter > 0f)
			{
				float pipeBottom = toY(mPipeElevation / InchesPerFoot);
				g.FillEllipse(Brushes.LightGray, centerX - diameter / 2f, pipeBottom - diameter, diameter, diameter);
				g.DrawEllipse(Pens.DimGray, centerX - diameter / 2f, pipeBottom - diameter, diameter, diameter);
			}
		}
	}
}
