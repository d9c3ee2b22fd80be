/*
 * The login form Dial shows while the add-in has no working credentials: the username (prefilled
 * with the last one), the password, and whether to remember the password. OK and Cancel close it
 * with the matching DialogResult.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Nordalix.Telavox
{
    public class LoginForm : Form
    {
        private readonly TextBox _username = new TextBox { Location = new Point(100, 12), Width = 180 };
        private readonly TextBox _password = new TextBox { Location = new Point(100, 40), Width = 180, UseSystemPasswordChar = true };
        private readonly CheckBox _remember = new CheckBox { Location = new Point(100, 68), Width = 180, Text = "Remember my password" };

        public LoginForm()
        {
            var ok = new Button { Text = "OK", Location = new Point(124, 100), DialogResult = DialogResult.OK };
            var cancel = new Button { Text = "Cancel", Location = new Point(205, 100), DialogResult = DialogResult.Cancel };

            Text = "Telavox login";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MinimizeBox = false;
            MaximizeBox = false;
            ClientSize = new Size(292, 135);
            AcceptButton = ok;
            CancelButton = cancel;
            Controls.AddRange(new Control[]
            {
                new Label { Text = "Username", Location = new Point(12, 15), AutoSize = true }, _username,
                new Label { Text = "Password", Location = new Point(12, 43), AutoSize = true }, _password,
                _remember, ok, cancel
            });
        }

        public string Username
        {
            get { return _username.Text; }
            set { _username.Text = value; }
        }

        public string Password
        {
            get { return _password.Text; }
        }

        public bool RememberCredentials
        {
            get { return _remember.Checked; }
        }

        /// <summary>
        /// With the username already filled in, typing starts in the password box.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            ActiveControl = _username.Text.Length > 0 ? _password : _username;
        }
    }
}
