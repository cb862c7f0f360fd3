/*
 * Builds the registration dialog in code, placing each field and button by pixel bounds and giving
 * each one a Name so it can be found through Controls by that name. The machine code is filled in
 * on load, and the copy and paste buttons move text between the clipboard and the two fields. OK
 * checks the trimmed key; only an accepted key sets DialogResult to OK, which closes the modal
 * dialog.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Utilities.Properties;

namespace Utilities.Forms
{
    /// <summary>
    /// The registration dialog that Registration.ShowRegistrationForm opens. It shows this machine's
    /// code, takes a key, checks it with Registration.ValidateUserCode and stores an accepted key
    /// through RegistryExtractor.AddKeyValue. DialogResult is OK on an accepted key, Cancel otherwise.
    /// </summary>
    public class Key : Form
    {
        /// <summary>
        /// Read-only so the code can be selected and copied but not edited.
        /// </summary>
        private readonly TextBox machineCode = new TextBox { Name = "machineCode", ReadOnly = true, Bounds = new Rectangle(110, 12, 330, 22) };
        private readonly TextBox keyText = new TextBox { Name = "keyText", Bounds = new Rectangle(110, 44, 330, 22) };
        private readonly Label message = new Label { Name = "message", ForeColor = Color.DarkRed, Bounds = new Rectangle(12, 76, 460, 22) };

        public Registration Registration { get; set; }

        public Key()
        {
            Text = "Registration key";
            ClientSize = new Size(484, 140);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = false;
            MinimizeBox = false;

            Button copy = new Button { Name = "copy", Image = Resources.Copy, Bounds = new Rectangle(446, 11, 26, 24) };
            copy.Click += delegate { Clipboard.SetText(machineCode.Text); };
            Button paste = new Button { Name = "paste", Image = Resources.Paste1, Bounds = new Rectangle(446, 43, 26, 24) };
            paste.Click += delegate { keyText.Text = Clipboard.GetText(); };
            Button ok = new Button { Name = "ok", Text = "OK", Bounds = new Rectangle(316, 104, 75, 26) };
            ok.Click += OnOk;
            Button cancel = new Button { Name = "cancel", Text = "Cancel", DialogResult = DialogResult.Cancel, Bounds = new Rectangle(397, 104, 75, 26) };
            // Enter clicks OK and Escape clicks Cancel; the OK button carries no DialogResult of
            // its own, so OnOk alone decides whether the dialog closes.
            AcceptButton = ok;
            CancelButton = cancel;

            Controls.AddRange(new Control[] {
                new Label { Text = "Machine code", Bounds = new Rectangle(12, 15, 95, 22) }, machineCode, copy,
                new Label { Text = "Key", Bounds = new Rectangle(12, 47, 95, 22) }, keyText, paste,
                message, ok, cancel });
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            machineCode.Text = Registration.GetMAC();
        }

        private void OnOk(object sender, EventArgs e)
        {
            // Trimmed so spaces picked up while pasting or typing don't make a valid key fail.
            string key = keyText.Text.Trim();
            if (Registration.ValidateUserCode(key))
            {
                // The key is stored before DialogResult is set, so it is saved by the time the
                // dialog closes.
                RegistryExtractor.AddKeyValue(key);
                DialogResult = DialogResult.OK;
            }
            else
            {
                // DialogResult is left unset here, so the dialog stays open for another try.
                message.Text = "This key is not valid for this machine.";
            }
        }
    }
}
