/*
 * Bridges the item lists and the shared memory in comShare.dll, addressing each item as
 * accessName.groupName.itemName. Changed read values are pushed with SetItem. Write requests are
 * pulled from the share into arrWriteRequest by takeWriteRequest, which the scan thread loop
 * calls. comOpcShareCheckAndWriteItem later parses them as name=value and writes each to its OPC
 * item. Locking arrWriteRequest serializes the request list and the init state.
 */
using System;
using System.Collections;
using System.IO;
using OpcClient;

namespace plcScanComm
{
	/// <summary>
	/// PLC Scan 프로그램과 값을 주고받는 공유 메모리(comShare.dll) 접근
	/// 공유 이름은 accessName.groupName.itemName
	/// </summary>
	public class comShareClass
	{
		public static bool bInit = false;
		private static ArrayList arrWriteDelay = new ArrayList();
		private static ArrayList arrWriteRequest = new ArrayList();

		public static bool bShareDllExist
		{
			// Checked on each access, so the share is used only while the DLL file is present in
			// the program folder.
			get { return File.Exists(opcBasic.getFilePath("comShare.dll")); }
		}

		public static void Init()
		{
			if(bShareDllExist)
				initShare();
		}

		private static void initShare()
		{
			comShare.comShareMemory.Init(opcBasic.strProgramPath);
			bInit = true;
		}

		public static void UnInit()
		{
			if(bInit)
				unInitShare();
		}

		private static void unInitShare()
		{
			lock(arrWriteRequest)
			{
				// Clearing bInit under the same lock as takeWriteRequest keeps GetWriteRequest
				// from running during or after UnInit.
				bInit = false;
				comShare.comShareMemory.UnInit();
			}
		}

		public static void comOpcShareAllRegisterItem()
		{
			foreach(opcServerReadWriteClass opcServer in opcBasic.arrOpcServer)
			{
				foreach(opcGroupReadWriteClass opcGroup in opcServer.arrGroup)
				{
					foreach(opcItemReadWriteClass opcItem in opcGroup.arrItem)
						comShare.comShareMemory.RegisterItem(shareName(opcServer.accessName, opcGroup.groupName, opcItem.itemName));
				}
			}
		}

		public static void comOpcShareDataChanged(string accessName, string groupName, string itemName, object readData, Opc.Da.Quality quality)
		{
			comShare.comShareMemory.SetItem(shareName(accessName, groupName, itemName), Convert.ToString(readData), Convert.ToString(quality));
		}

		// 주기적 읽기 아이템을 기억하여 다음 확인시 공유에 다시 넣어줌
		public static void insertWriteDelayMemory(opcServerReadWriteClass opcServer, string groupName, string itemName)
		{
			string strName = shareName(opcServer.accessName, groupName, itemName);
			// Each name is kept once, however often it is queued.
			if(!arrWriteDelay.Contains(strName))
				arrWriteDelay.Add(strName);
		}

		// 스캔 스레드가 공유의 쓰기 요구를 가져옴
		public static void takeWriteRequest()
		{
			lock(arrWriteRequest)
			{
				string strRequest;
				// Drains every pending request, and bInit is rechecked each time.
				while(bInit && (strRequest = comShare.comShareMemory.GetWriteRequest()) != null)
					arrWriteRequest.Add(strRequest);
			}
		}

		public static void comOpcShareCheckAndWriteItem()
		{
			opcServerReadWriteClass opcServer = null;
			// Queued names are rewritten with the item's current value and quality, then the queue
			// is emptied; names no longer found are dropped.
			foreach(string strName in arrWriteDelay)
			{
				opcItemReadWriteClass opcItem = findItem(strName, ref opcServer);
				if(opcItem != null)
					comShare.comShareMemory.SetItem(strName, Convert.ToString(opcItem.readData), Convert.ToString(opcItem.quality));
			}
			arrWriteDelay.Clear();

			string[] arrRequest;
			lock(arrWriteRequest)
			{
				// Requests are copied out and cleared under the lock, so the slow OPC writes below
				// do not hold it.
				arrRequest = (string[])arrWriteRequest.ToArray(typeof(string));
				arrWriteRequest.Clear();
			}
			foreach(string strRequest in arrRequest)
			{
				int nPos = strRequest.IndexOf('=');
				// Each request is name=value: "Srv.G1.Tag1=42" writes the string "42" to Tag1 on
				// server Srv. Requests without '=', naming no known item, or whose server is
				// disconnected are dropped.
				opcItemReadWriteClass opcItem = nPos < 0 ? null : findItem(strRequest.Substring(0, nPos), ref opcServer);
				if(opcItem == null || !opcServer.bConnected)
					continue;
				try
				{
					// Write failures are ignored, and the request is not retried.
					opcReadWriteGroupLoopClass.writeOneItemData(opcServer, opcItem.itemName, strRequest.Substring(nPos + 1));
				}
				catch
				{
				}
			}
		}

		private static string shareName(string accessName, string groupName, string itemName)
		{
			return accessName + "." + groupName + "." + itemName;
		}

		private static opcItemReadWriteClass findItem(string strName, ref opcServerReadWriteClass opcServer)
		{
			foreach(opcServerReadWriteClass server in opcBasic.arrOpcServer)
			{
				foreach(opcGroupReadWriteClass opcGroup in server.arrGroup)
				{
					foreach(opcItemReadWriteClass opcItem in opcGroup.arrItem)
					{
						// opcServer is set on each visit, so on a match it holds that item's
						// server.
						opcServer = server;
						if(shareName(server.accessName, opcGroup.groupName, opcItem.itemName) == strName)
							return opcItem;
					}
				}
			}
			// On no match opcServer is left as the last server visited, so callers check the
			// returned item first.
			return null;
		}
	}
}
