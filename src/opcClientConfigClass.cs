/*
 * Client-wide settings, edited by the configuration dialogs and saved and loaded by field name.
 */
using System;

namespace OpcClient
{
	public class opcClientConfigClass
	{
		public bool bUsePeriodicRead = false;
		public int nPeriodicReadTime = 1000;
		public bool bUseDevicePeriodicReadMode = false;
		public bool bAutoConnect = false;
		public bool bAutoReconnect = false;
	}
}
