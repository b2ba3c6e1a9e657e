// Stand-in for the maker's DialogCommon library: the About dialog.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DialogCommon
{
	public class FormAbout : System.Windows.Forms.Form
	{
		private System.Windows.Forms.PictureBox pictureBox_icon;
		private System.Windows.Forms.Label label_product;

		public FormAbout()
		{
			InitializeComponent();
		}

		public Icon ProgramIcon
		{
			set { this.pictureBox_icon.Image = value == null ? null : value.ToBitmap(); }
		}

		private void InitializeComponent()
		{
			this.pictureBox_icon = new PictureBox();
			this.pictureBox_icon.SetBounds(12, 12, 32, 32);
			this.label_product = new Label();
			this.label_product.SetBounds(56, 12, 220, 40);
			this.label_product.Text = Application.ProductName + "\nVersion " + Application.ProductVersion;
			Button button_ok = new Button();
			button_ok.SetBounds(200, 60, 75, 25);
			button_ok.Text = "OK";
			button_ok.DialogResult = DialogResult.OK;
			this.Controls.AddRange(new Control[] { this.pictureBox_icon, this.label_product, button_ok });
			this.AcceptButton = button_ok;
			this.ClientSize = new Size(290, 97);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Text = "About " + Application.ProductName;
		}
	}
}
