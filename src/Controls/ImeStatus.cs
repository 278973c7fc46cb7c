using System.Windows.Forms;

namespace calvaVan.Controls
{
    /// <summary>
    /// Registers itself as an application-wide message filter when constructed.
    /// </summary>
    public class ImeStatus : IMessageFilter
    {
        bool _compositing = false;

        public ImeStatus()
        {
            Application.AddMessageFilter(this);
        }

        public bool Compositing
        {
            get { return _compositing; }
        }

        public bool PreFilterMessage(ref Message m)
        {
            // The flag is set when a composition starts and cleared only when it ends.
            if (m.Msg == 0x010D /* WM_IME_STARTCOMPOSITION */) _compositing = true;
            else if (m.Msg == 0x010E /* WM_IME_ENDCOMPOSITION */) _compositing = false;
            // Returning false lets every message continue to its target.
            return false;
        }
    }
}
