/*
 * Checks the exchange with the PLC Scan program through the comShare stub, whose files in the
 * scratch folder are read back to see what the program shared. Each item is shared under its
 * access name, group and item joined by dots, as A.G.X, with its value and quality. Write requests
 * put into comShareWrite.dat must reach Sim.txt, and the scan thread and the settings dialog are
 * checked on their own.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using OpcClient;
using plcScanComm;
using Xunit;

public class ShareTests : TestBase
{
	opcServerReadWriteClass opcServer;

	public ShareTests()
	{
		File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "comShare.dll"), file("comShare.dll"));
		File.WriteAllText(file("Sim.txt"), "X=5\n");
		this.opcServer = addServer("A", "Sim", false, "X", "Nope");
	}

	string share() { return File.ReadAllText(file("comShare.dat")); }

	[Fact]
	public void itemsAreRegisteredAndChangesReachTheShare()
	{
		opcBasic.opcClientConfig.bAutoConnect = true;
		startForm();
		Assert.StartsWith("A.G.X=", share());
		// Nope is not in Sim.txt, so it is shared with an empty value and quality bad.
		pump(() => share() == "A.G.X=5,good\nA.G.Nope=,bad\n");
		Assert.Equal("A.G.X=5,good\nA.G.Nope=,bad\n", share());
	}

	[Fact]
	public void rememberedItemIsSetByTheNextCheckOnce()
	{
		// Registered before Init, so the stub first writes comShare.dat at Init, listing both
		// items with an empty value and quality.
		comShareClass.comOpcShareAllRegisterItem();
		comShareClass.Init();
		item(this.opcServer, 0).readData = "7";
		item(this.opcServer, 0).quality = Opc.Da.Quality.Good;
		comShareClass.insertWriteDelayMemory(this.opcServer, "G", "X");
		// Remembering the same item twice still gives only one write, done by the next check.
		comShareClass.insertWriteDelayMemory(this.opcServer, "G", "X");
		Assert.Equal("A.G.X=,\nA.G.Nope=,\n", share());
		comShareClass.comOpcShareCheckAndWriteItem();
		Assert.Equal("A.G.X=7,good\nA.G.Nope=,\n", share());
		item(this.opcServer, 0).readData = "8";
		// The value changed to 8, yet the share keeps 7, because the remembered write was used up.
		comShareClass.comOpcShareCheckAndWriteItem();
		comShareClass.UnInit();
		Assert.Equal("A.G.X=7,good\nA.G.Nope=,\n", share());
	}

	[Fact]
	public void writeRequestReachesTheServerAndIsConsumed()
	{
		opcBasic.opcClientConfig.bAutoConnect = true;
		startForm();
		File.WriteAllText(file("comShareWrite.dat"), "A.G.X=42\nA.G.Unknown=1\n");
		pump(() => share().StartsWith("A.G.X=42,"));
		// Only X is written and the unknown name is dropped, while the stub empties the request
		// file as it takes each line.
		Assert.Equal("X=42\n", File.ReadAllText(file("Sim.txt")));
		Assert.Equal("", File.ReadAllText(file("comShareWrite.dat")));
	}

	[Fact]
	public void scanThreadEndsWhenAsked()
	{
		Thread thread = new Thread(plcScanCommMainClass.plcScanCommMain);
		thread.Start();
		// The thread is still running after 100 ms, and the end flag must stop it within a second.
		Assert.False(thread.Join(100));
		Form1.bPlcScanMainThreadEnd = true;
		Assert.True(thread.Join(1000));
	}

	[Fact]
	public void plcScanSettingsSurviveOkAndReopen()
	{
		// Five text boxes are filled: OK keeps them, a later Cancel with COM4 does not, and the
		// third opening must show the values that OK kept.
		answer(DialogResult.OK, "COM3", "9600", "00-11-22-33-44-55", "127.0.0.1", "db=plc");
		new plcScanCommSettingForm().ShowDialog();
		answer(DialogResult.Cancel, "COM4");
		new plcScanCommSettingForm().ShowDialog();
		answer(DialogResult.Cancel);
		new plcScanCommSettingForm().ShowDialog();
		Assert.Equal(new[] { "COM3", "9600", "00-11-22-33-44-55", "127.0.0.1", "db=plc" }, Array.ConvertAll(this.frmModal.Controls.OfType<TextBox>().ToArray(), t => t.Text));
	}
}
