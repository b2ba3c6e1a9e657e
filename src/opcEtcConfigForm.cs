/*
 * Dialog for the periodic-read settings: it shows the current configuration values, and on OK
 * saveInput copies them back and rewrites the whole configuration file.
 */
using System;
using System.Windows.Forms;

namespace OpcClient
{
	/// <summary>
	/// 기타 환경설정: 주기적 읽기
	/// </summary>
	public class opcEtcConfigForm : opcInputForm
	{
		private System.Windows.Forms.CheckBox checkBox_usePeriodicRead;
		private System.Windows.Forms.NumericUpDown numericUpDown_periodicReadTime;
		private System.Windows.Forms.CheckBox checkBox_useDevicePeriodicReadMode;

		public opcEtcConfigForm() : base("Etc. Configuration")
		{
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			this.checkBox_usePeriodicRead = addCheck("Use periodic read", opcBasic.opcClientConfig.bUsePeriodicRead);
			this.numericUpDown_periodicReadTime = new NumericUpDown();
			this.numericUpDown_periodicReadTime.Minimum = 10;
			this.numericUpDown_periodicReadTime.Maximum = 3600000;
			this.numericUpDown_periodicReadTime.Value = opcBasic.opcClientConfig.nPeriodicReadTime;
			addControl("Periodic read time (ms)", this.numericUpDown_periodicReadTime);
			this.checkBox_useDevicePeriodicReadMode = addCheck("Periodic read from the device", opcBasic.opcClientConfig.bUseDevicePeriodicReadMode);
		}

		protected override void saveInput()
		{
			opcBasic.opcClientConfig.bUsePeriodicRead = this.checkBox_usePeriodicRead.Checked;
			opcBasic.opcClientConfig.nPeriodicReadTime = (int)this.numericUpDown_periodicReadTime.Value;
			opcBasic.opcClientConfig.bUseDevicePeriodicReadMode = this.checkBox_useDevicePeriodicReadMode.Checked;
			opcReadWriteFileAccessClass.saveOpcReadWriteConfigData();
		}
	}
}
