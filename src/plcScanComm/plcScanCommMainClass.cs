using System;
using System.Threading;
using OpcClient;

namespace plcScanComm
{
	/// <summary>
	/// PLC Scan 통신 메인 스레드: 공유의 쓰기 요구를 가져옴
	/// </summary>
	public class plcScanCommMainClass
	{
		public static void plcScanCommMain()
		{
			while(!Form1.bPlcScanMainThreadEnd)
			{
				try
				{
					if(comShareClass.bInit)
						comShareClass.takeWriteRequest();
				}
				catch
				{
				}
				Thread.Sleep(10);
			}
		}
	}
}
