using System;
using System.Drawing;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace Pma5110Keyfob.Tests
{
    /// <summary>
    /// The rules of the controls that the main window shows.
    /// </summary>
    public class ControlTests
    {
        private static Bitmap Draw(Control control)
        {
            Bitmap bitmap = new Bitmap(control.Width, control.Height);
            control.DrawToBitmap(bitmap, new Rectangle(Point.Empty, control.Size));
            return bitmap;
        }

        // Paints a control on a thread of its own, so a paint that never ends fails the test.
        private static bool DrawsInTime(Func<Control> create)
        {
            Thread thread = new Thread(() => Draw(create())) { IsBackground = true };
            thread.Start();
            return thread.Join(10000);
        }

        [Fact]
        public void GraphKeepsTheNewestValuesOfItsCapacityOnItsScale()
        {
            GraphControl graph = new GraphControl { Capacity = 3, Size = new Size(300, 200) };
            foreach (float value in new[] { 10f, 0f, 50f, 25f })
            {
                graph.AppendValue(value);
            }
            Draw(graph);

            PointF[] points = (PointF[])typeof(GraphControl).GetField("coordinates", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(graph);
            // Oldest first: 0 on the bottom, 50 on the top, 25 between them at the right.
            Assert.Equal(3, graph.Count);
            Assert.True(points[0].X < points[1].X && points[1].X < points[2].X);
            Assert.True(points[0].Y > points[1].Y);
            Assert.Equal((points[0].Y + points[1].Y) / 2, points[2].Y, 3);

            graph.Clear();
            Assert.Equal(0, graph.Count);
        }

        [Theory]
        [InlineData(300, 24)]
        [InlineData(24, 200)]
        public void GraphWithoutRoomForItsPlotStillPaints(int width, int height)
        {
            // The border takes 12 pixels on each side, so no height or no width is left.
            Assert.True(DrawsInTime(() => new GraphControl { Size = new Size(width, height), ShowXAxisLabels = false, ShowYAxisLabels = false }));
        }

        [Fact]
        public void GaugeRejectsAnInvalidScale()
        {
            GaugeControl gauge = new GaugeControl { Minimum = 0, Maximum = 50 };

            Assert.Throws<ArgumentException>(() => gauge.Maximum = 0);
            Assert.Throws<ArgumentException>(() => gauge.Minimum = 51);
            Assert.Throws<ArgumentException>(() => gauge.Interval = 0);
            Assert.Throws<ArgumentException>(() => gauge.StartAngle = 360);
            Assert.Throws<ArgumentNullException>(() => gauge.UnitLabel = null);
            Assert.Throws<ArgumentException>(() => gauge.BarsBetweenNumbers = -1);
            Assert.Equal(new[] { 0f, 50f, 10f }, new[] { gauge.Minimum, gauge.Maximum, gauge.Interval });
        }

        [Fact]
        public void GaugeWithMoreBarsThanDegreesBetweenNumbersStillPaints()
        {
            Assert.True(DrawsInTime(() => new GaugeControl { BarsBetweenNumbers = 40 }));
        }

        [Fact]
        public void GaugeDrawsTheLastTickOfAFractionalScale()
        {
            GaugeControl gauge = new GaugeControl { Minimum = 0, Maximum = 1, Interval = 0.1f };
            Func<string, RectangleF> rect = name => (RectangleF)typeof(GaugeControl).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(gauge);
            RectangleF inner = rect("bar3Rect"), outer = rect("bar2Rect");
            // Ten steps of 30° from 230° end at -70°; the major tick there joins the two rectangles.
            double angle = -70 * Math.PI / 180;
            float radius = (inner.Width + outer.Width) / 4;
            int x = (int)Math.Round(inner.X + inner.Width / 2 + radius * Math.Cos(angle));
            int y = (int)Math.Round(inner.Y + inner.Height / 2 - radius * Math.Sin(angle));

            Assert.True(Draw(gauge).GetPixel(x, y).R < 100);
        }

        [Fact]
        public void BatteryFillLevelLiesBetweenEmptyAndFull()
        {
            BatteryControl battery = new BatteryControl { FillLevel = 1f };

            Assert.Throws<ArgumentOutOfRangeException>(() => battery.FillLevel = 1.01f);
            Assert.Throws<ArgumentOutOfRangeException>(() => battery.FillLevel = -0.01f);
            Assert.Equal(1f, battery.FillLevel);
        }

        [Fact]
        public void LedWidthMakesRoomForTheLampBesideItsCaption()
        {
            LedControl led = new LedControl();
            Assert.Equal(new Size(21, 21), led.Size);

            led.Text = "Receiver";

            Assert.Equal(new Size(TextRenderer.MeasureText("Receiver", led.Font).Width + 21, 21), led.Size);
        }

        [Fact]
        public void LedRepaintsWhenItsCaptionChanges()
        {
            using (Form form = new Form())
            {
                LedControl led = new LedControl { AutoSize = false, Size = new Size(100, 21) };
                form.Controls.Add(led);
                form.Show();
                Application.DoEvents();
                int invalidated = 0;
                led.Invalidated += (sender, e) => invalidated++;

                led.Text = "Receiver";

                Assert.NotEqual(0, invalidated);
            }
        }

        [Theory]
        [InlineData(LedState.On, true, 255)]
        [InlineData(LedState.Off, true, 80)]
        [InlineData(LedState.Disabled, true, 0)]
        [InlineData(LedState.On, false, -1)]
        public void LedColourFollowsItsStateAndWhetherItIsEnabled(LedState state, bool enabled, int red)
        {
            LedControl led = new LedControl { LedType = LedType.Round, LedState = state, Enabled = enabled, BackColor = Color.Blue };

            Color centre = Draw(led).GetPixel(10, 10);

            Assert.Equal(red < 0 ? Color.Blue.ToArgb() : Color.FromArgb(red, 0, 0).ToArgb(), centre.ToArgb());
        }

        [Fact]
        public void PictureIsScaledIntoThePaddedControlWithItsOverlays()
        {
            PictureControl picture = new PictureControl { Padding = new Padding(10), BackColor = Color.Blue };
            Assert.Equal(new Size(1439, 838), picture.GetPreferredSize(Size.Empty));

            // Half the size: the table lamp lands at half its offset from the padded corner.
            picture.Size = new Size(729, 429);
            picture.DisplayStyle = DisplayStyle.TableLamp;
            Bitmap bitmap = Draw(picture);

            Assert.Equal(Color.Blue.ToArgb(), bitmap.GetPixel(5, 5).ToArgb());
            Assert.Equal(Color.FromArgb(255, 215, 0).ToArgb(), bitmap.GetPixel(10 + 346 + 20, 10 + 165 + 20).ToArgb());
            Assert.NotEqual(Color.FromArgb(255, 215, 0).ToArgb(), bitmap.GetPixel(10 + 346 - 20, 10 + 165 + 20).ToArgb());

            // A few pixels still hold the house, shrunk to at least a pixel each.
            picture.Padding = Padding.Empty;
            picture.Size = new Size(4, 3);
            Assert.Equal(Color.Blue.ToArgb(), Draw(picture).GetPixel(3, 2).ToArgb());
        }

        [Fact]
        public void GarageDoorClosesOverItsFramesAndOpensAgain()
        {
            PictureControl picture = new PictureControl { Size = new Size(1419, 818) };
            Color door = Color.FromArgb(150, 90, 40);
            // The door runs down from the top of the garage (38, 278; 250 x 220).
            Func<int, bool> doorAt = y => Draw(picture).GetPixel(100, 278 + y).ToArgb() == door.ToArgb();
            Assert.False(doorAt(5));

            picture.DisplayStyle = DisplayStyle.CloseGarageDoor;
            Assert.True(Board.Until(() => doorAt(5) && !doorAt(215)));
            Assert.True(Board.Until(() => doorAt(215)));

            picture.DisplayStyle = 0;
            Assert.True(Board.Until(() => !doorAt(5)));
        }
    }
}
