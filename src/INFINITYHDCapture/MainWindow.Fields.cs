/*
 * Fields that hold the main capture form's state: the controls built by InitializeComponent, three
 * background workers, the connected camera with its native event callback, and the pieces that
 * make up each output file name. The save location is the folder, base name, zero padding, number
 * and format string joined in that order. The busy flags and m_iCurrentNumber are written on
 * worker threads and read on the UI thread.
 */
namespace INFINITYHDCapture
{
    using Quabevel.HdCam;

    partial class MainWindow
    {
        #region variables
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button m_btnGrab;
        private System.Windows.Forms.Button m_btnCapture;
        private System.Windows.Forms.Button m_btnConnect;
        private System.Windows.Forms.Button m_btnOptions;
        private System.Windows.Forms.ProgressBar m_progressBar;
        /// <summary>
        /// Panel holding the output and exposure settings.
        /// </summary>
        private System.Windows.Forms.Panel m_panel;
        private System.Windows.Forms.Timer timerProg;
        private System.ComponentModel.BackgroundWorker bw_grab;
        private System.ComponentModel.BackgroundWorker bw_capture;
        private System.Windows.Forms.StatusStrip statusStrip1;
        private System.Windows.Forms.ToolStripStatusLabel statusLabel;
        private System.Windows.Forms.ToolTip m_ToolTip;
        /// <summary>
        /// Exposure control track bar.
        /// </summary>
        private System.Windows.Forms.TrackBar m_trackBarExpControl;
        /// <summary>
        /// Displays Exposure.
        /// </summary>
        private System.Windows.Forms.Label m_lblExposure;
        private System.Windows.Forms.Label m_lblExpControl;
        private System.Windows.Forms.GroupBox grpExposure;
        private System.Windows.Forms.GroupBox grpOutput;
        private System.Windows.Forms.ComboBox cbFormat;
        private System.Windows.Forms.Label lblFormat;
        private System.Windows.Forms.Label lblDigits;
        private System.Windows.Forms.Label lblStartNumber;
        private System.Windows.Forms.NumericUpDown m_numUpDownStartNumber;
        private System.Windows.Forms.NumericUpDown m_numUpDownDigits;
        private System.Windows.Forms.Label lblUpdatedPath;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.TextBox txtFileName;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.Button btnBrowse;
        private System.Windows.Forms.TextBox txtFilePath;
        private System.Windows.Forms.RadioButton rbWidthMarker;
        private System.Windows.Forms.CheckBox chkLighting;
        private System.ComponentModel.BackgroundWorker bw_lighting;
        #endregion

        /// <summary>
        /// Stays null until a camera index is found in range; once created it is reused across
        /// disconnect and reconnect.
        /// </summary>
        private Quabevel.HdCamSilverado m_camera;
        private int callbackResult;
        private int m_iCamDesired;

        private string m_saveLocation;
        /// <summary>
        /// Built by digits_change as one copy of resource string 639 for each digit beyond the
        /// first; it is a fixed prefix, not a minimum width.
        /// </summary>
        private string m_sZeroPadding;
        /// <summary>
        /// Text of the start-number box; callers run int.Parse on it, so it must stay a whole
        /// number.
        /// </summary>
        private string m_sStartNumber;

        /// <summary>
        /// grabbing is in the background
        /// </summary>
        private bool p_grabbing;
        /// <summary>
        /// Set on the UI thread by startCapture and cleared on the worker thread in capture's
        /// finally block.
        /// </summary>
        private bool p_capturing;

        /// <summary>
        /// Number that save_image actually wrote, which can be past the start number when files
        /// already exist; timerProg_Tick sets the next start number from it.
        /// </summary>
        private int m_iCurrentNumber;
        private bool lastSaveFailed;
        /// <summary>
        /// Settings line as written to the registry; loadSettings splits it on '\n' into six
        /// fields.
        /// </summary>
        private string m_sSettings;
        private string m_sImageFormats;
        private bool isCamStarted;

        /// <summary>
        /// Kept in a field so the delegate stays reachable while native code holds the callback
        /// registered with it.
        /// </summary>
        private HdCamNative.HdCamEventCallback callbackInit;

        /// <summary>
        /// Full form width with the options panel shown, recorded before the constructor shrinks
        /// the form.
        /// </summary>
        private int m_formWidth;
    }
}
