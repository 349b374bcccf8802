/*
 * Plots a fixed-capacity ring of float samples as a red line inside a framed plot area, with
 * optional caption, axis descriptions, number labels, tick marks and a dotted grid. AppendValue
 * writes into the ring tracked by start, end and count, and the setters store a setting and
 * invalidate. OnPaint passes a shrinking rectangle by ref through a chain of Paint methods:
 * PaintText and PaintNumberScale carve off room for text, and what is left is the plot area for
 * the background, scale, grid and points. PaintPoints caches pixel positions and rebuilds them
 * through CalculateCoordinates only when needRecalc is set or the plot area moved.
 */
#region Using Directives

using System;
using System.Drawing;
using System.Drawing.Text;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

#endregion

namespace Pma5110Keyfob
{
    /// <summary>
    /// GraphControl displays a circular buffer of float values.
    /// </summary>
    public class GraphControl : Control
    {
        #region Private Fields

        /// <summary>
        /// Y range mapped onto the plot height; CalculateCoordinates scales values by these two
        /// limits.
        /// </summary>
        private float yAxisMaximum;
        private float yAxisMinimum;
        /// <summary>
        /// Step between major ticks and labels; the number of intervals is (maximum - minimum) /
        /// interval rounded to even, 5 for the defaults 0, 50 and 10.
        /// </summary>
        private float yAxisInterval;

        /// <summary>
        /// The X range and interval drive only labels, ticks and grid lines; point positions come
        /// from the buffer capacity instead.
        /// </summary>
        private float xAxisMaximum;
        private float xAxisMinimum;
        private float xAxisInterval;

        private Color scaleColor;
        private Color gridColor;
        private Color graphColor;
        private Color captionColor;
        private Color axisDescriptionColor;

        /// <summary>
        /// Minor tick counts: the minor spacing is the major spacing divided by this value plus
        /// one.
        /// </summary>
        private int yAxisMinTicks;
        private int xAxisMinTicks;

        /// <summary>
        /// Margin removed from every side of the client area before layout; PaintText takes it back
        /// on each side where it draws text.
        /// </summary>
        private int borderWidth;

        /// <summary>
        /// Inside ticks point into the plot area and outside ticks into the label margin; major
        /// ticks are 4 pixels long and minor ticks 2.
        /// </summary>
        private bool isMinorTickInside;
        private bool isMajorTickInside;
        private bool isMinorTickOutside;
        private bool isMajorTickOutside;

        private bool showYAxisLabels;
        private bool showXAxisLabels;
        private bool showYAxisScale;
        private bool showXAxisScale;
        /// <summary>
        /// Repeats the inside ticks along the right and top edges of the plot area.
        /// </summary>
        private bool showAuxiliaryScale;
        private bool showGrid;

        private string caption;
        private string xAxisDescription;
        private string yAxisDescription;

        /// <summary>
        /// Composite format strings applied to each label value as argument 0.
        /// </summary>
        private string yAxisLabelFormatString;
        private string xAxisLabelFormatString;

        private Font captionFont;
        private Font axisDescriptionFont;

        /// <summary>
        /// Ring buffer of samples whose length is the capacity; start indexes the oldest sample,
        /// end the slot the next one goes into, and count how many are stored, never more than the
        /// capacity.
        /// </summary>
        private float[] values;
        private int start;  
        private int end;
        private int count;
        /// <summary>
        /// Cached pixel positions, one per stored sample from oldest to newest, computed for
        /// displayRectangle and the Y range current at that time.
        /// </summary>
        private PointF[] coordinates;
        private Rectangle displayRectangle;
        /// <summary>
        /// Set by new samples, Y limit changes and resizing so that PaintPoints rebuilds
        /// coordinates on the next paint.
        /// </summary>
        private bool needRecalc; 
        #endregion
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="GraphControl"/> class.
        /// </summary>
        public GraphControl()
        {
            yAxisMaximum = 50.0F;
            yAxisMinimum = 0.0F;
            yAxisInterval = 10.0F;

            xAxisMaximum = 100.0F;
            xAxisMinimum = 0.0F;
            xAxisInterval = 10.0F;

            scaleColor = Color.Black;

            yAxisMinTicks = 5;
            xAxisMinTicks = 5;

            borderWidth = 12;

            isMinorTickInside = true;
            isMajorTickInside = true;
            isMinorTickOutside = true;
            isMajorTickOutside = true;

            showYAxisScale = true;
            showXAxisScale = true;
            showAuxiliaryScale = true;
            showGrid = true;
            showYAxisLabels = true;
            showXAxisLabels = true;

            gridColor = Color.Black;
            graphColor = Color.Ivory;

            caption = "";
            xAxisDescription = "";
            yAxisDescription = "";

            // Colors and fonts are taken from the control once here; setting ForeColor or Font
            // later does not change them.
            captionColor = ForeColor;
            axisDescriptionColor = ForeColor;

            captionFont = Font;
            axisDescriptionFont = Font;

            yAxisLabelFormatString = "{0:g}";
            xAxisLabelFormatString = "{0:g}";

            // Default capacity of 100 samples, none stored yet.
            values = new float[100];
            coordinates = new PointF[0];
            start = 0;
            end = 0;
            count = 0;

            // Double-buffered user painting; ResizeRedraw repaints after a resize, and OnResize
            // also marks the coordinates stale.
            SetStyle( ControlStyles.OptimizedDoubleBuffer, true );
            SetStyle( ControlStyles.AllPaintingInWmPaint, true );
            SetStyle( ControlStyles.UserPaint, true );
            SetStyle( ControlStyles.ResizeRedraw, true );
            SetStyle( ControlStyles.ContainerControl, false );
            SetStyle( ControlStyles.SupportsTransparentBackColor, true );
        }

        #endregion
        #region Public Properties

        /// <summary>
        /// Gets the number of values in the underlying circular buffer.
        /// </summary>
        public int Count
        {
            // Number of stored samples, from 0 up to Capacity.
            get { return count; }
        }
        /// <summary>
        /// Gets or sets the capacity of the underlying circular buffer.
        /// </summary>
        public int Capacity
        {
            get { return values.Length; }
            set
            {
                // Changing the capacity discards every stored sample, while assigning the current
                // capacity keeps them. It must be positive before AppendValue, which indexes
                // values and takes the remainder by its length.
                if ( value != values.Length )
                {
                    values = new float[value];
                    coordinates = new PointF[0];
                    start = 0;
                    end = 0;
                    count = 0;
                    Invalidate();
                }
            }
        }
        /// <summary>
        /// Clears the circular buffer of all data.
        /// </summary>
        public void Clear()
        {
            // Empties the ring but keeps its capacity; with the empty coordinates array nothing is
            // plotted until a sample is appended.
            Array.Clear( values, 0, values.Length );
            coordinates = new PointF[0];
            start = 0;
            end = 0;
            count = 0;
            Invalidate();
        }
        /// <summary>
        /// Adds a new value to the circular buffer of values.
        /// </summary>
        /// <param name="val">The new value.</param>
        public void AppendValue( float val )
        {
            // The new sample goes into slot end; once the ring is full start advances too,
            // dropping the oldest. With capacity 3 holding a, b, c, appending d overwrites a and
            // leaves end and start both at 1, so b is now oldest.
            values[end] = val;
            end = ( end+1 ) % values.Length;
            if ( count < values.Length )
                ++count;
            else
                start = (start+1) % values.Length;

            // Coordinates are rebuilt in PaintPoints only when this flag is set (the Y axis limits
            // set it too) or the plot area has changed, so Invalidate alone does not rescale.
            needRecalc = true;
            Invalidate();
        }
        /// <summary>
        /// Gets or sets the highest value on the Y axis.
        /// </summary>
        public float YAxisMaximum
        {
            get { return yAxisMaximum; }
            set
            {
                if ( value != yAxisMaximum )
                {
                    yAxisMaximum = value;
                    // The Y limits set needRecalc because every plotted height is scaled by them.
                    needRecalc = true;
                    Invalidate();
                }
            }
        }
        /// <summary>
        /// Gets or sets the lowest value on the Y axis.
        /// </summary>
        public float YAxisMinimum
        {
            get { return yAxisMinimum; }
            set
            {
                if ( value != yAxisMaximum )
                {
                    yAxisMinimum = value;
                    needRecalc = true;
                    Invalidate();
                }
            }
        }
        /// <summary>
        /// Gets or sets the value of each major tick mark on the Y axis.
        /// </summary>
        public float YAxisInterval
        {
            get { return yAxisInterval; }
            set
            {
                if ( value != yAxisInterval )
                {
                    // The interval changes only tick and label layout, so the cached coordinates
                    // stay valid and a repaint suffices.
                    yAxisInterval = value;
                    Invalidate();
                }
            }
        }
        /// <summary>
        /// Gets or sets the highest value on the X axis.
        /// </summary>
        public float XAxisMaximum
        {
            get { return xAxisMaximum; }
            set
            {
                if ( value != xAxisMinimum )
                {
                    // No needRecalc here, since the X limits affect only labels, ticks and grid
                    // lines.
                    xAxisMaximum = value;
                    Invalidate();
                }
            }
        }
        /// <summary>
        /// Gets or sets the lowest value on the X axis.
        /// </summary>
        public float XAxisMinimum
        {
            get { return xAxisMinimum; }
            set
            {
                if ( value != xAxisMaximum )
                {
                    xAxisMinimum = value;
                    Invalidate();
                }
            }
        }
        /// <summary>
        /// Gets or sets the value of each major tick mark on the X axis.
        /// </summary>
        public float XAxisInterval
        {
            get { return xAxisInterval; }
            set
            {
                if ( value != xAxisInterval )
                {
                    xAxisInterval = value;
                    Invalidate();
                }
            }
        }
        /// <summary>
        /// Gets or sets the number of minor tick marks in each Y axis interval.
        /// </summary>
        public int YAxisMinTicks
        {
            get { return yAxisMinTicks; }
            set
            {
                if ( value != yAxisMinTicks )
                {
                    // With the default of 5, each major interval is split into 6 minor steps,
                    // giving 5 minor ticks between two major ones.
                    yAxisMinTicks = value;
                    Invalidate();
                }
            }
        }
        /// <summary>
        /// Gets or sets the number of minor ticks in each X axis intervals.
        /// </summary>
        public int XAxisMinTicks
        {
            get { return xAxisMinTicks; }
            set
            {
                if ( value != xAxisMinTicks )
                {
                    xAxisMinTicks = value;
                    Invalidate();
                }
            }
        }
        /// <summary>
        /// Gets or sets the border width.
        /// </summary>
        public int BorderWidth
        {
            get { return borderWidth; }
            set
            {
                if ( value != borderWidth ) 
                {
                    // Applied in OnPaint by inflating the client rectangle inward by this amount
                    // on all four sides.
                    borderWidth = value; 
                    Invalidate();
                }
            }
        }
        /// <summary>
        /// Gets ot sets the scale color.
        /// </summary>
        public Color ScaleColor
        {
            get { return scaleColor; }
            set
            {
                if ( scaleColor != value )
                {
                    scaleColor = value;
                    Invalidate();
                }
            }
        }
        /// <summary>
        /// Gets or sets the grid colors.
        /// </summary>
        public Color GridColor
        {
            get { return gridColor; }
            set
            {
                if ( gridColor != value )
                {
                    gridColor = value;
                    Invalidate();
                }
            }
        }
        /// <summary>
        /// Gets or sets the graph color.
        /// </summary>
        public Color GraphColor
        {
            get { return graphColor; }
            set
            {
                if ( graphColor != value )
                {
                    graphColor = value;
                    Invalidate();
                }
            }
        }
        /// <summary>
        /// Gets or sets the caption color.
        /// </summary>
        public Color CaptionColor
        {
            get { return captionColor; }
            set
            {
                if ( captionColor != value )
                {
                    captionColor = value;
                    Invalidate();
                }
            }
        }
        /// <summary>
        /// Gets or sets the axis description color.
        /// </summary>
        public Color AxisDescriptionColor
        {
            get { return axisDescriptionColor; }
            set
            {
                if ( axisDescriptionColor != value )
                {
                    axisDescriptionColor = value;
                    Invalidate();
                }
            }
        }
        /// <summary>
        /// Gets or sets the caption font.
        /// </summary>
        public Font CaptionFont
        {
            get { return captionFont; }
            set
            {
                // Null is refused because PaintText reads the font's Height and measures and draws
                // with it.
                if ( value == null )
                    throw new ArgumentNullException( "value" );
                if ( captionFont != value )
                {
                    captionFont = value;
                    Invalidate();
                }
            }
        }
        /// <summary>
        /// Gets or sets the axis description font.
        /// </summary>
        public Font AxisDescriptionFont
        {
            get { return axisDescriptionFont; }
            set
            {
                if ( value == null )
                    throw new ArgumentNullException( "value" );
                if ( axisDescriptionFont != value )
                {
                    axisDescriptionFont = value;
                    Invalidate();
                }
            }
        }
        /// <summary>
        /// Gets or sets whether the Y axis scale labels are shown.
        /// </summary>
        public bool ShowYAxisLabels
        {
            get { return showYAxisLabels; }
            set
            {
                if ( value != showYAxisLabels )
                {
                    showYAxisLabels = value; 
                    Invalidate();
                }
            }
        }
        /// <summary>
        /// Gets or sets whether the X axis scale labels are shown.
        /// </summary>
        public bool ShowXAxisLabels
        {
            get { return showXAxisLabels; }
            set
            {
                if ( value != showXAxisLabels )
                {
                    showXAxisLabels = value; 
                    Invalidate();
                }
            }
        }
        /// <summary>
        /// Gets or sets whether ticks on the inside of the graph are drawn.
        /// </summary>
        public bool IsMajorTickInside
        {
            get { return isMajorTickInside; }
            set
            {
                // The four tick flags invalidate on every assignment, even when the value is the
                // same.
                isMajorTickInside = value;
                Invalidate();
            }
        }
        /// <summary>
        /// Gets or sets whether minor ticks on the inside are drawn.
        /// </summary>
        public bool IsMinorTickInside
        {
            get { return isMinorTickInside; }
            set
            {
                isMinorTickInside = value;
                Invalidate();
            }
        }
        /// <summary>
        /// Gets or sets whether major ticks on the outside are drawn.
        /// </summary>
        public bool IsMajorTickOutside
        {
            get { return isMajorTickOutside; }
            set
            {
                isMajorTickOutside = value;
                Invalidate();
            }
        }
        /// <summary>
        /// Gets or sets whether minor ticks on the outside are drawn.
        /// </summary>
        public bool IsMinorTickOutside
        {
            get { return isMinorTickOutside; }
            set
            {
                isMinorTickOutside = value;
                Invalidate();
            }
        }
        /// <summary>
        /// Gets or sets whether lines are drawn for the Y axis scale.
        /// </summary>
        public bool ShowYAxisScale
        {
            get { return showYAxisScale; }
            set
            {
                if ( value != showYAxisScale )
                {
                    // Hiding a scale also hides its grid lines, because PaintGrid checks the same
                    // flag.
                    showYAxisScale = value; 
                    Invalidate();
                }
            }
        }
        /// <summary>
        /// Gets or sets whether lines are drawn for the X axis scale.
        /// </summary>
        public bool ShowXAxisScale
        {
            get { return showXAxisScale; }
            set
            {
                if ( value != showXAxisScale )
                {
                   showXAxisScale = value; 
                   Invalidate();
                }
            }
        }
        /// <summary>
        /// Gets or sets whether lines are drawn from the scale inside the graph.
        /// </summary>
        public bool ShowAuxiliaryScale
        {
            get { return showAuxiliaryScale; }
            set
            {
                if ( value != showAuxiliaryScale )
                {
                    showAuxiliaryScale = value;
                    Invalidate();
                }
            }
        }
        /// <summary>
        /// Gets or sets whether a grid is drawn on top of the graph.
        /// </summary>
        public bool ShowGrid
        {
            get { return showGrid; }
            set
            {
                if ( value != showGrid )
                {
                    showGrid = value;
                    Invalidate();
                }
            }
        }
        /// <summary>
        /// Gets or sets the caption.
        /// </summary>
        public string Caption
        {
            get { return caption; }
            set
            {
                // Null or empty hides the caption, since PaintText tests it with
                // String.IsNullOrEmpty; the two axis descriptions behave the same way.
                caption = value;
                Invalidate();
            }
        }
        /// <summary>
        /// Gets or sets the X axis description.
        /// </summary>
        public string XAxisDescription
        {
            get { return xAxisDescription; }
            set
            {
                xAxisDescription = value;
                Invalidate();
            }
        }
        /// <summary>
        /// Gets or sets the Y axis description.
        /// </summary>
        public string YAxisDescription
        {
            get { return yAxisDescription; }
            set
            {
                yAxisDescription = value;
                Invalidate();
            }
        }
        /// <summary>
        /// Gets or sets the Y axis label format string.
        /// </summary>
        public string YAxisLabelFormatString
        {
            get { return yAxisLabelFormatString; }
            set
            {
                // The label value is passed as argument 0; the default "{0:g}" renders 10 as "10".
                yAxisLabelFormatString = value;
                Invalidate();
            }
        }
        /// <summary>
        /// Gets or sets the X axis label format string.
        /// </summary>
        public string XAxisLabelFormatString
        {
            get { return xAxisLabelFormatString; }
            set
            {
                xAxisLabelFormatString = value;
                Invalidate();
            }
        }
        #endregion

        #region Protected Methods  
        protected override void OnResize( EventArgs e )
        {
            base.OnResize( e );
            // Resizing changes the plot area, so the cached coordinates are marked stale before
            // the repaint.
            needRecalc = true;
        }
        #endregion
        #region Public Methods

        /// <summary>
        /// Paints the control.
        /// </summary>
        /// <param name="e">The event arguments</param>
        protected override void OnPaint( PaintEventArgs e )
        {
            // r starts as the client area and each step below receives it by ref, so order
            // matters: the two text steps shrink it first, and the last four draw into what
            // remains, with the line painted over the grid and scale.
            Rectangle r = ClientRectangle;

            r.Inflate( -this.borderWidth, -this.borderWidth );
            e.Graphics.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;
            PaintText( e.Graphics, ref r );
            PaintNumberScale( e.Graphics, ref r );
            PaintGraphBackground( e.Graphics, ref r );
            PaintScale( e.Graphics, ref r );
            PaintGrid( e.Graphics, ref r );
            PaintPoints( e.Graphics, ref r );
        }
        #endregion

        #region Private Methods

        private void PaintText( Graphics g, ref Rectangle r )
        {
            // Centered single-line layout, used for the caption and the X description.
            StringFormat sf = new StringFormat( StringFormat.GenericTypographic );

            sf.Alignment = StringAlignment.Center;
            sf.LineAlignment = StringAlignment.Center;
            sf.FormatFlags |= StringFormatFlags.FitBlackBox|StringFormatFlags.NoWrap|StringFormatFlags.NoClip;
            sf.Trimming = StringTrimming.None;

            if ( !String.IsNullOrEmpty( caption ) )
            {
                // The caption reuses the top border: r is stretched up by borderWidth, the caption
                // is centered in a band as tall as its measured height plus one font height, and
                // that band is then cut from the top of r.
                r.Y -= this.borderWidth;
                r.Height += this.borderWidth;

                SizeF s = new SizeF( r.Width, r.Height );
                SizeF size = g.MeasureString( caption, captionFont, s, sf );
                RectangleF rf = new RectangleF( r.X, r.Y, r.Width, size.Height+captionFont.Height );

                using ( Brush b = new SolidBrush( captionColor ) )
                    g.DrawString( caption, captionFont, b, rf, sf );

                r.Y += (int)size.Height+captionFont.Height;
                r.Height -= (int)size.Height+captionFont.Height;
            }
            using ( Brush b = new SolidBrush( axisDescriptionColor ) )
            {
                if ( !String.IsNullOrEmpty( xAxisDescription ) )
                {
                    SizeF s;
                    SizeF size;
                    RectangleF rf;

                    // The X description likewise takes back the bottom border, is drawn in a band
                    // of the same kind at the bottom of r, and r is shortened by that band.
                    r.Height += this.borderWidth;

                    s = new SizeF( r.Width, r.Height );
                    size = g.MeasureString( xAxisDescription, axisDescriptionFont, s, sf );
                    rf = new RectangleF( r.X, r.Bottom-size.Height-axisDescriptionFont.Height, r.Width, size.Height+axisDescriptionFont.Height );

                    g.DrawString( xAxisDescription, axisDescriptionFont, b, rf, sf );
                    
                    r.Height -= (int)size.Height+axisDescriptionFont.Height;
                }
                if ( !String.IsNullOrEmpty( yAxisDescription ) )
                {
                    // The Y description takes back the left border.
                    r.X -= this.borderWidth;
                    r.Width += this.borderWidth;
                    SizeF s;
                    SizeF size;
                    
                    s = new SizeF( r.Width, r.Height );
                    size = g.MeasureString( yAxisDescription, axisDescriptionFont, s, sf );

                    // Rotating by 270 degrees makes the text run upward from the origin, so the
                    // origin sits half the text length below the middle of r: for r.Y 20, r.Height
                    // 200 and text 60 long it is at y 150 and the text ends at 90.
                    g.TranslateTransform( axisDescriptionFont.Height/2.0F, size.Width+r.Y+r.Height/2.0F-size.Width/2.0F );
                    g.RotateTransform( 270.0F );
                    g.DrawString( yAxisDescription, axisDescriptionFont, b, 0.0F, 0.0F );
                    // ResetTransform removes the rotation before the later steps draw, and with it
                    // any transform the Graphics already had.
                    g.ResetTransform();

                    // The measured text height is its horizontal extent once rotated, so r loses
                    // that plus one font height on the left.
                    r.X += (int)size.Height+axisDescriptionFont.Height;
                    r.Width -= (int)size.Height+axisDescriptionFont.Height;
                }
            }
            sf.Dispose();
        }
        private void PaintNumberScale( Graphics g, ref Rectangle r )
        {
            StringFormat sf = new StringFormat( StringFormat.GenericTypographic );

            sf.Alignment = StringAlignment.Center;
            sf.LineAlignment = StringAlignment.Center;
            sf.FormatFlags |= StringFormatFlags.FitBlackBox|StringFormatFlags.NoWrap|StringFormatFlags.NoClip; 
            sf.Trimming = StringTrimming.None;

            if ( showXAxisLabels )
            {
                // Room for the X labels is reserved at the bottom before the Y labels are spaced,
                // so those labels share the height the Y ticks use later; the extra 4 or 2 pixels
                // match the outside tick length in PaintScale.
                r.Height -= Font.Height;
                if ( isMajorTickOutside )
                    r.Height -= 4;
                else if ( isMinorTickOutside )
                    r.Height -= 2;
            }

            float ticks;
            float spacing;
            float val;
            float size;
            string[] desc;

            using ( Brush b = new SolidBrush( ForeColor ) )
            {
                if ( showYAxisLabels )
                {
                    // Number of intervals, (50 - 0) / 10 = 5 for the defaults, giving 6 labels
                    // from the maximum downward at the heights of the major ticks.
                    ticks = (float)Math.Round( ( yAxisMaximum-yAxisMinimum )/yAxisInterval, MidpointRounding.ToEven );
                    spacing = r.Height/ticks;

                    desc = new string[ (int)ticks + 1];

                    val = yAxisMaximum;
                    size = 0.0F;

                    // All labels are formatted first so the widest one sets the width of the label
                    // column.
                    for ( int i = 0; i < desc.Length; ++i )
                    {
                        desc[i] = string.Format( yAxisLabelFormatString, val );

                        float width = g.MeasureString( desc[i], Font ).Width;

                        if ( width > size ) 
                            size = width;
                        val = val-yAxisInterval;
                    }

                    float p = r.Top;

                    for ( int i = 0; i < desc.Length; ++i )
                    {
                        // Each label is centered vertically on its tick height, in a box as wide
                        // as the widest label.
                        RectangleF rf = new RectangleF( r.Left, p-Font.Height/2.0F, size, Font.Height );

                        g.DrawString( desc[i], Font, b, rf, sf );
                        p = p+spacing;
                    }
                    // The label column and the outside tick length are then removed from the left
                    // of r.
                    r.X += (int)size;
                    r.Width -= (int)size;

                    if ( isMajorTickOutside )
                    {
                        r.X += 4;
                        r.Width -= 4;
                    }
                    else if ( isMinorTickOutside )
                    {
                        r.X += 2;
                        r.Width -= 2;
                    }
                }
                if ( showXAxisLabels )
                {
                    // X labels count upward from the minimum, one per major tick across the width
                    // already narrowed by the Y labels.
                    ticks = (float)Math.Round( ( xAxisMaximum-xAxisMinimum )/xAxisInterval, MidpointRounding.ToEven );
                    spacing = r.Width/ticks;

                    desc = new string[ (int)ticks + 1];

                    val = xAxisMinimum;
                    size = 0.0F;

                    for ( int i = 0; i < desc.Length; ++i )
                    {
                        desc[i] = string.Format( xAxisLabelFormatString, val );

                        float width = g.MeasureString( desc[i], Font ).Width;

                        if ( width > size ) 
                            size = width;
                        val = val+xAxisInterval;
                    }
                    float p = r.Left;

                    for ( int i = 0; i < (int)ticks + 1; ++i )
                    {
                        // Labels hang below r.Bottom in the band reserved earlier and are centered
                        // on their tick, except the last, whose box starts size / 1.5 to the left:
                        // for labels 30 wide it starts 20 pixels left of the tick instead of 15.
                        RectangleF rf = new RectangleF( p-size/( i == (int)ticks ? 1.5F : 2.0F ), r.Bottom, size, Font.Height*1.5F );

                        g.DrawString( desc[i], Font, b, rf, sf );
                        p = p+spacing;
                    }
                }
            }
            sf.Dispose();
        }
        private void PaintGraphBackground( Graphics g, ref Rectangle r )
        {
            // The gradient brush is built from r, so a plot area without width or height is left
            // unpainted.
            if ( r.Width <= 0 || r.Height <= 0 )
                return;

            // Diagonal 45-degree gradient from BackColor to graphColor across the plot area.
            using ( Brush b = new LinearGradientBrush( r, BackColor, graphColor, 45.0F ) )
                g.FillRectangle( b, r ); 
        }

        private void PaintPoints( Graphics g, ref Rectangle r )
        {
            // Captures the plot rectangle only when recalculating; while the values, the Y axis
            // limits and the plot area stay the same the cached coordinates are reused.
            if ( needRecalc || r != displayRectangle )
            {
                displayRectangle = r;

                CalculateCoordinates();

                needRecalc = false;
            }
            // Two or more points are joined by a 2-pixel red line clipped to the plot area, so
            // samples beyond the Y range are cut off at the frame.
            if ( coordinates.Length > 1 )
            {
                g.SetClip( r );
                g.SmoothingMode = SmoothingMode.HighQuality;
                using ( Pen p = new Pen( Color.Red, 2.0F ) )
                    g.DrawLines( p, coordinates );
                g.ResetClip();
            }
            else if ( coordinates.Length == 1 )
            {
                // A single sample becomes a 4-pixel red dot whose top-left corner is at its
                // position.
                g.SetClip( r );
                g.SmoothingMode = SmoothingMode.HighQuality;
                using ( Brush b = new SolidBrush( Color.Red ) )
                {
                    foreach ( PointF p in coordinates )
                    {
                        g.FillEllipse( b, coordinates[0].X, coordinates[0].Y, 4.0F, 4.0F );
                    }
                }
                g.ResetClip();
            }
        }
        private void PaintScale( Graphics g, ref Rectangle r )
        {
            float spacing;
            float ticks;
            PointF p1 = new PointF();
            PointF p2 = new PointF();

            // With no height or width left the tick spacing is zero or below, and the loops
            // below would never end.
            if ( r.Width <= 0 || r.Height <= 0 )
                return;

            using ( Pen pen = new Pen( scaleColor, 1.0F ) )
            {
                // The frame of the plot area is drawn first; the ticks then run along its edges.
                g.DrawRectangle( pen, r );

                if ( showYAxisScale )
                {
                    // Major ticks step down from the top by height / intervals: with height 200
                    // and 5 intervals they fall 0, 40, ... 200 pixels below the top, the bound of
                    // bottom plus one keeping the last tick despite float rounding.
                    ticks = (float)Math.Round( ( yAxisMaximum-yAxisMinimum )/yAxisInterval, MidpointRounding.ToEven );
                    spacing = r.Height/ticks;

                    for ( float y = r.Top; y < 1.0F+r.Bottom; y += spacing )
                    {
                        p1 = new PointF( r.Left - ( isMajorTickOutside ? 4 : 0 ), y );
                        p2 = new PointF( r.Left + ( isMajorTickInside ? 4 : 0 ), y );

                        g.DrawLine( pen, p1, p2 );
                    }

                    // Minor ticks reuse the loop with the spacing divided by minor ticks plus one,
                    // 40 / 6 ≈ 6.67 pixels in that example, and also land on the major positions.
                    spacing = r.Height/ticks/( yAxisMinTicks+1 );

                    for ( float y = r.Top; y < 1.0F+r.Bottom; y += spacing )
                    {
                        p1 = new PointF( r.Left - ( isMinorTickOutside ? 2 : 0 ), y );
                        p2 = new PointF( r.Left + ( isMinorTickInside ? 2 : 0 ), y );

                        g.DrawLine( pen, p1, p2 );
                    }

                    // The auxiliary scale repeats the inside ticks on the right edge, skipping the
                    // positions at the top and bottom.
                    if ( showAuxiliaryScale )
                    {
                        if ( isMajorTickInside )
                        {
                            spacing = r.Height/ticks;

                            for ( float y = r.Top+spacing; y < 1.0F+r.Bottom-spacing; y += spacing )
                            {
                                p1 = new PointF( r.Right-4, y );
                                p2 = new PointF( r.Right, y );

                                g.DrawLine( pen, p1, p2 );
                            }
                        } 
                        if ( isMinorTickInside )
                        {
                            spacing = r.Height/ticks/( yAxisMinTicks+1 );

                            for ( float y = r.Top+spacing; y < 1.0F+r.Bottom-spacing; y += spacing )
                            {
                                p1 = new PointF( r.Right-2, y );
                                p2 = new PointF( r.Right, y );

                                g.DrawLine( pen, p1, p2 );
                            }
                        } 
                    }
                }
                if ( showXAxisScale )
                {
                    // The X scale mirrors the Y scale: ticks along the bottom edge from the left,
                    // inside ones pointing up into the plot, and auxiliary ones along the top edge
                    // without the two end positions.
                    ticks = (float)Math.Round( ( xAxisMaximum-xAxisMinimum )/xAxisInterval, MidpointRounding.ToEven );
                    spacing = r.Width/ticks;

                    for ( float x = r.Left; x < 1.0F+r.Right; x += spacing )
                    {
                        p1 = new PointF( x, r.Bottom - ( isMajorTickInside ? 4 : 0 ) );
                        p2 = new PointF( x, r.Bottom + ( isMajorTickOutside ? 4 : 0 ) );

                        g.DrawLine( pen, p1, p2 );
                    }
                    spacing = r.Width/ticks/( xAxisMinTicks+1 );

                    for ( float x = r.Left; x < 1.0F+r.Right; x += spacing )
                    {
                        p1 = new PointF( x, r.Bottom - ( isMinorTickInside ? 2 : 0 ) );
                        p2 = new PointF( x, r.Bottom + ( isMinorTickOutside ? 2 : 0 ) );

                        g.DrawLine( pen, p1, p2 );
                    }

                    if ( showAuxiliaryScale )
                    {
                        if ( isMajorTickInside )
                        {
                            spacing = r.Width/ticks;

                            for ( float x = r.Left+spacing; x < 1.0F+r.Right-spacing; x += spacing )
                            {
                                p1 = new PointF( x, r.Top+4 );
                                p2 = new PointF( x, r.Top );

                                g.DrawLine( pen, p1, p2 );
                            }
                        }
                        if ( isMinorTickInside )
                        {
                            spacing = r.Width/ticks/( xAxisMinTicks+1 );

                            for ( float x = r.Left+spacing; x < 1.0F+r.Right-spacing; x += spacing )
                            {
                                p1 = new PointF( x, r.Top+2 );
                                p2 = new PointF( x, r.Top );

                                g.DrawLine( pen, p1, p2 );
                            }
                        } 
                    }
                }
            }
        }
        private void PaintGrid( Graphics g, ref Rectangle r )
        {
            float spacing;
            float ticks;
            PointF p1 = new PointF();
            PointF p2 = new PointF();

            // As in PaintScale, a plot area without height or width has no grid.
            if ( showGrid && r.Width > 0 && r.Height > 0 )
            {
                using ( Pen p = new Pen( gridColor, 1.0F ) )
                using ( Pen pen = new Pen( gridColor, 1.0F ) )
                {
                    // Dotted pattern of 1 pixel drawn and 5 skipped.
                    p.DashStyle = DashStyle.Custom;
                    p.DashPattern = new float[] { 1.0F, 5.0F };
                    pen.DashStyle = DashStyle.Custom;
                    pen.DashPattern = new float[] { 1.0F, 9.0F};

                    if ( showYAxisScale )
                    {
                        // Horizontal grid lines sit at the major Y tick heights from the top edge,
                        // stopping before the bottom edge, and end 5 pixels short of each side.
                        ticks = (float)Math.Round( ( yAxisMaximum-yAxisMinimum )/yAxisInterval, MidpointRounding.ToEven );
                        spacing = r.Height/ticks;

                        for ( float y = r.Top; y < 1.0F+r.Bottom-spacing; y += spacing )
                        {
                            p1 = new PointF( r.Left + 5, y );
                            p2 = new PointF( r.Right - 5, y );

                            g.DrawLine( p, p1, p2 );
                        }
                    }
                    if ( showXAxisScale )
                    {
                        // Vertical grid lines sit at the major X tick positions from the left
                        // edge, stopping before the right edge, 5 pixels short of top and bottom.
                        ticks = (float)Math.Round( ( xAxisMaximum-xAxisMinimum )/xAxisInterval, MidpointRounding.ToEven );
                        spacing = r.Width/ticks;

                        for ( float x = r.Left; x < 1.0F+r.Right-spacing; x += spacing )
                        {
                            p1 = new PointF( x, r.Top + 5 );
                            p2 = new PointF( x, r.Bottom - 5 );

                            g.DrawLine( p, p1, p2 );
                        }
                    }
                }
            }
        }

        private void CalculateCoordinates()
        {
            // The array is reallocated only when the number of stored samples changed.
            if ( count != coordinates.Length )
                coordinates = new PointF[count];

            float x,y;
            // The width is divided among all capacity slots rather than the X range, so a full
            // ring spans the plot; k turns value units into pixels, 4 for a 0 to 50 range over a
            // height of 200.
            float dx = displayRectangle.Width / (float)values.Length;
            float k = displayRectangle.Height / ( yAxisMaximum - yAxisMinimum );
            // Empty slots are skipped on the left so the newest sample lands in the last slot:
            // with capacity 100, width 400 and 10 samples, dx is 4 and the points run from 360 to
            // 396 pixels right of the left edge.
            x = displayRectangle.Left + (values.Length-count)*dx;
            int n;

            for ( n = 0; n < count; ++n )
            {
                // Samples are read oldest first, starting at start and wrapping around the ring.
                float v = values[ ( start + n ) % values.Length ];
                // The minimum maps to the bottom edge and the maximum to the top: with k = 4, a
                // value of 25 sits 100 pixels above the bottom.
                y = displayRectangle.Bottom - k * ( v - yAxisMinimum );
                coordinates[n] = new PointF( x, y );
                x += dx; 
            }
        }
        #endregion
    }
}
