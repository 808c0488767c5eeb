/*
 * Shows a form prefilled from a LoginModel and writes the edited values back into that same
 * instance only when Login is clicked or Enter is pressed; Cancel or Escape leave the model as it
 * was, so the caller reads the model after the form closes.
 */
using System;
using System.Windows.Forms;

namespace Seltezo.DataFunctionCore
{
    /// <summary>
    /// The prompt view of a LoginModel: the server, user name and password to sign in with.
    /// </summary>
    public class LoginView : Form
    {
        private readonly LoginModel m_model;
        private readonly TextBox m_serverUrl = new TextBox { Dock = DockStyle.Top };
        private readonly TextBox m_username = new TextBox { Dock = DockStyle.Top };
        private readonly TextBox m_password = new TextBox { Dock = DockStyle.Top, UseSystemPasswordChar = true };
        private readonly CheckBox m_savePassword = new CheckBox { Dock = DockStyle.Top, Text = "Save password" };

        public LoginView(LoginModel p_model)
        {
            m_model = p_model;
            Text = "Pipeline Pilot Login";
            m_serverUrl.Text = p_model.ServerUrl;
            m_username.Text = p_model.Username;
            m_password.Text = p_model.Password;
            m_savePassword.Checked = p_model.SavePassword;

            // When the form is shown as a dialog, each button's DialogResult closes it, and for
            // Login that happens after OkClick has run.
            var l_ok = new Button { Text = "Login", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
            var l_cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Dock = DockStyle.Bottom };
            l_ok.Click += OkClick;
            AcceptButton = l_ok;
            CancelButton = l_cancel;
            // Docking takes the last control of the list first, so the Server label ends up at the
            // top and the Login button at the very bottom.
            Controls.AddRange(new Control[] { m_savePassword, m_password, new Label { Text = "Password", Dock = DockStyle.Top },
                m_username, new Label { Text = "User name", Dock = DockStyle.Top }, m_serverUrl, new Label { Text = "Server", Dock = DockStyle.Top }, l_cancel, l_ok });
        }

        private void OkClick(object sender, EventArgs e)
        {
            // Only the server address is trimmed; the user name and password are kept exactly as
            // typed.
            m_model.ServerUrl = m_serverUrl.Text.Trim();
            m_model.Username = m_username.Text;
            m_model.Password = m_password.Text;
            m_model.SavePassword = m_savePassword.Checked;
        }
    }
}
