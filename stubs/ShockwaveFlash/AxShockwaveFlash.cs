// Stand-in for the Flash Player ActiveX control, which is Windows-only and not on these machines.
// A plain control that draws nothing and plays no movie: it only has what FlashGUI calls.
using System;
using System.Windows.Forms;

namespace AxShockwaveFlashObjects
{
    public class FSCommandEventArgs : EventArgs
    {
        public string command;
        public string args;
    }

    public class AxShockwaveFlash : Control
    {
        public string Movie { get; set; }

        public event EventHandler<FSCommandEventArgs> FSCommand;

        public void SetVariable(string name, string value)
        {
        }

        public void Stop()
        {
        }
    }
}
