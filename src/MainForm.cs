/*
 * The main window. It shows the house with the devices that the keyfob switches, the receiver and
 * key LEDs, the keyfob's battery and its temperature on a gauge and a graph. When it loads, it
 * enables the device manager, opens each receiver board that connects and shows every telegram
 * the board receives. Closing it closes the boards.
 */
namespace Pma5110Keyfob
{
    using System;
    using System.Windows.Forms;
    using Pma5110Keyfob.Properties;
    using Pma5110Keyfob.UsbCommunication;

    internal class MainForm : Form
    {
        // Fields
        private PictureControl pictureControl;
        private LedControl receiverLed;
        private LedControl keyLed;
        private BatteryControl batteryControl;
        private GaugeControl gaugeControl;
        private GraphControl graphControl;
        private ToolStripStatusLabel statusLabel;

        // Methods
        public MainForm()
        {
            this.InitializeComponent();
        }

        private void MainForm_Load(object sender, EventArgs e)
        {
            Tda5230DeviceManager manager = Tda5230DeviceManager.Instance;
            manager.Tda5230DeviceConnected += this.manager_Tda5230DeviceConnected;
            manager.Tda5230DeviceDisconnected += this.manager_Tda5230DeviceDisconnected;
            // Device-change messages to this window refresh the list of boards.
            manager.WindowHandle = this.Handle;
            manager.IsMessageFilteringEnabled = true;
            manager.Enabled = true;
        }

        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            Tda5230DeviceManager manager = Tda5230DeviceManager.Instance;
            // The boards are closed while the controls that show them still exist.
            manager.Enabled = false;
            manager.Tda5230DeviceConnected -= this.manager_Tda5230DeviceConnected;
            manager.Tda5230DeviceDisconnected -= this.manager_Tda5230DeviceDisconnected;
        }

        private void manager_Tda5230DeviceConnected(object sender, Tda5230DeviceChangedEventArgs args)
        {
            // The manager's own message loop raises this on its thread.
            if(this.InvokeRequired)
            {
                this.BeginInvoke(new Tda5230DeviceChangedHandler(this.manager_Tda5230DeviceConnected), sender, args);
                return;
            }

            Tda5230Device device = args.Tda5230Device;
            try
            {
                device.Open();
                device.DataRate = 1000;
                device.ResetTda5230();
                device.TdaInterruptReceived += this.device_TdaInterruptReceived;
                device.KeyInserted += this.device_KeyInserted;
                device.KeyRemoved += this.device_KeyRemoved;

                Tda5230DeviceManager manager = Tda5230DeviceManager.Instance;
                this.receiverLed.LedState = LedState.On;
                this.statusLabel.Text = string.Format("Receiver: {0} ({1}), FTDI library {2}, driver {3}",
                    device.Description, device.SerialNumber, manager.FtdiLibraryVersion, manager.FtdiDriverVersion);
            }
            catch(Exception ex)
            {
                this.receiverLed.LedState = LedState.Off;
                this.statusLabel.Text = ex.Message;
            }
        }

        private void manager_Tda5230DeviceDisconnected(object sender, Tda5230DeviceChangedEventArgs args)
        {
            if(this.InvokeRequired)
            {
                this.BeginInvoke(new Tda5230DeviceChangedHandler(this.manager_Tda5230DeviceDisconnected), sender, args);
                return;
            }

            this.receiverLed.LedState = LedState.Off;
            this.keyLed.LedState = LedState.Off;
            this.statusLabel.Text = "No receiver connected.";
        }

        private void device_TdaInterruptReceived(object sender, TdaInterruptEventArgs e)
        {
            // The board raises this on a pool thread.
            if(this.InvokeRequired)
            {
                this.BeginInvoke(new EventHandler<TdaInterruptEventArgs>(this.device_TdaInterruptReceived), sender, e);
                return;
            }

            // A telegram carries the button, the battery charge and the temperature, one byte each.
            if(e.ValidBits < 24)
            {
                return;
            }

            byte[] telegram = e.FifoData;
            switch(telegram[0])
            {
                case 1:
                    this.pictureControl.DisplayStyle ^= DisplayStyle.TableLamp;
                    break;
                case 2:
                    this.pictureControl.DisplayStyle ^= DisplayStyle.FloorLamp;
                    break;
                case 3:
                    this.pictureControl.DisplayStyle ^= DisplayStyle.CeilingLamp;
                    break;
                case 4:
                    this.pictureControl.DisplayStyle ^= DisplayStyle.Aircondition;
                    break;
                case 5:
                    this.pictureControl.DisplayStyle ^= DisplayStyle.Radiator;
                    break;
                case 6:
                    this.pictureControl.DisplayStyle ^= DisplayStyle.CloseGarageDoor;
                    break;
            }

            this.batteryControl.FillLevel = Math.Min((int)telegram[1], 100) / 100f;

            float temperature = (sbyte)telegram[2];
            this.gaugeControl.Value = temperature;
            if(temperature > this.gaugeControl.MaximumValue)
            {
                this.gaugeControl.MaximumValue = temperature;
            }
            this.graphControl.AppendValue(temperature);
        }

        private void device_KeyInserted(object sender, KeyInsertedEventArgs e)
        {
            this.BeginInvoke(new MethodInvoker(delegate { this.keyLed.LedState = LedState.On; }));
        }

        private void device_KeyRemoved(object sender, EventArgs e)
        {
            this.BeginInvoke(new MethodInvoker(delegate { this.keyLed.LedState = LedState.Off; }));
        }

        private void aboutButton_Click(object sender, EventArgs e)
        {
            using(AboutBox aboutBox = new AboutBox())
            {
                aboutBox.ShowDialog(this);
            }
        }

        private void InitializeComponent()
        {
            this.pictureControl = new Pma5110Keyfob.PictureControl();
            this.receiverLed = new Pma5110Keyfob.LedControl();
            this.keyLed = new Pma5110Keyfob.LedControl();
            this.batteryControl = new Pma5110Keyfob.BatteryControl();
            this.gaugeControl = new Pma5110Keyfob.GaugeControl();
            this.graphControl = new Pma5110Keyfob.GraphControl();
            this.statusLabel = new System.Windows.Forms.ToolStripStatusLabel();
            System.Windows.Forms.ToolStrip toolStrip = new System.Windows.Forms.ToolStrip();
            System.Windows.Forms.ToolStripButton aboutButton = new System.Windows.Forms.ToolStripButton();
            System.Windows.Forms.StatusStrip statusStrip = new System.Windows.Forms.StatusStrip();
            System.Windows.Forms.Panel sidePanel = new System.Windows.Forms.Panel();
            toolStrip.SuspendLayout();
            statusStrip.SuspendLayout();
            sidePanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolStrip
            // 
            toolStrip.Items.Add(aboutButton);
            toolStrip.Name = "toolStrip";
            toolStrip.TabIndex = 0;
            // 
            // aboutButton
            // 
            aboutButton.Image = Resources.information;
            aboutButton.Name = "aboutButton";
            aboutButton.Text = "About";
            aboutButton.Click += new System.EventHandler(this.aboutButton_Click);
            // 
            // statusStrip
            // 
            statusStrip.Items.Add(this.statusLabel);
            statusStrip.Name = "statusStrip";
            statusStrip.TabIndex = 3;
            // 
            // statusLabel
            // 
            this.statusLabel.Name = "statusLabel";
            this.statusLabel.Text = "No receiver connected.";
            // 
            // sidePanel
            // 
            sidePanel.Controls.Add(this.receiverLed);
            sidePanel.Controls.Add(this.keyLed);
            sidePanel.Controls.Add(this.batteryControl);
            sidePanel.Controls.Add(this.gaugeControl);
            sidePanel.Controls.Add(this.graphControl);
            sidePanel.Dock = System.Windows.Forms.DockStyle.Right;
            sidePanel.Name = "sidePanel";
            sidePanel.Size = new System.Drawing.Size(260, 640);
            sidePanel.TabIndex = 2;
            // 
            // receiverLed
            // 
            this.receiverLed.LedColor = System.Drawing.Color.Lime;
            this.receiverLed.Location = new System.Drawing.Point(10, 10);
            this.receiverLed.Name = "receiverLed";
            this.receiverLed.Text = "Receiver";
            // 
            // keyLed
            // 
            this.keyLed.LedColor = System.Drawing.Color.Yellow;
            this.keyLed.Location = new System.Drawing.Point(10, 36);
            this.keyLed.Name = "keyLed";
            this.keyLed.Text = "Key";
            // 
            // batteryControl
            // 
            this.batteryControl.Location = new System.Drawing.Point(170, 10);
            this.batteryControl.Name = "batteryControl";
            this.batteryControl.Size = new System.Drawing.Size(40, 80);
            // 
            // gaugeControl
            // 
            this.gaugeControl.Location = new System.Drawing.Point(9, 100);
            this.gaugeControl.Maximum = 50F;
            this.gaugeControl.Minimum = 0F;
            this.gaugeControl.Interval = 5F;
            this.gaugeControl.Decimals = 0;
            this.gaugeControl.Name = "gaugeControl";
            this.gaugeControl.UnitLabel = "°C";
            // 
            // graphControl
            // 
            this.graphControl.Caption = "Temperature";
            this.graphControl.Location = new System.Drawing.Point(0, 350);
            this.graphControl.Name = "graphControl";
            this.graphControl.Size = new System.Drawing.Size(260, 200);
            this.graphControl.YAxisMaximum = 50F;
            this.graphControl.YAxisMinimum = 0F;
            this.graphControl.YAxisDescription = "°C";
            // 
            // pictureControl
            // 
            this.pictureControl.BackColor = System.Drawing.Color.White;
            this.pictureControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pictureControl.Name = "pictureControl";
            this.pictureControl.TabIndex = 1;
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1100, 690);
            this.Controls.Add(this.pictureControl);
            this.Controls.Add(sidePanel);
            this.Controls.Add(statusStrip);
            this.Controls.Add(toolStrip);
            this.Name = "MainForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Pelrebex PMAfob Home Automation Demo";
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
            toolStrip.ResumeLayout(false);
            toolStrip.PerformLayout();
            statusStrip.ResumeLayout(false);
            statusStrip.PerformLayout();
            sidePanel.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }

} // namespace
