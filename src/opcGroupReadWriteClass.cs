using System;
using System.Collections;

namespace OpcClient
{
	/// <summary>
	/// One group of items under a server; pServer links back to the owner, and arrItem follows the
	/// tree order.
	/// </summary>
	public class opcGroupReadWriteClass
	{
		public string groupName = "";
		public bool bActive = true;
		public bool bAsync = false;
		public bool bAsyncReading = false;
		public ArrayList arrItem = new ArrayList();
		public int nPeriodicReadItem = 0;
		public opcServerReadWriteClass pServer = null;
	}
}
