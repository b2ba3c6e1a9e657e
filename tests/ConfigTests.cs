/*
 * Round-trips the model through opcClientConfig.txt and checks that the configuration dialogs
 * change it only on OK. Values go in through answer, which fills a dialog's controls in order, and
 * come back out by reloading the file or by starting the main form. Names with commas and dots
 * check that the saved text keeps them whole.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using OpcClient;
using Xunit;

public class ConfigTests : TestBase
{
	[Fact]
	public void configSurvivesSaveAndLoadInOrder()
	{
		// With no file yet in the fresh folder, loading leaves no servers.
		opcReadWriteFileAccessClass.loadOpcReadWriteConfigData();
		Assert.Empty(opcBasic.arrOpcServer);
		addServer("B", "Sim.2", true, "Z");
		addServer("A", "Sim,1", false, "X.1", "Y,2");
		server(1).arrGroup.Add(new opcGroupReadWriteClass { groupName = "H,I", bActive = false });
		opcBasic.opcClientConfig.nPeriodicReadTime = 250;
		opcReadWriteFileAccessClass.saveOpcReadWriteConfigData();
		string strSaved = File.ReadAllText(file("opcClientConfig.txt"));
		// A load followed by a save must give the same text, so the load must restore every saved
		// field in order.
		opcReadWriteFileAccessClass.loadOpcReadWriteConfigData();
		opcReadWriteFileAccessClass.saveOpcReadWriteConfigData();
		Assert.Equal(strSaved, File.ReadAllText(file("opcClientConfig.txt")));
		Assert.Equal("opcda://localhost/Sim,1 Y,2 H,I", server(1).url + " " + item(server(1), 1).itemName + " " + ((opcGroupReadWriteClass)server(1).arrGroup[1]).groupName);
		Assert.Same(server(1), ((opcGroupReadWriteClass)server(1).arrGroup[1]).pServer);
		Assert.Equal(250, opcBasic.opcClientConfig.nPeriodicReadTime);
	}

	[Fact]
	public void etcConfigOkKeepsAndSavesCancelKeepsNothing()
	{
		// The inputs fill a check box, the number 300 and a second check box, and Cancel must
		// leave both the model and the file untouched.
		answer(DialogResult.Cancel, true, 300, true);
		new opcEtcConfigForm().ShowDialog();
		Assert.False(opcBasic.opcClientConfig.bUsePeriodicRead);
		Assert.False(File.Exists(file("opcClientConfig.txt")));
		answer(DialogResult.OK, true, 300, true);
		new opcEtcConfigForm().ShowDialog();
		// Reloading from the file shows that OK also saved the values, not only changed them in
		// memory.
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
		// Both check boxes are set, yet the dialog alone leaves the server disconnected; only
		// starting the form connects it.
		answer(DialogResult.OK, true, true);
		new opcConnectionConfigForm().ShowDialog();
		Assert.True(opcBasic.opcClientConfig.bAutoReconnect);
		Assert.False(opcServer.bConnected);
		startForm();
		Assert.True(server(0).bConnected);
	}
}
