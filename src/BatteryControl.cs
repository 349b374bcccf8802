/*
 * Draws a battery-shaped gauge whose lower part is filled in proportion to a level from 0 to 1.
 * The setters store the level or color and invalidate the control. OnPaint builds the outline as
 * one closed path, clips to it, paints a gray gradient above the level and a colored one below it,
 * and strokes the outline in ForeColor.
 */
#region Using directives

using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;

#endregion

namespace Pma5110Keyfob
{
	/// <summary>
	/// BatteryControl represents a simple battery "fuel gauge"
	/// </summary>
	public class BatteryControl : Control
	{
		#region Private State

		private float fillLevel;
		private Color fillColor = Color.Lime;

		#endregion

		/// <summary>
		/// BatteryControl constructor.
		/// </summary>
		public BatteryControl()
		{
			// Double-buffered user painting, with ResizeRedraw so the outline, which is computed
			// from Width and Height, is rebuilt after each resize.
			SetStyle(ControlStyles.AllPaintingInWmPaint, true);
			SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
			SetStyle(ControlStyles.ResizeRedraw, true);
			SetStyle(ControlStyles.UserPaint, true);
		}

		/// <summary>
		/// Gets or sets the current fill level level.
		/// </summary>
		public float FillLevel
		{
			get { return fillLevel; }
			set
			{
				// Values outside 0 to 1 are rejected before being stored; an accepted value
				// invalidates even when unchanged.
				if (value < 0.0f || value > 1.0F)
					throw new ArgumentOutOfRangeException("value", value, "FillLevel must be between 0 and 1.");

				fillLevel = value;
				Invalidate();
			}
		}

		/// <summary>
		/// Gets ot sets the fill color of the battery.
		/// </summary>
		public Color FillColor
		{
			get { return fillColor; }
			set
			{
				if (value != fillColor)
				{
					fillColor = value;
					Invalidate();
				}
			}
		}

		/// <summary>
		/// OnPaint() is called when the control needs to be painted.
		/// </summary>
		/// <param name="e">The paint event properties</param>
		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g = e.Graphics;

			g.SmoothingMode = SmoothingMode.HighQuality;

			using (GraphicsPath path = new GraphicsPath())
			{

                // Upper area of battery

                RectangleF rectangle = new RectangleF();
				// The terminal cap is 4% of the height rounded up, 4 pixels for a 100-pixel
				// control, spanning the middle third of the width.
				float batteryHeadHeight = (float)(Math.Ceiling(this.Height * 0.04f));
				float left = this.Width / 3.0f - 1.0f;
				float right = 2.0f*this.Width / 3.0f;

				rectangle.Height = 8;
				rectangle.Width = 8;
				rectangle.X = 0;
				rectangle.Y = batteryHeadHeight;

				// An 8 by 8 arc rounds the body's top-left corner at the cap's base; the path then
				// runs along the shoulder, up, across the cap and down to the right shoulder.
				path.AddArc(rectangle, 180, 90);

				path.AddLine(8, rectangle.Top, left, rectangle.Top);
				path.AddLine(left, rectangle.Top, left, 0);
				path.AddLine(left, 0, right, 0);
				path.AddLine(right, 0, right, rectangle.Top);

				rectangle.X = this.Width - 1 - 8;
				
				path.AddArc(rectangle, 270, 90);

                // Lower area of battery 

                rectangle.Y = this.Height - 1 - 8;
				
				path.AddArc(rectangle, 0, 90);

				rectangle.X = 0;

				path.AddArc(rectangle, 90, 90);

				path.CloseFigure();

				g.SetClip(path, CombineMode.Intersect);

				using (LinearGradientBrush brush = new LinearGradientBrush(this.ClientRectangle, Color.DimGray, Color.LightGray, LinearGradientMode.Horizontal))
				{
					brush.SetBlendTriangularShape(0.4F);
					// Gray covers the empty part from the top: with Height 100 and fillLevel 0.25
					// it is 76 pixels tall while the colored fill starts at 75, overlapping by one
					// row.
					g.FillRectangle(brush, 0 , 0, this.Width, this.Height - this.Height * fillLevel + 1);
                }

				using (LinearGradientBrush brush = new LinearGradientBrush(this.ClientRectangle, fillColor, Lighter(fillColor), LinearGradientMode.Horizontal))
				{
					brush.SetBlendTriangularShape(0.4F);
					g.FillRectangle(brush, 0, this.Height - this.Height * fillLevel, this.Width, this.Height);
                }

				// The clip is dropped so the outline pen is not cut by the path it traces.
				g.ResetClip();

				using (Pen pen = new Pen(ForeColor, 1))
				{
					g.DrawPath(pen, path);
				}
			}
		}

		private static Color Lighter(Color c)
		{
			int r = c.R;
			int g = c.G;
			int b = c.B;
			// Each channel is raised to at least 58 and then multiplied by 3.16, capped at 255:
			// Lime (0, 255, 0) becomes (183, 255, 183).
			byte min = 58;

			if (r < min)
				r = min;
			if (g < min)
				g = min;
			if (b < min)
				b = min;

			return Color.FromArgb(c.A, (int)Math.Min(r * 3.16,255), (int)Math.Min(g * 3.16, 255), (int)Math.Min(b * 3.16, 255));
		}
		
	}
}
