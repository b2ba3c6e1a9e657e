/*
 * Wraps the OPC DA calls: connecting and disconnecting servers, reading groups either
 * synchronously or on the thread pool, single-item reads and writes, and a status check. That
 * check marks a failed server's items Bad and may reconnect. Every group read result passes
 * through setItemReadResult, which stores value and quality, sets bNewRead for the tree refresh,
 * and forwards changes to the share when comShare.dll exists.
 */
using System;
using System.Threading;

namespace OpcClient
{
	/// <summary>
	/// OPC 서버 연결/끊기, 그룹 읽기, 상태 확인, 쓰기
	/// </summary>
	public class opcReadWriteGroupLoopClass
	{
		public static void opcServerConnection(opcServerReadWriteClass opcServer)
		{
			Opc.Da.Server server = new Opc.Da.Server(new OpcCom.Factory(), new Opc.URL(opcServer.url));
			// The new connection is made before the old one is dropped, so a failed Connect throws
			// and leaves m_server as it was. On success, an old connected server is disconnected
			// and replaced.
			server.Connect();
			if(opcServer.bConnected)
				opcServer.m_server.Disconnect();
			opcServer.m_server = server;
		}

		public static void opcServerDisConnection(opcServerReadWriteClass opcServer, bool bSetBadQuality)
		{
			if(bSetBadQuality)
				setServerItemBadQuality(opcServer);
			try
			{
				// Disconnect errors are swallowed and m_server is cleared regardless, so
				// bConnected becomes false.
				opcServer.m_server.Disconnect();
			}
			catch
			{
			}
			opcServer.m_server = null;
		}

		// 연결된 서버의 활성 그룹을 읽음
		public static void readGroup(int nServer)
		{
			opcServerReadWriteClass opcServer = (opcServerReadWriteClass)opcBasic.arrOpcServer[nServer];
			if(!opcServer.bConnected)
				return;

			foreach(opcGroupReadWriteClass opcGroup in opcServer.arrGroup)
			{
				// Inactive groups and empty groups are skipped.
				if(!opcGroup.bActive || opcGroup.arrItem.Count <= 0)
					continue;

				if(opcGroup.bAsync)
				{
					readGroup_Async(opcGroup);
					continue;
				}

				// Read returns results in request order, so result i is matched to arrItem[i].
				opcItemReadWriteClass[] arrItem = (opcItemReadWriteClass[])opcGroup.arrItem.ToArray(typeof(opcItemReadWriteClass));
				try
				{
					// A failed read leaves the group's items unchanged.
					setGroupReadResult(opcGroup, arrItem, opcServer.m_server.Read(makeReadItems(arrItem, false)));
				}
				catch
				{
				}
			}
		}

		// 비동기 읽기: 결과가 오면 UI 스레드에서 반영하며, 응답 전에는 다시 요구하지 않음
		private static void readGroup_Async(opcGroupReadWriteClass opcGroup)
		{
			// While a read for this group is pending, later calls return at once, so at most one
			// request per group is in flight.
			if(opcGroup.bAsyncReading)
				return;
			opcGroup.bAsyncReading = true;

			opcItemReadWriteClass[] arrItem = (opcItemReadWriteClass[])opcGroup.arrItem.ToArray(typeof(opcItemReadWriteClass));
			// The server is captured now, so a reconnect that later replaces m_server does not
			// affect this request.
			Opc.Da.Server server = opcGroup.pServer.m_server;
			// Results are posted back to the caller's context, the UI thread under Windows Forms;
			// without a context, the default one runs the callback on the thread pool.
			SynchronizationContext context = SynchronizationContext.Current ?? new SynchronizationContext();
			ThreadPool.QueueUserWorkItem(delegate(object state)
			{
				Opc.Da.ItemValueResult[] reuslt = null;
				try
				{
					reuslt = server.Read(makeReadItems(arrItem, false));
				}
				catch
				{
				}
				context.Post(delegate(object obj)
				{
					// The flag is cleared even when the read failed, so the next call can try
					// again.
					opcGroup.bAsyncReading = false;
					if(reuslt != null)
						setGroupReadResult(opcGroup, arrItem, reuslt);
				}, null);
			});
		}

		public static Opc.Da.ItemValueResult[] readOneItemData(opcServerReadWriteClass opcServer, string itemName, bool bDeviceMode)
		{
			opcItemReadWriteClass opcItem = new opcItemReadWriteClass();
			opcItem.itemName = itemName;
			try
			{
				// bDeviceMode is passed through to makeReadItems, and any failure returns null
				// instead of throwing.
				return opcServer.m_server.Read(makeReadItems(new opcItemReadWriteClass[] { opcItem }, bDeviceMode));
			}
			catch
			{
				return null;
			}
		}

		public static void writeOneItemData(opcServerReadWriteClass opcServer, string itemName, object value)
		{
			Opc.Da.ItemValue itemValue = new Opc.Da.ItemValue();
			itemValue.ItemName = itemName;
			itemValue.Value = value;
			// Write errors propagate to the caller.
			opcServer.m_server.Write(new Opc.Da.ItemValue[] { itemValue });
		}

		// 연결된 서버의 상태를 확인하여 실패한 서버의 아이템을 Bad로 하고 설정에 따라 다시 연결함
		public static void checkOpcServerStatusAndSetItemStatus()
		{
			foreach(opcServerReadWriteClass opcServer in opcBasic.arrOpcServer)
			{
				// Servers never connected or explicitly disconnected have no m_server and are
				// skipped.
				if(opcServer.m_server == null)
					continue;
				try
				{
					// A successful GetStatus means the server is alive, and nothing else happens.
					opcServer.m_server.GetStatus();
					continue;
				}
				catch
				{
				}

				setServerItemBadQuality(opcServer);
				if(!opcBasic.opcClientConfig.bAutoReconnect)
					continue;
				try
				{
					// A failed reconnect is swallowed; m_server stays set, so the next check tries
					// again.
					opcServerConnection(opcServer);
				}
				catch
				{
				}
			}
		}

		private static void setServerItemBadQuality(opcServerReadWriteClass opcServer)
		{
			// One shared E_FAIL result with Bad quality and a null Value, so each item keeps its
			// last readData but takes Bad quality.
			Opc.Da.ItemValueResult reuslt = new Opc.Da.ItemValueResult();
			reuslt.ResultID = Opc.ResultID.E_FAIL;
			reuslt.Quality = Opc.Da.Quality.Bad;
			foreach(opcGroupReadWriteClass opcGroup in opcServer.arrGroup)
			{
				foreach(opcItemReadWriteClass opcItem in opcGroup.arrItem)
					setItemReadResult(opcGroup, opcItem, reuslt);
			}
		}

		private static Opc.Da.Item[] makeReadItems(opcItemReadWriteClass[] arrItem, bool bDeviceMode)
		{
			Opc.Da.Item[] arrReadItem = new Opc.Da.Item[arrItem.Length];
			for(int i=0; i<arrItem.Length; i++)
			{
				arrReadItem[i] = new Opc.Da.Item();
				arrReadItem[i].ItemName = arrItem[i].itemName;
				// MaxAge 0 reads from the device instead of the server's cache
				arrReadItem[i].MaxAge = 0;
				// MaxAge takes effect only when MaxAgeSpecified is true; in normal mode the server
				// chooses the source.
				arrReadItem[i].MaxAgeSpecified = bDeviceMode;
			}
			return arrReadItem;
		}

		private static void setGroupReadResult(opcGroupReadWriteClass opcGroup, opcItemReadWriteClass[] arrItem, Opc.Da.ItemValueResult[] reuslt)
		{
			// Stops at the shorter of the two arrays.
			for(int i=0; i<arrItem.Length && i<reuslt.Length; i++)
				setItemReadResult(opcGroup, arrItem[i], reuslt[i]);
		}

		// 읽은 결과를 아이템에 반영하고 변경되면 PLC Scan 공유로 전달함
		public static void setItemReadResult(opcGroupReadWriteClass opcGroup, opcItemReadWriteClass opcItem, Opc.Da.ItemValueResult reuslt)
		{
			// Every result marks the item for the tree refresh, changed or not.
			opcItem.bNewRead = true;

			opcItem.reuslt = reuslt.ResultID;
			opcItem.timeStamp = reuslt.Timestamp;

			// A null value counts as no data: readData is kept, only a quality change is
			// forwarded, and bFlag is cleared.
			if(reuslt.Value == null)
			{
				if(opcItem.quality != reuslt.Quality)
				{
					opcItem.quality = reuslt.Quality;

					if(plcScanComm.comShareClass.bShareDllExist)
						plcScanComm.comShareClass.comOpcShareDataChanged(opcGroup.pServer != null ? opcGroup.pServer.accessName : "",
							opcGroup.groupName, opcItem.itemName, opcItem.readData, opcItem.quality);

				}

				opcItem.bFlag = false;
			}
			else
			{
				// A non-null value replaces readData, and bFlag is set below.
				if(opcItem.readData != reuslt.Value || opcItem.quality != reuslt.Quality)
				{
					opcItem.readData = reuslt.Value;
					opcItem.quality = reuslt.Quality;

					if(plcScanComm.comShareClass.bShareDllExist)
						plcScanComm.comShareClass.comOpcShareDataChanged(opcGroup.pServer != null ? opcGroup.pServer.accessName : "",
							opcGroup.groupName, opcItem.itemName, opcItem.readData, opcItem.quality);

				}

				opcItem.bFlag = true;
			}
		}
	}
}
