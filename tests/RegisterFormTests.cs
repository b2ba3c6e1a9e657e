/*
 * Drives the register form embedded in the main window through its public methods, with answer
 * filling the dialog each one opens. After each add, insert, modify or delete, the tree under the
 * selected node and the matching list in the model must hold the same objects in the same order.
 * The tree's selection also decides which Group and Item menu entries are enabled and which server
 * gets connected or disconnected.
 */
using System;
using System.Collections;
using System.Linq;
using System.Windows.Forms;
using OpcClient;
using Xunit;

public class RegisterFormTests : TestBase
{
	opcGroupItemReadRegisterForm formReg;
	TreeView tree;

	/// <summary>
	/// Starts the main form, then takes the embedded register form from its static formThis and its
	/// only TreeView.
	/// </summary>
	void start()
	{
		startForm();
		this.formReg = opcGroupItemReadRegisterForm.formThis;
		this.tree = this.formReg.Controls.OfType<TreeView>().Single();
	}

	// the tree's nodes stand for the model's objects in the same order
	string names(TreeNodeCollection nodes, IList arrModel)
	{
		Assert.Equal(arrModel.Cast<object>(), nodes.Cast<TreeNode>().Select(n => n.Tag));
		// Only the first word of each node text is kept, because nodes also show state after the
		// name, as in E (Active, Async).
		return string.Join(",", nodes.Cast<TreeNode>().Select(n => n.Text.Split(' ')[0]));
	}

	[Fact]
	public void serversAreAddedInsertedModifiedAndDeleted()
	{
		start();
		// The inputs fill the name and then the URL. true adds at the end and false inserts
		// before, so A, then B inserted, then C added gives B,A,C.
		answer(DialogResult.OK, "A", "opcda://localhost/Sim");
		this.formReg.addInsetServerName(true);
		answer(DialogResult.OK, "B", "opcda://localhost/Sim");
		this.formReg.addInsetServerName(false);
		answer(DialogResult.OK, "C", "opcda://localhost/Sim");
		this.formReg.addInsetServerName(true);
		Assert.Equal("B,A,C", names(this.tree.Nodes, opcBasic.arrOpcServer));
		// The selected node is the one that modify and delete act on.
		this.tree.SelectedNode = this.tree.Nodes[1];
		answer(DialogResult.OK, "D", "opcda://localhost/Other");
		this.formReg.modifyOneSelectedServer();
		Assert.Equal("opcda://localhost/Other", ((opcServerReadWriteClass)opcBasic.arrOpcServer[1]).url);
		// Cancel at the delete confirmation keeps the server, which the modify above has renamed
		// from A to D.
		answer(DialogResult.Cancel);
		this.formReg.deleteOneSelectedServer();
		Assert.Equal("B,D,C", names(this.tree.Nodes, opcBasic.arrOpcServer));
		answer(DialogResult.OK);
		this.formReg.deleteOneSelectedServer();
		Assert.Equal("B,C", names(this.tree.Nodes, opcBasic.arrOpcServer));
	}

	[Fact]
	public void groupsAndItemsAreAddedInsertedModifiedAndDeleted()
	{
		addServer("A", "Sim", false, "X");
		start();
		opcServerReadWriteClass opcServer = server(0);
		// With an item of group G selected, F is inserted before G and H is added after it, giving
		// F,G,H.
		this.tree.SelectedNode = this.tree.Nodes[0].Nodes[0].Nodes[0];
		// The inputs are the name and two check boxes, which the asserts below read as Active and
		// Async.
		answer(DialogResult.OK, "F", false, true);
		this.formReg.insertAddGroupName(false);
		answer(DialogResult.OK, "H", true, false);
		this.formReg.insertAddGroupName(true);
		Assert.Equal("F,G,H", names(this.tree.Nodes[0].Nodes, opcServer.arrGroup));
		opcGroupReadWriteClass opcGroup = (opcGroupReadWriteClass)opcServer.arrGroup[0];
		// The new group points back at its server through pServer.
		Assert.True(!opcGroup.bActive && opcGroup.bAsync && opcGroup.pServer == opcServer);
		this.tree.SelectedNode = this.tree.Nodes[0].Nodes[1];
		answer(DialogResult.OK, "Y");
		// The test expects each new node to become the selection: Y is added, W is inserted before
		// Y, and modify then renames W to V, giving X,V,Y.
		this.formReg.insertAddItem(true);
		answer(DialogResult.OK, "W");
		this.formReg.insertAddItem(false);
		answer(DialogResult.OK, "V");
		this.formReg.modifySelectedItem();
		Assert.Equal("X,V,Y", names(this.tree.Nodes[0].Nodes[1].Nodes, ((opcGroupReadWriteClass)opcServer.arrGroup[1]).arrItem));
		answer(DialogResult.OK);
		// Each delete takes an OK confirmation; the item goes first and then group G, leaving F,H.
		this.formReg.deleteSelectedItem();
		answer(DialogResult.OK);
		this.formReg.deleteSelectedGrouopName();
		Assert.Equal("F,H", names(this.tree.Nodes[0].Nodes, opcServer.arrGroup));
		this.tree.SelectedNode = this.tree.Nodes[0].Nodes[0];
		// With both flags set, the node text shows them after the name.
		answer(DialogResult.OK, "E", true, true);
		this.formReg.modifySelectedGroupName();
		Assert.StartsWith("E (Active, Async)", this.tree.Nodes[0].Nodes[0].Text);
	}

	[Fact]
	public void emptyNameIsRefused()
	{
		start();
		// A name of one space counts as empty, so the OK is refused and no server is added.
		answer(DialogResult.OK, " ", "opcda://localhost/Sim");
		this.formReg.addInsetServerName(true);
		Assert.True(this.bOkRefused);
		Assert.Empty(opcBasic.arrOpcServer);
	}

	[Fact]
	public void connectAndDisconnectSelectedServer()
	{
		// Only Sim.txt exists, so server A can connect, while B, whose ProgID Missing has no file,
		// cannot.
		System.IO.File.WriteAllText(file("Sim.txt"), "X=1");
		addServer("A", "Sim", false, "X");
		addServer("B", "Missing", false);
		start();
		opcServerReadWriteClass opcServer = server(0);
		this.tree.SelectedNode = this.tree.Nodes[0];
		// The same call toggles: here it connects, and the second call below disconnects.
		this.formReg.connectDisConnectSelectedServer();
		Assert.True(this.formReg.isSelectedServerConnected());
		Assert.EndsWith("Connected", this.tree.Nodes[0].Text);
		// The value arrives while the message loop runs, so the test pumps until the item and then
		// its node text show it.
		pump(() => item(opcServer, 0).quality == Opc.Da.Quality.Good);
		pump(() => this.tree.Nodes[0].Nodes[0].Nodes[0].Text == "X = 1 (good)");
		Assert.Equal("X = 1 (good)", this.tree.Nodes[0].Nodes[0].Nodes[0].Text);
		this.formReg.connectDisConnectSelectedServer();
		Assert.False(this.formReg.isSelectedServerConnected());
		// Disconnecting from the tree marks the server's items bad.
		Assert.Equal(Opc.Da.Quality.Bad, item(opcServer, 0).quality);
		this.tree.SelectedNode = this.tree.Nodes[1];
		answer(DialogResult.OK);
		this.formReg.connectDisConnectSelectedServer();
		// The failed connect shows a dialog titled with the server's access name.
		Assert.Equal("B", this.frmModal.Text);
		Assert.False(this.formReg.isSelectedServerConnected());
	}

	[Fact]
	public void menusFollowTheSelection()
	{
		addServer("A", "Sim", false, "X");
		Form1 frm = startForm();
		this.tree = opcGroupItemReadRegisterForm.formThis.Controls.OfType<TreeView>().Single();
		MenuItem menuGroup = frm.Menu.MenuItems[1], menuItem = frm.Menu.MenuItems[2];
		int nPos = -1;
		// Walks from no selection through server, group and item (levels -1, 0, 1, 2);
		// PerformSelect raises each menu's Select, after which the first Group entry must need at
		// least a group and the first Item entry an item.
		foreach(TreeNode node in new[] { null, this.tree.Nodes[0], this.tree.Nodes[0].Nodes[0], this.tree.Nodes[0].Nodes[0].Nodes[0] })
		{
			this.tree.SelectedNode = node;
			int nLevel = node == null ? -1 : node.Level;
			menuGroup.PerformSelect();
			menuItem.PerformSelect();
			Assert.Equal(nLevel >= 1, menuGroup.MenuItems[0].Enabled);
			Assert.Equal(nLevel >= 2, menuItem.MenuItems[0].Enabled);
			// Any selected node yields a server, whose index is written to nPos, 0 here.
			Assert.Equal(nLevel >= 0, opcGroupItemReadRegisterForm.formThis.getTreeFromServerNamePos(ref nPos));
		}
		Assert.Equal(0, nPos);
		this.tree.SelectedNode = null;
		answer(DialogResult.OK);
		// With nothing selected, finding an item fails, and this call opens a dialog that the OK
		// answer closes.
		Assert.False(opcGroupItemReadRegisterForm.formThis.getTreeFromItemNamePos(ref nPos, true));
		Assert.NotNull(this.frmModal);
	}
}
