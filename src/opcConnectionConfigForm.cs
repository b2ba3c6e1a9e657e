/*
 * Dialog that edits the auto-connect and auto-reconnect flags of the shared client configuration;
 * when OK is pressed, the base dialog calls saveInput, which copies both check states back and
 * rewrites the whole configuration file.
 */
using System;
using System.Windows.Forms;

namespace OpcClient
{
	/// <summary>
	/// 연결 환경설정: 자동 연결, 자동 재연결
	/// </summary>
	public class opcConnectionConfigForm : opcInputForm
	{
		private System.Windows.Forms.CheckBox checkBox_autoConnect;
		private System.Windows.Forms.CheckBox checkBox_autoReconnect;

		public opcConnectionConfigForm() : base("Connection Configuration")
		{
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			this.checkBox_autoConnect = addCheck("Connect all servers at start", opcBasic.opcClientConfig.bAutoConnect);
			this.checkBox_autoReconnect = addCheck("Reconnect a failed server", opcBasic.opcClientConfig.bAutoReconnect);
		}

		protected override void saveInput()
		{
			opcBasic.opcClientConfig.bAutoConnect = this.checkBox_autoConnect.Checked;
			opcBasic.opcClientConfig.bAutoReconnect = this.checkBox_autoReconnect.Checked;
			opcReadWriteFileAccessClass.saveOpcReadWriteConfigData();
		}
	}
}
