/*
 * Gives each test a scratch program folder, a fresh empty model in opcBasic and the Form1 flags at
 * known values, then removes the folder and every open form afterwards. The helpers build servers
 * of one group G, start the main form on the saved model, run the message loop until a condition
 * holds, and answer the next modal dialog from a timer. Tests run one at a time because all of
 * this state is static and shared.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using OpcClient;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test runs in a scratch program folder with an empty configuration.
public class TestBase : IDisposable
{
	/// <summary>
	/// A new GUID for each test instance keeps the folders apart, and Dispose deletes the folder
	/// with everything the program wrote into it.
	/// </summary>
	protected string strPath = Path.Combine(Path.GetTempPath(), "opcClientTest" + Guid.NewGuid().ToString("N"));
	protected Form frmModal = null;
	protected bool bOkRefused = false;
	/// <summary>
	/// Ticks every 50 ms while answer looks for a new modal form; each call to answer replaces this
	/// field with a new timer.
	/// </summary>
	System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 50 };

	public TestBase()
	{
		Directory.CreateDirectory(this.strPath);
		opcBasic.strProgramPath = this.strPath;
		opcBasic.arrOpcServer = new ArrayList();
		opcBasic.opcClientConfig = new opcClientConfigClass();
		// Reset because a test sets it to true to stop the scan thread.
		Form1.bPlcScanMainThreadEnd = false;
		// Form1Tests set this to false to get the exit confirmation, and Dispose sets it back
		// before closing forms.
		Form1.bCloseByCallEditor = true;
	}

	public void Dispose()
	{
		Form1.bCloseByCallEditor = true;
		this.timer.Dispose();
		// ToArray copies the list first, because closing a form removes it from
		// Application.OpenForms during the loop.
		foreach(Form frm in Application.OpenForms.Cast<Form>().ToArray())
			frm.Close();
		Directory.Delete(this.strPath, true);
	}

	protected string file(string strName) { return Path.Combine(this.strPath, strName); }

	// a server with one group "G" of the given items, in the model
	protected opcServerReadWriteClass addServer(string strAccess, string strProgId, bool bAsync, params string[] arrItemName)
	{
		// The URL ends in the ProgID, which the Opc stub turns into <ProgID>.txt in the program
		// folder to hold that server's items.
		opcServerReadWriteClass opcServer = new opcServerReadWriteClass { accessName = strAccess, url = "opcda://localhost/" + strProgId };
		// pServer links the group back to its server, the same link ConfigTests expects a load to
		// restore.
		opcGroupReadWriteClass opcGroup = new opcGroupReadWriteClass { groupName = "G", bAsync = bAsync, pServer = opcServer };
		foreach(string strItem in arrItemName)
			opcGroup.arrItem.Add(new opcItemReadWriteClass { itemName = strItem });
		opcServer.arrGroup.Add(opcGroup);
		opcBasic.arrOpcServer.Add(opcServer);
		return opcServer;
	}

	/// <summary>
	/// Looks only in the first group, the one addServer makes.
	/// </summary>
	protected opcItemReadWriteClass item(opcServerReadWriteClass opcServer, int nItem)
	{
		return (opcItemReadWriteClass)((opcGroupReadWriteClass)opcServer.arrGroup[0]).arrItem[nItem];
	}

	protected static opcServerReadWriteClass server(int nServer)
	{
		return (opcServerReadWriteClass)opcBasic.arrOpcServer[nServer];
	}

	// starts the program on the configuration as it stands
	protected Form1 startForm()
	{
		// Saved to opcClientConfig.txt first, so a form that loads its configuration at start sees
		// the model the test built.
		opcReadWriteFileAccessClass.saveOpcReadWriteConfigData();
		Form1 frm = new Form1();
		frm.Show();
		return frm;
	}

	/// <summary>
	/// Runs the message loop so WinForms timers and posted UI work fire on the test thread, until
	/// until() is true or nMiliSec have passed. It returns in either case, so callers assert
	/// afterwards; pump(() =&gt; false, 600) just runs the loop for 600 ms.
	/// </summary>
	protected static void pump(Func<bool> until, int nMiliSec = 5000)
	{
		DateTime end = DateTime.Now.AddMilliseconds(nMiliSec);
		while(!until() && DateTime.Now < end)
		{
			Application.DoEvents();
			Thread.Sleep(10);
		}
	}

	// answers the next modal form that opens: fills its text boxes (strings), check boxes (bools) and
	// numbers (ints) in order, then presses OK or sets the result
	protected void answer(DialogResult result, params object[] arrInput)
	{
		// Remembers the forms already open, so the tick picks only a modal form opened after this
		// call.
		Form[] arrOld = Application.OpenForms.Cast<Form>().ToArray();
		// Each tick runs inside the dialog's own modal message loop, which is how the answer
		// reaches a ShowDialog that blocks the test.
		this.timer = new System.Windows.Forms.Timer { Interval = 50 };
		this.timer.Tick += delegate
		{
			Form frm = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal && !arrOld.Contains(f));
			if(frm == null)
				return;
			// Stopped before the form is touched, so one call answers only one dialog.
			this.timer.Stop();
			this.frmModal = frm;
			// Inputs are used up in control order, each going to the next TextBox, CheckBox or
			// NumericUpDown, and a value of the wrong type fails its cast.
			Queue input = new Queue(arrInput);
			foreach(Control control in frm.Controls)
			{
				if(control is TextBox && input.Count > 0) control.Text = (string)input.Dequeue();
				if(control is CheckBox && input.Count > 0) ((CheckBox)control).Checked = (bool)input.Dequeue();
				if(control is NumericUpDown && input.Count > 0) ((NumericUpDown)control).Value = (int)input.Dequeue();
			}
			// OK clicks the accept button so the form's own checks run. If the form still has no
			// DialogResult, the OK was refused: bOkRefused records this and the dialog is
			// cancelled instead.
			if(result == DialogResult.OK && frm.AcceptButton != null)
			{
				((Button)frm.AcceptButton).PerformClick();
				this.bOkRefused = frm.DialogResult == DialogResult.None;
				if(this.bOkRefused)
					result = DialogResult.Cancel;
			}
			// A button may already have set the result; otherwise setting it here ends ShowDialog.
			if(frm.DialogResult == DialogResult.None)
				frm.DialogResult = result;
		};
		this.timer.Start();
	}
}
