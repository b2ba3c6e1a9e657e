/*
 * Saves and loads the client settings and the server, group and item lists as key=value lines in
 * one text file in the program folder. Settings come first, one line for each public field of
 * opcClientConfigClass, found by reflection. Then each server line is followed by its group lines,
 * and each group line by its item lines. Loading therefore attaches each group to the most recent
 * server and each item to the most recent group.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;

namespace OpcClient
{
	/// <summary>
	/// 환경설정과 서버, 그룹, 아이템 목록을 파일에 저장/읽기
	/// </summary>
	public class opcReadWriteFileAccessClass
	{
		private const string strConfigFile = "opcClientConfig.txt";

		public static void loadOpcReadWriteConfigData()
		{
			// Both shared objects are replaced, so a missing file leaves the defaults and an empty
			// server list.
			opcBasic.arrOpcServer = new ArrayList();
			opcBasic.opcClientConfig = new opcClientConfigClass();
			opcServerReadWriteClass opcServer = null;
			opcGroupReadWriteClass opcGroup = null;

			foreach(string strLine in readLines(strConfigFile))
			{
				int nPos = strLine.IndexOf('=');
				// Lines without '=' are ignored.
				if(nPos < 0)
					continue;
				string strKey = strLine.Substring(0, nPos);
				string strValue = strLine.Substring(nPos + 1);
				// The split yields at most three parts, so a group name may contain commas;
				// "group=True,False,A,B" gives True, False and "A,B".
				string[] arrValue = strValue.Split(new char[] {','}, 3);

				if(strKey == "server")
				{
					opcServer = new opcServerReadWriteClass();
					opcServer.accessName = arrValue[0];
					// The URL is everything after the first comma, so commas inside the URL
					// survive.
					opcServer.url = strValue.Substring(arrValue[0].Length + 1);
					opcBasic.arrOpcServer.Add(opcServer);
				}
				else if(strKey == "group")
				{
					opcGroup = new opcGroupReadWriteClass();
					opcGroup.bActive = bool.Parse(arrValue[0]);
					opcGroup.bAsync = bool.Parse(arrValue[1]);
					opcGroup.groupName = arrValue[2];
					opcGroup.pServer = opcServer;
					opcServer.arrGroup.Add(opcGroup);
				}
				else if(strKey == "item")
				{
					opcItemReadWriteClass opcItem = new opcItemReadWriteClass();
					opcItem.itemName = strValue;
					opcGroup.arrItem.Add(opcItem);
				}
				else if(typeof(opcClientConfigClass).GetField(strKey) != null)
				{
					FieldInfo field = typeof(opcClientConfigClass).GetField(strKey);
					// Any other key that names a config field sets that field, converted to the
					// field's type: "nPeriodicReadTime=500" becomes int 500. Unknown keys are
					// ignored.
					field.SetValue(opcBasic.opcClientConfig, Convert.ChangeType(strValue, field.FieldType));
				}
			}
		}

		public static void saveOpcReadWriteConfigData()
		{
			ArrayList arrLine = new ArrayList();
			foreach(FieldInfo field in typeof(opcClientConfigClass).GetFields())
				arrLine.Add(field.Name + "=" + field.GetValue(opcBasic.opcClientConfig));

			foreach(opcServerReadWriteClass opcServer in opcBasic.arrOpcServer)
			{
				arrLine.Add("server=" + opcServer.accessName + "," + opcServer.url);
				foreach(opcGroupReadWriteClass opcGroup in opcServer.arrGroup)
				{
					arrLine.Add("group=" + opcGroup.bActive + "," + opcGroup.bAsync + "," + opcGroup.groupName);
					foreach(opcItemReadWriteClass opcItem in opcGroup.arrItem)
						arrLine.Add("item=" + opcItem.itemName);
				}
			}
			writeLines(strConfigFile, arrLine);
		}

		// the lines of a file in the program's folder; none when it is missing
		public static string[] readLines(string strFileName)
		{
			string strFile = opcBasic.getFilePath(strFileName);
			return File.Exists(strFile) ? File.ReadAllLines(strFile) : new string[0];
		}

		public static void writeLines(string strFileName, ArrayList arrLine)
		{
			File.WriteAllLines(opcBasic.getFilePath(strFileName), (string[])arrLine.ToArray(typeof(string)));
		}
	}
}
