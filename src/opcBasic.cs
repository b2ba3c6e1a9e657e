using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;

namespace OpcClient
{
	/// <summary>
	/// 등록된 OPC 서버 목록과 환경설정
	/// </summary>
	public class opcBasic
	{
		public static ArrayList arrOpcServer = new ArrayList();
		public static opcClientConfigClass opcClientConfig = new opcClientConfigClass();

		// the program's folder, which holds its files
		public static string strProgramPath = Application.StartupPath;

		public static string getFilePath(string strFileName)
		{
			return Path.Combine(strProgramPath, strFileName);
		}
	}
}
