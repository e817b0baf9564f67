/*
 * A Windows Forms window that drives one camera: it connects at startup or on demand, grabs a BMP
 * frame and writes it to a numbered file, issues a capture command, sets exposure and lighting,
 * and keeps its output settings in the registry. Long camera work runs on three BackgroundWorkers.
 * Each start method checks the busy flags, disables conflicting controls and runs timerProg to
 * fill the progress bar, and the worker's progress or completion handler enables them again.
 * Camera events arrive through a native callback, and cameraEvent routes them to the same methods,
 * which marshal onto the UI thread with Invoke. The connect button's text doubles as connection
 * state: comparing it with resource string 747 means connected.
 */
namespace INFINITYHDCapture
{
    using Quabevel;
    using Quabevel.HdCam;
    using Microsoft.Win32;
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.IO;
    using System.Windows.Forms;

    /// <summary>
    /// Capture main form.
    /// </summary>
    public partial class MainWindow : Form
    {
        private const int WM_SYSCOMMAND = 0x0112;
        /// <summary>
        /// Makes InsertMenu treat its position argument as a zero-based index into the menu rather
        /// than as a command id.
        /// </summary>
        private const int MF_BYPOSITION = 0x0400;
        /// <summary>
        /// Command id of the inserted About item; WndProc matches it against the WParam of
        /// WM_SYSCOMMAND.
        /// </summary>
        private const int MENU_ABOUT = 1000;

        /// <summary>
        /// Windows.Form default constructor.
        /// </summary>
        public MainWindow()
        {
            // Camera index is 1-based; the constructor and connectCamera only connect when it
            // lies between 1 and the number of devices found.
            this.m_iCamDesired = 1;
            this.m_sZeroPadding = "";
            this.m_sStartNumber = ResourceStrings.GetString(639);
            this.m_sImageFormats = "";

            // Must run before any control is touched, because every statement below reads or
            // writes controls it creates.
            this.InitializeComponent();

            //
            // About entry in the system menu.
            //
            IntPtr systemMenu = Win32.GetSystemMenu(this.Handle, false);
            Win32.SetForegroundWindow(this.Handle);
            // Inserts the About item at index 7 of the window's system menu.
            Win32.InsertMenu(systemMenu, 7, MF_BYPOSITION, MENU_ABOUT, ResourceStrings.GetString(641));

            // Selecting index 0 fires format_change, which already copies the combo text into
            // m_sImageFormats.
            this.cbFormat.SelectedIndex = 0;
            this.m_sImageFormats = this.cbFormat.Text;
            // The default folder is the working directory with resource string 670 appended, the
            // same suffix browseButton_Click adds to a chosen folder.
            this.txtFilePath.Text = Directory.GetCurrentDirectory() + ResourceStrings.GetString(670);
            this.lblUpdatedPath.Text = ResourceStrings.GetString(672) + this.txtFileName.Text + this.m_sZeroPadding + this.m_sStartNumber + this.m_sImageFormats;
            this.m_saveLocation = this.txtFilePath.Text + this.txtFileName.Text + this.m_sZeroPadding + this.m_sStartNumber + this.m_sImageFormats;

            // Runs after the defaults so that stored values replace them; on any failure the
            // defaults, or the fields set before the failure, remain.
            loadSettings();

            String[] splitted = this.txtFilePath.Text.Split('\\');
            // The status names the previously written number, because timerProg_Tick raises the
            // start number after a successful grab. For example, start 5 shows number 4; a start
            // of 0 or 1 shows the start number itself.
            if (int.Parse(this.m_sStartNumber) - 1 > 0)
            {
                // With the panel collapsed, only the first backslash-separated part of the folder
                // is shown, followed by resource string 687. The tooltip always keeps the full
                // path, which status_DoubleClick opens.
                this.statusStrip1.Items[0].Text = splitted[0] + ResourceStrings.GetString(687) + this.txtFileName.Text
                    + this.m_sZeroPadding + (int.Parse(this.m_sStartNumber) - 1) + this.m_sImageFormats;
                this.m_ToolTip.SetToolTip(this.statusStrip1, this.txtFilePath.Text + this.txtFileName.Text
                    + this.m_sZeroPadding + (int.Parse(this.m_sStartNumber) - 1) + this.m_sImageFormats);
            }
            else
            {
                this.statusStrip1.Items[0].Text = splitted[0] + ResourceStrings.GetString(687) + this.txtFileName.Text
                    + this.m_sZeroPadding + this.m_sStartNumber + this.m_sImageFormats;
                this.m_ToolTip.SetToolTip(this.statusStrip1, this.txtFilePath.Text + this.txtFileName.Text
                    + this.m_sZeroPadding + this.m_sStartNumber + this.m_sImageFormats);
            }

            // Collapses the window. m_formWidth must be read before the resize, and the new width
            // is taken from the hidden marker's X position (216).
            this.m_panel.Hide();
            this.m_formWidth = this.Width;
            this.Size = new System.Drawing.Size(this.rbWidthMarker.Location.X, this.Height);
            this.m_btnOptions.Text = ResourceStrings.GetString(692);

            HdCamNative.HdCamDevDescriptionEx[] cameras = CameraApi.GetCameras();
            // The 1-based index is accepted only when it does not exceed the number of cameras
            // found.
            if (this.m_iCamDesired <= cameras.Length && this.m_iCamDesired > 0)
            {
                this.m_camera = new HdCamSilverado(this.m_iCamDesired);
                this.m_camera.Connect();
                this.m_camera.ExecuteCommand(ResourceStrings.GetString(705));
                // The trackbar range is 0 to 100, so the Value setter throws if the camera reports
                // a value outside it.
                this.m_trackBarExpControl.Value = this.m_camera.GetIntegerParameter(ResourceStrings.GetString(730));
                this.m_btnConnect.Text = ResourceStrings.GetString(747);
                this.isCamStarted = true;
                this.callbackInit = new HdCamNative.HdCamEventCallback(cameraEvent);
                // The mask 255 registers the callback for every event bit that cameraEvent switches
                // on (2, 4, 8, 16, 64).
                this.callbackResult = HdCamNative.HdCamRegisterEventCallback(this.m_camera.Handle, 255, this.callbackInit, 0);
            }
            // Without a camera, only the connect and options buttons stay usable, so the user can
            // retry through connectCamera.
            if (this.m_camera == null)
            {
                MessageBox.Show(ResourceStrings.GetString(758), ResourceStrings.GetString(476));
                this.m_btnGrab.Enabled = false;
                this.m_btnCapture.Enabled = false;
                this.m_trackBarExpControl.Enabled = false;
                this.chkLighting.Enabled = false;
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // components owns the timer and the tooltip, which InitializeComponent creates
                // with it as their container.
                if (this.components != null)
                {
                    this.components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds every control, with names and texts from ResourceStrings, and wires all the
        /// handlers below. The trackbar sends Scroll to set exposure and KeyUp/MouseUp to apply it.
        /// bw_capture gets no completion handler, so capture_ProgressChanged alone releases its
        /// controls. bw_lighting reports no progress; lighting_Completed releases them instead.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(MainWindow));
            this.m_btnGrab = new System.Windows.Forms.Button();
            this.m_btnCapture = new System.Windows.Forms.Button();
            this.m_btnConnect = new System.Windows.Forms.Button();
            this.m_btnOptions = new System.Windows.Forms.Button();
            this.m_progressBar = new System.Windows.Forms.ProgressBar();
            this.m_panel = new System.Windows.Forms.Panel();
            this.grpOutput = new System.Windows.Forms.GroupBox();
            this.chkLighting = new System.Windows.Forms.CheckBox();
            this.cbFormat = new System.Windows.Forms.ComboBox();
            this.lblFormat = new System.Windows.Forms.Label();
            this.lblDigits = new System.Windows.Forms.Label();
            this.lblStartNumber = new System.Windows.Forms.Label();
            this.m_numUpDownStartNumber = new System.Windows.Forms.NumericUpDown();
            this.m_numUpDownDigits = new System.Windows.Forms.NumericUpDown();
            this.lblUpdatedPath = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.txtFileName = new System.Windows.Forms.TextBox();
            this.label11 = new System.Windows.Forms.Label();
            this.btnBrowse = new System.Windows.Forms.Button();
            this.txtFilePath = new System.Windows.Forms.TextBox();
            this.grpExposure = new System.Windows.Forms.GroupBox();
            this.m_trackBarExpControl = new System.Windows.Forms.TrackBar();
            this.m_lblExposure = new System.Windows.Forms.Label();
            this.m_lblExpControl = new System.Windows.Forms.Label();
            this.timerProg = new System.Windows.Forms.Timer(this.components);
            this.bw_grab = new System.ComponentModel.BackgroundWorker();
            this.bw_capture = new System.ComponentModel.BackgroundWorker();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.statusLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.m_ToolTip = new System.Windows.Forms.ToolTip(this.components);
            this.rbWidthMarker = new System.Windows.Forms.RadioButton();
            this.bw_lighting = new System.ComponentModel.BackgroundWorker();
            this.m_panel.SuspendLayout();
            this.grpOutput.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_numUpDownStartNumber)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_numUpDownDigits)).BeginInit();
            this.grpExposure.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_trackBarExpControl)).BeginInit();
            this.statusStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_btnGrab
            // 
            this.m_btnGrab.Location = new System.Drawing.Point(22, 130);
            this.m_btnGrab.Name = ResourceStrings.GetString(783);
            this.m_btnGrab.Size = new System.Drawing.Size(168, 52);
            this.m_btnGrab.TabIndex = 3;
            this.m_btnGrab.Text = ResourceStrings.GetString(796);
            this.m_btnGrab.UseVisualStyleBackColor = true;
            this.m_btnGrab.Click += new EventHandler(grabButton_Click);
            // 
            // m_btnCapture
            // 
            this.m_btnCapture.Location = new System.Drawing.Point(21, 68);
            this.m_btnCapture.Name = ResourceStrings.GetString(811);
            this.m_btnCapture.Size = new System.Drawing.Size(168, 56);
            this.m_btnCapture.TabIndex = 2;
            this.m_btnCapture.Text = ResourceStrings.GetString(827);
            this.m_btnCapture.UseVisualStyleBackColor = true;
            this.m_btnCapture.Click += new EventHandler(take_image);
            // 
            // m_btnConnect
            // 
            this.m_btnConnect.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.m_btnConnect.Location = new System.Drawing.Point(22, 13);
            this.m_btnConnect.Name = ResourceStrings.GetString(842);
            this.m_btnConnect.Size = new System.Drawing.Size(167, 49);
            this.m_btnConnect.TabIndex = 1;
            this.m_btnConnect.Text = ResourceStrings.GetString(852);
            this.m_btnConnect.UseVisualStyleBackColor = true;
            this.m_btnConnect.Click += new EventHandler(connectButton_Click);
            // 
            // m_btnOptions
            // 
            this.m_btnOptions.Location = new System.Drawing.Point(109, 195);
            this.m_btnOptions.Name = ResourceStrings.GetString(862);
            this.m_btnOptions.Size = new System.Drawing.Size(81, 23);
            this.m_btnOptions.TabIndex = 4;
            this.m_btnOptions.Text = ResourceStrings.GetString(872);
            this.m_btnOptions.UseVisualStyleBackColor = true;
            this.m_btnOptions.Click += new EventHandler(optionsButton_Click);
            // 
            // m_progressBar
            // 
            this.m_progressBar.Location = new System.Drawing.Point(22, 195);
            this.m_progressBar.Name = ResourceStrings.GetString(885);
            this.m_progressBar.Size = new System.Drawing.Size(81, 23);
            this.m_progressBar.TabIndex = 5;
            this.m_progressBar.Visible = false;
            // 
            // m_panel
            // 
            this.m_panel.Controls.Add(this.grpOutput);
            this.m_panel.Controls.Add(this.grpExposure);
            this.m_panel.Location = new System.Drawing.Point(197, 6);
            this.m_panel.Name = ResourceStrings.GetString(898);
            this.m_panel.Size = new System.Drawing.Size(414, 220);
            this.m_panel.TabIndex = 7;
            // 
            // grpOutput
            // 
            this.grpOutput.Controls.Add(this.chkLighting);
            this.grpOutput.Controls.Add(this.cbFormat);
            this.grpOutput.Controls.Add(this.lblFormat);
            this.grpOutput.Controls.Add(this.lblDigits);
            this.grpOutput.Controls.Add(this.lblStartNumber);
            this.grpOutput.Controls.Add(this.m_numUpDownStartNumber);
            this.grpOutput.Controls.Add(this.m_numUpDownDigits);
            this.grpOutput.Controls.Add(this.lblUpdatedPath);
            this.grpOutput.Controls.Add(this.label8);
            this.grpOutput.Controls.Add(this.label6);
            this.grpOutput.Controls.Add(this.txtFileName);
            this.grpOutput.Controls.Add(this.label11);
            this.grpOutput.Controls.Add(this.btnBrowse);
            this.grpOutput.Controls.Add(this.txtFilePath);
            this.grpOutput.Location = new System.Drawing.Point(11, 80);
            this.grpOutput.Name = ResourceStrings.GetString(905);
            this.grpOutput.Size = new System.Drawing.Size(389, 137);
            this.grpOutput.TabIndex = 24;
            this.grpOutput.TabStop = false;
            this.grpOutput.Text = ResourceStrings.GetString(915);
            // 
            // chkLighting
            // 
            this.chkLighting.AutoSize = true;
            this.chkLighting.Location = new System.Drawing.Point(201, 109);
            this.chkLighting.Name = ResourceStrings.GetString(936);
            this.chkLighting.Size = new System.Drawing.Size(152, 17);
            this.chkLighting.TabIndex = 32;
            this.chkLighting.Text = ResourceStrings.GetString(961);
            this.chkLighting.UseVisualStyleBackColor = true;
            this.chkLighting.CheckedChanged += new EventHandler(lighting_change);
            // 
            // cbFormat
            // 
            this.cbFormat.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbFormat.FormattingEnabled = true;
            this.cbFormat.Items.AddRange(new object[] {
            ResourceStrings.GetString(986),
            ResourceStrings.GetString(991),
            ResourceStrings.GetString(996),
            ResourceStrings.GetString(1001)});
            this.cbFormat.Location = new System.Drawing.Point(200, 37);
            this.cbFormat.Name = ResourceStrings.GetString(1007);
            this.cbFormat.Size = new System.Drawing.Size(48, 21);
            this.cbFormat.TabIndex = 20;
            this.cbFormat.SelectedIndexChanged += new EventHandler(format_change);
            // 
            // lblFormat
            // 
            this.lblFormat.AutoSize = true;
            this.lblFormat.Location = new System.Drawing.Point(198, 23);
            this.lblFormat.Name = ResourceStrings.GetString(10);
            this.lblFormat.Size = new System.Drawing.Size(49, 13);
            this.lblFormat.TabIndex = 31;
            this.lblFormat.Text = ResourceStrings.GetString(1017);
            // 
            // lblDigits
            // 
            this.lblDigits.AutoSize = true;
            this.lblDigits.Location = new System.Drawing.Point(251, 23);
            this.lblDigits.Name = ResourceStrings.GetString(1028);
            this.lblDigits.Size = new System.Drawing.Size(43, 13);
            this.lblDigits.TabIndex = 30;
            this.lblDigits.Text = ResourceStrings.GetString(1040);
            // 
            // lblStartNumber
            // 
            this.lblStartNumber.AutoSize = true;
            this.lblStartNumber.Location = new System.Drawing.Point(313, 23);
            this.lblStartNumber.Name = ResourceStrings.GetString(1049);
            this.lblStartNumber.Size = new System.Drawing.Size(64, 13);
            this.lblStartNumber.TabIndex = 29;
            this.lblStartNumber.Text = ResourceStrings.GetString(1058);
            // 
            // m_numUpDownStartNumber
            // 
            this.m_numUpDownStartNumber.Location = new System.Drawing.Point(314, 38);
            this.m_numUpDownStartNumber.Maximum = new decimal(new int[] { 99999, 0, 0, 0 });
            this.m_numUpDownStartNumber.Name = ResourceStrings.GetString(1072);
            this.m_numUpDownStartNumber.Size = new System.Drawing.Size(67, 20);
            this.m_numUpDownStartNumber.TabIndex = 22;
            this.m_numUpDownStartNumber.ValueChanged += new EventHandler(num_change);
            // 
            // m_numUpDownDigits
            // 
            this.m_numUpDownDigits.Location = new System.Drawing.Point(254, 38);
            this.m_numUpDownDigits.Maximum = new decimal(new int[] { 5, 0, 0, 0 });
            this.m_numUpDownDigits.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.m_numUpDownDigits.Name = ResourceStrings.GetString(1089);
            this.m_numUpDownDigits.Size = new System.Drawing.Size(54, 20);
            this.m_numUpDownDigits.TabIndex = 21;
            this.m_numUpDownDigits.Value = new decimal(new int[] { 1, 0, 0, 0 });
            this.m_numUpDownDigits.ValueChanged += new EventHandler(digits_change);
            // 
            // lblUpdatedPath
            // 
            this.lblUpdatedPath.AutoSize = true;
            this.lblUpdatedPath.Location = new System.Drawing.Point(6, 119);
            this.lblUpdatedPath.Name = ResourceStrings.GetString(1109);
            this.lblUpdatedPath.Size = new System.Drawing.Size(84, 13);
            this.lblUpdatedPath.TabIndex = 28;
            this.lblUpdatedPath.Text = ResourceStrings.GetString(672);
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(6, 105);
            this.label8.Name = ResourceStrings.GetString(26);
            this.label8.Size = new System.Drawing.Size(50, 13);
            this.label8.TabIndex = 27;
            this.label8.Text = ResourceStrings.GetString(1119);
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(7, 23);
            this.label6.Name = ResourceStrings.GetString(1130);
            this.label6.Size = new System.Drawing.Size(68, 13);
            this.label6.TabIndex = 25;
            this.label6.Text = ResourceStrings.GetString(1139);
            // 
            // txtFileName
            // 
            this.txtFileName.Location = new System.Drawing.Point(10, 37);
            this.txtFileName.Name = ResourceStrings.GetString(1151);
            this.txtFileName.Size = new System.Drawing.Size(184, 20);
            this.txtFileName.TabIndex = 19;
            this.txtFileName.Text = ResourceStrings.GetString(1162);
            this.txtFileName.TextChanged += new EventHandler(fileName_change);
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Location = new System.Drawing.Point(7, 64);
            this.label11.Name = ResourceStrings.GetString(1169);
            this.label11.Size = new System.Drawing.Size(84, 13);
            this.label11.TabIndex = 23;
            this.label11.Text = ResourceStrings.GetString(1178);
            // 
            // btnBrowse
            // 
            this.btnBrowse.Location = new System.Drawing.Point(316, 76);
            this.btnBrowse.Name = ResourceStrings.GetString(1196);
            this.btnBrowse.Size = new System.Drawing.Size(67, 23);
            this.btnBrowse.TabIndex = 24;
            this.btnBrowse.Text = ResourceStrings.GetString(1206);
            this.btnBrowse.UseVisualStyleBackColor = true;
            this.btnBrowse.Click += new EventHandler(browseButton_Click);
            // 
            // txtFilePath
            // 
            this.txtFilePath.Location = new System.Drawing.Point(10, 78);
            this.txtFilePath.Name = ResourceStrings.GetString(1213);
            this.txtFilePath.Size = new System.Drawing.Size(298, 20);
            this.txtFilePath.TabIndex = 23;
            // 
            // grpExposure
            // 
            this.grpExposure.Controls.Add(this.m_trackBarExpControl);
            this.grpExposure.Controls.Add(this.m_lblExposure);
            this.grpExposure.Controls.Add(this.m_lblExpControl);
            this.grpExposure.Location = new System.Drawing.Point(11, 7);
            this.grpExposure.Name = ResourceStrings.GetString(0);
            this.grpExposure.Size = new System.Drawing.Size(389, 63);
            this.grpExposure.TabIndex = 23;
            this.grpExposure.TabStop = false;
            this.grpExposure.Text = ResourceStrings.GetString(1224);
            // 
            // m_trackBarExpControl
            // 
            this.m_trackBarExpControl.LargeChange = 10;
            this.m_trackBarExpControl.Location = new System.Drawing.Point(52, 14);
            this.m_trackBarExpControl.Maximum = 100;
            this.m_trackBarExpControl.Name = ResourceStrings.GetString(1235);
            this.m_trackBarExpControl.Size = new System.Drawing.Size(282, 45);
            this.m_trackBarExpControl.SmallChange = 2;
            this.m_trackBarExpControl.TabIndex = 19;
            this.m_trackBarExpControl.TickFrequency = 10;
            this.m_trackBarExpControl.Value = 50;
            this.m_trackBarExpControl.Scroll += new EventHandler(trackbarpos_Change);
            this.m_trackBarExpControl.KeyUp += new KeyEventHandler(trackbar_KeyUp);
            this.m_trackBarExpControl.MouseUp += new MouseEventHandler(trackbar_MouseUp);
            // 
            // m_lblExposure
            // 
            this.m_lblExposure.AutoSize = true;
            this.m_lblExposure.Location = new System.Drawing.Point(340, 36);
            this.m_lblExposure.Name = ResourceStrings.GetString(1245);
            this.m_lblExposure.Size = new System.Drawing.Size(43, 13);
            this.m_lblExposure.TabIndex = 22;
            this.m_lblExposure.Text = ResourceStrings.GetString(1252);
            // 
            // m_lblExpControl
            // 
            this.m_lblExpControl.AutoSize = true;
            this.m_lblExpControl.Location = new System.Drawing.Point(7, 36);
            this.m_lblExpControl.Name = ResourceStrings.GetString(237);
            this.m_lblExpControl.Size = new System.Drawing.Size(39, 13);
            this.m_lblExpControl.TabIndex = 21;
            this.m_lblExpControl.Text = ResourceStrings.GetString(1261);
            // 
            // timerProg
            // 
            this.timerProg.Tick += new System.EventHandler(timerProg_Tick);
            //
            // Background Worker 
            // 
            this.bw_grab.WorkerReportsProgress = true;
            this.bw_grab.WorkerSupportsCancellation = true;
            this.bw_grab.DoWork += new System.ComponentModel.DoWorkEventHandler(grabber);
            this.bw_grab.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(grabber_Completed);
            this.bw_grab.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(grabber_ProgressChanged);

            this.bw_capture.WorkerReportsProgress = true;
            this.bw_capture.WorkerSupportsCancellation = true;
            this.bw_capture.DoWork += new System.ComponentModel.DoWorkEventHandler(capture);
            this.bw_capture.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(capture_ProgressChanged);
            // 
            // statusStrip1
            // 
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.statusLabel
            });
            this.statusStrip1.Location = new System.Drawing.Point(0, 228);
            this.statusStrip1.Name = ResourceStrings.GetString(1268);
            this.statusStrip1.Size = new System.Drawing.Size(614, 22);
            this.statusStrip1.SizingGrip = false;
            this.statusStrip1.TabIndex = 8;
            this.statusStrip1.Text = ResourceStrings.GetString(1268);
            this.statusStrip1.DoubleClick += new EventHandler(status_DoubleClick);
            // 
            // statusLabel
            // 
            this.statusLabel.Name = ResourceStrings.GetString(1281);
            this.statusLabel.Size = new System.Drawing.Size(109, 17);
            this.statusLabel.Text = ResourceStrings.GetString(1281);
            // 
            // rbWidthMarker
            // 
            this.rbWidthMarker.AutoSize = true;
            this.rbWidthMarker.Enabled = false;
            this.rbWidthMarker.Location = new System.Drawing.Point(216, 214);
            this.rbWidthMarker.Margin = new System.Windows.Forms.Padding(2);
            this.rbWidthMarker.Name = ResourceStrings.GetString(1303);
            this.rbWidthMarker.Size = new System.Drawing.Size(14, 13);
            this.rbWidthMarker.TabIndex = 25;
            this.rbWidthMarker.TabStop = true;
            this.rbWidthMarker.UseVisualStyleBackColor = true;
            this.rbWidthMarker.Visible = false;
            //
            // bw_lighting
            //
            this.bw_lighting.DoWork += new System.ComponentModel.DoWorkEventHandler(lighting);
            this.bw_lighting.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(lighting_Completed);
            // 
            // form Properties
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(614, 250);
            this.Controls.Add(this.rbWidthMarker);
            this.Controls.Add(this.statusStrip1);
            this.Controls.Add(this.m_panel);
            this.Controls.Add(this.m_progressBar);
            this.Controls.Add(this.m_btnOptions);
            this.Controls.Add(this.m_btnConnect);
            this.Controls.Add(this.m_btnGrab);
            this.Controls.Add(this.m_btnCapture);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.HelpButton = true;
            this.Icon = ((Icon)(resources.GetObject(ResourceStrings.GetString(1316))));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = ResourceStrings.GetString(1327);
            this.SizeGripStyle = SizeGripStyle.Hide;
            this.Text = ResourceStrings.GetString(1338);
            this.HelpButtonClicked += new CancelEventHandler(form_HelpButtonClicked);
            this.FormClosing += new FormClosingEventHandler(form_FormClosing);
            this.m_panel.ResumeLayout(false);
            this.grpOutput.ResumeLayout(false);
            this.grpOutput.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_numUpDownStartNumber)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_numUpDownDigits)).EndInit();
            this.grpExposure.ResumeLayout(false);
            this.grpExposure.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_trackBarExpControl)).EndInit();
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        protected override void WndProc(ref Message msg)
        {
            // The base handler runs first, so normal system-menu commands still work before the
            // About item is checked.
            base.WndProc(ref msg);
            switch (msg.Msg)
            {
                case WM_SYSCOMMAND:
                    switch ((int)msg.WParam)
                    {
                        case MENU_ABOUT:
                            // Opens the same About dialog as the help button, modally, with the
                            // camera (possibly null) and its started state.
                            AboutWindow about_window = new AboutWindow(this.m_camera, this.isCamStarted);
                            about_window.ShowDialog();
                            break;
                        default:
                            break;
                    }
                    break;
            }
        }

        /// <summary>
        /// Loads the saved settings from the registry.
        /// </summary>
        void loadSettings()
        {
            // Every failure is swallowed: a missing key (OpenSubKey returns null), fewer than six
            // fields, or a number out of a control's range. Fields assigned before the failing
            // step keep their new values.
            try
            {
                using Microsoft.Win32.RegistryKey currentLocation = Registry.LocalMachine.OpenSubKey(ResourceStrings.GetString(1357));
                object val = currentLocation.GetValue(ResourceStrings.GetString(1406));
                if (null != val)
                {
                    this.m_sSettings = val.ToString();
                    // The field order is folder, base name, start number, digits, format,
                    // lighting, matching updateSaveSettings.
                    String[] splitted = this.m_sSettings.Split('\n');
                    this.txtFilePath.Text = splitted[0];
                    this.txtFileName.Text = splitted[1];
                    // Setting the numeric boxes fires num_change and digits_change, which
                    // rebuild the start number and zero padding strings.
                    this.m_numUpDownStartNumber.Value = int.Parse(splitted[2]);
                    // A digits value outside the control's 1 to 5 range throws here, so format and
                    // lighting are not loaded.
                    this.m_numUpDownDigits.Value = int.Parse(splitted[3]);
                    this.m_sImageFormats = splitted[4];
                    // m_sImageFormats is set directly first; if the selection changes,
                    // format_change copies the combo text into it again.
                    this.cbFormat.SelectedItem = this.m_sImageFormats;
                    // Assigning Checked fires lighting_change, which can start the lighting worker
                    // when the camera is already connected.
                    this.chkLighting.Checked = System.Convert.ToBoolean(splitted[5]);
                }
            }
            catch 
            {
            }
        }

        /// <summary>
        /// Camera event callback.
        /// </summary>
        void cameraEvent(int msg, int param)
        {
            System.Console.WriteLine(ResourceStrings.GetString(1415) + param);
            // Dispatches on param. Each target checks InvokeRequired itself, so the callback may
            // arrive on any thread, and values not listed are ignored.
            switch (param)
            {
                case 2:
                    changeUIStart();
                    break;
                case 4:
                    startGrab();
                    break;
                case 8:
                    connectCamera();
                    break;
                case 16:
                    changeUIStopped();
                    break;
                case 64:
                    disconnectCamera();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Locks the controls while the camera is busy.
        /// </summary>
        void changeUIStart()
        {
            // Invoke re-enters this method on the UI thread, and the return stops the body from
            // running a second time on the calling thread.
            if (this.InvokeRequired)
            {
                Invoke(new MethodInvoker(changeUIStart));
                return;
            }
            // Controls are locked only while connected, so an event after disconnecting cannot
            // enable or disable anything.
            if (this.m_btnConnect.Text == ResourceStrings.GetString(747))
            {
                this.m_btnGrab.Enabled = false;
                this.m_btnCapture.Enabled = false;
                this.m_btnConnect.Enabled = false;
                this.chkLighting.Enabled = false;
            }
        }

        /// <summary>
        /// Releases the controls when the camera is ready again.
        /// </summary>
        void changeUIStopped()
        {
            if (this.InvokeRequired)
            {
                Invoke(new MethodInvoker(changeUIStopped));
                return;
            }
            if (this.m_btnConnect.Text == ResourceStrings.GetString(747))
            {
                this.m_btnGrab.Enabled = true;
                this.m_btnCapture.Enabled = true;
                this.m_btnConnect.Enabled = true;
                this.chkLighting.Enabled = true;
            }
        }

        void grabButton_Click(object sender, EventArgs e)
        {
            startGrab();
        }

        /// <summary>
        /// Starts grabbing images in the background.
        /// </summary>
        void startGrab()
        {
            if (this.InvokeRequired)
            {
                Invoke(new MethodInvoker(startGrab));
                return;
            }
            // Needs a connected camera and no grab or capture in progress; otherwise the click or
            // camera event does nothing.
            if (this.m_btnConnect.Text == ResourceStrings.GetString(747) && !this.p_grabbing && !this.p_capturing)
            {
                this.m_btnCapture.Enabled = false;
                this.m_btnConnect.Enabled = false;
                this.m_trackBarExpControl.Enabled = false;
                this.chkLighting.Enabled = false;
                this.p_grabbing = true;
                this.m_progressBar.Visible = true;
                // The worker can still be busy after grabber has cleared p_grabbing, so the locks
                // just set are undone instead of starting a second run.
                if (this.bw_grab.IsBusy)
                {
                    this.m_btnCapture.Enabled = true;
                    this.m_btnConnect.Enabled = true;
                    this.m_trackBarExpControl.Enabled = true;
                    this.chkLighting.Enabled = true;
                    this.p_grabbing = false;
                    this.m_progressBar.Visible = false;
                    return;
                }
                this.bw_grab.RunWorkerAsync();
                this.m_progressBar.Value = 0;
                // At 60 ms per tick, the 100-step bar fills in about 6 seconds unless
                // grabber_ProgressChanged jumps it to 100 first.
                this.timerProg.Interval = 60;
                this.timerProg.Enabled = true;
            }
        }

        /// <summary>
        /// Snap-shot capture button.
        /// </summary>
        void take_image(object sender, EventArgs e)
        {
            startCapture();
        }

        /// <summary>
        /// Starts the capture in the background.
        /// </summary>
        void startCapture()
        {
            // Has no InvokeRequired check, so it must be called on the UI thread; cameraEvent does
            // not route to it.
            if (this.m_btnConnect.Text == ResourceStrings.GetString(747) && !this.p_grabbing && !this.p_capturing)
            {
                this.m_btnGrab.Enabled = false;
                this.m_btnConnect.Enabled = false;
                this.m_trackBarExpControl.Enabled = false;
                this.chkLighting.Enabled = false;
                this.p_capturing = true;
                this.m_progressBar.Visible = true;
                if (this.bw_capture.IsBusy)
                {
                    this.m_btnGrab.Enabled = true;
                    this.m_btnConnect.Enabled = true;
                    this.m_trackBarExpControl.Enabled = true;
                    this.chkLighting.Enabled = true;
                    this.p_capturing = false;
                    this.m_progressBar.Visible = false;
                    return;
                }
                this.bw_capture.RunWorkerAsync();
                this.m_progressBar.Value = 0;
                // At 80 ms per tick the bar fills in about 8 seconds.
                this.timerProg.Interval = 80;
                this.timerProg.Enabled = true;
            }
        }

        /// <summary>
        /// Connects to the desired camera.
        /// </summary>
        void connectCamera()
        {
            if (this.InvokeRequired)
            {
                Invoke(new MethodInvoker(connectCamera));
                return;
            }
            int devicecount = HdCamNative.HdCamNumDevice();
            if (this.m_iCamDesired <= devicecount && this.m_iCamDesired > 0)
            {
                // The camera and its callback are created only once; a reconnect after
                // disconnectCamera reuses the existing instance.
                if (this.m_camera == null)
                {
                    this.m_camera = new HdCamSilverado(this.m_iCamDesired);
                    this.m_camera.Connect();
                    this.m_trackBarExpControl.Value = this.m_camera.GetIntegerParameter(ResourceStrings.GetString(730));
                    this.callbackInit = new HdCamNative.HdCamEventCallback(cameraEvent);
                    this.callbackResult = HdCamNative.HdCamRegisterEventCallback(this.m_camera.Handle, 255,
                        this.callbackInit, 0);
                }

                this.m_btnConnect.Text = ResourceStrings.GetString(747);
                // A failure of the start command is ignored, and the setup below still runs.
                try
                {
                    this.m_camera.ExecuteCommand(ResourceStrings.GetString(705));
                }
                catch
                {
                }

                // Parameter 1426 gets value 1430 here; disconnectCamera sets the same parameter to
                // 1458.
                this.m_camera.SetParameter(ResourceStrings.GetString(1426), ResourceStrings.GetString(1430));

                this.isCamStarted = true;
                this.m_btnGrab.Enabled = true;
                this.m_btnCapture.Enabled = true;
                this.m_trackBarExpControl.Enabled = true;
                this.chkLighting.Enabled = true;
            }
            // The message appears only when no camera object exists. An out-of-range index with an
            // existing camera changes nothing.
            if (this.m_camera == null)
            {
                MessageBox.Show(ResourceStrings.GetString(758), ResourceStrings.GetString(476));
            }
        }

        /// <summary>
        /// Disconnects from the camera.
        /// </summary>
        void disconnectCamera()
        {
            if (this.InvokeRequired)
            {
                Invoke(new MethodInvoker(disconnectCamera));
                return;
            }
            int devicecount = HdCamNative.HdCamNumDevice();
            // If the device count has dropped below the index, the camera commands and the button
            // text are left as they are, but the controls are still disabled.
            if (this.m_iCamDesired <= devicecount && this.m_iCamDesired > 0)
            {
                try
                {
                    this.m_camera.ExecuteCommand(ResourceStrings.GetString(1433));
                }
                catch
                {
                }
                this.m_camera.SetParameter(ResourceStrings.GetString(1426), ResourceStrings.GetString(1458));
                this.isCamStarted = false;
                this.m_btnConnect.Text = ResourceStrings.GetString(852);
            }
            this.m_btnGrab.Enabled = false;
            this.m_btnCapture.Enabled = false;
            this.m_trackBarExpControl.Enabled = false;
            this.chkLighting.Enabled = false;
        }

        void connectButton_Click(object sender, EventArgs e)
        {
            // The button text decides the direction, and both directions are blocked while a grab
            // or capture is running.
            if (this.m_btnConnect.Text == ResourceStrings.GetString(852) && !this.p_grabbing && !this.p_capturing)
            {
                connectCamera();
                return;
            }
            if (this.m_btnConnect.Text == ResourceStrings.GetString(747) && !this.p_grabbing && !this.p_capturing)
            {
                disconnectCamera();
            }
        }

        /// <summary>
        /// Shows or hides the settings panel.
        /// </summary>
        void optionsButton_Click(object sender, EventArgs e)
        {
            // Text 872 is set when the panel is shown, so this branch collapses it; every collapse
            // also writes the settings to the registry.
            if (this.m_btnOptions.Text == ResourceStrings.GetString(872))
            {
                this.m_panel.Hide();
                this.Size = new System.Drawing.Size(this.rbWidthMarker.Location.X, this.Height);
                this.m_btnOptions.Text = ResourceStrings.GetString(692);

                String[] splitted = this.txtFilePath.Text.Split('\\');
                if (int.Parse(this.m_sStartNumber) - 1 > 0)
                {
                    this.statusStrip1.Items[0].Text = splitted[0] + ResourceStrings.GetString(687) + this.txtFileName.Text
                        + this.m_sZeroPadding + (int.Parse(this.m_sStartNumber) - 1) + this.m_sImageFormats;
                    this.m_ToolTip.SetToolTip(this.statusStrip1, this.txtFilePath.Text + this.txtFileName.Text
                        + this.m_sZeroPadding + (int.Parse(this.m_sStartNumber) - 1) + this.m_sImageFormats);
                }
                else
                {
                    this.statusStrip1.Items[0].Text = splitted[0] + ResourceStrings.GetString(687) + this.txtFileName.Text
                        + this.m_sZeroPadding + this.m_sStartNumber + this.m_sImageFormats;
                    this.m_ToolTip.SetToolTip(this.statusStrip1, this.txtFilePath.Text + this.txtFileName.Text
                        + this.m_sZeroPadding + this.m_sStartNumber + this.m_sImageFormats);
                }
                updateSaveSettings();
                return;
            }

            this.m_panel.Show();
            this.Size = new System.Drawing.Size(this.m_formWidth, this.Height);
            this.m_btnOptions.Text = ResourceStrings.GetString(872);
            // While expanded, the status shows the full folder instead of only its first part.
            if (int.Parse(this.m_sStartNumber) - 1 > 0)
            {
                this.statusStrip1.Items[0].Text = this.txtFilePath.Text + this.txtFileName.Text
                    + this.m_sZeroPadding + (int.Parse(this.m_sStartNumber) - 1) + this.m_sImageFormats;
                this.m_ToolTip.SetToolTip(this.statusStrip1, this.txtFilePath.Text + this.txtFileName.Text
                    + this.m_sZeroPadding + (int.Parse(this.m_sStartNumber) - 1) + this.m_sImageFormats);
            }
            else
            {
                this.statusStrip1.Items[0].Text = this.txtFilePath.Text + this.txtFileName.Text
                    + this.m_sZeroPadding + this.m_sStartNumber + this.m_sImageFormats;
                this.m_ToolTip.SetToolTip(this.statusStrip1, this.txtFilePath.Text + this.txtFileName.Text
                    + this.m_sZeroPadding + this.m_sStartNumber + this.m_sImageFormats);
            }
        }

        void browseButton_Click(object sender, EventArgs e)
        {
            FolderBrowserDialog folder_browser = new FolderBrowserDialog();
            folder_browser.ShowDialog();
            // An empty SelectedPath also covers a cancelled dialog, leaving the folder unchanged.
            if (folder_browser.SelectedPath == "")
            {
                return;
            }
            // checks if there isnt a backslash at the end of the directory, if not, it'll add it.
            String[] drive = folder_browser.SelectedPath.Split(':');
            // Only when the text after the colon is exactly resource string 670 is the path kept
            // as is; every other path has that string appended once.
            if (drive.Length > 1 && drive[1] == ResourceStrings.GetString(670))
            {
                this.txtFilePath.Text = folder_browser.SelectedPath;
            }
            else
            {
                this.txtFilePath.Text = folder_browser.SelectedPath + ResourceStrings.GetString(670);
            }

            this.m_saveLocation = this.txtFilePath.Text + this.txtFileName.Text + this.m_sZeroPadding + this.m_sStartNumber + this.m_sImageFormats;
            if (int.Parse(this.m_sStartNumber) - 1 > 0)
            {
                this.statusStrip1.Items[0].Text = this.txtFilePath.Text + this.txtFileName.Text
                    + this.m_sZeroPadding + (int.Parse(this.m_sStartNumber) - 1) + this.m_sImageFormats;
                this.m_ToolTip.SetToolTip(this.statusStrip1, this.txtFilePath.Text + this.txtFileName.Text
                    + this.m_sZeroPadding + (int.Parse(this.m_sStartNumber) - 1) + this.m_sImageFormats);
            }
            else
            {
                this.statusStrip1.Items[0].Text = this.txtFilePath.Text + this.txtFileName.Text
                    + this.m_sZeroPadding + this.m_sStartNumber + this.m_sImageFormats;
                this.m_ToolTip.SetToolTip(this.statusStrip1, this.txtFilePath.Text + this.txtFileName.Text
                    + this.m_sZeroPadding + this.m_sStartNumber + this.m_sImageFormats);
            }
        }

        void timerProg_Tick(object sender, EventArgs e)
        {
            // The bar advances one step per tick; the worker handlers can set it to 100 to end the
            // run on the next tick.
            if (this.m_progressBar.Value < 100)
            {
                m_progressBar.Value = m_progressBar.Value + 1;
                return;
            }

            this.timerProg.Enabled = false;
            this.m_progressBar.Visible = false;

            // If a capture is still running when the bar fills, the timer stops without touching
            // the start number.
            if (this.p_capturing)
            {
                return;
            }
            // After a failed save the number is not advanced past a file that was never written.
            if (this.lastSaveFailed)
            {
                return;
            }
            // The start number moves to one past the number actually written, skipping numbers
            // already on disk. For example, with start 3 and files 3 and 4 present, 5 is written
            // and the next start is 6. Setting Value fires num_change. At the maximum of 99999 a
            // message is shown instead.
            if (this.m_numUpDownStartNumber.Value < this.m_numUpDownStartNumber.Maximum)
            {
                this.m_numUpDownStartNumber.Value = this.m_iCurrentNumber + 1;
                return;
            }
            MessageBox.Show(ResourceStrings.GetString(1462), ResourceStrings.GetString(476));
        }

        void grabber_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Runs on the UI thread. Setting the bar to 100 lets the next timer tick finish the
            // run. The grab button is left alone because startGrab never disabled it.
            this.m_progressBar.Value = 100;
            this.m_btnCapture.Enabled = true;
            this.m_btnConnect.Enabled = true;
            this.m_trackBarExpControl.Enabled = true;
            this.chkLighting.Enabled = true;
        }

        void grabber_Completed(object sender, RunWorkerCompletedEventArgs e)
        {
            // Names the number save_image wrote, which is past the start number when files with
            // the start number already exist.
            this.statusStrip1.Items[0].Text = this.txtFilePath.Text + this.txtFileName.Text + this.m_sZeroPadding + this.m_iCurrentNumber + this.m_sImageFormats;
            this.m_ToolTip.SetToolTip(this.statusStrip1, this.txtFilePath.Text + this.txtFileName.Text + this.m_sZeroPadding + this.m_iCurrentNumber + this.m_sImageFormats);
        }

        /// <summary>
        /// Saves a grabbed image under the next free number.
        /// </summary>
        void save_image(Bitmap bm)
        {
            // Runs on the grab worker thread. An empty folder marks the save as failed so
            // timerProg_Tick does not advance the number.
            if (this.txtFilePath.Text == "")
            {
                this.lastSaveFailed = true;
                this.bw_grab.ReportProgress(100);
                MessageBox.Show(ResourceStrings.GetString(1567), ResourceStrings.GetString(476));
                return;
            }

            this.m_iCurrentNumber = int.Parse(this.m_sStartNumber);
            this.m_saveLocation = this.txtFilePath.Text + this.txtFileName.Text + this.m_sZeroPadding + this.m_sStartNumber + this.m_sImageFormats;
            // Tries successive numbers until a name is free. For example, padding "00" and start 7
            // try N007 then N008. Because the padding is a fixed prefix, 12 becomes N0012, not
            // N012.
            while (File.Exists(this.m_saveLocation))
            {
                this.m_iCurrentNumber++;
                this.m_saveLocation = this.txtFilePath.Text + this.txtFileName.Text + this.m_sZeroPadding + this.m_iCurrentNumber + this.m_sImageFormats;
            }

            //save the image, make sure to set the format to be saved in properly
            try
            {
                // The format text is compared with the four combo entries, and any other value is
                // saved as BMP.
                if (this.m_sImageFormats == ResourceStrings.GetString(986))
                {
                    bm.Save(this.m_saveLocation, System.Drawing.Imaging.ImageFormat.Bmp);
                }
                else if (this.m_sImageFormats == ResourceStrings.GetString(991))
                {
                    bm.Save(this.m_saveLocation, System.Drawing.Imaging.ImageFormat.Jpeg);
                }
                else if (this.m_sImageFormats == ResourceStrings.GetString(996))
                {
                    bm.Save(this.m_saveLocation, System.Drawing.Imaging.ImageFormat.Png);
                }
                else if (this.m_sImageFormats == ResourceStrings.GetString(1001))
                {
                    bm.Save(this.m_saveLocation, System.Drawing.Imaging.ImageFormat.Tiff);
                }
                else
                {
                    bm.Save(this.m_saveLocation, System.Drawing.Imaging.ImageFormat.Bmp);
                }
                this.lastSaveFailed = false;
            }
            catch
            {
                this.lastSaveFailed = true;
                this.bw_grab.ReportProgress(100);
                MessageBox.Show(ResourceStrings.GetString(1606), ResourceStrings.GetString(476));
            }
            // Settings are written after every attempt, whether the save succeeded or failed.
            updateSaveSettings();
        }

        void grabber(object sender, DoWorkEventArgs e)
        {
            // Runs on a worker thread like capture; the grabbed BMP is saved under the next number.
            // The flag is cleared and the controls given back even when the camera fails.
            try
            {
                // The camera returns BMP bytes, which are decoded into a Bitmap. Both are disposed
                // only after save_image has written the file.
                using (MemoryStream ms = new MemoryStream(this.m_camera.GetImage(HdCamImageFormat.BMP)))
                using (Bitmap bm = new Bitmap(ms))
                {
                    save_image(bm);
                }
            }
            finally
            {
                this.p_grabbing = false;
                this.bw_grab.ReportProgress(100);
            }
        }

        void capture(object sender, DoWorkEventArgs e)
        {
            // Runs on a worker thread; the camera command is issued there so the UI stays
            // responsive. The flag is cleared and the controls given back even when it fails.
            try
            {
                this.m_camera.ExecuteCommand(ResourceStrings.GetString(1671));
            }
            finally
            {
                this.p_capturing = false;
                this.bw_capture.ReportProgress(100);
            }
        }

        void capture_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            this.m_progressBar.Value = 100;
            this.m_btnGrab.Enabled = true;
            this.m_btnConnect.Enabled = true;
            this.m_trackBarExpControl.Enabled = true;
            this.chkLighting.Enabled = true;
        }

        void fileName_change(object sender, EventArgs e)
        {
            this.lblUpdatedPath.Text = ResourceStrings.GetString(672) + this.txtFileName.Text + this.m_sZeroPadding + this.m_sStartNumber + this.m_sImageFormats;
        }

        /// <summary>
        /// Rebuilds the zero padding of the file number.
        /// </summary>
        void digits_change(object sender, EventArgs e)
        {
            this.m_sZeroPadding = "";
            // The loop runs Value − 1 times: one digit gives no padding, and three digits give two
            // copies of resource string 639.
            for (int i = 1; i < this.m_numUpDownDigits.Value; i++)
            {
                this.m_sZeroPadding = this.m_sZeroPadding + ResourceStrings.GetString(639);
            }
            this.lblUpdatedPath.Text = ResourceStrings.GetString(672) + this.txtFileName.Text + this.m_sZeroPadding + this.m_sStartNumber + this.m_sImageFormats;
        }

        void num_change(object sender, EventArgs e)
        {
            // Converting the decimal keeps only whole numbers here, because the control shows no
            // decimal places.
            this.m_sStartNumber = System.Convert.ToString(this.m_numUpDownStartNumber.Value);
            this.lblUpdatedPath.Text = ResourceStrings.GetString(672) + this.txtFileName.Text + this.m_sZeroPadding + this.m_sStartNumber + this.m_sImageFormats;
        }

        void updateSaveSettings()
        {
            try
            {
                // Field order must match the split in loadSettings.
                this.m_sSettings = this.txtFilePath.Text + ResourceStrings.GetString(622) + this.txtFileName.Text + ResourceStrings.GetString(622)
                    + m_numUpDownStartNumber.Value + ResourceStrings.GetString(622) + m_numUpDownDigits.Value + ResourceStrings.GetString(622)
                    + this.m_sImageFormats + ResourceStrings.GetString(622) + this.chkLighting.Checked;
                using Microsoft.Win32.RegistryKey currentLocation = Registry.LocalMachine.CreateSubKey(ResourceStrings.GetString(1357));
                // Written under LocalMachine. Any failure of CreateSubKey or SetValue lands in the
                // catch and only shows a message.
                currentLocation.SetValue(ResourceStrings.GetString(1406), this.m_sSettings);
            }
            catch
            {
                MessageBox.Show(ResourceStrings.GetString(1684), ResourceStrings.GetString(476));
            }
        }

        /// <summary>
        /// Saves the settings and ends the program.
        /// </summary>
        void form_FormClosing(object sender, FormClosingEventArgs e)
        {
            this.updateSaveSettings();
            // Ends the process at once, including any worker still running, after the settings
            // have been written.
            Environment.Exit(0);
        }

        /// <summary>
        /// Opens the last saved file.
        /// </summary>
        void status_DoubleClick(object sender, EventArgs e)
        {
            try
            {
                // The tooltip text is the full path of the last file, and it is passed to
                // Process.Start only if that file exists.
                if (File.Exists(this.m_ToolTip.GetToolTip(this.statusStrip1)))
                {
                    System.Diagnostics.Process.Start(this.m_ToolTip.GetToolTip(this.statusStrip1));
                }
            }
            catch
            {
                MessageBox.Show(ResourceStrings.GetString(1725), ResourceStrings.GetString(476));
            }
        }

        /// <summary>
        /// Shows the about window instead of the help.
        /// </summary>
        void form_HelpButtonClicked(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Cancelling the event stops the normal help behaviour, and the About dialog is shown
            // instead.
            e.Cancel = true;

            AboutWindow about_window = new AboutWindow(this.m_camera, this.isCamStarted);
            about_window.ShowDialog();
        }

        void format_change(object sender, EventArgs e)
        {
            this.m_sImageFormats = this.cbFormat.Text;
            this.lblUpdatedPath.Text = ResourceStrings.GetString(672) + this.txtFileName.Text + this.m_sZeroPadding + this.m_sStartNumber + this.m_sImageFormats;
        }

        void trackbarpos_Change(object sender, EventArgs e)
        {
            try
            {
                // Every scroll step sends the value as a string. Any exception, including a null
                // camera, shows its stack trace.
                this.m_camera.SetParameter(ResourceStrings.GetString(730), this.m_trackBarExpControl.Value.ToString());
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.StackTrace, ResourceStrings.GetString(476));
            }
        }

        void trackbar_MouseUp(object sender, MouseEventArgs e)
        {
            try
            {
                // When the mouse is released, command 1804 is issued to apply the exposure;
                // failures are ignored.
                this.m_camera.ExecuteCommand(ResourceStrings.GetString(1804));
            }
            catch
            {
            }
        }

        void trackbar_KeyUp(object sender, KeyEventArgs e)
        {
            try
            {
                this.m_camera.ExecuteCommand(ResourceStrings.GetString(1804));
            }
            catch
            {
            }
        }

        /// <summary>
        /// Switches the lighting in the background.
        /// </summary>
        void lighting_change(object sender, EventArgs e)
        {
            // Also fires when loadSettings sets Checked. If the camera is not connected, the
            // change is not applied to the camera then.
            if (this.m_btnConnect.Text == ResourceStrings.GetString(747) && !this.p_grabbing && !this.p_capturing)
            {
                this.m_btnGrab.Enabled = false;
                this.m_btnConnect.Enabled = false;
                this.m_trackBarExpControl.Enabled = false;
                this.m_btnCapture.Enabled = false;
                this.chkLighting.Enabled = false;
                this.m_progressBar.Visible = true;
                // If a previous run is still busy, no new run starts, and the controls stay locked
                // until lighting_Completed releases them.
                if (!this.bw_lighting.IsBusy)
                {
                    this.bw_lighting.RunWorkerAsync();
                }
                this.m_progressBar.Value = 0;
                // At 190 ms per tick the bar fills in about 19 seconds, close to the worker's
                // 18-second wait.
                this.timerProg.Interval = 190;
                this.timerProg.Enabled = true;
            }
        }

        void lighting(object sender, DoWorkEventArgs e)
        {
            try
            {
                // Both parameters get value 1833 when checked and resource string 639 when
                // unchecked, and then command 1846 applies them.
                if (this.chkLighting.Checked)
                {
                    this.m_camera.SetParameter(ResourceStrings.GetString(1820), ResourceStrings.GetString(1833));
                    this.m_camera.SetParameter(ResourceStrings.GetString(1835), ResourceStrings.GetString(1833));
                }
                else
                {
                    this.m_camera.SetParameter(ResourceStrings.GetString(1820), ResourceStrings.GetString(639));
                    this.m_camera.SetParameter(ResourceStrings.GetString(1835), ResourceStrings.GetString(639));
                }
                this.m_camera.ExecuteCommand(ResourceStrings.GetString(1846));
                // The worker waits 18 seconds after the command, keeping the controls locked for
                // that time; errors end the wait early and are swallowed.
                System.Threading.Thread.Sleep(18000);
            }
            catch
            {
            }
        }

        void lighting_Completed(object sender, RunWorkerCompletedEventArgs e)
        {
            // Runs on the UI thread when the worker finishes, whether or not the camera calls
            // succeeded.
            this.m_btnGrab.Enabled = true;
            this.m_btnConnect.Enabled = true;
            this.m_trackBarExpControl.Enabled = true;
            this.chkLighting.Enabled = true;
            this.m_btnCapture.Enabled = true;
        }
    }
}
