namespace Tempest.Client
{
    using System.Windows.Forms;

    /// <summary>
    /// Swallowing WM_SETFOCUS without calling the base handler keeps the caret and keyboard focus
    /// off this box.
    /// </summary>
    public class ChatBox : RichTextBox
    {
        protected override void WndProc(ref Message m)
        {
            // swallow WM_SETFOCUS so the chatbox never takes the caret
            if (m.Msg == 0x07) // WM_SETFOCUS
            {
                m.Result = System.IntPtr.Zero;
                return;
            }
            base.WndProc(ref m);
        }
    }
}
