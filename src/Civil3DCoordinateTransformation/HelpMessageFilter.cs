/*
 * Watches Windows Forms messages for a key press of F1 and opens AutoCAD help at the topic held in
 * HelpString.
 */
using System.Windows.Controls;
using System.Windows.Forms;

namespace BelretecCoordinateTransformation
{
    public class HelpMessageFilter : IMessageFilter
    {
        public const int WM_KEYDOWN = 0x0100;
        public string HelpString { get; set; }

        public bool PreFilterMessage(ref Message m)
        {
            if (m.Msg == WM_KEYDOWN)
            {
                Keys keyCode = (Keys)(int)m.WParam & Keys.KeyCode;
                if (m.Msg == WM_KEYDOWN)
                {
                    if (keyCode == Keys.F1)
                    {
                        Autodesk.AutoCAD.ApplicationServices.Application.InvokeHelp(null, HelpString);
                    }
                }
            }
            // Returning false lets every message, including F1, continue to its normal handling.
            return false;
        }
    }
}
