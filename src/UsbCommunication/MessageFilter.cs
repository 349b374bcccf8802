/*
 * Turns window messages into a DevicesChanged event. Once attached to a window handle, it first
 * passes every message to the default handling and then raises the event for device-change
 * messages that carry one of three wParam codes.
 */
namespace Pma5110Keyfob.UsbCommunication
{
    using System;
    using System.Windows.Forms;

    internal class MessageFilter : NativeWindow
    {
        public event EventHandler DevicesChanged;

        public MessageFilter()
        {
        }

        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);

            // Look for WM_DEVICECHANGE
            if(m.Msg == 537)
            {
                // Any other wParam of this message is ignored.
                if(((int) m.WParam == 7) || ((int) m.WParam == 32768) || ((int) m.WParam == 32772))
                {
                    OnDevicesChanged(EventArgs.Empty);
                }
            }
        }

        protected virtual void OnDevicesChanged(EventArgs args)
        {
            // The delegate is copied to a local first, so a handler removed on another thread
            // between the check and the call cannot lead to a call through null.
            EventHandler handler = this.DevicesChanged;
            if(handler != null)
            {
                handler(this, args);
            }
        }
    }

} // namespace
