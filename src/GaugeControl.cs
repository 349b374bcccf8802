/*
 * Draws a round analog gauge as a WinForms control. Property setters store a value and call
 * Invalidate. CalcRectangles runs on construction, resize and font change, and derives concentric
 * ellipse rectangles from the client area. OnPaint draws layers on those rectangles in a fixed
 * order: shadow, face, border, ticks, labels, unit text, pointers and highlight. Scale positions
 * start at StartAngle and move NumberSpacing degrees per Interval, toward smaller angles when
 * ClockWise and larger ones otherwise, and PointInEllipse turns each angle into a point.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Pma5110Keyfob
{
	public class GaugeControl : Control
	{
		private const int defaultBorderWidth = 6;
		private const int barOuterMargin = 8;
		private const int barInnerMargin = 4;
		private const int defaultBarHeight = 5;
		private const int defaultBarsBetweenNumbers = 5;
		private const int defaultInnerShadowWidth = 2;
		private const int numberMargin = 23;

		private float maximum;
		private float minimum;
		/// <summary>
		/// Reading shown by the faded second pointer when ShowMaximumArrow is set; it is mapped
		/// onto the scale like value and has no range check.
		/// </summary>
		private float maximumValue;
		private float interval;
		/// <summary>
		/// Current reading. PaintArrow maps it linearly and never clamps it, so 120 on a 0 to 100
		/// scale points 60° past the last label with default spacing.
		/// </summary>
		private float value;
		private string unitLabel;

		/// <summary>
		/// Angle of the first label in degrees, counted counter-clockwise from the positive x axis
		/// as PointInEllipse does; 230 is the lower left.
		/// </summary>
		private int startAngle;
		private int numberSpacing;
		private int borderWidth;
		private int decimals;
		private int barsBetweenNumbers;
		private Color arrowColor;
		private Color maximumArrowColor;
		private Color scaleColor;
		private Color squareScaleColor;
		private Color numberScaleColor;
		private bool clockWise;
		private bool showReflex;
		private bool showMaximumArrow;

		private RectangleF shadowRect;
		private RectangleF backgroundRect;
		private RectangleF numberRect;
		private RectangleF bar1Rect;
		private RectangleF bar2Rect;
		private RectangleF bar3Rect;
		private RectangleF arrow1Rect;
		private RectangleF arrow2Rect;

		#region Constructors

		public GaugeControl()
		{
			maximum = 100;
			minimum = 0;
			maximumValue = 0;
			showMaximumArrow = true;
			unitLabel = "";
			value = 0;
			startAngle = 230;
			interval = 10;
			numberSpacing = 30;
			borderWidth = defaultBorderWidth;
			arrowColor = Color.Black;
			maximumArrowColor = Color.Red;
			scaleColor = Color.Black;
			squareScaleColor = Color.Black;
			numberScaleColor = Color.Black;
			clockWise = true;
			showReflex = true;
			decimals = 1;
			barsBetweenNumbers = defaultBarsBetweenNumbers;

			// Double buffering with all painting in OnPaint keeps the layered drawing from
			// flickering, and ResizeRedraw repaints the whole face after a resize, not only the
			// uncovered strip.
			SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
			SetStyle(ControlStyles.AllPaintingInWmPaint, true);
			SetStyle(ControlStyles.UserPaint, true);
			SetStyle(ControlStyles.ResizeRedraw, true);
			SetStyle(ControlStyles.ContainerControl, false);
			SetStyle(ControlStyles.SupportsTransparentBackColor, true);

			CalcRectangles();
		}

		#endregion

		#region Properties

		public float Maximum
		{
			get { return maximum; }
			set
			{
				// Checked against the current minimum, so when raising both ends set Maximum first
				// and when lowering set Minimum first: moving 0..100 to 200..300 fails if Minimum
				// goes first.
				if (value <= minimum) throw new ArgumentException("Maximum cannot be less than minimum", "value");
				maximum = value;
				Invalidate();
			}
		}

		public float Minimum
		{
			get { return minimum; }
			set
			{
				if (value > maximum) throw new ArgumentException("Maximum cannot be less than minimum", "value");
				minimum = value;
				Invalidate();
			}
		}

		public float Interval
		{
			get { return interval; }
			set
			{
				// Interval divides the pointer angle in PaintArrow and is the step of both scale
				// loops, so zero or less is refused.
				if (value <= 0) throw new ArgumentException("Interval cannot be less than zero", "value");
				interval = value;
				Invalidate();
			}
		}

		public bool ShowMaximumArrow
		{
			get { return showMaximumArrow; }
			set
			{
				showMaximumArrow = value;
				Invalidate();
			}
		}

		public string UnitLabel
		{
			get { return unitLabel; }
			set
			{
				if (value == null) throw new ArgumentNullException("value");
				unitLabel = value;
				Invalidate();
			}
		}

		public int StartAngle
		{
			get { return startAngle; }
			set
			{
				if (value < 0 || value >= 360) throw new ArgumentException("Startangle must be between zero and 360°.", "value");
				startAngle = value;
				Invalidate();
			}
		}

		public float MaximumValue
		{
			get { return maximumValue; }
			set
			{
				maximumValue = value;
				Invalidate();
			}
		}

		public float Value
		{
			get { return this.value; }
			set
			{
				this.value = value;
				Invalidate();
			}
		}

		public int Decimals
		{
			get { return decimals; }
			set
			{
				// Passed straight to Math.Round in PaintNumbers, which accepts 0 to 15 digits; any
				// other value throws during painting.
				decimals = value;
				Invalidate();
			}
		}

		public int NumberSpacing
		{
			get { return numberSpacing; }
			set
			{
				// Degrees between two labels; the whole scale spans spacing times the number of
				// intervals, 30 × 10 = 300° with the defaults.
				if (value <= 0) throw new ArgumentException("Numberspacing must not be less than zero.", "value");
				numberSpacing = value;
				Invalidate();
			}
		}

		public int BorderWidth
		{
			get { return borderWidth; }
			set
			{
				if (value < 0) throw new ArgumentException("BorderWidth must not be less than zero.", "value");
				borderWidth = value;
				Invalidate();
			}
		}

		public Color ArrowColor
		{
			get { return arrowColor; }
			set
			{
				arrowColor = value;
				Invalidate();
			}
		}

		public Color MaximumArrowColor
		{
			get { return maximumArrowColor; }
			set
			{
				maximumArrowColor = value;
				Invalidate();
			}
		}

		public Color ScaleColor
		{
			get { return scaleColor; }
			set
			{
				scaleColor = value;
				Invalidate();
			}
		}

		public Color SquareScaleColor
		{
			get { return squareScaleColor; }
			set
			{
				squareScaleColor = value;
				Invalidate();
			}
		}

		public Color NumberScaleColor
		{
			get { return numberScaleColor; }
			set
			{
				numberScaleColor = value;
				Invalidate();
			}
		}

		public bool ClockWise
		{
			get { return clockWise; }
			set
			{
				clockWise = value;
				Invalidate();
			}
		}

		public bool ShowReflex
		{
			get { return showReflex; }
			set
			{
				showReflex = value;
				Invalidate();
			}
		}

		public int BarsBetweenNumbers
		{
			get { return barsBetweenNumbers; }
			set
			{
				// Zero skips the minor ticks in PaintBars instead of dividing by it.
				if (value < 0) throw new ArgumentException("BarsBetweenNumbers must not be less than zero.", "value");
				barsBetweenNumbers = value;
				Invalidate();
			}
		}

		#endregion

		#region Overrides

		protected override System.Drawing.Size DefaultSize
		{
			get { return new System.Drawing.Size(242, 242); }
		}

		public override Size GetPreferredSize(Size proposedSize)
		{
			if (proposedSize.IsEmpty) return DefaultSize;
			// The current size is used rather than proposedSize, squared to its smaller side with
			// 242 as the floor: 300×260 gives 260×260, 200×300 gives 242×242.
			int size = Math.Min(Size.Width, Size.Height);
			if (size < 242) return DefaultSize;
			return new Size(size, size);
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			// The rectangles follow the client area; ResizeRedraw then schedules the repaint.
			CalcRectangles();
		}

		protected override void OnTextChanged(EventArgs e)
		{
			base.OnTextChanged(e);
			Invalidate();
		}

		protected override void OnFontChanged(EventArgs e)
		{
			base.OnFontChanged(e);
			// The number and tick rectangles are inset by the font size.
			CalcRectangles();
			Invalidate();
		}

		protected override void OnForeColorChanged(EventArgs e)
		{
			base.OnForeColorChanged(e);
			Invalidate();
		}

		protected override void OnBackColorChanged(EventArgs e)
		{
			base.OnBackColorChanged(e);
			Invalidate();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			// Layers go back to front, each covering the ones before it, so the highlight from
			// PaintReflex lies over the pointers.
			e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
			PaintShadow(e.Graphics);
			PaintBackground(e.Graphics);
			PaintBorder(e.Graphics);
			PaintInnerShadow(e.Graphics);
			PaintBars(e.Graphics);
			PaintNumbers(e.Graphics);
			PaintText(e.Graphics);
			PaintArrows(e.Graphics);
			PaintReflex(e.Graphics);
		}

		private void PaintShadow(Graphics g)
		{
			if (shadowRect.IsEmpty) return;
			using (Pen pen = new Pen(Color.FromArgb(60, Color.Black), 2f))
			{
				g.DrawEllipse(pen, shadowRect);
			}
		}

		private void PaintBackground(Graphics g)
		{
			if (backgroundRect.IsEmpty) return;
			using (
				Brush brush = new LinearGradientBrush(backgroundRect, Color.FromArgb(240, 240, 240), BackColor, 90))
			{
				g.FillEllipse(brush, backgroundRect);
			}
		}

		private void PaintBorder(Graphics g)
		{
			RectangleF rect = backgroundRect;

			// Moving in by half the pen width keeps the stroke inside backgroundRect; integer
			// division drops the odd half, so width 5 moves in 2.
			rect.Inflate(-borderWidth / 2, -borderWidth / 2);
			if (rect.IsEmpty) return;

			using (
				Brush brush = new LinearGradientBrush(backgroundRect, Color.White, Color.FromArgb(200, Color.White), 90))
			{
				using (Pen pen = new Pen(brush, BorderWidth))
				{
					// Start 0 with sweep -180 goes counter-clockwise on screen through the top, so
					// only the upper half of the ring is stroked.
					g.DrawArc(pen, rect, 0, -180);
				}
			}
		}

		private void PaintInnerShadow(Graphics g)
		{
			RectangleF rect = backgroundRect;

			rect.Inflate(-(borderWidth + 1), -(borderWidth + 1));
			if (rect.IsEmpty) return;

			using (
				Brush brush = new LinearGradientBrush(backgroundRect, Color.FromArgb(60, Color.Black), Color.FromArgb(30, Color.White), 90))
			{
				using (Pen pen = new Pen(brush, defaultInnerShadowWidth))
				{
					g.DrawEllipse(pen, rect);
				}
			}
		}

		private void PaintNumbers(Graphics g)
		{
			double currentAngle = startAngle;
			StringFormat format = new StringFormat(StringFormat.GenericTypographic);

			format.Alignment = StringAlignment.Center;
			format.FormatFlags |= StringFormatFlags.FitBlackBox | StringFormatFlags.NoWrap | StringFormatFlags.NoClip;
			format.Trimming = StringTrimming.None;

			using (Brush numberBrush = new SolidBrush(numberScaleColor))
			{
				// A thousandth of the interval absorbs the rounding that adds up over the steps, so
				// 0 to 1 in steps of 0.1 still ends with 1.
				for (double i = minimum; i <= maximum + Interval / 1000; i = i + Interval)
				{
					string number = Math.Round(i, Decimals).ToString();
					SizeF strSize = g.MeasureString(number, Font, (int) numberRect.Width, format);
					PointF point = PointInEllipse(numberRect, currentAngle);

					// DrawString is called without the format, so point is the text box's top
					// left; these offsets pull the box inside the ellipse. At 0° the label shifts
					// its full width left, at 180° not at all; at 90° it hangs below the point, at
					// 270° it sits fully above.
					point.X = (float) (point.X - (strSize.Width/2.0f*(1 + Math.Cos(ToRadians(currentAngle)))));
					point.Y = (float) (point.Y - (strSize.Height/2.0f*(1 - Math.Sin(ToRadians(currentAngle)))));

					currentAngle = currentAngle + (clockWise ? -numberSpacing : numberSpacing);

					g.DrawString(number, Font, numberBrush, point);
				}
			}
			format.Dispose();
		}

		private void PaintBars(Graphics g)
		{
			double theta = StartAngle;
			PointF p1, p2;

			using (Pen squarePen = new Pen(squareScaleColor, 3))
			{
				// Major ticks run from bar3Rect out to bar2Rect, one for each label in PaintNumbers.
				// The loop leaves theta one step past the last tick.
				for (double i = minimum; i <= maximum + Interval / 1000; i = i + Interval)
				{
					p1 = PointInEllipse(bar3Rect, theta);
					p2 = PointInEllipse(bar2Rect, theta);
					g.DrawLine(squarePen, p1, p2);
					theta = theta + (clockWise ? -numberSpacing : numberSpacing);
				}
			}
			if (barsBetweenNumbers > 0)
			{
				using (Pen dashPen = new Pen(scaleColor, 0.5f))
				{
					if (clockWise)
					{
						// Undoing the last step gives the last major tick angle. Minor ticks walk
						// from there back to StartAngle, every numberSpacing / barsBetweenNumbers
						// degrees in integer division: 30 / 5 = 6°, while 30 / 4 gives 7°. The step
						// is at least 1°, so more bars than degrees cannot stall the loop.
						double theta2 = theta + numberSpacing;
						while (theta2 <= StartAngle)
						{
							p1 = PointInEllipse(bar2Rect, theta2);
							p2 = PointInEllipse(bar1Rect, theta2);
							g.DrawLine(dashPen, p1, p2);
							theta2 = theta2 + Math.Max(1, numberSpacing/barsBetweenNumbers);
						}
					}
					else
					{
						double theta2 = StartAngle;
						// theta - numberSpacing is the last major tick here: with StartAngle 230
						// and eleven labels, theta ends at 560 and minor ticks run from 230 up to
						// 530.
						while (theta2 <= theta - numberSpacing)
						{
							p1 = PointInEllipse(bar2Rect, theta2);
							p2 = PointInEllipse(bar1Rect, theta2);
							g.DrawLine(dashPen, p1, p2);
							theta2 = theta2 + Math.Max(1, numberSpacing/barsBetweenNumbers);
						}
					}
				}
			}
		}

		private void PaintArrows(Graphics g)
		{
			// The maximum pointer goes first at alpha 100, so the value pointer covers it where
			// both overlap.
			if (showMaximumArrow) PaintArrow(g, maximumValue, Color.FromArgb(100, maximumArrowColor));
			PaintArrow(g, value, arrowColor);
		}

		private void PaintText(Graphics g)
		{
			PointF point;
			PointF center = new PointF(numberRect.Width/2 + numberRect.X, numberRect.Height/2 + numberRect.Y);
			StringFormat format = new StringFormat(StringFormat.GenericTypographic);

			format.Alignment = StringAlignment.Center;
			format.FormatFlags |= StringFormatFlags.FitBlackBox | StringFormatFlags.NoWrap | StringFormatFlags.NoClip;
			format.Trimming = StringTrimming.None;

			using (Font unitFont = new Font(Font.FontFamily, Font.Size + 4, FontStyle.Bold))
			{
				using (Brush fontBrush = new SolidBrush(ForeColor))
				{
					if (!String.IsNullOrEmpty(unitLabel))
					{
						// Centered horizontally on the gauge and an eighth of numberRect's height
						// below its center.
						point = new PointF(center.X, center.Y + numberRect.Height/8);
						g.DrawString(unitLabel, unitFont, fontBrush, point, format);
					}

					if (!String.IsNullOrEmpty(Text))
					{
						// One unit-font line lower, so Text sits under the unit label even when
						// that label is empty.
						point = new PointF(center.X, center.Y + numberRect.Height/8 + unitFont.Height);
						g.DrawString(Text, Font, fontBrush, point, format);
					}
				}
			}
			format.Dispose();
		}

		private void PaintReflex(Graphics g)
		{
			if (!showReflex || backgroundRect.IsEmpty) return;

			RectangleF rect = backgroundRect;

			rect.Inflate(-borderWidth, -borderWidth);
			if (rect.IsEmpty) return;

			using (GraphicsPath path = new GraphicsPath())
			{
				using (
					Brush brush = new LinearGradientBrush(backgroundRect, Color.Transparent, Color.FromArgb(100, Color.White), 90)
					)
				{
					// The path takes the upper half of the inner face, then returns along the
					// lower half of a flat ellipse whose top is at the face center and whose
					// height is a sixteenth of the face, closing into a highlight with a slightly
					// bowed lower edge.
					path.AddArc(rect, 0, -180);
					rect.Height /= 2;
					rect.Offset(0, rect.Height);
					rect.Height /= 8;
					path.AddArc(rect, 180, -180);
					g.FillPath(brush, path);
				}
			}
		}

		#endregion

		private void PaintArrow(Graphics g, double v, Color c)
		{
			// v in real values 
			v = v - minimum;
			PointF p1, p2, p3;
			// Angle from the first label: 50 on a 0 to 100 scale with Interval 10 and spacing 30
			// is 150°, so a clockwise pointer from 230 points at 80°, near the top.
			double theta = (v/Interval)*numberSpacing;

			if (clockWise)
			{
				p1 = PointInEllipse(arrow1Rect, StartAngle - theta);
				// The base points sit on the smaller arrow2Rect opposite the tip, 10° apart;
				// FillPath closes p3 back to p1, giving a long thin triangle.
				p2 = PointInEllipse(arrow2Rect, StartAngle - theta - 180);
				p3 = PointInEllipse(arrow2Rect, StartAngle - theta - 170);
			}
			else
			{
				p1 = PointInEllipse(arrow1Rect, StartAngle + theta);
				p2 = PointInEllipse(arrow2Rect, StartAngle + theta - 180);
				p3 = PointInEllipse(arrow2Rect, StartAngle + theta - 170);
			}

			using (GraphicsPath path = new GraphicsPath())
			{
				path.AddLine(p1, p2);
				path.AddLine(p2, p3);

				using (Brush brush = new SolidBrush(c))
				{
					g.FillPath(brush, path);
				}
			}
		}

		private void CalcRectangles()
		{
			shadowRect = ClientRectangle;
			shadowRect.Inflate(-1, -1);
			// With the default 242×242 client area shadowRect becomes (1, 1, 239, 239);
			// backgroundRect then grows by half a pixel and moves up-left by one, to (-0.5, -0.5,
			// 240, 240).
			shadowRect.Width -= 1;
			shadowRect.Height -= 1;

			backgroundRect = shadowRect;
			backgroundRect.Inflate(0.5f, 0.5f);
			backgroundRect.Offset(-1, -1);
			numberRect = backgroundRect;
			numberRect.Inflate(-(numberMargin + Font.Size), -(numberMargin + Font.Size));

			bar1Rect = backgroundRect;
			// bar1Rect sits 14 inside the face, bar2Rect 9 and bar3Rect 4 outside numberRect;
			// minor ticks span bar2 to bar1 and major ticks bar3 to bar2.
			bar1Rect.Inflate(-14, -14);
			bar2Rect = numberRect;
			bar2Rect.Inflate(9, 9);
			bar3Rect = numberRect;
			bar3Rect.Inflate(4, 4);

			arrow1Rect = numberRect;
			// The pointer tip rides 14 outside numberRect, its base on an ellipse inset a sixth of
			// numberRect's width on each side.
			arrow1Rect.Inflate(14, 14);
			arrow2Rect = numberRect;
			arrow2Rect.Inflate(-(numberRect.Width/6), -(numberRect.Width/6));
		}

		private static PointF PointInEllipse(RectangleF rect, double angle)
		{
			// Mathematical angles on screen: y is negated because screen y grows downward, so 90°
			// lands on the top center and 0° on the right middle.
			float x = (float) (rect.Width/2*Math.Cos(ToRadians(angle))) + rect.Width/2 + rect.X;
			float y = -(float) (rect.Height/2*Math.Sin(ToRadians(angle))) + rect.Height/2 + rect.Y;

			return new PointF(x, y);
		}

		private static double ToRadians(double degrees)
		{
			return (Math.PI/180)*degrees;
		}

		private static double ToDegrees(double radians)
		{
			return radians*180/Math.PI;
		}
	}
}
