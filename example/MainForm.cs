/*
 * A Windows Forms host that keeps its dialogs in a stack, with the last one opened on top and
 * closed first. It also feeds the shared NodeStatusRegister from a text file. Main builds the form
 * with the first command-line argument, if there is one, and runs it under
 * SingletonApplicationContext. That form's thread then receives the event handlers that the
 * mediator marshals to the GUI thread. Subscribing in the constructor lets
 * HandleMasterStatusChanged receive each published status change. OnLoad checks the register's
 * stored status once, so a status worked out before any change was published is also shown.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

using Torrimex.Obdatra.Common.UI;
using Torrimex.Obdatra.EventMediator;
using Torrimex.Obdatra.EventMediatorInterface;
using Torrimex.Obdatra.EventMediatorPublishableEvents;
using Torrimex.Obdatra.ServerStatusTracking;
using Torrimex.Obdatra.UI;

namespace Torrimex.Obdatra.Example
{
	/// <summary>
	/// An example main program for the master status dialog. It shows its dialogs one above
	/// the other, opens the master status dialog on request and when the master status asks
	/// for it, and stands in for the other nodes on the network: every second it hands each
	/// line of the node report file named on its command line to the register, as that
	/// node's report ("machine;master node;software version[;MasterStatusFlags]").
	/// </summary>
	public class MainForm : Form, IPaneContentManager, IDialogManager
	{
		private MenuController _menuController = new MenuController();
		private NavTheme _theme = new NavTheme();
		private Hashtable _dialogs = new Hashtable();
		private Stack _openDialogs = new Stack();
		private Button _btnMasterStatus = new Button();
		private Timer _reportTimer = new Timer();
		private string _reportFile;

		[STAThread]
		public static void Main(string[] args)
		{
			// With no argument the report file stays null and the constructor never starts the
			// report timer, so nothing from a file reaches the register.
			SingletonApplicationContext.Instance.MainForm = new MainForm(args.Length > 0 ? args[0] : null);
			Application.Run(SingletonApplicationContext.Instance);
		}

		public MainForm(string reportFile)
		{
			_reportFile = reportFile;
			Text = "Master Status Example";
			ClientSize = new Size(900, 600);

			_btnMasterStatus.Text = "Master Status";
			_btnMasterStatus.Dock = DockStyle.Top;
			_btnMasterStatus.Click += new EventHandler(_btnMasterStatus_Click);
			Controls.Add(_btnMasterStatus);

			if (_reportFile != null)
			{
				// A Windows Forms timer ticks on the form's thread. Each second the whole file is
				// read again and every line is reported anew. A node whose line is removed is no
				// longer refreshed, and the register times it out later.
				_reportTimer.Interval = 1000;
				_reportTimer.Tick += new EventHandler(_reportTimer_Tick);
				_reportTimer.Start();
			}

			// Undone in OnFormClosed. While subscribed, the mediator keeps this form in its
			// subscriber list.
			EventMediatorFacade.Subscribe(this);
		}

		public MenuController GetMenuController()
		{
			return _menuController;
		}

		public IDialogManager GetDialogManager()
		{
			return this;
		}

		public NavDialog TopDialog
		{
			// Null when no dialog is open, otherwise the most recently opened dialog that is still
			// open.
			get { return _openDialogs.Count == 0 ? null : (NavDialog)_openDialogs.Peek(); }
		}

		public void RegisterDialog(NavDialog dialog)
		{
			dialog.Dock = DockStyle.Fill;
			dialog.CurrentTheme = _theme;
			// A later dialog with the same Key replaces the earlier one in the table.
			_dialogs[dialog.Key] = dialog;
		}

		public void OpenDialog(string key)
		{
			NavDialog dialog = (NavDialog)_dialogs[key];
			_openDialogs.Push(dialog);
			Controls.Add(dialog);
			// Each dialog is docked to fill the form, so bringing the new one to the front covers
			// every dialog under it.
			dialog.BringToFront();
		}

		public void CloseDialog()
		{
			// Removes only the top dialog. With no dialog open, Stack.Pop throws
			// InvalidOperationException.
			Controls.Remove((NavDialog)_openDialogs.Pop());
		}

		public virtual void ShowMessageOkCancel(string message, string title, NavMessageResponseDelegate response)
		{
			DialogResult result = MessageBox.Show(this, message, title, MessageBoxButtons.OKCancel);
			// The modal MessageBox blocks until it is answered, so the response delegate is called
			// synchronously, with Confirmed true only for OK.
			response(this, new NavMessageResponseEventArgs(result == DialogResult.OK));
		}

		public virtual void ShowMessageReturn(string message, string title)
		{
			MessageBox.Show(this, message, title);
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			// The register stores the status it works out when it is created but does not publish
			// it, so this stored event is the only way a condition present at start reaches the
			// dialog.
			MasterStatusDialog.ShowMasterStatusDialogIfNecessary(NodeStatusRegister.Instance.LastMasterStatusChangedEventArgs, this);
		}

		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			EventMediatorFacade.Unsubscribe(this);
			base.OnFormClosed(e);
		}

		/// <summary>
		/// The true argument makes the mediator marshal this call onto the GUI thread, because the
		/// register also publishes from its thread-pool timer. The three parameters take the
		/// event's values by position, and the event is rebuilt from them.
		/// </summary>
		[EventHandler(typeof(MasterStatusChangedEventArgs), true)]
		private void HandleMasterStatusChanged(
			MasterStatusFlags masterStatusFlags,
			MasterStatusFlags previousMasterStatusFlags,
			IDictionary nodeStatusTable)
		{
			MasterStatusDialog.ShowMasterStatusDialogIfNecessary(
				new MasterStatusChangedEventArgs(masterStatusFlags, previousMasterStatusFlags, nodeStatusTable), this);
		}

		private void _btnMasterStatus_Click(object sender, EventArgs e)
		{
			// Calls ShowMasterStatusDialog rather than the IfNecessary variant that OnLoad and the
			// event handler use.
			MasterStatusDialog.ShowMasterStatusDialog(NodeStatusRegister.Instance.LastMasterStatusChangedEventArgs, this);
		}

		private void _reportTimer_Tick(object sender, EventArgs e)
		{
			// Example: "NODE2;NODE1;1.2.3;SoftwareTooOld" reports NODE2 naming NODE1 as master at
			// version 1.2.3 with SoftwareTooOld set. A line with fewer than three fields is
			// skipped. Enum.Parse also accepts a number or comma-separated names.
			foreach (string line in File.ReadAllLines(_reportFile))
			{
				string[] fields = line.Split(';');
				if (fields.Length < 3)
				{
					continue;
				}
				// A new entry on every tick gets a fresh EventCreationTime and IsValid true, which
				// keeps the node from timing out or brings it back.
				NodeStatusRegisterEntry entry = new NodeStatusRegisterEntry(fields[0], fields[1], fields[2]);
				if (fields.Length > 3)
				{
					entry.MasterStatusFlags = (MasterStatusFlags)Enum.Parse(typeof(MasterStatusFlags), fields[3]);
				}
				NodeStatusRegister.Instance.ReportNodeStatus(entry);
			}
		}
	}
}
