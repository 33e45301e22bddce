/*
 * Dashboard window filled from the registry's userName and the private-time state passed to
 * DisplayForm. A user click on the toggle calls onPrivateTimeSwitchSelect. The owner keeps the
 * toggle, the tray option and the status text in step through GetPrivateTimeSwitch and
 * ChangeStatusMessage.
 */
using MetroFramework.Controls;
using MetroFramework.Forms;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Quavoto
{
    /// <summary>
    /// Shows the signed-in user, whether activity is logged, and the private-time switch. Closing it
    /// with X only hides it.
    /// </summary>
    public class UserDashboardForm : MetroForm
    {
        /// <summary>
        /// Invoked without a null check, so it must be set before the toggle can be clicked.
        /// </summary>
        public Action onPrivateTimeSwitchSelect;

        private MetroLabel userNameLabel;
        private MetroLabel statusLabel;
        private MetroToggle privateTimeSwitch;

        public UserDashboardForm()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Name and status are refreshed on every show, so a name stored after construction still
        /// appears.
        /// </summary>
        public void DisplayForm(bool privateTimeEnabled)
        {
            this.userNameLabel.Text = RegistryManager.GetValue("userName");
            this.privateTimeSwitch.Checked = privateTimeEnabled;
            this.ChangeStatusMessage(privateTimeEnabled);
            this.Show();
            this.Activate();
        }

        /// <summary>
        /// Hands out the control itself so the owner can set Checked when private time changes from
        /// the tray.
        /// </summary>
        public MetroToggle GetPrivateTimeSwitch()
        {
            return this.privateTimeSwitch;
        }

        public void ChangeStatusMessage(bool privateTimeEnabled)
        {
            this.statusLabel.Text = privateTimeEnabled ? "Private time: activity is not logged" : "Activity is logged";
        }

        /// <summary>
        /// Click comes from the user alone; Checked set from code raises only CheckedChanged.
        /// </summary>
        private void OnPrivateTimeSwitchClick(object sender, EventArgs e)
        {
            this.onPrivateTimeSwitchSelect();
        }

        private void OnFormClosing(object sender, FormClosingEventArgs e)
        {
            if (e.CloseReason == CloseReason.UserClosing)
            {
                // Cancelling keeps the form and its state for the next DisplayForm; other close
                // reasons still close it.
                e.Cancel = true;
                this.Hide();
            }
        }

        private void InitializeComponent()
        {
            this.userNameLabel = new MetroLabel();
            this.statusLabel = new MetroLabel();
            this.privateTimeSwitch = new MetroToggle();
            this.SuspendLayout();

            this.userNameLabel.Location = new Point(20, 20);
            this.userNameLabel.Size = new Size(260, 20);
            this.statusLabel.Location = new Point(20, 50);
            this.statusLabel.Size = new Size(260, 20);
            this.privateTimeSwitch.Location = new Point(20, 85);
            this.privateTimeSwitch.Name = "privateTimeSwitch";
            this.privateTimeSwitch.Size = new Size(260, 24);
            this.privateTimeSwitch.Text = "Private time";
            this.privateTimeSwitch.Click += new EventHandler(this.OnPrivateTimeSwitchClick);

            this.ClientSize = new Size(300, 130);
            this.Controls.AddRange(new Control[] { this.userNameLabel, this.statusLabel, this.privateTimeSwitch });
            this.Name = "UserDashboardForm";
            this.Text = "Quavoto";
            this.FormClosing += new FormClosingEventHandler(this.OnFormClosing);
            this.ResumeLayout(false);
        }
    }
}
