/*
 * Starts the main window through TestBase and drives it by its menus and messages. Each test
 * reaches a menu entry by its position, answers the dialog it raises, and checks the window's
 * state afterwards. Closing is tested both by the Exit entry, which asks first, and by a
 * WM_COMMAND message passed to the program's MessageFilter, which closes without asking.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using AutoLibLocal;
using OpcClient;
using Xunit;

public class Form1Tests : TestBase
{
	[Fact]
	public void startShowsMaximizedWindowWithMenusAndRegisterForm()
	{
		Form1 frm = startForm();
		Assert.True(frm.Visible);
		Assert.Equal("OPC Client", frm.Text);
		Assert.Equal(new[] { "&Server", "&Group", "&Item", "&Config", "&Help" }, frm.Menu.MenuItems.Cast<MenuItem>().Select(m => m.Text));
		// The fifth entry of the Server menu is a separator.
		Assert.Equal("-", frm.Menu.MenuItems[0].MenuItems[4].Text);
		Assert.Contains(opcGroupItemReadRegisterForm.formThis, frm.Controls.Cast<Control>());
	}

	[Fact]
	public void aboutShowsIconNameAndVersion()
	{
		Form1 frm = startForm();
		answer(DialogResult.OK);
		frm.Menu.MenuItems[4].MenuItems[0].PerformClick();
		Assert.IsType<DialogCommon.FormAbout>(this.frmModal);
		Assert.NotNull(this.frmModal.Controls.OfType<PictureBox>().Single().Image);
		// In the DialogCommon stub this text is built from Application.ProductName and
		// ProductVersion.
		Assert.Equal("OPC Client\nVersion 1.0.0", this.frmModal.Controls.OfType<Label>().Single().Text);
	}

	[Fact]
	public void exitAsksAndOnlyOkClosesAndSaves()
	{
		Form1 frm = startForm();
		// With false, exit asks first, and the test answers Cancel.
		Form1.bCloseByCallEditor = false;
		answer(DialogResult.Cancel);
		// Item 9 of the Server menu is Exit; the Cancel answer must keep the window open.
		frm.Menu.MenuItems[0].MenuItems[9].PerformClick();
		Assert.False(frm.IsDisposed);
		Assert.NotNull(this.frmModal);
		answer(DialogResult.OK);
		frm.Close();
		Assert.True(frm.IsDisposed);
		Assert.True(File.Exists(file("opcClientConfig.txt")));
	}

	[Fact]
	public void editorCloseMessageClosesWithoutAsking()
	{
		Form1 frm = startForm();
		Form1.bCloseByCallEditor = false;
		answer(DialogResult.Cancel);
		// 0x0111 is WM_COMMAND. Both messages carry 845 in wParam and differ only in lParam, and
		// only the one with 12345678 is expected to close the window.
		Message other = Message.Create(frm.Handle, 0x0111, new IntPtr(845), new IntPtr(1));
		Message close = Message.Create(frm.Handle, 0x0111, new IntPtr(845), new IntPtr(12345678));
		// PreFilterMessage returns false in both cases, so neither message is taken out of the
		// queue.
		Assert.False(new MessageFilter().PreFilterMessage(ref other));
		Assert.False(frm.IsDisposed);
		Assert.False(new MessageFilter().PreFilterMessage(ref close));
		Assert.True(frm.IsDisposed);
		// No dialog opened, so the Cancel answer set up above was never used.
		Assert.Null(this.frmModal);
	}

	[Fact]
	public void watchDogIsSetOnStartAndEveryReadTick()
	{
		startForm();
		// Starting the form stamps a time for PLCScanMain, and the test then waits up to a second
		// for a later stamp.
		DateTime start = (DateTime)WatchDogInfo.arrLastTime[EnumWatchDogInfo.PLCScanMain];
		pump(() => (DateTime)WatchDogInfo.arrLastTime[EnumWatchDogInfo.PLCScanMain] > start, 1000);
		Assert.True((DateTime)WatchDogInfo.arrLastTime[EnumWatchDogInfo.PLCScanMain] > start);
	}
}
