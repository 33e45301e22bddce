/*
 * Sign-in window: empty fields stop the attempt locally, otherwise the credentials go to the auth
 * endpoint. On success the returned token is stored and three requests start with it: the user's
 * domain, the app version report and the user details. Only the details answer records Login and
 * switches to the dashboard. Every failure lands in OnRequestFailed, which shows the server's
 * error or an unreachable-server message.
 */
using MetroFramework.Controls;
using MetroFramework.Forms;
using Newtonsoft.Json.Linq;
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

namespace Quavoto
{
    /// <summary>
    /// Signs the user in to the web service. Closing it with X only hides it.
    /// </summary>
    public class LoginForm : MetroForm
    {
        /// <summary>
        /// Called without a null check, so it must be set before a sign-in can succeed.
        /// </summary>
        public Action SwitchFormUserDashboard;

        private MetroTextBox emailTextBox;
        private MetroTextBox passwordTextBox;
        private MetroButton loginButton;
        private MetroLink forgotPasswordLink;
        private MetroLabel messageLabel;

        public LoginForm()
        {
            this.InitializeComponent();
        }

        public void DisplayForm()
        {
            this.Show();
            this.Activate();
        }

        private void OnLoginClick(object sender, EventArgs e)
        {
            // Only exactly empty fields are caught here; anything else, whitespace included, goes
            // to the server.
            if (this.emailTextBox.Text == "" || this.passwordTextBox.Text == "")
            {
                this.messageLabel.Text = "Please enter your email and password.";
                return;
            }

            this.messageLabel.Text = "Logging in...";
            this.PostRequest(RequestUrls.AUTH_REQUEST_URL, new { email = this.emailTextBox.Text, password = this.passwordTextBox.Text }, null, this.OnLoginSuccess);
        }

        private void OnLoginSuccess(JObject response)
        {
            string sessionToken = (string)response["token"];
            // The token is stored before the follow-up requests, so SendSavedEvents, which reads
            // it from the registry, already finds it.
            RegistryManager.SetValue("sessionToken", sessionToken);

            // The domain and version answers do not gate the switch; they can arrive before or
            // after the details answer.
            this.PostRequest(RequestUrls.GET_USER_DOMAIN_URL, null, sessionToken, (JObject domain) => RegistryManager.SetValue("userDomain", (string)domain["domain"]));
            this.PostRequest(RequestUrls.SEND_APP_VER_URL, new { app_version = Consts.APP_VERSION }, sessionToken, null);
            this.PostRequest(RequestUrls.USER_INFO_REQUEST_URL, null, sessionToken, (JObject details) =>
            {
                // EnableMenuOptions reads userName, so it is stored before the switch.
                RegistryManager.SetValue("userName", (string)details["name"]);
                ApplicationContainer.RecordEvent(Consts.EVENT_NAMES.LOGIN);
                this.SwitchFormUserDashboard();
            });
        }

        /// <summary>
        /// Gets the parsed error body, or null when no answer could be read.
        /// </summary>
        private void OnRequestFailed(JObject response)
        {
            // An answer can arrive after the form was disposed; the label is then left alone.
            if (!this.IsDisposed)
            {
                this.messageLabel.Text = response == null ? "The server could not be reached." : (string)response["error"];
            }
        }

        private void PostRequest(string url, object data, string sessionToken, Action<JObject> onSuccess)
        {
            NetworkRequests.PostRequest(new PostRequestMessages<string, object, string>(url, data, sessionToken), onSuccess, this.OnRequestFailed);
        }

        private void OnForgotPasswordClick(object sender, EventArgs e)
        {
            // The typed email is escaped and appended to the reset address; an empty box appends
            // nothing.
            Process.Start(new ProcessStartInfo(RequestUrls.PASSWORD_RESET_URL + Uri.EscapeDataString(this.emailTextBox.Text)));
        }

        private void OnFormClosing(object sender, FormClosingEventArgs e)
        {
            // Only a user close becomes a hide; closes from Application.Exit or Windows shutting
            // down still go through.
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                this.Hide();
            }
        }

        private void InitializeComponent()
        {
            this.emailTextBox = new MetroTextBox();
            this.passwordTextBox = new MetroTextBox();
            this.loginButton = new MetroButton();
            this.forgotPasswordLink = new MetroLink();
            this.messageLabel = new MetroLabel();
            this.SuspendLayout();

            this.emailTextBox.Location = new Point(20, 20);
            this.emailTextBox.Name = "emailTextBox";
            this.emailTextBox.Size = new Size(260, 23);
            this.passwordTextBox.Location = new Point(20, 55);
            this.passwordTextBox.Name = "passwordTextBox";
            this.passwordTextBox.Size = new Size(260, 23);
            this.passwordTextBox.UseSystemPasswordChar = true;
            this.loginButton.Location = new Point(20, 90);
            this.loginButton.Name = "loginButton";
            this.loginButton.Size = new Size(260, 30);
            this.loginButton.Text = "Log in";
            this.loginButton.Click += new EventHandler(this.OnLoginClick);
            this.forgotPasswordLink.Location = new Point(20, 130);
            this.forgotPasswordLink.Size = new Size(260, 20);
            this.forgotPasswordLink.Text = "Forgot password?";
            this.forgotPasswordLink.Click += new EventHandler(this.OnForgotPasswordClick);
            this.messageLabel.Location = new Point(20, 155);
            this.messageLabel.Name = "messageLabel";
            this.messageLabel.Size = new Size(260, 40);

            this.AcceptButton = this.loginButton;
            this.ClientSize = new Size(300, 205);
            this.Controls.AddRange(new Control[] { this.emailTextBox, this.passwordTextBox, this.loginButton, this.forgotPasswordLink, this.messageLabel });
            this.Name = "LoginForm";
            this.Text = "Quavoto - Log in";
            this.FormClosing += new FormClosingEventHandler(this.OnFormClosing);
            this.ResumeLayout(false);
        }
    }
}
