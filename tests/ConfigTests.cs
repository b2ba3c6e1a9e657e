using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using OpcClient;
using Xunit;

public class ConfigTests : TestBase
{
	static string describe()
	{
		return string.Join(";", opcBasic.arrOpcServer.Cast<opcServerReadWriteClass>().Select(s => s.accessName + " " + s.url + string.Concat(
			s.arrGroup.Cast<opcGroupReadWriteClass>().Select(g => " [" + g.groupName + " " + g.bActive + " " + g.bAsync + (g.pServer == s) + ":" +
			string.Join("|", g.arrItem.Cast<opcItemReadWriteClass>().Select(i => i.itemName)) + "]"))));
	}

	[Fact]
	public void configSurvivesSaveAndLoadInOrder()
	{
		opcReadWriteFileAccessClass.loadOpcReadWriteConfigData();
		Assert.Empty(opcBasic.arrOpcServer);
		addServer("B", "Sim.2", true, "Z");
		addServer("A", "Sim,1", false, "X.1", "Y,2");
		((opcServerReadWriteClass)opcBasic.arrOpcServer[1]).arrGroup.Add(new opcGroupReadWriteClass { groupName = "H,I", bActive = false, pServer = (opcServerReadWriteClass)opcBasic.arrOpcServer[1] });
		opcBasic.opcClientConfig.nPeriodicReadTime = 250;
		opcBasic.opcClientConfig.bAutoReconnect = true;
		string strBefore = describe();
		opcReadWriteFileAccessClass.saveOpcReadWriteConfigData();
		opcReadWriteFileAccessClass.loadOpcReadWriteConfigData();
		Assert.Equal(strBefore, describe());
		Assert.Equal(250, opcBasic.opcClientConfig.nPeriodicReadTime);
		Assert.True(opcBasic.opcClientConfig.bAutoReconnect);
		Assert.False(opcBasic.opcClientConfig.bAutoConnect);
	}

	[Fact]
	public void etcConfigOkKeepsAndSavesCancelKeepsNothing()
	{
		answer(DialogResult.Cancel, true, 300, true);
		new opcEtcConfigForm().ShowDialog();
		Assert.False(opcBasic.opcClientConfig.bUsePeriodicRead);
		Assert.False(File.Exists(file("opcClientConfig.txt")));
		answer(DialogResult.OK, true, 300, true);
		new opcEtcConfigForm().ShowDialog();
		opcReadWriteFileAccessClass.loadOpcReadWriteConfigData();
		Assert.True(opcBasic.opcClientConfig.bUsePeriodicRead);
		Assert.Equal(300, opcBasic.opcClientConfig.nPeriodicReadTime);
		Assert.True(opcBasic.opcClientConfig.bUseDevicePeriodicReadMode);
	}

	[Fact]
	public void connectionConfigAutoConnectConnectsServersAtStart()
	{
		File.WriteAllText(file("Sim.txt"), "X=1");
		opcServerReadWriteClass opcServer = addServer("A", "Sim", false, "X");
		answer(DialogResult.OK, true, true);
		new opcConnectionConfigForm().ShowDialog();
		Assert.True(opcBasic.opcClientConfig.bAutoReconnect);
		Assert.False(opcServer.bConnected);
		startForm();
		Assert.True(server(0).bConnected);
	}
}
