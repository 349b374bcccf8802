/*
 * Shows a fixed-size about dialog. Its text is the resource format string filled in with the
 * program's major.minor version, and its second button launches the Windows system information
 * tool. The constructor builds the controls first and then writes the label. The tool's path is
 * looked for in two registry places in turn, and the tool is started only if that file exists. Any
 * exception along the way is shown in an error box.
 */
namespace Pma5110Keyfob
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.IO;
    using Microsoft.Win32;
    using System.Reflection;
    using System.Windows.Forms;
    using Pma5110Keyfob.Properties;

    internal class AboutBox : Form
    {
        // Fields
        private IContainer components;
        private Label infoLabel;
        private Button okButton;

        // Methods
        public AboutBox()
        {
            this.InitializeComponent();
            // Must come after InitializeComponent, because infoLabel does not exist until that
            // call creates it.
            this.infoLabel.Text = string.Format(Resources.AboutBoxInfoString, this.AssemblyVersion);
        }

        private void systemInfoButton_Click(object sender, EventArgs e)
        {
            StartMsInfo32();
        }

        private static void StartMsInfo32()
        {
            string keyname = null;
            try
            {
                // Microsoft Windows XP, 2000, NT
                RegistryKey regkey = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Shared Tools\MSInfo");
                if(regkey != null)
                {
                    // A value of some other type becomes null through "as string", which sends the
                    // search on to the second key.
                    keyname = regkey.GetValue("Path") as string;
                    regkey.Close();
                }

                // The second key is tried only when the first gave no path. It holds a folder
                // rather than a file, so the file name is appended to it.
                if(keyname == null)
                {
                    // Microsoft Windows 98, ME
                    regkey = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Shared Tools Location");
                    if(regkey != null)
                    {
                        keyname = regkey.GetValue("MSInfo") as string;
                        regkey.Close();
                        if(keyname != null)
                        {
                            keyname = Path.Combine(keyname, "MSInfo32.exe");
                        }
                    }
                }

                // If no path is found or the file is missing, the click does nothing and shows no
                // message.
                if(keyname != null && File.Exists(keyname))
                {
                    Process.Start(keyname);
                }
            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.ToString(), @"Failed to start MSInfo32.exe", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if(disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        // Properties
        public string AssemblyVersion
        {
            get
            {
                return Assembly.GetExecutingAssembly().GetName().Version.ToString(2);
            }
        }

        private void InitializeComponent()
        {
            this.infoLabel = new System.Windows.Forms.Label();
            this.okButton = new System.Windows.Forms.Button();
            System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            System.Windows.Forms.PictureBox logoPictureBox = new System.Windows.Forms.PictureBox();
            System.Windows.Forms.FlowLayoutPanel flowLayoutPanel2 = new System.Windows.Forms.FlowLayoutPanel();
            System.Windows.Forms.Button systemInfoButton = new System.Windows.Forms.Button();
            flowLayoutPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(logoPictureBox)).BeginInit();
            flowLayoutPanel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // flowLayoutPanel1
            // 
            flowLayoutPanel1.AutoSize = true;
            flowLayoutPanel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            flowLayoutPanel1.Controls.Add(logoPictureBox);
            flowLayoutPanel1.Controls.Add(this.infoLabel);
            flowLayoutPanel1.Controls.Add(flowLayoutPanel2);
            flowLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            flowLayoutPanel1.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            flowLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            flowLayoutPanel1.Margin = new System.Windows.Forms.Padding(0);
            flowLayoutPanel1.Name = "flowLayoutPanel1";
            flowLayoutPanel1.Size = new System.Drawing.Size(341, 203);
            flowLayoutPanel1.TabIndex = 0;
            // 
            // logoPictureBox
            // 
            logoPictureBox.Image = Resources.bannrbmp;
            logoPictureBox.Location = new System.Drawing.Point(0, 0);
            logoPictureBox.Margin = new System.Windows.Forms.Padding(0);
            logoPictureBox.Name = "logoPictureBox";
            logoPictureBox.Size = new System.Drawing.Size(338, 58);
            logoPictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            logoPictureBox.TabIndex = 0;
            logoPictureBox.TabStop = false;
            // 
            // infoLabel
            // 
            this.infoLabel.AutoSize = true;
            this.infoLabel.Location = new System.Drawing.Point(3, 58);
            this.infoLabel.Name = "infoLabel";
            this.infoLabel.Padding = new System.Windows.Forms.Padding(9);
            this.infoLabel.Size = new System.Drawing.Size(18, 31);
            this.infoLabel.TabIndex = 1;
            // 
            // flowLayoutPanel2
            // 
            flowLayoutPanel2.AutoSize = true;
            flowLayoutPanel2.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            flowLayoutPanel2.Controls.Add(this.okButton);
            flowLayoutPanel2.Controls.Add(systemInfoButton);
            flowLayoutPanel2.Location = new System.Drawing.Point(3, 92);
            flowLayoutPanel2.Name = "flowLayoutPanel2";
            flowLayoutPanel2.Padding = new System.Windows.Forms.Padding(9);
            flowLayoutPanel2.Size = new System.Drawing.Size(192, 47);
            flowLayoutPanel2.TabIndex = 2;
            // 
            // okButton
            // 
            this.okButton.AutoSize = true;
            this.okButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.okButton.Location = new System.Drawing.Point(12, 12);
            this.okButton.Margin = new System.Windows.Forms.Padding(3, 3, 9, 3);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(75, 23);
            this.okButton.TabIndex = 1;
            this.okButton.Text = "OK";
            this.okButton.UseVisualStyleBackColor = true;
            // 
            // systemInfoButton
            // 
            systemInfoButton.AutoSize = true;
            systemInfoButton.Location = new System.Drawing.Point(105, 12);
            systemInfoButton.Margin = new System.Windows.Forms.Padding(9, 3, 3, 3);
            systemInfoButton.Name = "systemInfoButton";
            systemInfoButton.Size = new System.Drawing.Size(75, 23);
            systemInfoButton.TabIndex = 1;
            systemInfoButton.Text = "Systeminfo";
            systemInfoButton.UseVisualStyleBackColor = true;
            systemInfoButton.Click += new System.EventHandler(this.systemInfoButton_Click);
            // 
            // AboutBox
            // 
            this.AcceptButton = okButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.CancelButton = okButton;
            this.ClientSize = new System.Drawing.Size(341, 203);
            this.Controls.Add(flowLayoutPanel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AboutBox";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "About Pelrebex PMAfob Home Automation Demo";
            flowLayoutPanel1.ResumeLayout(false);
            flowLayoutPanel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(logoPictureBox)).EndInit();
            flowLayoutPanel2.ResumeLayout(false);
            flowLayoutPanel2.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }

} // namespace
