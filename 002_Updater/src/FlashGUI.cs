/*
 * Shows the Flash movie named in UpdaterSettings.flashGUIfile as the updater window and links it
 * to MainClass in both directions. Once the window is shown, MainClass.Initialize and
 * StartUpdateProcess run on a background thread. A 500 ms timer on the window thread copies
 * MainClass.curentLabael and curentProgress into the movie. Commands that the movie raises through
 * FSCommand become MainClass calls, and the static shutdown stops the timer and movie of the
 * latest form.
 */
using System;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using AxShockwaveFlashObjects;

namespace Updater
{
    public class FlashGUI : Form
    {
        /// <summary>
        /// Set by the constructor so that the static shutdown can reach the window; a second
        /// instance replaces the first.
        /// </summary>
        private static FlashGUI reference;
        private AxShockwaveFlash flash = new AxShockwaveFlash();
        private System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();

        public FlashGUI()
        {
            reference = this;
            Text = "GALLAVO Updater";
            ClientSize = new Size(800, 500);
            StartPosition = FormStartPosition.CenterScreen;
            flash.Dock = DockStyle.Fill;
            flash.Movie = Path.GetFullPath(UpdaterSettings.flashGUIfile);
            flash.FSCommand += OnFSCommand;
            Controls.Add(flash);
            timer.Interval = 500;
            timer.Tick += delegate
            {
                flash.SetVariable("curentLabael", MainClass.curentLabael);
                flash.SetVariable("curentProgress", MainClass.curentProgress.ToString());
            };
            // Work starts on Shown, not in the constructor, so the window is on screen before the
            // update runs. IsBackground keeps the thread from holding the process open once the
            // window closes.
            Shown += delegate
            {
                timer.Start();
                new Thread(delegate ()
                {
                    MainClass.Initialize();
                    MainClass.StartUpdateProcess();
                }) { IsBackground = true }.Start();
            };
        }

        private void OnFSCommand(object sender, FSCommandEventArgs e)
        {
            switch (e.command)
            {
                case "StartGame":
                    MainClass.StartGame();
                    break;
                case "ExitGame":
                    MainClass.ExitGame();
                    break;
                case "ConfigUpdater":
                    MainClass.ConfigUpdater();
                    break;
                case "StartLocalUpdate":
                    using (OpenFileDialog dialog = new OpenFileDialog())
                    {
                        if (dialog.ShowDialog(this) == DialogResult.OK)
                        {
                            MainClass.StartLocalUpdate(dialog.FileName);
                        }
                    }
                    break;
            }
        }

        public static void shutdown()
        {
            if (reference != null)
            {
                reference.timer.Stop();
                reference.flash.Stop();
            }
        }
    }
}
