/*
 * Settings dialog with one labeled control per updater setting. The controls are filled from
 * UpdaterSettings when the dialog is built, and every field is written back through
 * UpdaterSettings setters when Save is pressed. Rows stack in the order of the AddRow calls.
 * Cancel, Escape or the close box leaves the settings unchanged, since nothing is written before
 * Save.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Updater
{
    public class FormConfig : Form
    {
        internal TextBox updateHostField = new TextBox();
        internal TextBox updateAlternativeHostField = new TextBox();
        internal TextBox updateFileField = new TextBox();
        internal NumericUpDown torrentPortField = NumberField();
        internal CheckBox upnpNatMappingField = new CheckBox();
        internal NumericUpDown maxDownloadField = NumberField();
        internal NumericUpDown maxUploadField = NumberField();
        internal ComboBox logLevelField = new ComboBox();
        internal NumericUpDown maxSelfUpdateRetryesField = NumberField();
        internal Button saveButton = new Button();
        internal Button cancelButton = new Button();
        private int rows = 0;

        public FormConfig()
        {
            Text = "GALLAVO Updater Settings";
            ClientSize = new Size(460, 380);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            logLevelField.DropDownStyle = ComboBoxStyle.DropDownList;
            logLevelField.Items.AddRange(new object[] { "Off", "Severe", "Error", "Warn", "Info", "Debug", "Trace", "All", "Alert", "Critical", "Emergency", "Fatal", "Finest", "Finer", "Fine", "Verbose", "Log4Net_Debug" });
            AddRow("Update host", updateHostField);
            AddRow("Alternative update host", updateAlternativeHostField);
            AddRow("Update file", updateFileField);
            AddRow("Torrent port (0 = random)", torrentPortField);
            AddRow("UPnP NAT mapping", upnpNatMappingField);
            AddRow("Max download speed KB/s (0 = no limit)", maxDownloadField);
            AddRow("Max upload speed KB/s (0 = no limit)", maxUploadField);
            AddRow("Log level", logLevelField);
            AddRow("Max self update retries", maxSelfUpdateRetryesField);

            updateHostField.Text = UpdaterSettings.GetUpdateHost();
            updateAlternativeHostField.Text = UpdaterSettings.GetUpdateAlternativeHost();
            updateFileField.Text = UpdaterSettings.GetUpdateFile();
            torrentPortField.Value = UpdaterSettings.ReadIni(UpdaterSettings.IniFileDownloadSectionDefaultName, UpdaterSettings.aria2cTorrentPortDefaultKeyName, UpdaterSettings.aria2cTorrentPortDefaultValue);
            upnpNatMappingField.Checked = UpdaterSettings.GetIsUpnpNatMappingEnabled();
            maxDownloadField.Value = UpdaterSettings.GetMaxOverallDownloadLimit();
            maxUploadField.Value = UpdaterSettings.GetMaxOverallUploadLimit();
            // The list is DropDownList, so no free text is possible, and matching uses string
            // equality: a stored "info" selects nothing rather than "Info", which leaves
            // SelectedItem null.
            logLevelField.SelectedItem = UpdaterSettings.GetLogLevel();
            maxSelfUpdateRetryesField.Value = UpdaterSettings.GetMaxSelfUpdateRetryes();

            saveButton.Text = "Save";
            saveButton.SetBounds(260, 340, 90, 28);
            // Every field is written without validation, including fields the user did not change.
            saveButton.Click += delegate { Save(); Close(); };
            cancelButton.Text = "Cancel";
            cancelButton.SetBounds(360, 340, 90, 28);
            cancelButton.Click += delegate { Close(); };
            Controls.Add(saveButton);
            Controls.Add(cancelButton);
            AcceptButton = saveButton;
            CancelButton = cancelButton;
        }

        /// <summary>
        /// The range covers all of int, so any stored value can be shown without Value throwing
        /// ArgumentOutOfRangeException, and the (int) casts in Save cannot overflow.
        /// </summary>
        private static NumericUpDown NumberField()
        {
            NumericUpDown field = new NumericUpDown();
            field.Minimum = int.MinValue;
            field.Maximum = int.MaxValue;
            return field;
        }

        /// <summary>
        /// Each row sits 36 px below the previous one, and the label is 2 px lower than its field
        /// so their text lines up. The third row (rows = 2) puts its label at y 86 and its field at
        /// y 84. The ninth row puts its field at y 300, ending at 324, just above the buttons at
        /// 340.
        /// </summary>
        private void AddRow(string text, Control field)
        {
            Label label = new Label();
            label.Text = text;
            label.SetBounds(12, 14 + rows * 36, 240, 24);
            field.SetBounds(260, 12 + rows * 36, 190, 24);
            Controls.Add(label);
            Controls.Add(field);
            rows++;
        }

        private void Save()
        {
            UpdaterSettings.SetUpdateHost(updateHostField.Text);
            UpdaterSettings.SetUpdateAlternativeHost(updateAlternativeHostField.Text);
            UpdaterSettings.SetUpdateFile(updateFileField.Text);
            UpdaterSettings.SetAria2cTorrentPort((int)torrentPortField.Value);
            UpdaterSettings.SetIsUpnpNatMappingEnabled(upnpNatMappingField.Checked);
            UpdaterSettings.SetMaxOverallDownloadLimit((int)maxDownloadField.Value);
            UpdaterSettings.SetMaxOverallUploadLimit((int)maxUploadField.Value);
            // When SelectedItem is null because the stored level was not in the list, the current
            // level is written back instead of null.
            UpdaterSettings.ChangeLogLevel((string)logLevelField.SelectedItem ?? UpdaterSettings.GetLogLevel(), true);
            UpdaterSettings.SetMaxSelfUpdateRetryes((int)maxSelfUpdateRetryesField.Value);
        }
    }
}
