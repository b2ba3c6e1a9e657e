// Stand-in for the maker's NetTools library: only the members that the program calls.
using System;
using System.Diagnostics;
using System.Globalization;
using System.Runtime.InteropServices;

namespace NetTools
{
	public class TimeOutMiliSecClass
	{
		private int nStartTime = Environment.TickCount;

		public bool IsTimeOut(int nMiliSec)
		{
			return Environment.TickCount - this.nStartTime >= nMiliSec;
		}

		public void Reset()
		{
			this.nStartTime = Environment.TickCount;
		}
	}

	public class Tools
	{
		public static bool IsLangKorean() { return isLang("ko"); }
		public static bool IsLangChinese() { return isLang("zh"); }
		public static bool IsLangJapanese() { return isLang("ja"); }

		private static bool isLang(string strLang)
		{
			return CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == strLang;
		}

		public static Process GetPreviousProcess()
		{
			Process current = Process.GetCurrentProcess();
			foreach(Process process in Process.GetProcessesByName(current.ProcessName))
			{
				if(process.Id != current.Id)
					return process;
			}
			return null;
		}
	}

	public class Win32Function
	{
		[DllImport("user32.dll")]
		public static extern bool SetForegroundWindow(IntPtr hWnd);
	}
}
