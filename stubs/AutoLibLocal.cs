// Stand-in for the maker's AutoLibLocal library: the UI language and the watchdog entries that a
// supervising program (not part of this project) reads; each entry keeps the last time it was set.
using System;
using System.Collections;
using System.Threading;

namespace AutoLibLocal
{
	public enum EnumWatchDogInfo
	{
		PLCScanMain
	}

	public class LanguageTool
	{
		public static void ChangeUICulture()
		{
			Thread.CurrentThread.CurrentUICulture = Thread.CurrentThread.CurrentCulture;
		}
	}

	public class WatchDogInfo
	{
		public static Hashtable arrLastTime = Hashtable.Synchronized(new Hashtable());

		public static void Init() { arrLastTime.Clear(); }
		public static void UnInit() { arrLastTime.Clear(); }

		public static void SetTimer(EnumWatchDogInfo info, int nTimeOut)
		{
			arrLastTime[info] = DateTime.Now;
		}
	}
}
