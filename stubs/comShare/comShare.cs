// Stand-in for the maker's share library (comShare.dll), the memory through which the PLC Scan
// program reads OPC values and asks for writes. The registered items are kept as name=value,quality
// lines in comShare.dat; write requests are taken, name=value a line, from the top of
// comShareWrite.dat. Both files are in the folder that Init names.
using System;
using System.Collections;
using System.IO;

namespace comShare
{
	public class comShareMemory
	{
		private static string strFolder = null;
		private static ArrayList arrName = new ArrayList();
		private static Hashtable arrValue = new Hashtable();

		public static void Init(string strPath)
		{
			strFolder = strPath;
			save();
		}

		public static void UnInit()
		{
			strFolder = null;
			arrName.Clear();
			arrValue.Clear();
		}

		public static void RegisterItem(string strName)
		{
			if(arrName.Contains(strName))
				return;
			arrName.Add(strName);
			arrValue[strName] = ",";
			save();
		}

		public static void SetItem(string strName, string strValue, string strQuality)
		{
			string strData = strValue + "," + strQuality;
			if(!arrName.Contains(strName) || strData == (string)arrValue[strName])
				return;
			arrValue[strName] = strData;
			save();
		}

		// the first write request, taken from the file, or null when there is none
		public static string GetWriteRequest()
		{
			string strFile = Path.Combine(strFolder, "comShareWrite.dat");
			if(!File.Exists(strFile))
				return null;
			string[] arrLine = File.ReadAllLines(strFile);
			if(arrLine.Length <= 0)
				return null;
			string[] arrRest = new string[arrLine.Length - 1];
			Array.Copy(arrLine, 1, arrRest, 0, arrRest.Length);
			File.WriteAllLines(strFile, arrRest);
			return arrLine[0];
		}

		private static void save()
		{
			if(strFolder == null)
				return;
			ArrayList arrLine = new ArrayList();
			foreach(string strName in arrName)
				arrLine.Add(strName + "=" + arrValue[strName]);
			File.WriteAllLines(Path.Combine(strFolder, "comShare.dat"), (string[])arrLine.ToArray(typeof(string)));
		}
	}
}
