/*
 * Runs the app's system tray icon from a hidden, minimized form that switches between a login form
 * and a user dashboard and keeps both in step with a tray context menu. Login and logout go
 * through SwitchFormUserDashboard and LogOutOption, which set userLoggedIn, enable or disable menu
 * items, swap the tray icon and start or stop logging through the StartLogging and StopLogging
 * delegates. Private time can be toggled from the menu or the dashboard switch; both routes reach
 * OnPrivateTimeSelect, which pauses logging and runs a reminder timer. Menu items are found by
 * position, so their order in InitTrayMenuContext matters.
 */
namespace Quavoto
{
    using System;
    using System.Diagnostics;
    using System.Drawing;
    using System.Timers;
    using System.Windows.Forms;
    using Newtonsoft.Json.Linq;

    public class TrayMenuController : Form
    {
        public const int WM_NCLBUTTONDOWN = 0xA1;
        public const int HT_CAPTION = 0x2;

        /// <summary>
        /// Decides, in ShowMainWindow and the tray click handler, whether the login form or the
        /// dashboard and web page are shown.
        /// </summary>
        public bool userLoggedIn;
        public bool privateTimeEnabled;
        /// <summary>
        /// Both delegates are invoked without a null check, so they must be assigned before login,
        /// logout or a private-time toggle. StopLogging gets true on logout and false when private
        /// time starts.
        /// </summary>
        public Action StartLogging;
        public Action<bool> StopLogging;

        private LoginForm _loginForm;
        private UserDashboardForm _userDashboardForm;
        private ToolStripMenuItem _privateTimeOption;
        /// <summary>
        /// Replaced by a new timer each time private time starts; stopped when it ends or on
        /// logout.
        /// </summary>
        private System.Timers.Timer _privateTimeReminderTimer;
        private System.ComponentModel.IContainer components;
        private NotifyIcon notifyIcon;

        /// <summary>
        /// InitTrayMenuContext must run after InitializeComponent, because it uses notifyIcon,
        /// which is only created there.
        /// </summary>
        public TrayMenuController()
        {
            this.WindowState = FormWindowState.Minimized;
            this.InitializeComponent();
            this.InitTrayMenuContext();
        }

        public void EnableMenuOptions()
        {
            // Index 0 is the user label added first in InitTrayMenuContext.
            this.notifyIcon.ContextMenuStrip.Items[0].Text = "User: " + RegistryManager.GetValue("userName");
            this.SetMenuItemsActive(true);
        }

        public void ShowMainWindow(object sender = null, EventArgs e = null)
        {
            if (!this.userLoggedIn)
            {
                if (this._loginForm == null)
                {
                    this._loginForm = new LoginForm();
                }

                // The callback is reassigned on every call, so a reused form keeps it too.
                this._loginForm.SwitchFormUserDashboard = this.SwitchFormUserDashboard;
                this._loginForm.DisplayForm();
                return;
            }

            if (this._userDashboardForm == null)
            {
                this._userDashboardForm = new UserDashboardForm();
            }

            this._userDashboardForm.onPrivateTimeSwitchSelect = this.OnPrivateTimeSwitchSelect;
            this._userDashboardForm.DisplayForm(this.privateTimeEnabled);
        }

        public void SwitchFormUserDashboard()
        {
            // Set before ShowMainWindow so that call takes the dashboard branch. The login form is
            // disposed and cleared so a later logout builds a fresh one.
            this.userLoggedIn = true;

            this._loginForm?.Dispose();
            this._loginForm = null;

            this.ShowMainWindow();
            this.StartLogging();

            this.EnableMenuOptions();
            this.ChangeTrayIcon("default");
        }

        public void SwitchFormLogin()
        {
            this.userLoggedIn = false;

            // Mirrors SwitchFormUserDashboard: the flag is cleared first so ShowMainWindow shows
            // the login form, and the dashboard is rebuilt on the next login.
            this._userDashboardForm?.Dispose();
            this._userDashboardForm = null;

            this.ShowMainWindow();
        }

        public void OnPrivateTimeSwitchSelect()
        {
            this.OnPrivateTimeSelect();
        }

        public void ChangeTrayIcon(string iconColor)
        {
            // Any other string leaves the current icon unchanged.
            switch (iconColor)
            {
                case "default":
                    this.notifyIcon.Icon = Properties.Resources.quavoto_icon_small;
                    break;
                case "red":
                    this.notifyIcon.Icon = Properties.Resources.quavoto_icon_red_small;
                    break;
                case "grey":
                    this.notifyIcon.Icon = Properties.Resources.quavoto_icon_grey_small;
                    break;
            }
        }

        private void OnPrivateTimeSelect(object sender = null, EventArgs e = null)
        {
            string message;
            // Toggles the flag: off→on pauses logging, greys the icon and starts the reminder
            // timer; on→off resumes logging and restores the default icon.
            if (!this.privateTimeEnabled)
            {
                this.StopLogging(false);
                message = Consts.EVENT_NAMES.PRIVATE_TIME_START;
                this.privateTimeEnabled = true;

                // A reminder every 30 minutes. A new timer is created each time private time starts.
                this._privateTimeReminderTimer = ApplicationContainer.SetNewTimer(this.DisplayPrivateTimeReminder, Consts.PRIVATE_TIME_REMINDER, true);
                this._privateTimeReminderTimer.Start();

                this.ChangeTrayIcon("grey");
            }
            else
            {
                this.StartLogging();
                message = Consts.EVENT_NAMES.PRIVATE_TIME_STOP;
                this.privateTimeEnabled = false;

                this._privateTimeReminderTimer.Stop();

                this.ChangeTrayIcon("default");
            }

            // Runs after the flag changes so the menu check and the dashboard switch both show the
            // new state.
            this.ChangePrivateTimeSwitchState();

            ApplicationContainer.RecordEvent(message);
        }

        private void LogWorkOption(object sender = null, EventArgs e = null)
        {
            // Opens the web app for the stored user domain with the system's default handler.
            Process.Start(new ProcessStartInfo(RequestUrls.ReplaceUrlSubdomain(RequestUrls.WEB_DOMAIN, RegistryManager.GetValue("userDomain"))));
        }

        private void AboutOption(object sender, EventArgs e)
        {
            AboutPopup aboutPopup = new AboutPopup();
            aboutPopup.Show();
        }

        private void ShowDebugWindow(object sender, EventArgs e)
        {
            Debugger.ShowWindow();
        }

        private void QuitOption(object sender, EventArgs e)
        {
            var confirmationBox = new ConfirmationBox();
            confirmationBox.Show();
        }

        public void LogOutOption(bool addLogOutEvent = true)
        {
            if (addLogOutEvent)
            {
                ApplicationContainer.RecordEvent(Consts.EVENT_NAMES.LOGOUT);
            }

            // The logout event is recorded before logging stops, so it is among the saved events
            // sent below.
            this.StopLogging(true);

            JArray eventsArray = DataBase.GetSavedEvents();

            NetworkRequests.PostRequest(
              new PostRequestMessages<string, JArray, string>(RequestUrls.ADD_MULTIPLE_ACTIVITIES_URL, eventsArray, RegistryManager.GetValue("sessionToken")),
              (JObject response) => DataBase.DeleteData(),
              null);

            this.SwitchFormLogin();

            RegistryManager.SetValue("sessionToken", "");
            RegistryManager.SetValue("userName", "");

            this.notifyIcon.ContextMenuStrip.Items[0].Text = "User: Logged Out";
            this.SetMenuItemsActive(false);

            // Private time is reset here without recording a stop event or calling StartLogging,
            // unlike OnPrivateTimeSelect.
            this.privateTimeEnabled = false;
            this._privateTimeReminderTimer?.Stop();
            this.ChangePrivateTimeSwitchState();
            this.ChangeTrayIcon("red");
        }

        private void OnNotifyIconLeftMouseClick(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                // A left click opens the web page when logged in and the login form otherwise.
                if (this.userLoggedIn)
                {
                    this.LogWorkOption();
                }
                else
                {
                    this.ShowMainWindow();
                }
            }
        }

        private void ChangePrivateTimeSwitchState()
        {
            this._privateTimeOption.Checked = this.privateTimeEnabled;

            // The dashboard is updated only while it exists and is visible; otherwise
            // ShowMainWindow passes the flag when it is next shown.
            if (this._userDashboardForm != null && this._userDashboardForm.Visible)
            {
                this._userDashboardForm.GetPrivateTimeSwitch().Checked = this.privateTimeEnabled;
                this._userDashboardForm.ChangeStatusMessage(this.privateTimeEnabled);
            }
        }

        private void SupportOption(object sender, EventArgs e)
        {
            string redirectUrl;
            string userDomain = RegistryManager.GetValue("userDomain");

            // Falls back to the default support page on the "web" subdomain when logged out or
            // when no domain is stored.
            if (this.userLoggedIn && !string.IsNullOrEmpty(userDomain))
            {
                redirectUrl = RequestUrls.ReplaceUrlSubdomain(RequestUrls.LOGGED_IN_SUPPORT_URL, userDomain);
            }
            else
            {
                redirectUrl = RequestUrls.ReplaceUrlSubdomain(RequestUrls.DEFAULT_SUPPORT_URL, "web");
            }

            Process.Start(new ProcessStartInfo(redirectUrl));
        }

        private void DisplayPrivateTimeReminder(object sender, EventArgs e)
        {
            // The first argument is the balloon timeout in milliseconds.
            this.notifyIcon.ShowBalloonTip(350, "Quavoto reminder", "Private time is still enabled", ToolTipIcon.None);
        }

        private void InitTrayMenuContext()
        {
            this.notifyIcon.ContextMenuStrip = new ContextMenuStrip();
            // Resulting indices: 0 user label, 1 separator, 2 Private time, 3 Log work, 4 Support,
            // 5 About, 6 separator, 7 Log out, 8 Show debug, 9 separator, 10 Quit.
            this.notifyIcon.ContextMenuStrip.Items.Add("User: Logged Out", null, this.ShowMainWindow);

            this.notifyIcon.ContextMenuStrip.Items.Add(new ToolStripSeparator());

            this.notifyIcon.ContextMenuStrip.Items.Add("Private time", null, this.OnPrivateTimeSelect);
            // Items.Add returns a ToolStripItem, so the item just added is cast to reach its
            // Checked property.
            this._privateTimeOption = (ToolStripMenuItem)this.notifyIcon.ContextMenuStrip.Items[this.notifyIcon.ContextMenuStrip.Items.Count - 1];
            this.notifyIcon.ContextMenuStrip.Items.Add("Log work", null, this.LogWorkOption);
            this.notifyIcon.ContextMenuStrip.Items.Add("Support", null, this.SupportOption);
            this.notifyIcon.ContextMenuStrip.Items.Add("About", null, this.AboutOption);

            this.notifyIcon.ContextMenuStrip.Items.Add(new ToolStripSeparator());
            this.notifyIcon.ContextMenuStrip.Items.Add("Log out", null, (object sender, EventArgs e) => this.LogOutOption());

            this.notifyIcon.ContextMenuStrip.Items.Add("Show debug", null, this.ShowDebugWindow);

            this.notifyIcon.ContextMenuStrip.Items.Add(new ToolStripSeparator());
            this.notifyIcon.ContextMenuStrip.Items.Add("Quit", null, this.QuitOption);

            this.SetMenuItemsActive(false);
        }

        private void SetMenuItemsActive(bool elementsActive = true)
        {
            // With 11 items, i runs from 1 to 9, so the user label (0) and Quit (10) always stay
            // enabled; Support is skipped by its text and also stays enabled.
            for (int i = 1; i < this.notifyIcon.ContextMenuStrip.Items.Count - 1; i++)
            {
                if (this.notifyIcon.ContextMenuStrip.Items[i].Text != "Support")
                {
                    this.notifyIcon.ContextMenuStrip.Items[i].Enabled = elementsActive;
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            // components owns notifyIcon, so disposing it removes the tray icon along with the
            // form.
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates notifyIcon inside components, loads its icons from the form's resources, makes
        /// it visible and wires the click handler; the form itself stays out of the taskbar.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TrayMenuController));
            this.notifyIcon = new NotifyIcon(this.components);
            this.SuspendLayout();

            this.notifyIcon.BalloonTipIcon = ToolTipIcon.Info;
            this.notifyIcon.BalloonTipText = "app";
            this.notifyIcon.BalloonTipTitle = "Quavoto App";
            this.notifyIcon.Icon = ((Icon)(resources.GetObject("notifyIcon.Icon")));
            this.notifyIcon.Text = "Quavoto App";
            this.notifyIcon.Visible = true;
            this.notifyIcon.MouseClick += new MouseEventHandler(this.OnNotifyIconLeftMouseClick);

            this.ClientSize = new Size(288, 250);
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.Name = "TrayMenuController";
            this.ShowInTaskbar = false;
            this.ResumeLayout(false);
        }
    }
}
