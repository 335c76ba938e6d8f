/*
 * A fixed dialog that only says the updater is already running; pressing OK, or Enter through
 * AcceptButton, closes it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Updater
{
    public class Form1 : Form
    {
        public Form1()
        {
            Text = "GALLAVO Updater";
            ClientSize = new Size(360, 110);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            Label message = new Label();
            message.Text = "The GALLAVO Updater is already running.";
            message.SetBounds(20, 20, 320, 30);
            Button ok = new Button();
            ok.Text = "OK";
            ok.SetBounds(140, 65, 80, 28);
            ok.Click += delegate { Close(); };
            Controls.Add(message);
            Controls.Add(ok);
            AcceptButton = ok;
        }
    }
}
