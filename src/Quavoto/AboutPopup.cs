/*
 * A fixed-size dialog that shows the program title and version on two lines; its OK button only
 * closes it.
 */
using MetroFramework.Controls;
using MetroFramework.Forms;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Quavoto
{
    public class AboutPopup : MetroForm
    {
        private MetroLabel aboutLabel;
        private MetroButton closeButton;

        public AboutPopup()
        {
            this.InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.aboutLabel = new MetroLabel();
            this.closeButton = new MetroButton();
            this.SuspendLayout();

            this.aboutLabel.Location = new Point(20, 20);
            this.aboutLabel.Size = new Size(220, 40);
            this.aboutLabel.Text = Consts.APP_TITLE + Environment.NewLine + "Version " + Consts.APP_VERSION;
            this.closeButton.Location = new Point(90, 70);
            this.closeButton.Size = new Size(80, 30);
            this.closeButton.Text = "OK";
            this.closeButton.Click += (object sender, EventArgs e) => this.Close();

            this.ClientSize = new Size(260, 115);
            this.Controls.AddRange(new Control[] { this.aboutLabel, this.closeButton });
            this.Name = "AboutPopup";
            this.Text = "About";
            this.ResumeLayout(false);
        }
    }
}
