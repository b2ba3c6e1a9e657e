/*
 * Base dialog that stacks labelled controls from top to bottom, 28 pixels apart, then sizes itself
 * and places OK and Cancel below the last row on Load. Required text boxes are tracked, so OK
 * stays disabled while any of them is blank after trimming. Subclasses override saveInput, which
 * runs on OK before the dialog closes with DialogResult.OK.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace OpcClient
{
	/// <summary>
	/// 입력 대화상자: 한 줄에 하나씩 입력 컨트롤을 두고 확인/취소
	/// 필수 입력이 비어 있으면 확인할 수 없음
	/// </summary>
	public class opcInputForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// The Y position of the next row; it starts at 12 and grows by 28 per row, so after three
		/// rows it is 96.
		/// </summary>
		private int nTop = 12;
		private ArrayList arrNeed = new ArrayList();
		private System.Windows.Forms.Button button_ok;
		private System.Windows.Forms.Button button_cancel;

		public opcInputForm(string strTitle)
		{
			this.Text = strTitle;
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			this.button_ok = new Button();
			this.button_ok.Text = "OK";
			this.button_ok.Click += new EventHandler(this.button_ok_Click);
			this.button_cancel = new Button();
			this.button_cancel.Text = "Cancel";
			this.button_cancel.DialogResult = DialogResult.Cancel;
			this.Controls.AddRange(new Control[] { this.button_ok, this.button_cancel });
			this.AcceptButton = this.button_ok;
			this.CancelButton = this.button_cancel;
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Load += new EventHandler(this.opcInputForm_Load);
		}

		public Control addControl(string strLabel, Control control)
		{
			Label label = new Label();
			label.Text = strLabel;
			label.SetBounds(12, this.nTop + 3, 170, 20);
			control.SetBounds(190, this.nTop, 220, 20);
			this.Controls.AddRange(new Control[] { label, control });
			this.nTop += 28;
			return control;
		}

		public TextBox addText(string strLabel, string strText, bool bNeed)
		{
			TextBox textBox = new TextBox();
			textBox.Text = strText;
			if(bNeed)
			{
				// Only required boxes re-check the OK state on every text change.
				this.arrNeed.Add(textBox);
				textBox.TextChanged += new EventHandler(this.checkNeed);
			}
			addControl(strLabel, textBox);
			return textBox;
		}

		public CheckBox addCheck(string strLabel, bool bChecked)
		{
			CheckBox checkBox = new CheckBox();
			checkBox.Checked = bChecked;
			addControl(strLabel, checkBox);
			return checkBox;
		}

		// 확인시 입력을 반영함
		protected virtual void saveInput()
		{
		}

		private void opcInputForm_Load(object sender, EventArgs e)
		{
			// All rows must be added before Load, because the button row and client height come
			// from the final nTop.
			this.button_ok.SetBounds(254, this.nTop + 8, 75, 25);
			this.button_cancel.SetBounds(335, this.nTop + 8, 75, 25);
			this.ClientSize = new Size(422, this.nTop + 45);
			// Runs the check once, so prefilled blank required fields disable OK from the start.
			checkNeed(null, null);
		}

		private void checkNeed(object sender, EventArgs e)
		{
			bool bFilled = true;
			foreach(TextBox textBox in this.arrNeed)
				bFilled = bFilled && textBox.Text.Trim().Length > 0;
			this.button_ok.Enabled = bFilled;
		}

		private void button_ok_Click(object sender, EventArgs e)
		{
			saveInput();
			this.DialogResult = DialogResult.OK;
		}
	}
}
