/*
 * A hidden form that waits for a worker thread to end while the UI message loop keeps running,
 * then closes itself.
 */
using System;
using System.Windows.Forms;

namespace Quabevel
{
    public partial class InvisibleThreadJoinForm : Form
    {
        System.Threading.Thread t;

        public InvisibleThreadJoinForm(System.Threading.Thread t)
        {
            this.t = t;

            this.Load += new EventHandler(InvisibleThreadJoinForm_Load);
            this.Shown += new EventHandler(InvisibleThreadJoinForm_Shown);
        }

        /// <summary>
        /// Polls every 10 ms and pumps pending messages with DoEvents so the UI keeps responding
        /// until the thread finishes. Closing after the loop is what ends the wait.
        /// </summary>
        void InvisibleThreadJoinForm_Shown(object sender, EventArgs e)
        {
            while (t.IsAlive)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }
            this.Close();
        }

        void InvisibleThreadJoinForm_Load(object sender, EventArgs e)
        {
            // The form only waits for the thread, so it is never seen.
            this.Opacity = 0;
        }

        public new void Show()
        {
            throw new Exception("The method or operation is not implemented.");
        }
    }
}
