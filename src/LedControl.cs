/*
 * Draws a small status lamp with a text caption to its right, all in one control. The lamp is
 * painted inside a square as tall as the control, and the caption fills the rest of the width. The
 * lamp's colors come from the set color, the on/off/disabled state and whether the control is
 * enabled. Setting the color, shape, state or caption, and any change of focus, font or colors,
 * invalidates the control so that OnPaint redraws it. With AutoSize on, changes of text or font resize the
 * control to GetPreferredSize, and pressing Enter raises Click as a button would.
 */
namespace Pma5110Keyfob
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Windows.Forms;

    public class LedControl : Control
    {
        /// <summary>
        /// The current LED state
        /// </summary>
        private LedState ledState;

        /// <summary>
        /// The LED type
        /// </summary>
        private LedType ledType;

        /// <summary>
        /// The LED color
        /// </summary>
        private Color ledColor;

        /// <summary>
        /// Creates a new LED control
        /// </summary>
        public LedControl()
            : base()
        {
            // A new control starts as an unlit red lamp of the Round3D shape.
            this.ledColor = Color.Red;
            this.ledState = LedState.Off;
            this.ledType = LedType.Round3D;

            this.AutoSize = true;
            // Needed because the lamp size and the caption area are worked out from Height and
            // Width at paint time. Without it, a resize would repaint only the newly exposed
            // areas.
            this.ResizeRedraw = true;
        }

        /// <summary>
        /// The color of the LED
        /// </summary>
        public Color LedColor
        {
            get
            {
                return ledColor;
            }
            set
            {
                ledColor = value;
                // The setters store the value without comparing it to the old one, so assigning
                // the same value still causes a repaint.
                Invalidate();
            }
        }

        /// <summary>
        /// The type of the LED
        /// </summary>
        public LedType LedType
        {
            get
            {
                return ledType;
            }
            set
            {
                ledType = value;
                Invalidate();
            }
        }

        /// <summary>
        /// The state of the LED
        /// </summary>
        public LedState LedState
        {
            get
            {
                return ledState;
            }
            set
            {
                ledState = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Hides the base CanSelect, which has no setter, so that whether the control takes focus
        /// can be set through the Selectable style and shown in the property grid.
        /// </summary>
        [Browsable(true)]
        public new bool CanSelect
        {
            get
            {
                return base.CanSelect;
            }
            set
            {
                // With Selectable off the control cannot get focus, so neither the Enter key
                // handling nor the focus rectangle ever comes into play.
                SetStyle(ControlStyles.Selectable, value);
            }
        }

        [Browsable(true)]
        public override string Text
        {
            get
            {
                return base.Text;
            }
            set
            {
                base.Text = value;
                if(AutoSize)
                {
                    // GetPreferredSize ignores the proposed size, so passing Size.Empty is enough.
                    Size = GetPreferredSize(Size.Empty);
                }
                // A size that stays the same repaints nothing, so the new caption is drawn here.
                Invalidate();
            }
        }

        [Browsable(true)]
        public override bool AutoSize
        {
            get
            {
                return base.AutoSize;
            }
            set
            {
                base.AutoSize = value;
            }
        }

        /// <summary>
        /// 21 by 21 matches the minimum height that GetPreferredSize enforces, which leaves a
        /// square space for the lamp alone.
        /// </summary>
        protected override Size DefaultSize
        {
            get
            {
                return new Size(21, 21);
            }
        }

        public override Size GetPreferredSize(Size proposedSize)
        {
            // Example: text that measures 40x13 becomes 40x21 after the minimum height, and then
            // 61x21 once the height is added to the width. Empty text measures 0 by 0 and ends as
            // 21 by 21.
            Size preferredSize = TextRenderer.MeasureText(Text, Font);
            if(preferredSize.Height < 21)
            {
                preferredSize.Height = 21;
            }
            if(preferredSize.Width < MinimumSize.Width)
            {
                preferredSize.Width = MinimumSize.Width;
            }
            if(preferredSize.Height < MinimumSize.Height)
            {
                preferredSize.Height = MinimumSize.Height;
            }
            // Width grows by the height because OnPaint draws the lamp in the leftmost
            // Height-by-Height square and starts the text at x = Height.
            preferredSize.Width += preferredSize.Height; // add some gap
            return preferredSize;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;

            base.OnPaint(e);
            // Example: Height 21 gives a border of 3 and a lamp diameter of 15, while Height 30
            // gives a border of 4 and a diameter of 22.
            float border = Height <= 24 ? 3f : 4f;
            float diameter = Height - (2 * border);
            // The fill color is worked out once per paint from Enabled and LedState.
            Color color = CurrentColor;

            g.SmoothingMode = SmoothingMode.AntiAlias;
            switch(this.ledType)
            {
                case LedType.Round:
                {
                    // The matrix scales by diameter/4 and moves the origin to the lamp's center,
                    // so shapes drawn in the -2..2 range fill exactly the diameter. Example:
                    // diameter 15 gives a scale of 3.75, and the 4-unit ellipse comes out 15
                    // pixels wide, centered at (10.5, 10.5).
                    using(Matrix matrix = new Matrix(diameter / 4.0f, 0f, 0f, diameter / 4.0f, border + diameter / 2f, border + diameter / 2f))
                    {
                        // Graphics keeps a copy of the matrix, so this one is disposed at once.
                        g.Transform = matrix;
                    }
                    using(Brush b = new SolidBrush(color))
                    {
                        g.FillEllipse(b, -2f, -2f, 4f, 4f);
                    }

                    // The transform is reset before the outline so that the black border is drawn
                    // in pixels with a one-pixel pen instead of being scaled up.
                    g.ResetTransform();
                    g.DrawEllipse(Pens.Black, border, border, diameter, diameter);
                    break;
                }
                case LedType.Round3D:
                {
                    using(Matrix matrix = new Matrix(diameter / 4.0f, 0f, 0f, diameter / 4.0f, border + diameter / 2f, border + diameter / 2f))
                    {
                        g.Transform = matrix;
                    }
                    using(GraphicsPath path = new GraphicsPath())
                    {
                        path.AddEllipse(-2f, -2f, 4f, 4f);
                        using(PathGradientBrush b = new PathGradientBrush(path))
                        {
                            b.CenterColor = CurrentCenterColor;
                            b.SurroundColors = new[] {color};
                            // Moving the gradient center to (-1.5, -1.5) puts the bright highlight
                            // near the upper-left edge, which gives a lit, rounded look.
                            b.CenterPoint = new PointF(-1.5f, -1.5f);
                            g.FillEllipse(b, -2f, -2f, 4f, 4f);
                        }
                    }

                    g.ResetTransform();
                    g.DrawEllipse(Pens.Black, border, border, diameter, diameter);
                    break;
                }
                case LedType.Square:
                {
                    using(Matrix matrix = new Matrix(diameter / 4.0f, 0f, 0f, diameter / 4.0f, border + diameter / 2f, border + diameter / 2f))
                    {
                        g.Transform = matrix;
                    }
                    using(Brush b = new SolidBrush(color))
                    {
                        g.FillRectangle(b, -2f, -2f, 4f, 4f);
                    }

                    g.ResetTransform();
                    g.DrawRectangle(Pens.Black, border, border, diameter, diameter);
                    break;
                }
                case LedType.Square3D:
                {
                    using(Matrix matrix = new Matrix(diameter / 4.0f, 0f, 0f, diameter / 4.0f, border + diameter / 2f, border + diameter / 2f))
                    {
                        g.Transform = matrix;
                    }
                    using(GraphicsPath path = new GraphicsPath())
                    {
                        // The gradient path is a circle of radius 3, larger than the 4-unit square
                        // it fills. The square's corners, about 2.83 units from the center,
                        // therefore still fall inside the path and get gradient color.
                        path.AddEllipse(-3f, -3f, 6f, 6f);
                        using(PathGradientBrush b = new PathGradientBrush(path))
                        {
                            b.CenterColor = CurrentCenterColor;
                            b.SurroundColors = new[] {color};
                            b.CenterPoint = new PointF(-1.5f, -1.5f);
                            g.FillRectangle(b, -2f, -2f, 4f, 4f);
                        }
                    }

                    g.ResetTransform();
                    g.DrawRectangle(Pens.Black, border, border, diameter, diameter);
                    break;
                }
            }
            // The text starts to the right of the lamp square; for a 61x21 control the rectangle
            // starts at x 21, is 40 wide and takes the full height.
            Rectangle textRect = new Rectangle(Height, 0, Width - Height, Height);
            TextFormatFlags textFormatFlags = TextFormatFlags.VerticalCenter;
            if(Enabled)
            {
                TextRenderer.DrawText(g, Text, Font, textRect, ForeColor, BackColor, textFormatFlags);
            }
            else
            {
                // A disabled control draws its caption in the system's grayed style instead of in
                // ForeColor.
                ControlPaint.DrawStringDisabled(g, Text, Font, BackColor, textRect, textFormatFlags);
            }
            if(Focused)
            {
                // The focus rectangle hugs the measured text and is centered vertically, as
                // VerticalCenter places the text. Example: text 13 high in a control 21 high
                // starts at y 4.
                Size textSize = TextRenderer.MeasureText(Text, Font, new Size(Width - Height, Height), textFormatFlags);
                ControlPaint.DrawFocusRectangle(g, new Rectangle(Height, (Height - textSize.Height) / 2, textSize.Width, textSize.Height));
            }
        }

        protected override void OnLostFocus(EventArgs e)
        {
            base.OnLostFocus(e);
            // Both focus handlers invalidate so that the focus rectangle drawn in OnPaint appears
            // or goes away.
            Invalidate();
        }

        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            Invalidate();
        }

        protected override void OnFontChanged(EventArgs e)
        {
            base.OnFontChanged(e);
            if(AutoSize)
            {
                // A font change alters the measured text size, so the preferred size is worked out
                // again before the repaint.
                Size = GetPreferredSize(Size.Empty);
            }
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

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            base.OnKeyPress(e);
            // Enter is marked as handled and turned into Click, so a focused control responds to
            // Enter as a button does.
            if(e.KeyChar == '\r')
            {
                e.Handled = true;
                OnClick(EventArgs.Empty);
            }
        }

        /// <summary>
        /// In the Off state each channel is divided by 3.16 and truncated, with alpha kept, so red
        /// 255,0,0 becomes 80,0,0. A disabled control returns BackColor, so the lamp blends into
        /// the background and only its outline shows.
        /// </summary>
        private Color CurrentColor
        {
            get
            {
                if(Enabled)
                {
                    switch(LedState)
                    {
                        case LedState.On:
                        {
                            return ledColor;
                        }
                        case LedState.Off:
                        {
                            return Color.FromArgb(ledColor.A, (int) (ledColor.R / 3.16), (int) (ledColor.G / 3.16), (int) (ledColor.B / 3.16));
                        }
                        // LedState.Disabled, and any value outside the enum, draw a black lamp
                        // while the control itself is enabled.
                        case LedState.Disabled:
                        default:
                        {
                            return Color.Black;
                        }
                    }
                }
                return BackColor;
            }
        }

        /// <summary>
        /// Center color for the 3D gradients: white when the lamp is on, for a bright highlight.
        /// When it is off, each channel is divided by 1.16, so 255,0,0 becomes 219,0,0, brighter
        /// than the 80,0,0 edge.
        /// </summary>
        private Color CurrentCenterColor
        {
            get
            {
                if(Enabled)
                {
                    switch(LedState)
                    {
                        case LedState.On:
                        {
                            return Color.White;
                        }
                        case LedState.Off:
                        {
                            return Color.FromArgb(ledColor.A, (int) (ledColor.R / 1.16), (int) (ledColor.G / 1.16), (int) (ledColor.B / 1.16));
                        }
                        case LedState.Disabled:
                        default:
                        {
                            // A mid-gray center over the black edge gives the Disabled state a
                            // dull gradient.
                            return Color.FromArgb(140, 140, 140);
                        }
                    }
                }
                // A disabled control still gets a white center, so its 3D shapes show a gradient
                // from white to BackColor.
                return Color.White;
            }
        }
    }
}
