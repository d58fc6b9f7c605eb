/*
 * Builds a small fixed-size About dialog in code: a bold name label, a version label and an OK
 * button that closes it. The caller sets ApplicationName and ApplicationVersion before showing it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace uk.org.elrara.common.gui
{
	/// <summary>
	/// Shows the program's name and version; OK closes it.
	/// </summary>
	public class AboutBox : Form
	{
		private Label lblName;
		private Label lblVersion;
		private Button btnOk;

		public AboutBox()
		{
			this.lblName = new Label();
			this.lblVersion = new Label();
			this.btnOk = new Button();

			this.lblName.Location = new Point(12, 12);
			this.lblName.Size = new Size(270, 20);
			this.lblName.Font = new Font(this.Font, FontStyle.Bold);
			this.lblVersion.Location = new Point(12, 40);
			this.lblVersion.Size = new Size(270, 20);
			this.btnOk.Text = "OK";
			this.btnOk.Location = new Point(207, 70);
			// With a DialogResult set, pressing OK closes a dialog opened with ShowDialog and
			// returns OK.
			this.btnOk.DialogResult = DialogResult.OK;

			this.Controls.Add(this.lblName);
			this.Controls.Add(this.lblVersion);
			this.Controls.Add(this.btnOk);
			// This makes Enter press OK.
			this.AcceptButton = this.btnOk;
			this.ClientSize = new Size(294, 105);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "About";
		}

		public string ApplicationName
		{
			get { return lblName.Text; }
			set { lblName.Text = value; }
		}

		public string ApplicationVersion
		{
			get { return lblVersion.Text; }
			// Only the stored text carries the prefix: setting "1.2" makes the getter return
			// "Version 1.2".
			set { lblVersion.Text = "Version " + value; }
		}
	}
}
