/*
 * Keeps a tree view in step with the server, group and item lists under opcBasic. Each node's Tag
 * holds its list object, and the node's Index equals that object's position in the parent list, so
 * every add, insert and delete edits both at the same position. Menu handlers climb from the
 * selection to the level they need and prompt through opcInputForm. After any change they
 * re-register all items with the share when comShare.dll exists. On load each server may be
 * connected, and a 500 ms timer then repaints connection states and freshly read item values.
 */
using System;
using System.Collections;
using System.Windows.Forms;

namespace OpcClient
{
	/// <summary>
	/// 서버, 그룹, 아이템 등록 트리 (메인 폼 안에 표시)
	/// 트리의 단계: 0 서버, 1 그룹, 2 아이템; 노드의 순서는 목록의 순서와 같음
	/// </summary>
	public class opcGroupItemReadRegisterForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// Set to the most recently constructed form.
		/// </summary>
		public static opcGroupItemReadRegisterForm formThis = null;
		/// <summary>
		/// Indexed by tree level and used only in the "Select a ... first" messages.
		/// </summary>
		private static string[] arrLevelName = { "server", "group", "item" };

		private System.Windows.Forms.TreeView treeView_opc;
		private System.Windows.Forms.Timer timer_refresh;

		public opcGroupItemReadRegisterForm()
		{
			formThis = this;
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			this.treeView_opc = new TreeView();
			this.treeView_opc.Dock = DockStyle.Fill;
			this.treeView_opc.HideSelection = false;
			this.timer_refresh = new Timer();
			this.timer_refresh.Interval = 500;
			this.timer_refresh.Tick += new EventHandler(this.timer_refresh_Tick);
			this.Controls.Add(this.treeView_opc);
			this.Text = "OPC Client";
			this.Load += new EventHandler(this.opcGroupItemReadRegisterForm_Load);
		}

		private void opcGroupItemReadRegisterForm_Load(object sender, EventArgs e)
		{
			// The connect attempt comes before the node is built, so the server's text already
			// shows its state; errors are swallowed because bMsg is false.
			foreach(opcServerReadWriteClass opcServer in opcBasic.arrOpcServer)
			{
				if(opcBasic.opcClientConfig.bAutoConnect)
					connectServer(opcServer, false);
				this.treeView_opc.Nodes.Add(makeNode(opcServer));
			}
			this.treeView_opc.ExpandAll();
			this.timer_refresh.Enabled = true;
		}

		public void opcGroupItemFormClosedWork()
		{
			this.timer_refresh.Enabled = false;
		}

		// menu - server
		public void addInsetServerName(bool bAdd)
		{
			opcServerReadWriteClass opcServer = new opcServerReadWriteClass();
			opcServer.url = "opcda://localhost/";
			if(inputServer(opcServer))
				addNode(0, bAdd, opcServer);
		}

		public void deleteOneSelectedServer() { deleteNode(0); }
		public void modifyOneSelectedServer() { modifyNode(0); }

		public void connectDisConnectSelectedServer()
		{
			int nPos = 0;
			if(!getNodePos(0, ref nPos, true))
				return;
			opcServerReadWriteClass opcServer = (opcServerReadWriteClass)opcBasic.arrOpcServer[nPos];
			// A connected server is disconnected with its items set to Bad quality; otherwise a
			// connection is tried and its error is shown.
			if(opcServer.bConnected)
				opcReadWriteGroupLoopClass.opcServerDisConnection(opcServer, true);
			else
				connectServer(opcServer, true);
			// Redraws at once instead of waiting for a tick; the Bad items carry bNewRead, so they
			// are redrawn too.
			refreshNodes(this.treeView_opc.Nodes);
		}

		public bool isSelectedServerConnected()
		{
			TreeNode node = selectedNode(0);
			// Selecting a group or an item counts as selecting its server.
			return node != null && ((opcServerReadWriteClass)node.Tag).bConnected;
		}

		// menu - group
		public void insertAddGroupName(bool bAdd)
		{
			int nPos = 0;
			if(!getNodePos(0, ref nPos, true))
				return;
			opcGroupReadWriteClass opcGroup = new opcGroupReadWriteClass();
			// The back reference points to the server above the selection, and addNode(1) later
			// places the group under that same server node.
			opcGroup.pServer = (opcServerReadWriteClass)opcBasic.arrOpcServer[nPos];
			if(inputGroup(opcGroup))
				addNode(1, bAdd, opcGroup);
		}

		public void deleteSelectedGrouopName() { deleteNode(1); }
		public void modifySelectedGroupName() { modifyNode(1); }

		// menu - item
		public void insertAddItem(bool bAdd)
		{
			int nPos = 0;
			// Either the group itself or one of its items must be selected.
			if(!getNodePos(1, ref nPos, true))
				return;
			opcItemReadWriteClass opcItem = new opcItemReadWriteClass();
			if(inputItem(opcItem))
				addNode(2, bAdd, opcItem);
		}

		public void deleteSelectedItem() { deleteNode(2); }
		public void modifySelectedItem() { modifyNode(2); }

		// 선택된 노드의 부모 안에서의 위치; 해당 단계 또는 그 아래가 선택되어 있지 않으면 false
		public bool getTreeFromServerNamePos(ref int nPos) { return getNodePos(0, ref nPos, false); }
		public bool getTreefromGroupNamePos(ref int nPos, bool bMsg) { return getNodePos(1, ref nPos, bMsg); }
		public bool getTreeFromItemNamePos(ref int nPos, bool bMsg) { return getNodePos(2, ref nPos, bMsg); }

		/// <summary>
		/// Climbs from the selection to nLevel and returns that node's index among its siblings.
		/// For example, with an item selected, level 0 yields its server's position in
		/// arrOpcServer. When there is no such node, nPos is left unchanged and false is returned,
		/// with a message only if bMsg is set.
		/// </summary>
		private bool getNodePos(int nLevel, ref int nPos, bool bMsg)
		{
			TreeNode node = selectedNode(nLevel);
			if(node != null)
				nPos = node.Index;
			else if(bMsg)
				MessageBox.Show("Select a " + arrLevelName[nLevel] + " first.", this.Text);
			return node != null;
		}

		private TreeNode selectedNode(int nLevel)
		{
			TreeNode node = this.treeView_opc.SelectedNode;
			// A selection shallower than nLevel has no ancestor at that level, and nLevel -1 (used
			// by addNode for servers) also gives null, meaning the root.
			if(nLevel < 0 || node == null || node.Level < nLevel)
				return null;
			while(node.Level > nLevel)
				node = node.Parent;
			return node;
		}

		// 노드의 자식 목록 (null 이면 서버 목록)
		private static ArrayList childList(TreeNode node)
		{
			// null stands for the invisible root, whose children are the servers; callers pass
			// only null, server or group nodes.
			if(node == null)
				return opcBasic.arrOpcServer;
			if(node.Tag is opcServerReadWriteClass)
				return ((opcServerReadWriteClass)node.Tag).arrGroup;
			return ((opcGroupReadWriteClass)node.Tag).arrItem;
		}

		// bAdd 이면 마지막에 추가, 아니면 선택된 노드 앞에 삽입
		private void addNode(int nLevel, bool bAdd, object obj)
		{
			// For a server, nLevel - 1 is -1, so parent is null and both the root node collection
			// and arrOpcServer are used.
			TreeNode parent = selectedNode(nLevel - 1);
			TreeNodeCollection nodes = parent == null ? this.treeView_opc.Nodes : parent.Nodes;
			// The default position is the end. When inserting, getNodePos overwrites it with the
			// selected sibling's index, and the end is kept if nothing is selected at this level.
			// Example: with items A, B, C and B selected, the new item goes to index 1, giving A,
			// new, B, C.
			int nPos = nodes.Count;
			if(!bAdd)
				getNodePos(nLevel, ref nPos, false);
			// The list and the tree change at the same index, which keeps node Index equal to the
			// list position.
			childList(parent).Insert(nPos, obj);
			TreeNode node = makeNode(obj);
			nodes.Insert(nPos, node);
			this.treeView_opc.SelectedNode = node;
			// Re-registers every item name with the share, not only the new one.
			if(plcScanComm.comShareClass.bShareDllExist)
				plcScanComm.comShareClass.comOpcShareAllRegisterItem();
		}

		private void deleteNode(int nLevel)
		{
			int nPos = 0;
			if(!getNodePos(nLevel, ref nPos, true))
				return;
			TreeNode node = selectedNode(nLevel);
			if(MessageBox.Show("Delete " + node.Text + "?", this.Text, MessageBoxButtons.OKCancel) != DialogResult.OK)
				return;
			opcServerReadWriteClass opcServer = node.Tag as opcServerReadWriteClass;
			// A connected server is disconnected before it leaves the list; its items are not
			// marked Bad because they are removed with it.
			if(opcServer != null && opcServer.bConnected)
				opcReadWriteGroupLoopClass.opcServerDisConnection(opcServer, false);
			// node.Parent is null for a server, so childList yields arrOpcServer.
			childList(node.Parent).RemoveAt(nPos);
			node.Remove();
		}

		private void modifyNode(int nLevel)
		{
			int nPos = 0;
			if(!getNodePos(nLevel, ref nPos, true))
				return;
			TreeNode node = selectedNode(nLevel);
			// The dialog edits the Tag object in place; Cancel leaves it unchanged.
			if(!inputNode(node.Tag))
				return;
			// Only this node's own text is rebuilt.
			node.Text = nodeText(node.Tag);
			if(plcScanComm.comShareClass.bShareDllExist)
				plcScanComm.comShareClass.comOpcShareAllRegisterItem();
		}

		private bool inputNode(object obj)
		{
			if(obj is opcServerReadWriteClass)
				return inputServer((opcServerReadWriteClass)obj);
			if(obj is opcGroupReadWriteClass)
				return inputGroup((opcGroupReadWriteClass)obj);
			return inputItem((opcItemReadWriteClass)obj);
		}

		private bool inputServer(opcServerReadWriteClass opcServer)
		{
			opcInputForm frm = new opcInputForm("Server");
			TextBox textBox_accessName = frm.addText("Access name", opcServer.accessName, true);
			TextBox textBox_url = frm.addText("URL", opcServer.url, true);
			if(frm.ShowDialog(this) != DialogResult.OK)
				return false;
			// Values are trimmed before they are stored; OK was enabled only while both trimmed
			// fields were non-empty.
			opcServer.accessName = textBox_accessName.Text.Trim();
			opcServer.url = textBox_url.Text.Trim();
			return true;
		}

		private bool inputGroup(opcGroupReadWriteClass opcGroup)
		{
			opcInputForm frm = new opcInputForm("Group");
			TextBox textBox_groupName = frm.addText("Group name", opcGroup.groupName, true);
			CheckBox checkBox_active = frm.addCheck("Active", opcGroup.bActive);
			CheckBox checkBox_async = frm.addCheck("Async", opcGroup.bAsync);
			if(frm.ShowDialog(this) != DialogResult.OK)
				return false;
			opcGroup.groupName = textBox_groupName.Text.Trim();
			opcGroup.bActive = checkBox_active.Checked;
			opcGroup.bAsync = checkBox_async.Checked;
			return true;
		}

		private bool inputItem(opcItemReadWriteClass opcItem)
		{
			opcInputForm frm = new opcInputForm("Item");
			TextBox textBox_itemName = frm.addText("Item ID", opcItem.itemName, true);
			if(frm.ShowDialog(this) != DialogResult.OK)
				return false;
			opcItem.itemName = textBox_itemName.Text.Trim();
			return true;
		}

		private void connectServer(opcServerReadWriteClass opcServer, bool bMsg)
		{
			try
			{
				// If Connect throws, m_server is left as it was, so the server still counts as
				// disconnected.
				opcReadWriteGroupLoopClass.opcServerConnection(opcServer);
			}
			catch(Exception ex)
			{
				if(bMsg)
					MessageBox.Show(ex.Message, opcServer.accessName);
			}
		}

		private static TreeNode makeNode(object obj)
		{
			TreeNode node = new TreeNode(nodeText(obj));
			node.Tag = obj;
			// Servers and groups get their subtrees built recursively from their lists, so list
			// order becomes node order; items have no children.
			if(!(obj is opcItemReadWriteClass))
			{
				foreach(object child in childList(node))
					node.Nodes.Add(makeNode(child));
			}
			return node;
		}

		private static string nodeText(object obj)
		{
			opcServerReadWriteClass opcServer = obj as opcServerReadWriteClass;
			if(opcServer != null)
				return opcServer.accessName + " (" + opcServer.url + ") - " + (opcServer.bConnected ? "Connected" : "Disconnected");
			opcGroupReadWriteClass opcGroup = obj as opcGroupReadWriteClass;
			if(opcGroup != null)
				return opcGroup.groupName + " (" + (opcGroup.bActive ? "Active" : "Inactive") + (opcGroup.bAsync ? ", Async)" : ", Sync)");
			opcItemReadWriteClass opcItem = (opcItemReadWriteClass)obj;
			// An item shows only its name until a first read result sets quality, then "name =
			// value (quality)".
			return opcItem.quality == null ? opcItem.itemName : opcItem.itemName + " = " + opcItem.readData + " (" + opcItem.quality + ")";
		}

		// 서버의 연결 상태와 새로 읽은 아이템(bNewRead)을 트리에 반영
		private void refreshNodes(TreeNodeCollection nodes)
		{
			foreach(TreeNode node in nodes)
			{
				opcItemReadWriteClass opcItem = node.Tag as opcItemReadWriteClass;
				// Items not read since the last pass are skipped, and a read item's flag is
				// cleared so each new result is drawn once.
				if(opcItem != null && !opcItem.bNewRead)
					continue;
				if(opcItem != null)
					opcItem.bNewRead = false;
				string strText = nodeText(node.Tag);
				// Text is assigned only when it differs from what is shown.
				if(node.Text != strText)
					node.Text = strText;
				// Server and group texts are recomputed on every pass, so connection changes
				// appear without any flag.
				refreshNodes(node.Nodes);
			}
		}

		private void timer_refresh_Tick(object sender, EventArgs e)
		{
			refreshNodes(this.treeView_opc.Nodes);
		}
	}
}
