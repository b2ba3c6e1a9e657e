/*
 * One configured server with its name, URL, groups and live OPC connection; it counts as connected
 * only when that connection exists and reports IsConnected.
 */
using System;
using System.Collections;

namespace OpcClient
{
	public class opcServerReadWriteClass
	{
		public string accessName = "";
		public string url = "";
		public Opc.Da.Server m_server = null;
		public ArrayList arrGroup = new ArrayList();
		public int nPeriodicReadGroup = 0;

		public bool bConnected
		{
			get { return this.m_server != null && this.m_server.IsConnected; }
		}
	}
}
