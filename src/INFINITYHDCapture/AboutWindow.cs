/*
 * Fills the About dialog's label with the running assembly's name and version and, only when the
 * caller says the camera is started, that camera's serial number, firmware version and driver
 * version.
 */
namespace INFINITYHDCapture
{
    using Quabevel;
    using System.Windows.Forms;

    /// <summary>
    /// About dialog: the program's name and version and the connected camera's identity.
    /// </summary>
    public class AboutWindow : Form
    {
        private Label m_lblAbout;
        private Button m_btnOk;

        public AboutWindow(HdCamSilverado camera, bool isCamStarted)
        {
            this.InitializeComponent();
            System.Reflection.AssemblyName program = typeof(AboutWindow).Assembly.GetName();
            // The conditional evaluates only the branch taken, so camera is not read when
            // isCamStarted is false.
            this.m_lblAbout.Text = program.Name + " " + program.Version + "\n\n"
                + (isCamStarted
                    ? "Camera serial number: " + camera.CameraSerialNumber
                        + "\nFirmware version: " + camera.FirmwareVersion
                        + "\nDriver version: " + camera.DriverVersionString
                    : "No camera is connected.");
        }

        private void InitializeComponent()
        {
            this.m_lblAbout = new System.Windows.Forms.Label();
            this.m_btnOk = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // m_lblAbout
            // 
            this.m_lblAbout.Location = new System.Drawing.Point(12, 12);
            this.m_lblAbout.Name = "m_lblAbout";
            this.m_lblAbout.Size = new System.Drawing.Size(268, 90);
            this.m_lblAbout.TabIndex = 0;
            // 
            // m_btnOk
            // 
            this.m_btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.m_btnOk.Location = new System.Drawing.Point(205, 110);
            this.m_btnOk.Name = "m_btnOk";
            this.m_btnOk.Size = new System.Drawing.Size(75, 23);
            this.m_btnOk.TabIndex = 1;
            this.m_btnOk.Text = "OK";
            this.m_btnOk.UseVisualStyleBackColor = true;
            // 
            // AboutWindow
            // 
            this.AcceptButton = this.m_btnOk;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(292, 145);
            this.Controls.Add(this.m_lblAbout);
            this.Controls.Add(this.m_btnOk);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AboutWindow";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "About";
            this.ResumeLayout(false);
        }
    }
}
