/*
 * A small quit dialog: No only closes it, while Yes records and uploads through
 * ApplicationContainer before Application.Exit runs.
 */
using MetroFramework.Controls;
using MetroFramework.Forms;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Quavoto
{
    /// <summary>
    /// Asks whether to quit. Yes records Quit, uploads the saved events and ends the program once that
    /// request has answered or failed.
    /// </summary>
    public class ConfirmationBox : MetroForm
    {
        private MetroLabel questionLabel;
        private MetroButton yesButton;
        private MetroButton noButton;

        public ConfirmationBox()
        {
            this.InitializeComponent();
        }

        private void OnYesClick(object sender, EventArgs e)
        {
            // Disabling Yes stops a second click from recording another Quit and starting a second
            // upload while the first is pending.
            this.yesButton.Enabled = false;
            ApplicationContainer.RecordEvent(Consts.EVENT_NAMES.QUIT);
            ApplicationContainer.SendSavedEvents(Application.Exit);
        }

        private void InitializeComponent()
        {
            this.questionLabel = new MetroLabel();
            this.yesButton = new MetroButton();
            this.noButton = new MetroButton();
            this.SuspendLayout();

            this.questionLabel.Location = new Point(20, 20);
            this.questionLabel.Size = new Size(220, 40);
            this.questionLabel.Text = "Do you want to quit " + Consts.APP_TITLE + "?";
            this.yesButton.Location = new Point(40, 70);
            this.yesButton.Size = new Size(80, 30);
            this.yesButton.Text = "Yes";
            this.yesButton.Click += new EventHandler(this.OnYesClick);
            this.noButton.Location = new Point(140, 70);
            this.noButton.Size = new Size(80, 30);
            this.noButton.Text = "No";
            this.noButton.Click += (object sender, EventArgs e) => this.Close();

            this.ClientSize = new Size(260, 115);
            this.Controls.AddRange(new Control[] { this.questionLabel, this.yesButton, this.noButton });
            this.Name = "ConfirmationBox";
            this.Text = "Quit";
            this.ResumeLayout(false);
        }
    }
}
