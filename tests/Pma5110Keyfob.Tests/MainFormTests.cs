/*
 * Drives the main window end to end against scripted receiver boards and checks what it shows.
 * Each test first calls Open, which plugs a board described by a name and an optional script of
 * lines before the window is built, so the window finds that board as it starts. Find and the
 * Status and ReceiverLed properties read controls by name, and Board.Until waits on conditions
 * that change only after the board's scripted data arrives. Device changes are pushed into the
 * window by hand through the internal SendMessage. Dispose closes whatever window a test left
 * open.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Pma5110Keyfob.UsbCommunication;
using Xunit;

namespace Pma5110Keyfob.Tests
{
    /// <summary>
    /// The main window as Program creates it, joined to the receiver boards of the stand-in.
    /// </summary>
    public class MainFormTests : IDisposable
    {
        /// <summary>
        /// Created anew by Open in each test; Dispose relies on Open having run.
        /// </summary>
        private MainForm form;

        /// <summary>
        /// The board must be plugged before MainForm is constructed, so the window sees it at
        /// start. DoEvents then handles the messages that showing the window queued.
        /// </summary>
        private void Open(string board, params string[] script)
        {
            Board.Plug(board, script: script);
            this.form = new MainForm();
            this.form.Show();
            Application.DoEvents();
        }

        public void Dispose()
        {
            // Closing a shown window disposes it, so this check skips a window that a test such as
            // ClosingTheWindowClosesTheBoards has already closed.
            if (!this.form.IsDisposed)
            {
                this.form.Close();
            }
        }

        private T Find<T>(string name) where T : Control
        {
            // The search goes through nested controls, and Single throws unless exactly one
            // control carries the name, so a renamed or duplicated control fails the test at once.
            return (T)this.form.Controls.Find(name, true).Single();
        }

        private string Status
        {
            get { return this.Find<StatusStrip>("statusStrip").Items["statusLabel"].Text; }
        }

        private LedState ReceiverLed
        {
            get { return this.Find<LedControl>("receiverLed").LedState; }
        }

        // Under Mono/X11 no WM_DEVICECHANGE arrives; Mono's own SendMessage delivers one.
        private void SendDeviceChange()
        {
            // Msg and XplatUI are internal, so both are reached by reflection. The overload is
            // picked by its exact parameter list.
            Type msg = typeof(Form).Assembly.GetType("System.Windows.Forms.Msg");
            MethodInfo send = typeof(Form).Assembly.GetType("System.Windows.Forms.XplatUI").GetMethod("SendMessage",
                BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public, null, new[] { typeof(IntPtr), msg, typeof(IntPtr), typeof(IntPtr) }, null);
            // Sends message number 537 to the window's handle with wParam 0x8004 and lParam zero,
            // converted to the internal Msg enum because SendMessage expects that type.
            send.Invoke(null, new object[] { this.form.Handle, Enum.ToObject(msg, 537), (IntPtr)0x8004, IntPtr.Zero });
        }

        [Fact]
        public void StartShowsTheHouseAndEveryControl()
        {
            this.Open(Board.Module);

            Assert.True(this.form.Visible);
            Assert.Equal("Pelrebex PMAfob Home Automation Demo", this.form.Text);
            Assert.Equal(DockStyle.Fill, this.Find<PictureControl>("pictureControl").Dock);
            Assert.Equal("Receiver", this.Find<LedControl>("receiverLed").Text);
            Assert.Equal("Key", this.Find<LedControl>("keyLed").Text);
            Assert.True(this.Find<BatteryControl>("batteryControl").Visible);
            GaugeControl gauge = this.Find<GaugeControl>("gaugeControl");
            Assert.Equal("°C", gauge.UnitLabel);
            Assert.Equal(new[] { 0f, 50f }, new[] { gauge.Minimum, gauge.Maximum });
            GraphControl graph = this.Find<GraphControl>("graphControl");
            Assert.Equal(new[] { 0f, 50f }, new[] { graph.YAxisMinimum, graph.YAxisMaximum });
            Assert.Equal("About", this.Find<ToolStrip>("toolStrip").Items["aboutButton"].Text);
        }

        [Fact]
        public void AConnectedBoardLightsTheReceiverLedAndIsNamedWithTheDriverVersions()
        {
            this.Open(Board.Module);

            Assert.Equal(LedState.On, this.ReceiverLed);
            // The status names the board, its serial in brackets, and the library and driver
            // versions it reports.
            Assert.Equal("Receiver: TDA5230 USB Module (FTSTUB01), FTDI library 1.2.3, driver 1.2.3", this.Status);
        }

        [Fact]
        public void WithoutABoardTheReceiverLedStaysOff()
        {
            this.Open("none");

            Assert.Equal(LedState.Off, this.ReceiverLed);
            Assert.Equal("No receiver connected.", this.Status);
        }

        [Fact]
        public void DeviceChangeMessagesFollowUnpluggingAndPlugging()
        {
            this.Open(Board.Module);

            // Re-plugging under a new serial shows that the window reads the board again after the
            // message and is not reusing the earlier connection.
            Board.Plug(Board.Module, "FTSTUB02");
            this.SendDeviceChange();
            Assert.True(Board.Until(() => this.Status.Contains("(FTSTUB02)")), this.Status);
            Assert.Equal(LedState.On, this.ReceiverLed);

            Board.Plug("none");
            this.SendDeviceChange();
            Assert.True(Board.Until(() => this.ReceiverLed == LedState.Off));
            Assert.Equal("No receiver connected.", this.Status);
        }

        [Fact]
        public void TelegramsSwitchTheHouseAndShowBatteryAndTemperature()
        {
            this.Open(Board.Module,
                "fob 01 32 19",   // table lamp on, 50 %, 25 °C
                "fob 02 ff f6",   // floor lamp on, above 100 % counts as 100 %, -10 °C
                "fob 03 50",      // 16 valid bits: changes nothing
                "fob 03 10 1e",   // ceiling light on, 16 %, 30 °C
                "fob 04 10 14",
                "fob 05 10 14",
                "fob 07 0a 14",   // no device for button 7
                "fob 06 0a 14",
                "fob 01 0a 14");  // table lamp off again
            PictureControl picture = this.Find<PictureControl>("pictureControl");
            GaugeControl gauge = this.Find<GaugeControl>("gaugeControl");

            DisplayStyle expected = DisplayStyle.FloorLamp | DisplayStyle.CeilingLamp | DisplayStyle.Aircondition
                | DisplayStyle.Radiator | DisplayStyle.CloseGarageDoor;
            // Nine telegrams give this result: the table lamp is switched on and then off, button
            // 7 has no device, and the 16-bit telegram is dropped.
            Assert.True(Board.Until(() => picture.DisplayStyle == expected), picture.DisplayStyle.ToString());
            // The last valid telegram carries 0x0a, that is 10 %, so the fill level is 0.1.
            Assert.Equal(0.1f, this.Find<BatteryControl>("batteryControl").FillLevel);
            // The gauge shows the last temperature, 0x14 = 20 °C, and keeps the highest one seen,
            // 0x1e = 30 °C.
            Assert.Equal(20f, gauge.Value);
            Assert.Equal(30f, gauge.MaximumValue);
            // Eight of the nine telegrams are plotted, because only the 16-bit one is dropped. The
            // one for button 7 still counts.
            Assert.Equal(8, this.Find<GraphControl>("graphControl").Count);
        }

        [Fact]
        public void TheKeyLedFollowsTheKeyOnTheUwLinkBoard()
        {
            // Two telegrams keep the key in for a while.
            this.Open(Board.UwLink, "key 00 11 22 33 44 55 66 77 88 99 aa bb cc dd ee ff", "fob 01 10 14", "fob 01 10 14", "nokey");
            LedControl keyLed = this.Find<LedControl>("keyLed");

            // The LED has to be seen on first and then off, so it must follow both the key line
            // and the nokey line.
            Assert.True(Board.Until(() => keyLed.LedState == LedState.On));
            Assert.True(Board.Until(() => keyLed.LedState == LedState.Off));
        }

        [Fact]
        public void AboutButtonOpensTheAboutBoxWithTheVersion()
        {
            this.Open(Board.Module);
            string text = null;
            int openForms = 0;
            // The delegate is queued before the click. The checks below need it to have run before
            // PerformClick returns, which happens when the click runs a message loop of its own,
            // as a modal dialog does.
            this.form.BeginInvoke(new MethodInvoker(delegate
            {
                Form about = Application.OpenForms.Cast<Form>().OfType<AboutBox>().Single();
                text = about.Controls.Find("infoLabel", true).Single().Text;
                // Mono has no MSInfo32 key: the click does nothing.
                ((Button)about.Controls.Find("systemInfoButton", true).Single()).PerformClick();
                // Expected to be 2: the main window and the About box.
                openForms = Application.OpenForms.Count;
                about.Close();
            }));

            ((ToolStripButton)this.Find<ToolStrip>("toolStrip").Items["aboutButton"]).PerformClick();

            Assert.Contains("Version 1.0", text);
            Assert.Equal(2, openForms);
        }

        [Fact]
        public void ClosingTheWindowClosesTheBoards()
        {
            this.Open(Board.Module);
            // Single also checks that exactly one board is connected, and the ports must be open
            // before closing so that the last check proves something.
            Tda5230Device device = Tda5230DeviceManager.Instance.GetConnectedTda5230Devices().Single();
            Assert.True(device.IsPortAOpen && device.IsPortBOpen);

            this.form.Close();

            Assert.False(Tda5230DeviceManager.Instance.Enabled);
            Assert.Empty(Tda5230DeviceManager.Instance.GetConnectedTda5230Devices());
            Assert.False(device.IsPortAOpen || device.IsPortBOpen);
        }
    }
}
