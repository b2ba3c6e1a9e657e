/*
 * Dialog for the communication settings, stored as key=value lines in plcScanCommSetting.txt. It
 * reads the file when built and shows one optional text box per key. On OK it rewrites the file
 * with all five keys in fixed order, dropping any other lines.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using OpcClient;

namespace plcScanComm
{
	/// <summary>
	/// PLC Scan 통신프로그램의 포트, 통신속도, 맥어드레스, IP, DB접속정보 설정
	/// </summary>
	public class plcScanCommSettingForm : opcInputForm
	{
		private const string strSettingFile = "plcScanCommSetting.txt";
		private static string[] arrKey = { "SerialPort", "BaudRate", "MacAddress", "IpAddress", "DbConnection" };
		/// <summary>
		/// Parallel to arrKey: label i belongs to key i.
		/// </summary>
		private static string[] arrLabel = { "Serial port", "Baud rate", "MAC address", "IP address", "DB connection" };
		private TextBox[] arrTextBox = new TextBox[arrKey.Length];

		public plcScanCommSettingForm() : base("PLC Scan Communication")
		{
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			Hashtable arrValue = new Hashtable();
			foreach(string strLine in opcReadWriteFileAccessClass.readLines(strSettingFile))
			{
				int nPos = strLine.IndexOf('=');
				if(nPos > 0)
					arrValue[strLine.Substring(0, nPos)] = strLine.Substring(nPos + 1);
			}
			for(int i=0; i<arrKey.Length; i++)
				this.arrTextBox[i] = addText(arrLabel[i], (string)arrValue[arrKey[i]] ?? "", false);
		}

		protected override void saveInput()
		{
			ArrayList arrLine = new ArrayList();
			for(int i=0; i<arrKey.Length; i++)
				arrLine.Add(arrKey[i] + "=" + this.arrTextBox[i].Text);
			opcReadWriteFileAccessClass.writeLines(strSettingFile, arrLine);
		}
	}
}
