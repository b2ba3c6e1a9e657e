/*
 * Runs a single-instance Windows Forms host that reads registered OPC groups and items and passes
 * PLC values through a shared communication layer. Main takes a named mutex, installs a message
 * filter and shows the form; a second launch only brings the running instance's window to the
 * front. Form1_Load loads saved configuration, embeds the group/item register form, starts the PLC
 * scan thread and enables the read timer. Three UI timers then drive group reads with optional
 * round-robin single-item reads, delayed shared-memory writes, and server status checks.
 * Form1_Closed undoes this in order: it stops the scan thread, saves configuration and disconnects
 * servers.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace OpcClient
{
	/// <summary>
	/// Main 폼
	/// </summary>
	public class Form1 : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Timer timer_Read;
		private System.Windows.Forms.MenuItem menuItem_plcScanCommSetting;
		private System.Windows.Forms.MenuItem menuItem_connectionConfig;
		private System.Windows.Forms.MainMenu mainMenu_opcClient;
		private System.Windows.Forms.MenuItem menuItem_server;
		private System.Windows.Forms.MenuItem menuItem_addServer;
		private System.Windows.Forms.MenuItem menuItem_insertServer;
		private System.Windows.Forms.MenuItem menuItem_deleteServer;
		private System.Windows.Forms.MenuItem menuItem_modifyServer;
		private System.Windows.Forms.MenuItem menuItem5;
		private System.Windows.Forms.MenuItem menuItem_addGroup;
		private System.Windows.Forms.MenuItem menuItem7;
		private System.Windows.Forms.MenuItem menuItem_connect;
		private System.Windows.Forms.MenuItem menuItem_group;
		private System.Windows.Forms.MenuItem menuItem_addGroup2;
		private System.Windows.Forms.MenuItem menuItem_insertGroup;
		private System.Windows.Forms.MenuItem menuItem_deleteGroup;
		private System.Windows.Forms.MenuItem menuItem_modifyGroup;
		private System.Windows.Forms.MenuItem menuItem9;
		private System.Windows.Forms.MenuItem menuItem_addItem;
		private System.Windows.Forms.MenuItem menuItem_item;
		private System.Windows.Forms.MenuItem menuItem_addItem2;
		private System.Windows.Forms.MenuItem menuItem_insertItem;
		private System.Windows.Forms.MenuItem menuItem_deleteItem;
		private System.Windows.Forms.MenuItem menuItem_modifyItem;
		private System.Windows.Forms.MenuItem menuItem_Config;
		private System.Windows.Forms.MenuItem menuItem_HelpMain;
		private System.Windows.Forms.MenuItem menuItem_HelpAbout;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Timer timer_checkComWrite;
		private System.Windows.Forms.MenuItem menuItem_etcConfig;
		private System.Windows.Forms.MenuItem menuItem2;
		private System.Windows.Forms.MenuItem menuItem_Exit;
		private System.Windows.Forms.Timer timer_checkOpcStatus;
		private System.Threading.Thread plcScanCommThread;
		/// <summary>
		/// Throttle for checkAndReadOneItem: a periodic single-item pass runs only after
		/// opcClientConfig.nPeriodicReadTime milliseconds have passed since the last pass.
		/// </summary>
		private NetTools.TimeOutMiliSecClass periodicReadTimeOut = new NetTools.TimeOutMiliSecClass();

		// PLC 읽기 프로그램 메인

		// MessageFilter 를 이용하여 종료 처리를 함.


		public static bool bPlcScanMainThreadEnd = false;
		/// <summary>
		/// Set by MessageFilter so that Form1_Closing closes without asking for confirmation.
		/// </summary>
		public static bool bCloseByCallEditor = false;

		/// <summary>
		/// Toggled on every timer_Read tick so the read work runs only on every second tick.
		/// </summary>
		bool bTimerTick = false;
		/// <summary>
		/// Same every-second-tick gate for timer_checkOpcStatus.
		/// </summary>
		bool bTimerTick2 = false;

		/// <summary>
		/// Static handle to the running main form, used by MessageFilter to close it.
		/// </summary>
		public static Form1 formMain = null;

		public Form1()
		{
			// Assigned before InitializeComponent, so formMain is available as soon as the
			// constructor runs.
			formMain = this;

			//
			// Windows 폼 디자이너 지원에 필요합니다.
			//
			InitializeComponent();
		}

		/// <summary>
		/// 사용된 모든 리소스를 정리합니다.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows 폼 디자이너에서 생성한 코드
		/// <summary>
		/// 디자이너 지원에 필요한 메서드입니다. 
		/// 이 메서드의 내용을 코드 편집기로 수정하지 마십시오.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
			this.mainMenu_opcClient = new System.Windows.Forms.MainMenu(this.components);
			this.menuItem_server = new System.Windows.Forms.MenuItem();
			this.menuItem_addServer = new System.Windows.Forms.MenuItem();
			this.menuItem_insertServer = new System.Windows.Forms.MenuItem();
			this.menuItem_deleteServer = new System.Windows.Forms.MenuItem();
			this.menuItem_modifyServer = new System.Windows.Forms.MenuItem();
			this.menuItem5 = new System.Windows.Forms.MenuItem();
			this.menuItem_addGroup = new System.Windows.Forms.MenuItem();
			this.menuItem7 = new System.Windows.Forms.MenuItem();
			this.menuItem_connect = new System.Windows.Forms.MenuItem();
			this.menuItem2 = new System.Windows.Forms.MenuItem();
			this.menuItem_Exit = new System.Windows.Forms.MenuItem();
			this.menuItem_group = new System.Windows.Forms.MenuItem();
			this.menuItem_addGroup2 = new System.Windows.Forms.MenuItem();
			this.menuItem_insertGroup = new System.Windows.Forms.MenuItem();
			this.menuItem_deleteGroup = new System.Windows.Forms.MenuItem();
			this.menuItem_modifyGroup = new System.Windows.Forms.MenuItem();
			this.menuItem9 = new System.Windows.Forms.MenuItem();
			this.menuItem_addItem = new System.Windows.Forms.MenuItem();
			this.menuItem_item = new System.Windows.Forms.MenuItem();
			this.menuItem_addItem2 = new System.Windows.Forms.MenuItem();
			this.menuItem_insertItem = new System.Windows.Forms.MenuItem();
			this.menuItem_deleteItem = new System.Windows.Forms.MenuItem();
			this.menuItem_modifyItem = new System.Windows.Forms.MenuItem();
			this.menuItem_Config = new System.Windows.Forms.MenuItem();
			this.menuItem_connectionConfig = new System.Windows.Forms.MenuItem();
			this.menuItem_plcScanCommSetting = new System.Windows.Forms.MenuItem();
			this.menuItem_etcConfig = new System.Windows.Forms.MenuItem();
			this.menuItem_HelpMain = new System.Windows.Forms.MenuItem();
			this.menuItem_HelpAbout = new System.Windows.Forms.MenuItem();
			this.timer_Read = new System.Windows.Forms.Timer(this.components);
			this.timer_checkComWrite = new System.Windows.Forms.Timer(this.components);
			this.timer_checkOpcStatus = new System.Windows.Forms.Timer(this.components);
			this.SuspendLayout();
			// 
			// mainMenu_opcClient
			// 
			this.mainMenu_opcClient.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																								this.menuItem_server,
																								this.menuItem_group,
																								this.menuItem_item,
																								this.menuItem_Config,
																								this.menuItem_HelpMain});
			// 
			// menuItem_server
			// 
			this.menuItem_server.Index = 0;
			this.menuItem_server.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																							 this.menuItem_addServer,
																							 this.menuItem_insertServer,
																							 this.menuItem_deleteServer,
																							 this.menuItem_modifyServer,
																							 this.menuItem5,
																							 this.menuItem_addGroup,
																							 this.menuItem7,
																							 this.menuItem_connect,
																							 this.menuItem2,
																							 this.menuItem_Exit});
			resources.ApplyResources(this.menuItem_server, "menuItem_server");
			this.menuItem_server.Select += new System.EventHandler(this.menuItem_server_Select);
			// 
			// menuItem_addServer
			// 
			this.menuItem_addServer.Index = 0;
			resources.ApplyResources(this.menuItem_addServer, "menuItem_addServer");
			this.menuItem_addServer.Click += new System.EventHandler(this.menuItem_addServer_Click);
			// 
			// menuItem_insertServer
			// 
			this.menuItem_insertServer.Index = 1;
			resources.ApplyResources(this.menuItem_insertServer, "menuItem_insertServer");
			this.menuItem_insertServer.Click += new System.EventHandler(this.menuItem_insertServer_Click);
			// 
			// menuItem_deleteServer
			// 
			this.menuItem_deleteServer.Index = 2;
			resources.ApplyResources(this.menuItem_deleteServer, "menuItem_deleteServer");
			this.menuItem_deleteServer.Click += new System.EventHandler(this.menuItem_deleteServer_Click);
			// 
			// menuItem_modifyServer
			// 
			this.menuItem_modifyServer.Index = 3;
			resources.ApplyResources(this.menuItem_modifyServer, "menuItem_modifyServer");
			this.menuItem_modifyServer.Click += new System.EventHandler(this.menuItem_modifyServer_Click);
			// 
			// menuItem5
			// 
			this.menuItem5.Index = 4;
			resources.ApplyResources(this.menuItem5, "menuItem5");
			// 
			// menuItem_addGroup
			// 
			this.menuItem_addGroup.Index = 5;
			resources.ApplyResources(this.menuItem_addGroup, "menuItem_addGroup");
			this.menuItem_addGroup.Click += new System.EventHandler(this.menuItem_addGroup_Click);
			// 
			// menuItem7
			// 
			this.menuItem7.Index = 6;
			resources.ApplyResources(this.menuItem7, "menuItem7");
			// 
			// menuItem_connect
			// 
			this.menuItem_connect.Index = 7;
			resources.ApplyResources(this.menuItem_connect, "menuItem_connect");
			this.menuItem_connect.Click += new System.EventHandler(this.menuItem_connect_Click);
			// 
			// menuItem2
			// 
			this.menuItem2.Index = 8;
			resources.ApplyResources(this.menuItem2, "menuItem2");
			// 
			// menuItem_Exit
			// 
			this.menuItem_Exit.Index = 9;
			resources.ApplyResources(this.menuItem_Exit, "menuItem_Exit");
			this.menuItem_Exit.Click += new System.EventHandler(this.menuItem_Exit_Click);
			// 
			// menuItem_group
			// 
			this.menuItem_group.Index = 1;
			this.menuItem_group.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																							this.menuItem_addGroup2,
																							this.menuItem_insertGroup,
																							this.menuItem_deleteGroup,
																							this.menuItem_modifyGroup,
																							this.menuItem9,
																							this.menuItem_addItem});
			resources.ApplyResources(this.menuItem_group, "menuItem_group");
			this.menuItem_group.Select += new System.EventHandler(this.menuItem_group_Select);
			// 
			// menuItem_addGroup2
			// 
			this.menuItem_addGroup2.Index = 0;
			resources.ApplyResources(this.menuItem_addGroup2, "menuItem_addGroup2");
			this.menuItem_addGroup2.Click += new System.EventHandler(this.menuItem_addGroup2_Click);
			// 
			// menuItem_insertGroup
			// 
			this.menuItem_insertGroup.Index = 1;
			resources.ApplyResources(this.menuItem_insertGroup, "menuItem_insertGroup");
			this.menuItem_insertGroup.Click += new System.EventHandler(this.menuItem_insertGroup_Click);
			// 
			// menuItem_deleteGroup
			// 
			this.menuItem_deleteGroup.Index = 2;
			resources.ApplyResources(this.menuItem_deleteGroup, "menuItem_deleteGroup");
			this.menuItem_deleteGroup.Click += new System.EventHandler(this.menuItem_deleteGroup_Click);
			// 
			// menuItem_modifyGroup
			// 
			this.menuItem_modifyGroup.Index = 3;
			resources.ApplyResources(this.menuItem_modifyGroup, "menuItem_modifyGroup");
			this.menuItem_modifyGroup.Click += new System.EventHandler(this.menuItem_modifyGroup_Click);
			// 
			// menuItem9
			// 
			this.menuItem9.Index = 4;
			resources.ApplyResources(this.menuItem9, "menuItem9");
			// 
			// menuItem_addItem
			// 
			this.menuItem_addItem.Index = 5;
			resources.ApplyResources(this.menuItem_addItem, "menuItem_addItem");
			this.menuItem_addItem.Click += new System.EventHandler(this.menuItem_addItem_Click);
			// 
			// menuItem_item
			// 
			this.menuItem_item.Index = 2;
			this.menuItem_item.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																						   this.menuItem_addItem2,
																						   this.menuItem_insertItem,
																						   this.menuItem_deleteItem,
																						   this.menuItem_modifyItem});
			resources.ApplyResources(this.menuItem_item, "menuItem_item");
			this.menuItem_item.Select += new System.EventHandler(this.menuItem_item_Select);
			// 
			// menuItem_addItem2
			// 
			this.menuItem_addItem2.Index = 0;
			resources.ApplyResources(this.menuItem_addItem2, "menuItem_addItem2");
			this.menuItem_addItem2.Click += new System.EventHandler(this.menuItem_addItem2_Click);
			// 
			// menuItem_insertItem
			// 
			this.menuItem_insertItem.Index = 1;
			resources.ApplyResources(this.menuItem_insertItem, "menuItem_insertItem");
			this.menuItem_insertItem.Click += new System.EventHandler(this.menuItem_insertItem_Click);
			// 
			// menuItem_deleteItem
			// 
			this.menuItem_deleteItem.Index = 2;
			resources.ApplyResources(this.menuItem_deleteItem, "menuItem_deleteItem");
			this.menuItem_deleteItem.Click += new System.EventHandler(this.menuItem_deleteItem_Click);
			// 
			// menuItem_modifyItem
			// 
			this.menuItem_modifyItem.Index = 3;
			resources.ApplyResources(this.menuItem_modifyItem, "menuItem_modifyItem");
			this.menuItem_modifyItem.Click += new System.EventHandler(this.menuItem_modifyItem_Click);
			// 
			// menuItem_Config
			// 
			this.menuItem_Config.Index = 3;
			this.menuItem_Config.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																							 this.menuItem_connectionConfig,
																							 this.menuItem_plcScanCommSetting,
																							 this.menuItem_etcConfig});
			resources.ApplyResources(this.menuItem_Config, "menuItem_Config");
			// 
			// menuItem_connectionConfig
			// 
			this.menuItem_connectionConfig.Index = 0;
			resources.ApplyResources(this.menuItem_connectionConfig, "menuItem_connectionConfig");
			this.menuItem_connectionConfig.Click += new System.EventHandler(this.menuItem_connectionConfig_Click);
			// 
			// menuItem_plcScanCommSetting
			// 
			this.menuItem_plcScanCommSetting.Index = 1;
			resources.ApplyResources(this.menuItem_plcScanCommSetting, "menuItem_plcScanCommSetting");
			this.menuItem_plcScanCommSetting.Click += new System.EventHandler(this.menuItem_plcScanCommSetting_Click);
			// 
			// menuItem_etcConfig
			// 
			this.menuItem_etcConfig.Index = 2;
			resources.ApplyResources(this.menuItem_etcConfig, "menuItem_etcConfig");
			this.menuItem_etcConfig.Click += new System.EventHandler(this.menuItem_etcConfig_Click);
			// 
			// menuItem_HelpMain
			// 
			this.menuItem_HelpMain.Index = 4;
			this.menuItem_HelpMain.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																							   this.menuItem_HelpAbout});
			resources.ApplyResources(this.menuItem_HelpMain, "menuItem_HelpMain");
			// 
			// menuItem_HelpAbout
			// 
			this.menuItem_HelpAbout.Index = 0;
			resources.ApplyResources(this.menuItem_HelpAbout, "menuItem_HelpAbout");
			this.menuItem_HelpAbout.Click += new System.EventHandler(this.menuItem_HelpAbout_Click);
			// 
			// timer_Read
			// 
			this.timer_Read.Interval = 20;
			this.timer_Read.Tick += new System.EventHandler(this.timer_Read_Tick);
			// 
			// timer_checkComWrite
			// 
			this.timer_checkComWrite.Enabled = true;
			this.timer_checkComWrite.Interval = 10;
			this.timer_checkComWrite.Tick += new System.EventHandler(this.timer_checkComWrite_Tick);
			// 
			// timer_checkOpcStatus
			// 
			this.timer_checkOpcStatus.Enabled = true;
			this.timer_checkOpcStatus.Interval = 2000;
			this.timer_checkOpcStatus.Tick += new System.EventHandler(this.timer_checkOpcStatus_Tick);
			// 
			// Form1
			// 
			resources.ApplyResources(this, "$this");
			this.Menu = this.mainMenu_opcClient;
			this.Name = "Form1";
			this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
			this.Load += new System.EventHandler(this.Form1_Load);
			this.Closed += new System.EventHandler(this.Form1_Closed);
			this.Closing += new System.ComponentModel.CancelEventHandler(this.Form1_Closing);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// 해당 응용 프로그램의 주 진입점입니다.
		/// </summary>
		[STAThread]
		static void Main() 
		{
			// Language Change
			AutoLibLocal.LanguageTool.ChangeUICulture();

			bool bNoMutexExist = false;
			// The mutex is created already owned; bNoMutexExist is true only when no other process
			// holds a mutex with this name, which makes it the single-instance check.
			System.Threading.Mutex mutex = new System.Threading.Mutex(true, "SydeTraOpcClinetMainMutex", out bNoMutexExist);

			if(bNoMutexExist)
			{
                // Added before Application.Run so the editor's close command is caught from the
                // first message on.
                Application.AddMessageFilter(new MessageFilter());

                Application.Run(new Form1());

                // Keeps the mutex object alive until Run returns, so the name stays held for the
                // whole session and later launches see it.
                GC.KeepAlive(mutex);
			}
			else
			{
                System.Diagnostics.Process prevProcess = NetTools.Tools.GetPreviousProcess();
                // A previous process without a main window, such as one still starting up, is left
                // alone.
                if (prevProcess != null && prevProcess.MainWindowHandle != System.IntPtr.Zero)
                {
                    NetTools.Win32Function.SetForegroundWindow(prevProcess.MainWindowHandle);
                }
			}
		}


		private void Form1_Load(object sender, System.EventArgs e)
		{			
			// Configuration is loaded before the register form is created and before any timer
			// reads opcBasic.arrOpcServer.
			opcReadWriteFileAccessClass.loadOpcReadWriteConfigData();

			// 그룹/아이템 리스트 표시			
			opcGroupItemReadRegisterForm register_form = new opcGroupItemReadRegisterForm();
			register_form.Dock               = DockStyle.Fill;
			register_form.FormBorderStyle    = FormBorderStyle.None;
			// A form must not be top level to be added to another control's Controls collection;
			// it then fills the main window without a border.
			register_form.TopLevel			 = false;		
			this.Controls.Add(register_form);
			register_form.Show();

			// Group commands start disabled; menuItem_group_Select enables them when a group is
			// selected.
			groupMenuEnableDisable(false);

			// PLC Scan 메인스레드 작동
			if (plcScanComm.comShareClass.bShareDllExist)
				plcScanComm.comShareClass.comOpcShareAllRegisterItem();
			
			// The scan loop runs on its own thread and is joined in Form1_Closed after
			// bPlcScanMainThreadEnd is set.
			System.Threading.ThreadStart plcScanCommRs = new System.Threading.ThreadStart(plcScanComm.plcScanCommMainClass.plcScanCommMain);
			plcScanCommThread = new System.Threading.Thread(plcScanCommRs);
			plcScanCommThread.Start();
			plcScanComm.comShareClass.Init();

			AutoLibLocal.WatchDogInfo.Init();
            // Watchdog heartbeat for PLCScanMain, renewed on every timer_Read tick.
            AutoLibLocal.WatchDogInfo.SetTimer(AutoLibLocal.EnumWatchDogInfo.PLCScanMain, 0);

			// Periodic reading starts only after every step above has finished.
			timer_Read.Enabled = true;
		}

		private void Form1_Closed(object sender, System.EventArgs e)
		{
			AutoLibLocal.WatchDogInfo.UnInit();
            plcScanComm.comShareClass.UnInit();

			// PLC Scan 메인스레드 정상 종료
			bPlcScanMainThreadEnd = true;
			// Waits at most five seconds for the scan thread, and shutdown goes on even if the
			// thread has not ended.
			plcScanCommThread.Join(5000);

			// Saved after the scan thread has been asked to stop and before servers are
			// disconnected.
			opcReadWriteFileAccessClass.saveOpcReadWriteConfigData();

			for(int i=0; i<opcBasic.arrOpcServer.Count; i++)
			{
				opcServerReadWriteClass opcServer = (opcServerReadWriteClass)opcBasic.arrOpcServer[i];
				// Only connected servers are disconnected; servers with no connection or a null
				// m_server are skipped.
				if(opcServer.m_server == null || !opcServer.m_server.IsConnected)
					continue;
				opcReadWriteGroupLoopClass.opcServerDisConnection(opcServer, true);
			}

			if (opcGroupItemReadRegisterForm.formThis != null)
				opcGroupItemReadRegisterForm.formThis.opcGroupItemFormClosedWork();
		}

		#region PLC Com 읽기
		// 읽기 요구 함수
		private void checkAndReadOneItem()
		{
			try
			{
				// Returns at once until the configured interval has elapsed; Reset then restarts
				// the interval for the next pass.
				if(!periodicReadTimeOut.IsTimeOut(opcBasic.opcClientConfig.nPeriodicReadTime))
					return;

				periodicReadTimeOut.Reset();

				// Each connected server gets at most one item read per pass, through its own group
				// and item cursors.
				for(int i=0; i<opcBasic.arrOpcServer.Count; i++)
				{
					opcServerReadWriteClass opcServer = (opcServerReadWriteClass)opcBasic.arrOpcServer[i];

					if(opcServer.m_server == null || !opcServer.m_server.IsConnected)
						continue;

					readOneServerOneItem(opcServer);
				}
			}
			catch
			{
			}
		}

		// 서버 하나의 아이템을 하나씩 읽어 들임
		private void readOneServerOneItem(opcServerReadWriteClass opcServer)
		{
			// Round-robin over groups using the server's nPeriodicReadGroup and each group's
			// nPeriodicReadItem cursor. The loop runs at most once per group and ends after the
			// first item read. Example: G0 has 2 items with cursor 2, G1 has 1 item with cursor 0,
			// and the group cursor is 0. Pass one: G0 wraps its cursor to 0 and moves to G1. Pass
			// two: G1 item 0 is read and its cursor becomes 1.
			for(int i=0; i<opcServer.arrGroup.Count; i++)
			{
				// Wraps the group cursor when it is past the end, for example after groups were
				// deleted.
				if(opcServer.nPeriodicReadGroup >= opcServer.arrGroup.Count)
					opcServer.nPeriodicReadGroup = 0;

				opcGroupReadWriteClass opcGroup = (opcGroupReadWriteClass)opcServer.arrGroup[opcServer.nPeriodicReadGroup % opcServer.arrGroup.Count];

				// Inactive groups, groups that are not async and empty groups are stepped over
				// without using a read.
				if(!opcGroup.bActive || !opcGroup.bAsync || opcGroup.arrItem.Count <= 0)
				{
					opcServer.nPeriodicReadGroup++;
					continue;
				}

				// 그룹에 아이템이 두개 이상인 경우 그룹을 이동해줌
				if(opcGroup.nPeriodicReadItem >= opcGroup.arrItem.Count)
				{
					opcGroup.nPeriodicReadItem = 0;

					// With a single group the cursor simply wraps and item 0 is read in this same
					// pass.
					if(opcServer.arrGroup.Count > 1)
					{
						opcServer.nPeriodicReadGroup++;
						continue;
					}
				}

				opcItemReadWriteClass opcItem = (opcItemReadWriteClass)opcGroup.arrItem[opcGroup.nPeriodicReadItem % opcGroup.arrItem.Count];
				// The item cursor moves forward before the read, so a failed read still goes on to
				// the next item next time.
				opcGroup.nPeriodicReadItem++;
				
				// PLC 통합 dll의 4 디바이스 읽기 지연 PLC Scan 통신에서 해당 값을 읽어가지 못할 경우를 대비하여 주기적 읽기시 넣어줌
				// 배열을 리턴해도 등록한 아이템이 하나이므로 배열중 첫번째 값을 읽어서 활용함.
				plcScanComm.comShareClass.insertWriteDelayMemory(opcServer, opcGroup.groupName, opcItem.itemName);

				// 상세는 다음의 opcReadWriteGroupLoopClass.readGroup_Async 함수 참조
				// 응답이 늦게 올 경우 일관성 있지 않은 데이터가 옴 (POU, CX-DESIGNER, 가드컴 등에서 확인완료)
				Opc.Da.ItemValueResult[] reuslt = opcReadWriteGroupLoopClass.readOneItemData(opcServer,
					opcItem.itemName, opcBasic.opcClientConfig.bUseDevicePeriodicReadMode);

				// A null result ends this server's pass without advancing the group cursor.
				if(reuslt == null)
					return;

				// Only the first result is used, because one item name was requested.
				opcReadWriteGroupLoopClass.setItemReadResult(opcGroup, opcItem, reuslt[0]);

				return;
			}
		}
		#endregion 주기적 읽기

		// 서버의 서버, 그룹, 아이템 리스트를 읽기
		private void timer_Read_Tick(object sender, System.EventArgs e)
		{
            // The heartbeat is renewed on every tick, even when no servers exist or this tick is
            // skipped.
            AutoLibLocal.WatchDogInfo.SetTimer(AutoLibLocal.EnumWatchDogInfo.PLCScanMain, 0);

			if(opcBasic.arrOpcServer == null || opcBasic.arrOpcServer.Count <= 0)
				return;
			
			// With a 20 ms interval, the reads below run about every 40 ms.
			this.bTimerTick = !this.bTimerTick;
			if(!this.bTimerTick)
				return;
			
			// The timer stays off while the reads run, so no new tick is handled before this one
			// finishes.
			this.timer_Read.Enabled = false;

			for(int i=0; i<opcBasic.arrOpcServer.Count; i++)
			{
				// Each server is read by its index in opcBasic.arrOpcServer.
				opcReadWriteGroupLoopClass.readGroup(i);
			}

			// The single-item round-robin is extra to the group reads and is controlled by
			// configuration.
			if(opcBasic.opcClientConfig.bUsePeriodicRead)
			{
				checkAndReadOneItem();
			}

			this.timer_Read.Enabled = true;
		}


		#region PLC Scan write
		private void timer_checkComWrite_Tick(object sender, System.EventArgs e)
		{
			// Off during the check, then on again. With a 10 ms interval, the write check runs
			// continuously whenever shared-DLL support exists.
			this.timer_checkComWrite.Enabled = false;

			// 지연 저장된 저장소를 체크하여 값을 Write함
			if(plcScanComm.comShareClass.bShareDllExist)
				plcScanComm.comShareClass.comOpcShareCheckAndWriteItem();
			
			this.timer_checkComWrite.Enabled = true;
		}
		#endregion 


		// OPC Client 프로그램의 PLC Scan 통신 환경설정 메뉴
		// PLC Scan통신프로그램의 포트, 통신속도, 맥어드레스, IP, DB접속정보 등
		private void menuItem_plcScanCommSetting_Click(object sender, System.EventArgs e)
		{
			// Each dialog is modal and centred on this form.
			plcScanComm.plcScanCommSettingForm frm1 = new plcScanComm.plcScanCommSettingForm();
			frm1.StartPosition = FormStartPosition.CenterParent;
			frm1.ShowDialog(this);
		}

		private void menuItem_connectionConfig_Click(object sender, System.EventArgs e)
		{
			opcConnectionConfigForm frm1 = new opcConnectionConfigForm();
			frm1.StartPosition = FormStartPosition.CenterParent;
			frm1.ShowDialog(this);
		}
		
		private void menuItem_etcConfig_Click(object sender, System.EventArgs e)
		{
			opcEtcConfigForm frm1 = new opcEtcConfigForm();
			frm1.StartPosition = FormStartPosition.CenterParent;
			frm1.ShowDialog(this);
		}

		// menu - server
		private void menuItem_addServer_Click(object sender, System.EventArgs e)
		{
			// The register form does the work: true adds, false inserts. The same pattern is used
			// for groups and items.
			opcGroupItemReadRegisterForm.formThis.addInsetServerName(true);
		}

		private void menuItem_insertServer_Click(object sender, System.EventArgs e)
		{
			opcGroupItemReadRegisterForm.formThis.addInsetServerName(false);
		}

		private void menuItem_deleteServer_Click(object sender, System.EventArgs e)
		{
			opcGroupItemReadRegisterForm.formThis.deleteOneSelectedServer();
		}

		private void menuItem_modifyServer_Click(object sender, System.EventArgs e)
		{
			opcGroupItemReadRegisterForm.formThis.modifyOneSelectedServer();
		}

		private void menuItem_addGroup_Click(object sender, System.EventArgs e)
		{
			opcGroupItemReadRegisterForm.formThis.insertAddGroupName(true);
		}

		private void menuItem_connect_Click(object sender, System.EventArgs e)
		{
			opcGroupItemReadRegisterForm.formThis.connectDisConnectSelectedServer();
		}

		private void serverMenuEnableDisable(bool flag)
		{
			// The argument is replaced, so every server menu entry ends up enabled whatever is
			// passed.
			flag = true;
			this.menuItem_addServer.Enabled = flag;
			this.menuItem_insertServer.Enabled = flag;
			this.menuItem_deleteServer.Enabled = flag;
			this.menuItem_modifyServer.Enabled = flag;
			this.menuItem_addGroup.Enabled = flag;
			this.menuItem_connect.Enabled = flag;
		}
		private void menuItem_server_Select(object sender, System.EventArgs e)
		{
			// The connect entry's caption changes between connect and disconnect depending on the
			// selected server. Korean and Chinese have their own text, and every other language,
			// Japanese included, gets the English caption.
			if(opcGroupItemReadRegisterForm.formThis.isSelectedServerConnected())
			{
				if(NetTools.Tools.IsLangKorean())
					this.menuItem_connect.Text = "연결끊기(&C)";
				else if(NetTools.Tools.IsLangChinese())
					this.menuItem_connect.Text = "中断连接(&C)";
				else
					this.menuItem_connect.Text = "Dis&Connect";
			}
			else
			{
				if(NetTools.Tools.IsLangKorean())
					this.menuItem_connect.Text = "연결(&C)";
				else if(NetTools.Tools.IsLangChinese())
					this.menuItem_connect.Text = "连接(&C)";
				else
					this.menuItem_connect.Text = "&Connect";
			}

			int nServerPos = 0;
			// nServerPos is filled only because the lookup needs a ref argument; only the bool
			// result is passed on.
			serverMenuEnableDisable(opcGroupItemReadRegisterForm.formThis.getTreeFromServerNamePos(ref nServerPos));
		}


		// menu - group
		private void groupMenuEnableDisable(bool flag)
		{
			// Includes the add-item entry in the group menu, so adding an item needs a selected
			// group.
			this.menuItem_addGroup2.Enabled = flag;
			this.menuItem_insertGroup.Enabled = flag;
			this.menuItem_deleteGroup.Enabled = flag;
			this.menuItem_modifyGroup.Enabled = flag;
			this.menuItem_addItem.Enabled = flag;
		}
		private void menuItem_group_Select(object sender, System.EventArgs e)
		{
			int nServerPos = 0;
			// Group commands need a selected server and then a selected group; if either is
			// missing, all of them are disabled.
			bool bServerSelected = opcGroupItemReadRegisterForm.formThis.getTreeFromServerNamePos(ref nServerPos);
			if(!bServerSelected)
			{
				groupMenuEnableDisable(bServerSelected);
				return;
			}

			int nGroupPos = 0;
			bool bGroupSelected = opcGroupItemReadRegisterForm.formThis.getTreefromGroupNamePos(ref nGroupPos, false);
			groupMenuEnableDisable(bGroupSelected);
		}

		private void menuItem_addGroup2_Click(object sender, System.EventArgs e)
		{
			// The duplicate entry reuses the server menu's add-group handler.
			menuItem_addGroup_Click(sender, e);
		}

		private void menuItem_insertGroup_Click(object sender, System.EventArgs e)
		{
			opcGroupItemReadRegisterForm.formThis.insertAddGroupName(false);
		}

		private void menuItem_deleteGroup_Click(object sender, System.EventArgs e)
		{
			opcGroupItemReadRegisterForm.formThis.deleteSelectedGrouopName();
		}

		private void menuItem_modifyGroup_Click(object sender, System.EventArgs e)
		{
			opcGroupItemReadRegisterForm.formThis.modifySelectedGroupName();
		}


		// menu - item
		private void menuItem_addItem_Click(object sender, System.EventArgs e)
		{
			opcGroupItemReadRegisterForm.formThis.insertAddItem(true);
		}

		private void itemMenuEnableDisable(bool flag)
		{
			this.menuItem_addItem2.Enabled = flag;
			this.menuItem_insertItem.Enabled = flag;
			this.menuItem_deleteItem.Enabled = flag;
			this.menuItem_modifyItem.Enabled = flag;
		}
		private void menuItem_item_Select(object sender, System.EventArgs e)
		{
			// Item commands need a server, a group and an item to be selected, checked in that
			// order, and stop at the first level that is missing.
			int nServerPos = 0;
			bool bServerSelected = opcGroupItemReadRegisterForm.formThis.getTreeFromServerNamePos(ref nServerPos);
			if(!bServerSelected)
			{
				itemMenuEnableDisable(bServerSelected);
				return;
			}

			// 입력 또는 수정인 경우에는 요구하는 레벨에서
			// 등록된 정보가 없을경우에는 하나상위의 노드에서도
			int nGroupPos = 0;
			bool bGroupSelected = opcGroupItemReadRegisterForm.formThis.getTreefromGroupNamePos(ref nGroupPos, false);
			if(!bGroupSelected)
			{
				itemMenuEnableDisable(bGroupSelected);
				return;
			}

			int nItemPos = 0;
			bool bItemSelected = opcGroupItemReadRegisterForm.formThis.getTreeFromItemNamePos(ref nItemPos, false);
			itemMenuEnableDisable(bItemSelected);
		}

		private void menuItem_addItem2_Click(object sender, System.EventArgs e)
		{
			// The duplicate entry reuses the group menu's add-item handler.
			menuItem_addItem_Click(sender, e);
		}

		private void menuItem_insertItem_Click(object sender, System.EventArgs e)
		{
			opcGroupItemReadRegisterForm.formThis.insertAddItem(false);
		}

		private void menuItem_deleteItem_Click(object sender, System.EventArgs e)
		{
			opcGroupItemReadRegisterForm.formThis.deleteSelectedItem();
		}

		private void menuItem_modifyItem_Click(object sender, System.EventArgs e)
		{
			opcGroupItemReadRegisterForm.formThis.modifySelectedItem();
		}

		private void menuItem_HelpAbout_Click(object sender, System.EventArgs e)
		{
			DialogCommon.FormAbout frm1 = new DialogCommon.FormAbout();
			// The About dialog shows this form's icon.
			frm1.ProgramIcon = this.Icon;
			frm1.StartPosition = FormStartPosition.CenterParent;
			frm1.ShowDialog(this);
		}

		private void menuItem_Exit_Click(object sender, System.EventArgs e)
		{
			Close();
		}

		private void Form1_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// A close asked for by the editor skips the prompt; otherwise OK lets the form close
			// and Cancel keeps it open.
			if(bCloseByCallEditor == false)
			{
				string strText, strTitle;
				if(NetTools.Tools.IsLangKorean())
				{
					strText = "OPC 클라이언트 메인을 종료하면 OPC 데이터를 감시/통신 등으로 전송할 수 없습니다.\nOPC 클라이언트 메인 프로그램을 종료할까요?";
					strTitle = "종료 확인";
				}
				else if(NetTools.Tools.IsLangJapanese())
				{
					strText = "OPCクライアントプログラムを終了すると OPC データを監視/通信等で伝送出来ません。\nOPC クライアントプログラムを終了しますか。";
					strTitle = "終了確認";
				}
				else if(NetTools.Tools.IsLangChinese())
				{
					strText = "如果退出了OPC客户，就将OPC数据不能传输到监视/通讯等。\n要退出OPC程序吗？";
					strTitle = "退出确认";
				}
				else
				{
					strText = "If you exit this (OPC Client) program then can not communicate with OPC server.\nAre you sure you want to exit?";
					strTitle = "Program exit";
				}

				if(MessageBox.Show(strText, strTitle, MessageBoxButtons.OKCancel) == DialogResult.OK)
					e.Cancel = false;
				else
					e.Cancel = true;
			}
		}

        private void timer_checkOpcStatus_Tick(object sender, System.EventArgs e)
        {
            if (opcBasic.arrOpcServer == null || opcBasic.arrOpcServer.Count <= 0)
                return;

            // With a 2000 ms interval, the status check runs about every four seconds.
            this.bTimerTick2 = !this.bTimerTick2;
            if (!this.bTimerTick2)
                return;

            // Off while server status is checked and item status is set, so checks never overlap.
            this.timer_checkOpcStatus.Enabled = false;

            opcReadWriteGroupLoopClass.checkOpcServerStatusAndSetItemStatus();

            this.timer_checkOpcStatus.Enabled = true;
        }
    }

    /// <summary>
    /// 편집기에서 종료를 요구할때 발생하는 메시지를 가로채서 확인 없이 메인 폼을 종료한다.
    /// </summary>
    public class MessageFilter : IMessageFilter
    {
        public MessageFilter()
        {
        }
        public bool PreFilterMessage(ref Message m)
        {
            const int WM_COMMAND = 0x0111;
            if (m.Msg == WM_COMMAND)
            {
                // Only a WM_COMMAND carrying this exact WParam and LParam pair is treated as the
                // editor's close request.
                if (m.WParam == new IntPtr(845) && m.LParam == new IntPtr(12345678))
                {
                    // 편집기에 의한 종료 요구이므로 종료 확인 없이 종료함.
                    Form1.bCloseByCallEditor = true;
                    // Closing goes through Form1_Closing, which now sees bCloseByCallEditor set
                    // and does not prompt.
                    Form1.formMain.Close();
                }
            }

            // Always returns false, so every message, including the close command, is still
            // dispatched normally.
            return false;
        }
    }
}
