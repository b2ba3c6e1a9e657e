using System;

namespace OpcClient
{
	/// <summary>
	/// Latest read state of one item; quality stays null until the first read result.
	/// </summary>
	public class opcItemReadWriteClass
	{
		public string itemName = "";
		public object readData = null;
		public Opc.Da.Quality quality = null;
		public Opc.ResultID reuslt = null;
		public DateTime timeStamp;
		public bool bNewRead = false;
		public bool bFlag = false;
	}
}
