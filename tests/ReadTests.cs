/*
 * Reads items through the Opc stub, whose server is Sim.txt holding X=1 and Y=two, so each result
 * can be predicted from the file. A helper builds and connects one server with one group. Each
 * test then calls the group loop's read, status and disconnect steps directly, pumping messages
 * where a result comes in later.
 */
using System;
using System.IO;
using System.Linq;
using OpcClient;
using Xunit;
using Quality = Opc.Da.Quality;

public class ReadTests : TestBase
{
	opcServerReadWriteClass connect(bool bAsync, params string[] arrItemName)
	{
		// Values arrive as the text after '=', so Y reads as two, and a name not in the file reads
		// as bad.
		File.WriteAllText(file("Sim.txt"), "X=1\nY=two\n");
		opcServerReadWriteClass opcServer = addServer("A", "Sim", bAsync, arrItemName);
		opcReadWriteGroupLoopClass.opcServerConnection(opcServer);
		return opcServer;
	}

	[Fact]
	public void syncGroupTakesValuesAndUnknownItemIsBad()
	{
		opcServerReadWriteClass opcServer = connect(false, "X", "Y", "Nope");
		opcReadWriteGroupLoopClass.readGroup(0);
		Assert.Equal("1", item(opcServer, 0).readData);
		Assert.Equal("two", item(opcServer, 1).readData);
		// A good read sets quality, bFlag and bNewRead; the unknown item gets no value, a bad
		// quality, bFlag false and the stub's E_FAIL as its result.
		Assert.True(item(opcServer, 1).quality == Quality.Good && item(opcServer, 1).bFlag && item(opcServer, 1).bNewRead);
		Assert.Null(item(opcServer, 2).readData);
		Assert.True(item(opcServer, 2).quality == Quality.Bad && !item(opcServer, 2).bFlag);
		Assert.Equal(Opc.ResultID.E_FAIL, item(opcServer, 2).reuslt);
	}

	[Fact]
	public void asyncGroupTakesValuesOnceItsReadCompletes()
	{
		opcServerReadWriteClass opcServer = connect(true, "X", "Nope");
		opcReadWriteGroupLoopClass.readGroup(0);
		// The async result comes in later, so the test pumps until the last item has any quality.
		pump(() => item(opcServer, 1).quality != null);
		Assert.Equal("1", item(opcServer, 0).readData);
		Assert.Equal(Quality.Good, item(opcServer, 0).quality);
		Assert.Equal(Quality.Bad, item(opcServer, 1).quality);
		Assert.False(((opcGroupReadWriteClass)opcServer.arrGroup[0]).bAsyncReading);
	}

	[Fact]
	public void periodicReadWalksAsyncItemsOnePerPeriodWhenEnabled()
	{
		// Fifty copies of X give the periodic read a long list to walk.
		connect(true, Enumerable.Range(0, 50).Select(n => "X").ToArray());
		opcBasic.opcClientConfig.bAutoConnect = true;
		startForm();
		opcGroupReadWriteClass opcGroup = (opcGroupReadWriteClass)server(0).arrGroup[0];
		// With periodic read off, 600 ms of running must leave nPeriodicReadItem at 0.
		pump(() => false, 600);
		Assert.Equal(0, opcGroup.nPeriodicReadItem);
		opcBasic.opcClientConfig.bUsePeriodicRead = true;
		opcBasic.opcClientConfig.nPeriodicReadTime = 250;
		// At 250 ms a period, 1100 ms allows about four steps (1100 / 250 = 4.4), and the range 3
		// to 5 leaves room for timer jitter.
		pump(() => false, 1100);
		Assert.InRange(opcGroup.nPeriodicReadItem, 3, 5);
	}

	[Fact]
	public void statusCheckSetsItemsBadAndReconnectsWhenAsked()
	{
		opcServerReadWriteClass opcServer = connect(false, "X");
		opcReadWriteGroupLoopClass.readGroup(0);
		// Without Sim.txt the stub drops its connection at the next call, so the status check
		// finds the server down.
		File.Move(file("Sim.txt"), file("Sim.bak"));
		opcReadWriteGroupLoopClass.checkOpcServerStatusAndSetItemStatus();
		Assert.Equal(Quality.Bad, item(opcServer, 0).quality);
		File.Move(file("Sim.bak"), file("Sim.txt"));
		// With the file back but auto-reconnect off, the server stays disconnected.
		opcReadWriteGroupLoopClass.checkOpcServerStatusAndSetItemStatus();
		Assert.False(opcServer.bConnected);
		opcBasic.opcClientConfig.bAutoReconnect = true;
		// Now the check reconnects, so the next read gives good again.
		opcReadWriteGroupLoopClass.checkOpcServerStatusAndSetItemStatus();
		opcReadWriteGroupLoopClass.readGroup(0);
		Assert.Equal(Quality.Good, item(opcServer, 0).quality);
	}

	[Fact]
	public void disconnectSetsItemsBadOnlyWhenAsked()
	{
		opcServerReadWriteClass opcServer = connect(false, "X");
		opcReadWriteGroupLoopClass.readGroup(0);
		// With false, disconnecting leaves the last quality as it was; with true, every item is
		// marked bad.
		opcReadWriteGroupLoopClass.opcServerDisConnection(opcServer, false);
		Assert.Equal(Quality.Good, item(opcServer, 0).quality);
		opcReadWriteGroupLoopClass.opcServerConnection(opcServer);
		opcReadWriteGroupLoopClass.opcServerDisConnection(opcServer, true);
		Assert.Equal(Quality.Bad, item(opcServer, 0).quality);
		Assert.False(opcServer.bConnected);
	}
}
