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
            // Every message overwrites the flag, so it stays true only until the next message
            // passes through.
            _compositing = (m.Msg == 0x010D /* WM_IME_STARTCOMPOSITION */);
            // Returning false lets every message continue to its target.
            return false;
        }
    }
}
