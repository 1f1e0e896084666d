/*
 * Drives the example program's main form through TestHost, which records each message and answers
 * every OK/Cancel prompt with Confirm. The tests share process-wide singletons: the node status
 * register, the event mediator, the node config and the application context. For that reason
 * parallel runs are off, the constructor invalidates entries from other machines, and Dispose
 * closes dialogs and resets the inhibit flag. A typical test reports node entries, publishes a
 * PrepareToSetMaster event, opens the host, and then reaches into the top dialog's grids and menu
 * buttons by name. Pump runs the message loop so that timers and cross-thread calls can happen.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

using Torrimex.Obdatra.Common;
using Torrimex.Obdatra.Common.UI;
using Torrimex.Obdatra.EventMediator;
using Torrimex.Obdatra.EventMediatorInterface;
using Torrimex.Obdatra.EventMediatorPublishableEvents;
using Torrimex.Obdatra.Example;
using Torrimex.Obdatra.MSIMetaData;
using Torrimex.Obdatra.ServerStatusTracking;
using Torrimex.Toolkit.LanguageTranslation;

using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Torrimex.Obdatra.Tests
{
	// The example program's main form, with its messages answered by the test
	public class TestHost : MainForm
	{
		/// <summary>
		/// false unless a test sets it, so prompts are cancelled by default.
		/// </summary>
		public bool Confirm;
		public string Message = String.Empty;

		public TestHost()
			: base(null)
		{
		}

		public override void ShowMessageOkCancel(string message, string title, NavMessageResponseDelegate response)
		{
			Message = message;
			// The answer is given before this method returns, so a Click that prompts finishes its
			// whole response within the same call.
			response(this, new NavMessageResponseEventArgs(Confirm));
		}

		public override void ShowMessageReturn(string message, string title)
		{
			Message = message;
		}
	}

	public class EventRecorder
	{
		public string MasterNodeName;
		public string PreviousMasterNodeName;
		public Thread Thread;
		public NodeStatusRegisterEntry TimedOut;

		[EventHandler(typeof(MasterNodeChangedEventArgs), true)]
		private void HandleMasterNodeChanged(string current, string previous)
		{
			MasterNodeName = current;
			PreviousMasterNodeName = previous;
			// Recorded so that the mediator test can compare it with the test's own thread.
			Thread = Thread.CurrentThread;
		}

		[EventHandler(typeof(NodeStatusRegisterEntryTimedOutEventArgs), false)]
		private void HandleTimedOut(NodeStatusRegisterEntry entry)
		{
			TimedOut = entry;
		}
	}

	// Run with RUNTIMEOEMREV=2.0.0, MONO_IOMAP=all and stubs/ on PATH, as the README's test command does
	public class MasterStatusTests : IDisposable
	{
		private TestHost _host;
		private object _closedBy;

		public MasterStatusTests()
		{
			// the nodes of earlier tests go offline
			foreach (NodeStatusRegisterEntry entry in NodeStatusRegister.Instance.GetNodeStatusTable().Values)
			{
				// Only this machine's entry stays valid, so its own row still appears in the grid.
				entry.IsValid = entry.MachineName == Environment.MachineName;
			}
		}

		public void Dispose()
		{
			while (_host != null && _host.TopDialog != null)
			{
				// Unsubscribed before closing so that events published by later tests no longer
				// reach the dialog.
				EventMediatorFacade.Unsubscribe(_host.TopDialog);
				_host.CloseDialog();
			}
			if (_host != null)
			{
				_host.Close();
			}
			// Shared statics go back to their defaults for the next test.
			SingletonApplicationContext.Instance.MainForm = null;
			MasterStatusDialog.InhibitMasterStatusDialog = false;
		}

		/// <summary>
		/// The dialog opens by itself when this node has no master (row 1), when another node
		/// requests master selection (row 2), or when the master's version differs from the own
		/// 2.0.0 (rows 3 and 4). It stays closed when everything matches (row 5).
		/// </summary>
		[Theory]
		[InlineData("", "2.0.0", false, true)]
		[InlineData("SHOWMASTER", "2.0.0", true, true)]
		[InlineData("SHOWMASTER", "2.1.0", false, true)]
		[InlineData("SHOWMASTER", "1.9.0", false, true)]
		[InlineData("SHOWMASTER", "2.0.0", false, false)]
		public void ShownByItselfWhenTheStatusAsksAndOnRequestAlways(string ownMaster, string masterVersion, bool requested, bool shown)
		{
			Report("SHOWMASTER", "SHOWMASTER", masterVersion);
			NodeStatusRegisterEntry other = new NodeStatusRegisterEntry("SHOWNODE", "SHOWMASTER", "2.0.0");
			if (requested)
			{
				other.MasterStatusFlags = MasterStatusFlags.MasterSelectionRequired;
			}
			NodeStatusRegister.Instance.ReportNodeStatus(other);
			SetMaster(ownMaster);
			Open();
			Assert.Equal(shown, _host.TopDialog is MasterStatusDialog);
			// A request opens the dialog in every case, whatever the status.
			ShowOnRequest();
			Assert.IsType<MasterStatusDialog>(_host.TopDialog);
		}

		[Fact]
		public void RegisteredButNotOpenedWhenInhibited()
		{
			SetMaster("");
			MasterStatusDialog.InhibitMasterStatusDialog = true;
			Open();
			Assert.Null(_host.TopDialog);
			// Even when inhibited, the dialog is still registered under its key and opens by it.
			_host.OpenDialog("MasterStatusDialog");
			Assert.IsType<MasterStatusDialog>(_host.TopDialog);
		}

		[Fact]
		public void NodeGridFollowsTheRegister()
		{
			OpenWithMaster("GRIDMASTER", "2.0.0");
			NavGridRow own = FindRow("_grid", Environment.MachineName);
			Assert.Equal(Environment.MachineName.ToUpper() + " (This Node)", own.SubItems[0].Text);
			Assert.Equal("GRIDMASTER", own.SubItems[1].Text);
			Assert.Equal("Yes", own.SubItems[2].Text);

			NodeStatusRegisterEntry node = Report("GRIDNODE", "GRIDMASTER", "2.0.0");
			// Within 700 ms of pumping, the grid picks up the newly reported node.
			Pump(700);
			Assert.NotNull(FindRow("_grid", "GRIDNODE"));
			// Back-dating the report by a minute makes the entry time out within 2500 ms of
			// pumping, and its row then goes.
			node.EventCreationTime = DateTime.Now.AddMinutes(-1);
			Pump(2500);
			Assert.Null(FindRow("_grid", "GRIDNODE"));
		}

		[Fact]
		public void ShowOfflineListsTheOfflineNodesToo()
		{
			// An invalid entry counts as offline: it is hidden until btnShowOffLine is clicked,
			// shown with "No", and hidden again by a second click.
			Report("OFFLINENODE", "OFFMASTER", "2.0.0").IsValid = false;
			OpenWithMaster("OFFMASTER", "2.0.0");
			Assert.Null(FindRow("_grid", "OFFLINENODE"));
			Click("MainPanel", "btnShowOffLine");
			Assert.Equal("No", FindRow("_grid", "OFFLINENODE").SubItems[2].Text);
			Click("MainPanel", "btnShowOffLine");
			Assert.Null(FindRow("_grid", "OFFLINENODE"));
		}

		[Fact]
		public void SelectAsMasterMakesTheNodeThisNodesMasterWhenConfirmed()
		{
			Report("SELECTMASTER", "SELECTMASTER", "2.0.0");
			SetMaster("");
			Open();
			MasterStatusDialog.MasterStatusDialogClosed += new EventHandler(Dialog_Closed);
			FindRow("_grid", "SELECTMASTER").Selected = true;
			// Confirm is still false, so the prompt is cancelled: no master is set and the dialog
			// stays open.
			Click("MainPanel", "btnSelectAsMaster");
			Assert.Equal(String.Empty, NodeConfigHelper.Instance.MasterNode);
			Assert.IsType<MasterStatusDialog>(_host.TopDialog);

			_host.Confirm = true;
			Click("MainPanel", "btnSelectAsMaster");
			// Removal works with a new delegate because delegates compare equal by target and
			// method.
			MasterStatusDialog.MasterStatusDialogClosed -= new EventHandler(Dialog_Closed);
			Assert.Equal("SELECTMASTER", NodeConfigHelper.Instance.MasterNode);
			Assert.Equal("SELECTMASTER", NodeStatusRegister.Instance.MasterNodeCandidate);
			// Once confirmed, the choice reaches both the node config and the register, the dialog
			// closes, and MasterStatusDialogClosed is raised.
			Assert.Null(_host.TopDialog);
			Assert.NotNull(_closedBy);
		}

		[Fact]
		public void AdvancedShowsTheSelectedNodesDetailsOnceARowIsSelected()
		{
			OpenWithMaster("DETAILMASTER", "2.0.0");
			// Field reads a private field of the current top dialog by reflection, so these tests
			// depend on the dialog's field names.
			NavGrid details = (NavGrid)Field("_gridDetails");
			Click("MainPanel", "btnAdvanced");
			// Without a selected row, Advanced leaves the details grid hidden.
			Assert.False(details.Visible);

			FindRow("_grid", "DETAILMASTER").Selected = true;
			Click("MainPanel", "btnAdvanced");
			Assert.True(details.Visible);
			Assert.Equal(11, details.Items.Count);
			// The details grid has 11 rows, and the row with code "0" holds the node's name in
			// column 1.
			Assert.Equal("DETAILMASTER", FindRow("_gridDetails", "0").SubItems[1].Text);
			Click("AdvancedPanel", "btnReturn");
			Assert.True(((NavGrid)Field("_grid")).Visible);
		}

		[Fact]
		public void UpgradeSoftwareInstallsTheNewerInstallerFromTheMaster()
		{
			Directory.CreateDirectory("/UPGRADEMASTER/NSImage");
			Directory.CreateDirectory("/UPGRADEMASTER/NSUpgrade");
			// the target folder on D: does not exist yet
			Directory.CreateDirectory("D:/NSUpgrade");
			Directory.Delete("D:/NSUpgrade", true);
			// File.Delete does nothing for a missing file, so these lines clear leftovers from
			// earlier runs.
			File.Delete("/UPGRADEMASTER/NSImage/NSImage.msi");
			File.Delete("/UPGRADEMASTER/NSUpgrade/NSUpgrade.msi");
			File.Delete("D:/NSUpgrade.msi.log");
			OpenWithMaster("UPGRADEMASTER", "2.1.0");
			Click("MainPanel", "btnUpgradeSoftware");
			Assert.Equal("No installer found on the master node (UPGRADEMASTER)", _host.Message);

			MakeMsi("/UPGRADEMASTER/NSImage/NSImage.msi", "1.9.0");
			Click("MainPanel", "btnUpgradeSoftware");
			// An image installer at 1.9.0 is refused because it is older than the own 2.0.0.
			Assert.Equal("Can't install 8000i Image Installer v1.9.0 over v2.0.0", _host.Message);

			MakeMsi("/UPGRADEMASTER/NSUpgrade/NSUpgrade.msi", "2.2.0");
			File.WriteAllText("/UPGRADEMASTER/NSUpgrade/NSUpgrade.cab", "cab");
			_host.Confirm = true;
			MasterStatusDialog dialog = (MasterStatusDialog)_host.TopDialog;
			Click("MainPanel", "btnUpgradeSoftware");
			// Unsubscribed right after the click so that events published later no longer reach
			// the dialog.
			EventMediatorFacade.Unsubscribe(dialog);
			Assert.Contains("8000i Upgrade Installer v2.2.0", _host.Message);
			Assert.True(File.Exists("D:/NSUpgrade/NSUpgrade.msi"));
			Assert.True(File.Exists("D:/NSUpgrade/NSUpgrade.cab"));
			Pump(500);
			// After 500 ms of pumping, the installer's log shows it was started with /passive, and
			// the dialog has closed.
			Assert.Contains("/passive", File.ReadAllText("D:/NSUpgrade.msi.log"));
			Assert.Null(_host.TopDialog);
		}

		[Fact]
		public void ReturnClosesOnlyWhenOnlineOrOffline()
		{
			OpenWithMaster("RETURNMASTER", "2.1.0");
			Click("MainPanel", "btnReturn");
			Assert.IsType<MasterStatusDialog>(_host.TopDialog);
			// With the master on 2.1.0, Return keeps the dialog open; once the master reports
			// 2.0.0, the same click closes it.
			Report("RETURNMASTER", "RETURNMASTER", "2.0.0");
			Click("MainPanel", "btnReturn");
			Assert.Null(_host.TopDialog);
		}

		[Fact]
		public void CloseTimerClosesOnlyADialogShownByItself()
		{
			Report("TIMERMASTER", "TIMERMASTER", "2.0.0");
			SetMaster("");
			Open();
			SetMaster("TIMERMASTER");
			// Once a master is set, the dialog opened by itself closes itself within 3500 ms.
			Pump(3500);
			Assert.Null(_host.TopDialog);
			// shown by itself once more: its own timer closes it, not the first dialog's
			Report("TIMERMASTER", "TIMERMASTER", "2.0.0");
			SetMaster("");
			MasterStatusDialog.ShowMasterStatusDialogIfNecessary(NodeStatusRegister.Instance.LastMasterStatusChangedEventArgs, _host);
			MasterStatusDialog second = (MasterStatusDialog)_host.TopDialog;
			MasterStatusDialog.MasterStatusDialogClosed += new EventHandler(Dialog_Closed);
			SetMaster("TIMERMASTER");
			Pump(3500);
			MasterStatusDialog.MasterStatusDialogClosed -= new EventHandler(Dialog_Closed);
			Assert.Null(_host.TopDialog);
			Assert.Same(second, _closedBy);
			ShowOnRequest();
			Pump(3500);
			// A dialog opened on request outlasts the same wait.
			Assert.IsType<MasterStatusDialog>(_host.TopDialog);
		}

		[Fact]
		public void ScrollButtonsMoveTheGrid()
		{
			for (int index = 0; index < 20; index++)
			{
				Report("SCROLLNODE" + index, "SCROLLMASTER", "2.0.0");
			}
			OpenWithMaster("SCROLLMASTER", "2.0.0");
			NavGrid grid = (NavGrid)Field("_grid");
			// The buttons are indexed by enum value because Controls keeps their order of adding.
			// DownOneItem moves the top row to 1, BottomOfList moves it past 1, and TopOfList
			// brings it back to 0.
			Control.ControlCollection buttons = ((Control)Field("_gridScrollButtons")).Controls;
			((Button)buttons[(int)NavScrollButton.DownOneItem]).PerformClick();
			Assert.Equal(1, grid.TopItem.Index);
			((Button)buttons[(int)NavScrollButton.BottomOfList]).PerformClick();
			Assert.True(grid.TopItem.Index > 1);
			((Button)buttons[(int)NavScrollButton.TopOfList]).PerformClick();
			Assert.Equal(0, grid.TopItem.Index);
		}

		[Fact]
		public void RegisterWorksOutTheFlagsAndPublishesTheirChanges()
		{
			EventRecorder recorder = new EventRecorder();
			EventMediatorFacade.Subscribe(recorder);
			SetMaster("");
			NodeStatusRegisterEntry master = Report("RULEMASTER", "RULEMASTER", "2.0.0");
			// With no master of its own the node needs a selection; setting RULEMASTER turns this
			// to Online and delivers MasterNodeChanged.
			Assert.Equal(MasterStatusFlags.MasterSelectionRequired, NodeStatusRegister.Instance.MasterStatusFlags);
			SetMaster("RULEMASTER");
			Assert.Equal(MasterStatusFlags.Online, NodeStatusRegister.Instance.LastMasterStatusChangedEventArgs.MasterStatusFlags);
			Assert.Equal(MasterStatusFlags.MasterSelectionRequired, NodeStatusRegister.Instance.LastMasterStatusChangedEventArgs.PreviousMasterStatusFlags);
			Assert.Equal("RULEMASTER", recorder.MasterNodeName);

			NodeStatusRegisterEntry node = Report("RULENODE", "OTHERMASTER", "2.0.0");
			// A node following another master leaves the flags unchanged, while one following
			// RULEMASTER that asks for selection sets MasterSelectionRequestedByAnyNode.
			Assert.Equal(MasterStatusFlags.MasterSelectionRequired, NodeStatusRegister.Instance.MasterStatusFlags);
			node.MasterNode = "RULEMASTER";
			node.MasterStatusFlags = MasterStatusFlags.MasterSelectionRequired;
			NodeStatusRegister.Instance.ReportNodeStatus(node);
			Assert.Equal(MasterStatusFlags.MasterSelectionRequestedByAnyNode, NodeStatusRegister.Instance.MasterStatusFlags);
			node.IsValid = false;
			Report("RULEMASTER", "RULEMASTER", "2.1.0");
			// Against the own 2.0.0, a master on 2.1.0 gives SoftwareTooOld and a master on 1.10.0
			// gives SoftwareTooNew.
			Assert.Equal(MasterStatusFlags.SoftwareTooOld, NodeStatusRegister.Instance.MasterStatusFlags);
			master = Report("RULEMASTER", "RULEMASTER", "1.10.0");
			Assert.Equal(MasterStatusFlags.SoftwareTooNew, NodeStatusRegister.Instance.MasterStatusFlags);

			// The back-dated master times out: the recorder gets that same entry, and the flags
			// become Offline.
			master.EventCreationTime = DateTime.Now.AddMinutes(-1);
			Pump(2500);
			EventMediatorFacade.Unsubscribe(recorder);
			Assert.Same(master, recorder.TimedOut);
			Assert.Equal(MasterStatusFlags.Offline, NodeStatusRegister.Instance.MasterStatusFlags);
		}

		[Fact]
		public void MediatorCallsMarkedMethodsByPositionOnTheGuiThreadUntilUnsubscribed()
		{
			Open();
			EventRecorder recorder = new EventRecorder();
			EventMediatorFacade.Subscribe(recorder);
			Thread publisher = new Thread(new ThreadStart(PublishMasterNodeChanged));
			publisher.Start();
			// The publishing thread's call is only delivered while messages are pumped here, which
			// the thread check then confirms.
			while (publisher.IsAlive)
			{
				Pump(20);
			}
			Assert.Equal("NEW", recorder.MasterNodeName);
			Assert.Equal("OLD", recorder.PreviousMasterNodeName);
			Assert.Same(Thread.CurrentThread, recorder.Thread);

			EventMediatorFacade.Unsubscribe(recorder);
			recorder.MasterNodeName = null;
			PublishMasterNodeChanged();
			// After unsubscribing, a publish no longer reaches the recorder.
			Assert.Null(recorder.MasterNodeName);
		}

		[Fact]
		public void InstallersAreReadAndComparedByVersion()
		{
			MakeMsi("version.msi", "12.3.45");
			int major, minor, micro;
			MSIVersionRetriever.GetMsiVersionFromSubjectSummaryInfo("version.msi", out major, out minor, out micro);
			// MakeMsi writes the version into the summary subject, and it is read back as 12, 3
			// and 45.
			Assert.Equal(new int[] { 12, 3, 45 }, new int[] { major, minor, micro });

			// Parts compare as numbers, so 1.10.0 is newer than 1.9.9.
			Assert.True(InstallHelper.IsNSUpgradeNewerThanNSImage(1, 10, 0, 1, 9, 9));
			Assert.False(InstallHelper.IsNSUpgradeNewerThanNSImage(2, 0, 0, 2, 0, 0));
			Assert.True(InstallHelper.CanInstallNSImageMsi(2, 0, 0));
			Assert.False(InstallHelper.CanInstallNSUpgradeMsi(1, 99, 99));
		}

		[Fact]
		public void TextsComeFromTheStringTableElseTheKey()
		{
			// A key found in the string table gives its text; any other key comes back unchanged.
			Assert.Equal("Yes", LT.Get("True"));
			Assert.Equal("No such text", LT.Get("No such text"));
		}

		private static void PublishMasterNodeChanged()
		{
			EventMediatorFacade.Publish(new MasterNodeChangedEventArgs("NEW", "OLD"));
		}

		private static NodeStatusRegisterEntry Report(string machineName, string masterNode, string version)
		{
			NodeStatusRegisterEntry entry = new NodeStatusRegisterEntry(machineName, masterNode, version);
			NodeStatusRegister.Instance.ReportNodeStatus(entry);
			return entry;
		}

		private static void SetMaster(string masterNode)
		{
			EventMediatorFacade.Publish(new PrepareToSetMasterEventArgs(masterNode));
		}

		/// <summary>
		/// DoEvents every 20 ms lets timers and marshalled calls run on the test thread, which a
		/// plain Sleep would block.
		/// </summary>
		private static void Pump(int milliseconds)
		{
			DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
			while (DateTime.Now < end)
			{
				Application.DoEvents();
				Thread.Sleep(20);
			}
		}

		private static void MakeMsi(string path, string version)
		{
			File.Delete(path);
			// An external tool builds the installer with the subject "Installer v" plus the
			// version, and waiting for it to exit makes sure the file exists before the test goes
			// on.
			Process.Start("msibuild", path + " -s \"Installer v" + version + "\"").WaitForExit();
		}

		private void Open()
		{
			_host = new TestHost();
			// Dispose clears this again.
			SingletonApplicationContext.Instance.MainForm = _host;
			_host.Show();
		}

		private void ShowOnRequest()
		{
			MasterStatusDialog.ShowMasterStatusDialog(NodeStatusRegister.Instance.LastMasterStatusChangedEventArgs, _host);
		}

		private void OpenWithMaster(string masterNode, string masterVersion)
		{
			Report(masterNode, masterNode, masterVersion);
			SetMaster(masterNode);
			Open();
			ShowOnRequest();
		}

		private object Field(string name)
		{
			return typeof(MasterStatusDialog).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(_host.TopDialog);
		}

		private NavGridRow FindRow(string gridName, string code)
		{
			foreach (NavGridRow row in ((NavGrid)Field(gridName)).Items)
			{
				if (row.Code == code)
				{
					return row;
				}
			}
			return null;
		}

		private void Click(string panelName, string buttonName)
		{
			// GetButton finds the button by the Name that NavMenu.AddButton gave it. PerformClick
			// raises Click at once, so the handler has finished when this returns.
			_host.TopDialog.DialogMenu.GetButton(panelName, buttonName).PerformClick();
		}

		private void Dialog_Closed(object sender, EventArgs e)
		{
			// Keeps the sender so that the timer test can tell which dialog raised the event.
			_closedBy = sender;
		}
	}
}
