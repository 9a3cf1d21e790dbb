/*
 * Login dialog for the add-in. The Login button reads both text boxes and passes them to
 * Utils.GetApiToken. On success the form closes with DialogResult.OK, so a caller using ShowDialog
 * sees OK. On failure it shows an error beside the button and stays open. The three links each
 * open a fixed web page in the default browser.
 */
using System;
using System.Windows.Forms;

namespace SelsaVex
{
    public partial class AuthForm : Form
    {
        public AuthForm()
        {
            InitializeComponent();
        }

        private void AuthSubmitClick(Object sender, EventArgs e)
        {
            bool loggedIn = false;
            String username = authUsernameBox.Text;
            String password = authPasswordBox.Text;
            // An empty username or password skips the call and ends in the same error as a
            // rejected login.
            if (!String.IsNullOrEmpty(username) && !String.IsNullOrEmpty(password))
            {
                loggedIn = Utils.GetApiToken(username, password);
            }

            if (loggedIn)
            {
                // Setting DialogResult is what reports success. Closing the window any other way
                // returns a result other than OK.
                DialogResult = DialogResult.OK;
                Close();
            }
            else
            {
                // Nothing here clears this error, so it stays shown while the user retries.
                errorProvider.SetError(authSubmit, "The username or password you entered was incorrect - please try again");
            }
        }

        private void loginLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            var targetURL = "https://app.velvono.example/login/";
            // UseShellExecute = true makes the shell open the URL in the default browser. Without
            // it, Process.Start treats the URL as an executable name and fails.
            var psi = new System.Diagnostics.ProcessStartInfo
            {
                FileName = targetURL,
                UseShellExecute = true
            };
            System.Diagnostics.Process.Start(psi);
        }

        private void passwordLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            var targetURL = "https://app.velvono.example/password_reset/";
            var psi = new System.Diagnostics.ProcessStartInfo
            {
                FileName = targetURL,
                UseShellExecute = true
            };
            System.Diagnostics.Process.Start(psi);
        }

        private void signupLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            var targetURL = "https://app.velvono.example/register/";
            var psi = new System.Diagnostics.ProcessStartInfo
            {
                FileName = targetURL,
                UseShellExecute = true
            };
            System.Diagnostics.Process.Start(psi);
        }
    }
}
