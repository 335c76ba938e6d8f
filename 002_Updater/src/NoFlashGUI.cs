/*
 * Plain window used in place of the Flash one, with a status label, a 0 to 100 progress bar and
 * four buttons wired to MainClass. Once shown, it runs MainClass.Initialize and StartUpdateProcess
 * on a background thread and re-reads whether Local Update is enabled after each step. SetLabel
 * and SetPtogress can be called from any thread through the static reference, because
 * OnWindowThread hands their changes to the window thread.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace Updater
{
    public class NoFlashGUI : Form
    {
        public static NoFlashGUI reference;

        internal Label statusLabel = new Label();
        internal ProgressBar progressBar = new ProgressBar();
        internal Button startGameButton = new Button();
        internal Button settingsButton = new Button();
        internal Button localUpdateButton = new Button();
        internal Button exitButton = new Button();

        public NoFlashGUI()
        {
            reference = this;
            Text = "GALLAVO Updater";
            ClientSize = new Size(560, 130);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            statusLabel.SetBounds(12, 12, 536, 36);
            progressBar.SetBounds(12, 52, 536, 22);
            progressBar.Minimum = 0;
            progressBar.Maximum = 100;
            AddButton(startGameButton, "Start Game", 12, delegate { MainClass.StartGame(); });
            AddButton(settingsButton, "Settings", 150, delegate { MainClass.ConfigUpdater(); });
            AddButton(localUpdateButton, "Local Update", 288, delegate { ChooseLocalUpdateFile(); });
            AddButton(exitButton, "Exit", 426, delegate { MainClass.ExitGame(); });
            localUpdateButton.Enabled = UpdaterSettings.GetIsForceLocalUpdateEnabled();
            Controls.Add(statusLabel);
            Controls.Add(progressBar);
            // Starting on Shown lets the window appear before the update begins, and a background
            // thread lets the process end once the window closes.
            Shown += delegate { new Thread(RunUpdate) { IsBackground = true }.Start(); };
        }

        private void AddButton(Button button, string text, int left, EventHandler click)
        {
            button.Text = text;
            // The buttons are 122 px wide and spaced 138 px apart, at x 12, 150, 288 and 426,
            // which leaves a 16 px gap between them.
            button.SetBounds(left, 86, 122, 30);
            button.Click += click;
            Controls.Add(button);
        }

        private void RunUpdate()
        {
            MainClass.Initialize();
            // The button state is read again after Initialize and again after the update, so it
            // follows the setting as each step leaves it.
            UpdateLocalUpdateButton();
            MainClass.StartUpdateProcess();
            UpdateLocalUpdateButton();
        }

        private void UpdateLocalUpdateButton()
        {
            OnWindowThread(delegate { localUpdateButton.Enabled = UpdaterSettings.GetIsForceLocalUpdateEnabled(); });
        }

        private void ChooseLocalUpdateFile()
        {
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    MainClass.StartLocalUpdate(dialog.FileName);
                }
            }
        }

        private void OnWindowThread(MethodInvoker change)
        {
            // BeginInvoke queues the change without waiting, so the worker thread is not blocked;
            // a call made on the window thread runs at once.
            if (InvokeRequired)
            {
                BeginInvoke(change);
            }
            else
            {
                change();
            }
        }

        public void SetLabel(string label)
        {
            OnWindowThread(delegate { statusLabel.Text = label; });
        }

        public void SetPtogress(int progress)
        {
            // Clamped because ProgressBar.Value throws outside Minimum..Maximum, so 120 shows as
            // 100 and -5 shows as 0.
            OnWindowThread(delegate { progressBar.Value = Math.Max(progressBar.Minimum, Math.Min(progressBar.Maximum, progress)); });
        }

        public void StartLocalUpdate()
        {
            new Thread(delegate ()
            {
                MainClass.GameUpdate();
                if (!UpdateInformaion.gameHashCheck)
                {
                    MainClass.StartTorrent();
                }
            }) { IsBackground = true }.Start();
        }
    }
}
