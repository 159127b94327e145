using System.Windows.Forms;

namespace TaldeFen.ui
{
    public class UsbDetection : Control
    {
        #region init

        /// <summary>
        /// Never shown. Every message is passed unchanged to the base class.
        /// </summary>
        public UsbDetection()
        {
            Visible = false;
        }

        #endregion

        /// <summary>
        /// Overrides the message processing method to process system messages
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);
        }
    }
}
