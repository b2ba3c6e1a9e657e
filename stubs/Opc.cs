// Stand-in for the OPC .NET API and for the OPC DA server it talks to: only what the program calls.
// The server's address space is the text file <ProgID>.txt in the program's folder, one
// itemID=value a line, read anew at every call; the connection is lost once the file has gone.
using System;
using System.Collections;
using System.IO;

namespace OpcCom
{
	public class Factory
	{
	}
}

namespace Opc
{
	public class URL
	{
		public string strUrl;

		public URL(string strUrl)
		{
			this.strUrl = strUrl;
		}
	}

	public class ResultID
	{
		public static readonly ResultID S_OK = new ResultID("S_OK");
		public static readonly ResultID E_FAIL = new ResultID("E_FAIL");
		private string strName;

		private ResultID(string strName) { this.strName = strName; }
		public override string ToString() { return this.strName; }
	}
}

namespace Opc.Da
{
	public class Quality
	{
		public static readonly Quality Good = new Quality("good");
		public static readonly Quality Bad = new Quality("bad");
		private string strName;

		private Quality(string strName) { this.strName = strName; }
		public override string ToString() { return this.strName; }
	}

	public class Item
	{
		public string ItemName;
		public int MaxAge;
		public bool MaxAgeSpecified;
	}

	public class ItemValue
	{
		public string ItemName;
		public object Value;
	}

	public class ItemValueResult : ItemValue
	{
		public ResultID ResultID = ResultID.S_OK;
		public DateTime Timestamp = DateTime.Now;
		public Quality Quality;
	}

	public class Server
	{
		private string strFile;
		private bool bConnected = false;

		public Server(OpcCom.Factory factory, URL url)
		{
			this.strFile = OpcClient.opcBasic.getFilePath(url.strUrl.Substring(url.strUrl.LastIndexOf('/') + 1) + ".txt");
		}

		public bool IsConnected
		{
			get { return this.bConnected; }
		}

		public void Connect()
		{
			if(!File.Exists(this.strFile))
				throw new Exception("The server " + Path.GetFileNameWithoutExtension(this.strFile) + " is not found.");
			this.bConnected = true;
		}

		public void Disconnect()
		{
			this.bConnected = false;
		}

		/// <summary>
		/// Returns nothing in this stub, unlike the OPC .NET API, where GetStatus returns a
		/// ServerStatus; here it only rereads the file, so it throws once the connection is lost.
		/// </summary>
		public void GetStatus()
		{
			readItems();
		}

		public ItemValueResult[] Read(Item[] arrItem)
		{
			Hashtable items = readItems();
			ItemValueResult[] arrResult = new ItemValueResult[arrItem.Length];
			for(int i=0; i<arrItem.Length; i++)
			{
				arrResult[i] = new ItemValueResult();
				arrResult[i].ItemName = arrItem[i].ItemName;
				arrResult[i].Value = items[arrItem[i].ItemName];
				arrResult[i].Quality = arrResult[i].Value == null ? Quality.Bad : Quality.Good;
				if(arrResult[i].Value == null)
					arrResult[i].ResultID = ResultID.E_FAIL;
			}
			return arrResult;
		}

		/// <summary>
		/// Returns nothing in this stub, unlike the OPC .NET API, whose Write gives a result for
		/// each item; here an item name missing from the file is added as a new line.
		/// </summary>
		public void Write(ItemValue[] arrValue)
		{
			readItems();
			ArrayList arrLine = new ArrayList(File.ReadAllLines(this.strFile));
			foreach(ItemValue value in arrValue)
			{
				int nPos = -1;
				for(int i=0; i<arrLine.Count; i++)
				{
					if(((string)arrLine[i]).StartsWith(value.ItemName + "="))
						nPos = i;
				}
				if(nPos < 0)
					arrLine.Add(value.ItemName + "=" + value.Value);
				else
					arrLine[nPos] = value.ItemName + "=" + value.Value;
			}
			File.WriteAllLines(this.strFile, (string[])arrLine.ToArray(typeof(string)));
		}

		private Hashtable readItems()
		{
			this.bConnected = this.bConnected && File.Exists(this.strFile);
			if(!this.bConnected)
				throw new Exception("The server is not connected.");
			Hashtable items = new Hashtable();
			foreach(string strLine in File.ReadAllLines(this.strFile))
			{
				int nPos = strLine.IndexOf('=');
				if(nPos > 0)
					items[strLine.Substring(0, nPos)] = strLine.Substring(nPos + 1);
			}
			return items;
		}
	}
}
