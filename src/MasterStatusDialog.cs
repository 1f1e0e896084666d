/*
 * Shows a dialog that lists the network nodes with their master-node setting and online state,
 * lets the user pick a new master, and can install an installer package copied from the master
 * candidate. The static entry points read the master status flags and create the dialog on the GUI
 * thread through SingletonApplicationContext.Invoke. The private constructor builds the controls,
 * wires the soft-key menu, fills the grid and subscribes the instance to the event mediator. While
 * the dialog is open, a 500 ms refresh timer and mediator events for master status, master node
 * and timed-out entries all lead into RefreshListBox or PopulateDialog, which rebuild the rows
 * from NodeStatusRegister. CloseMasterSelectionForm is the shared exit: it closes the top dialog,
 * stops both timers, unsubscribes and raises MasterStatusDialogClosed.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using System.Runtime.CompilerServices;

using Torrimex.Obdatra.Common;
using Torrimex.Obdatra.Common.UI;
using Torrimex.Obdatra.UI;
using Torrimex.Obdatra.EventMediator;
using Torrimex.Obdatra.EventMediatorInterface;
using Torrimex.Obdatra.EventMediatorPublishableEvents;
using Torrimex.Obdatra.MSIMetaData;
using Torrimex.Toolkit.LanguageTranslation;
using Torrimex.Obdatra.Logging;

using ButtonState = Torrimex.Obdatra.Common.UI.ButtonState;

namespace Torrimex.Obdatra.ServerStatusTracking
{
	public class MasterStatusDialog : NavDialog
	{
		#region MasterStatusDialogClosed event
		/// <summary>
		/// Raised only from CloseMasterSelectionForm, after the dialog manager has closed a
		/// MasterStatusDialog that was on top; being static, it notifies subscribers when any
		/// instance closes.
		/// </summary>
		public static event EventHandler MasterStatusDialogClosed;
		
		private static bool _InhibitMasterStatusDialog;
		/// <summary>
		/// When true, ShowMasterStatusDialog_OnGui still builds and registers a dialog but does not
		/// open it.
		/// </summary>
		public static bool InhibitMasterStatusDialog
		{
			get { return MasterStatusDialog._InhibitMasterStatusDialog; }
			set { MasterStatusDialog._InhibitMasterStatusDialog = value; }
		}
		#endregion

		#region Static Methods
		/// <summary>
		/// The two ignore flags suppress conditions in ShowMasterStatusDialogIfNecessary: the
		/// selection flag covers selection-required, selection-requested and software-too-new, and
		/// the incompatible flag covers software-too-old.
		/// </summary>
		private static bool _IgnoreSoftwareIncompatibleWithMaster = false;
		private static bool _IgnoreMasterSelectionRequired = false;

		/// <summary>
		/// Has the same signature as ShowMasterStatusDialog_OnGui, so
		/// SingletonApplicationContext.Invoke can run it with the three arguments in order.
		/// </summary>
		private delegate void ShowMasterStatusDialog_Delegate(
		MasterStatusChangedEventArgs lastMasterStatusChangedEventArgs, bool formShownDueToUserRequest, IPaneContentManager paneContentManager);

		/// <summary>
		/// Shows the dialog only when the flags need attention, and passes
		/// formShownDueToUserRequest as false so the close timer may dismiss the dialog by itself
		/// once the status becomes online or offline.
		/// </summary>
		public static void ShowMasterStatusDialogIfNecessary(MasterStatusChangedEventArgs lastMasterStatusChangedEventArgs, IPaneContentManager  paneContentManager)
		{
			MasterStatusFlags msf = lastMasterStatusChangedEventArgs.MasterStatusFlags;

			// && binds tighter than ||, so this reads as (required | requested) &&
			// !ignoreSelection, or tooOld && !ignoreIncompatible, or tooNew && !ignoreSelection;
			// the single | evaluates both helpers. Example: flags showing only software too old,
			// with both ignore flags false, make the second clause true and the dialog is shown.
			if ( ( MasterStatusHelper.IsMasterSelectionRequired(msf)
				| MasterStatusHelper.IsMasterSelectionRequestedByAnyNode(msf)
				)
				&& !(MasterStatusDialog._IgnoreMasterSelectionRequired)
				|| MasterStatusHelper.IsSoftwareTooOld(msf)
				&& !(MasterStatusDialog._IgnoreSoftwareIncompatibleWithMaster)
				|| MasterStatusHelper.IsSoftwareTooNew(msf)
				&& !(MasterStatusDialog._IgnoreMasterSelectionRequired)
				)
			{

				ShowMasterStatusDialog_Delegate smsdd =
					new ShowMasterStatusDialog_Delegate(ShowMasterStatusDialog_OnGui);
				
				// Invoke passes the arguments after the flag to the delegate in parameter order;
				// false marks this dialog as not requested by the user.
				SingletonApplicationContext.Invoke(
					smsdd,
					true,
					lastMasterStatusChangedEventArgs,
					false,
					paneContentManager);
			}
		}

		/// <summary>
		/// Entry point for an explicit user request, with no condition checks; passing true stops
		/// StartFormCloseTimerIfNecessary from arming the auto-close timer.
		/// </summary>
		public static void ShowMasterStatusDialog(MasterStatusChangedEventArgs lastMasterStatusChangedEventArgs, IPaneContentManager paneContentManager)
		{
			ShowMasterStatusDialog_Delegate smsdd =
				new ShowMasterStatusDialog_Delegate(ShowMasterStatusDialog_OnGui);

			SingletonApplicationContext.Invoke(
				smsdd,
				true,
				lastMasterStatusChangedEventArgs,
				true,
				paneContentManager);
		}

		/// <summary>
		/// Runs on the GUI thread. If a MasterStatusDialog is already the top dialog, it does
		/// nothing, so repeated status events do not stack copies; otherwise it builds a dialog
		/// from the event's flags and node table.
		/// </summary>
		private static void ShowMasterStatusDialog_OnGui(
			MasterStatusChangedEventArgs lastMasterStatusChangedEventArgs,
			bool formShownDueToUserRequest,
			IPaneContentManager paneContentManager)
		{
			IDialogManager dialogManager = paneContentManager.GetDialogManager();

			NavDialog topNavDialog = dialogManager.TopDialog;
			// Only the top dialog is checked, so a MasterStatusDialog lower in the stack does not
			// block creation of another one.
			if (topNavDialog as MasterStatusDialog == null)
			{
				// Ensure any changes to the master status since
				// construction of the lastMasterStatusChangedEventArgs
				// object are applied to the nodeStatusTable object.
				NodeStatusRegister nsr = NodeStatusRegister.Instance;

				MasterStatusFlags masterStatusFlags = lastMasterStatusChangedEventArgs.MasterStatusFlags;
				MasterStatusFlags previousMasterStatusFlags = lastMasterStatusChangedEventArgs.PreviousMasterStatusFlags;
				IDictionary nodeStatusTable = lastMasterStatusChangedEventArgs.NodeStatusTable;

				MasterStatusDialog dlg =
					new MasterStatusDialog(
					paneContentManager,
					masterStatusFlags,
					previousMasterStatusFlags,
					nodeStatusTable,
					formShownDueToUserRequest);

				// Registration happens even when _InhibitMasterStatusDialog is set, and the
				// constructor has already subscribed and started the refresh timer; the flag gates
				// only the opening.
				dialogManager.RegisterDialog(dlg);

				if (!_InhibitMasterStatusDialog)
				{
					dialogManager.OpenDialog(dlg.Key);
				}
			}
		}

		/// <summary>
		/// Shared exit used by master selection, the continue button and the close timer. It acts
		/// only when the top dialog is a MasterStatusDialog; if a message box is on top, nothing
		/// closes, the timers keep running and no event is raised.
		/// </summary>
		private void CloseMasterSelectionForm()
		{   
			IDialogManager dialogManager = _paneContentManager.GetDialogManager();
			if (dialogManager != null && dialogManager.TopDialog as MasterStatusDialog != null)
			{
				dialogManager.CloseDialog();

				// Both timers are stopped so that no later tick refreshes the grid of a closed
				// dialog or tries to close it again.
				_RefreshTimer.Stop();
				_CloseTimer.Stop();

				// Unsubscribing keeps mediator handlers from repopulating this instance after it
				// has left the screen.
				EventMediator.EventMediatorFacade.Unsubscribe(this);

				// only raise the event if we are really closing
				if (MasterStatusDialogClosed != null)
				{
					MasterStatusDialogClosed(this, EventArgs.Empty);
				}
			}
		}
		#endregion

		#region UI Controls
		/// <summary>
		/// _grid holds one row per node, with the machine name as the row code; _gridDetails holds
		/// property/value rows for the selected node and appears only in the advanced view.
		/// </summary>
		private NavGrid _grid = new NavGrid();
		private NavGrid _gridDetails = new NavGrid();
		private NavLabel _labelTitle = new NavLabel();
		private NavLabel _labelGridTitle = new NavLabel();
		private NavLabel _labelInfo = new NavLabel();
		private NavLabel _labelSoftwareIncompatibility = new NavLabel();
		
		private NavScrollButtons _gridScrollButtons = new NavScrollButtons();
		#endregion

		#region UI Buttons
		private MultiButton _btnSelectAsMaster;
		private MultiButton _btnContinue;
		private MultiButton _btnShowOffLine;
		private MultiButton _btnAdvanced;
		private MultiButton _btnUpgradeSoftware;
		#endregion

		/// <summary>
		/// Latest register entry per machine name, written by SetupNodeList for every entry,
		/// whether or not it is shown; entries are overwritten but never removed. Selection
		/// handlers read it to check IsValid, and UpdateDetails reads it for the details rows.
		/// </summary>
		private Dictionary<string, NodeStatusRegisterEntry> _Nodes =
			new Dictionary<string, NodeStatusRegisterEntry>();

		/// <summary>
		/// _showOffLine follows the show-offline toggle; SetupNodeList reads the button's
		/// AdditionalButtonText instead of this field.
		/// </summary>
		private bool _showOffLine;
		/// <summary>
		/// Derived in PopulateDialog from whether the label text is non-empty; OnResize and
		/// DoReturnFromAdvanced use these to decide label visibility and layout.
		/// </summary>
		private bool _showInfoLabel;
		private bool _showSoftwareIncompatibilityLabel;

		// Indicates if the user asked for this form to be shown, to set
		//  a master or cancel without changing anything.
		private bool _FormShownDueToUserRequest;

		/// <summary>
		/// Snapshot from the last PopulateDialog; DoReturnFromMasterStatus checks
		/// _MasterStatusFlags, while the button-state methods read the live register flags.
		/// </summary>
		private MasterStatusFlags _MasterStatusFlags;
		private MasterStatusFlags _PreviousMasterStatusFlags;

		/// <summary>
		/// One-shot timer that closes the dialog after a resolved status; its Enabled state is
		/// changed under a lock on the timer itself.
		/// </summary>
		private Timer _CloseTimer = new Timer();
		/// <summary>
		/// Polls the node register so that rows change even when no mediator event arrives.
		/// </summary>
		private Timer _RefreshTimer = new Timer();

		private IPaneContentManager _paneContentManager;
		
		/// <summary>
		/// Set by DoUpgradeSoftware to the package the user is asked about, then read by
		/// DoPatchOkCancel after confirmation.
		/// </summary>
		private string _MsiPath;

		/// <summary>
		/// The order matters: InitializeComponent adds the header rows before any data rows;
		/// SetupSoftKeyMenu must come before PopulateDialog, which sets _btnContinue.Text and leads
		/// to SetupNodeList reading _btnShowOffLine; the close interval is set before
		/// PopulateDialog may enable the timer; subscribing comes last, so events reach a dialog
		/// that is already filled.
		/// </summary>
		private MasterStatusDialog(IPaneContentManager paneContentManager,
			MasterStatusFlags masterStatusFlags,
			MasterStatusFlags previousMasterStatusFlags,
			IDictionary nodeStatusRegister,
			bool formShownDueToUserRequest)
			: base("MasterStatusDialog")
		{
			_paneContentManager = paneContentManager;

			InitializeComponent();

			_FormShownDueToUserRequest = formShownDueToUserRequest;

			// The children live on the base class's _backPanel; their real positions and sizes are
			// set in OnResize.
			_backPanel.Controls.Add(_grid);
			_backPanel.Controls.Add(_gridDetails);
			_backPanel.Controls.Add(_gridScrollButtons);
			_backPanel.Controls.Add(_labelGridTitle);
			_backPanel.Controls.Add(_labelInfo);
			_backPanel.Controls.Add(_labelSoftwareIncompatibility);

			_grid.Visible = true;
			_gridDetails.Visible = false;

			// set up the time for the close timer
			_CloseTimer.Interval = AppSettingsHelper.MillisecondsToKeepMasterStatusDialogOpenAfterConflictResolution;
			_CloseTimer.Tick += new EventHandler(_CloseTimer_Tick);

			SetupSoftKeyMenu();

			PopulateDialog(masterStatusFlags, previousMasterStatusFlags, nodeStatusRegister);

			// Started only after the first populate, so each tick updates a grid that already
			// exists.
			_RefreshTimer.Interval = 500;
			_RefreshTimer.Tick += new EventHandler(this._RefreshTimer_Tick);
			_RefreshTimer.Start();

			EventMediatorFacade.Subscribe( this );
		}

		/// <summary>
		/// Stacks the info label, the optional incompatibility label, the grid title and then the
		/// grid, with the scroll buttons to the right of the title and grid; the details grid
		/// covers the grid's area. It returns early until a theme exists, because the scrollbar
		/// width comes from the theme.
		/// </summary>
		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);

			if (_currentTheme == null)
			{
				return;
			}

			SuspendLayout();

			// Each label gets the height DialogContentsTop minus the region top. Example: a region
			// top of 40 and a contents top of 90 give labels 50 px tall.
			Size preferredSize = new Size(
				_availableRegion.Width,
				DialogContentsTop - _availableRegion.Top);

			_labelInfo.Location = new Point(_availableRegion.Left, DialogContentsTop);
			if (_showInfoLabel)
			{
				_labelInfo.Visible = true;
				_labelInfo.Size = preferredSize;
			}
			else
			{
				_labelInfo.Visible = false;
				// A zero size makes _labelInfo.Bottom equal DialogContentsTop, so the next control
				// moves up into the empty space.
				_labelInfo.Size = Size.Empty;
			}

			Point grid_title_pos = new Point(_labelInfo.Left, _labelInfo.Bottom);

			if (_showSoftwareIncompatibilityLabel)
			{
				_labelSoftwareIncompatibility.Visible = true;
				_labelSoftwareIncompatibility.Location = grid_title_pos;
				_labelSoftwareIncompatibility.Size = preferredSize;
				grid_title_pos = new Point(
					_labelSoftwareIncompatibility.Left, _labelSoftwareIncompatibility.Bottom);
			}
			else
			{
				_labelSoftwareIncompatibility.Visible = false;
			}

			// Grid title width leaves room for the scroll column and its height is 10% of the
			// region. Example: a width of 600, a scrollbar width of 50 and a height of 400 give a
			// 550×40 title.
			_labelGridTitle.Location = grid_title_pos;

			// We assume that grid title is the width of the grid and the scroll buttons
			//  Adjust this as necessary after all the various controls and divided up

			_labelGridTitle.Size = new Size(
				_availableRegion.Width - _currentTheme.GetDimension( ThemeDimension.ScrollbarWidth ),
				(int)(_availableRegion.Height * 0.1f));

			// The grid sits under the title, at the same width, and its height is the region
			// height minus the title's bottom coordinate.
			_grid.Location = new Point(_labelGridTitle.Left, _labelGridTitle.Bottom);
			_grid.Size = new Size(
				_labelGridTitle.Width,
				_availableRegion.Height - _labelGridTitle.Bottom);
			_gridScrollButtons.Location = new Point(_labelGridTitle.Right, _labelGridTitle.Top);
			// The scroll buttons fill the scrollbar-width column from the title's top down to the
			// region height.
			_gridScrollButtons.Size = new Size(_currentTheme.GetDimension( ThemeDimension.ScrollbarWidth ), _availableRegion.Height - _labelGridTitle.Top);

			_gridDetails.Location = _grid.Location;
			// The details grid has no scroll column, so it takes the full width and 90% of the
			// height, starting at the grid's top-left corner.
			_gridDetails.Size = new Size(
				_availableRegion.Width,
				(int)(_availableRegion.Height * 0.9f));

			ResumeLayout();
		}

		/// <summary>
		/// Passes the current theme to the menu, both grids and the scroll buttons. The info and
		/// incompatibility labels use the dialog title colours; the grid title uses its own
		/// colours; all three use the dialog title font.
		/// </summary>
		protected override void RefreshTheme()
		{
			base.RefreshTheme();

			if (_currentTheme != null &&
				_grid != null)
			{
				DialogMenu.CurrentTheme = _currentTheme;
				_grid.CurrentTheme = _currentTheme;
				_gridDetails.CurrentTheme = _currentTheme;
				_gridScrollButtons.CurrentTheme = _currentTheme;

				Font titleFont = _currentTheme.GetFont( "DialogTitleFont" );

				_labelGridTitle.BackColor = _currentTheme.GetColor( "GridTitleBackColor" );
				_labelGridTitle.ForeColor = _currentTheme.GetColor( "GridTitleForeColor" );
				_labelGridTitle.Font = titleFont;

				Color cTitleText = _currentTheme.GetColor( "DialogTitleForeColor" );
				Color cTitleBackground = _currentTheme.GetColor( "DialogTitleBackColor" );

				_labelInfo.BackColor = cTitleBackground;
				_labelInfo.ForeColor = cTitleText;
				_labelInfo.Font = titleFont;

				_labelSoftwareIncompatibility.BackColor = cTitleBackground;
				_labelSoftwareIncompatibility.ForeColor = cTitleText;
				_labelSoftwareIncompatibility.Font = titleFont;
			}
		}

		/// <summary>
		/// Reads the live register flags, not this dialog's snapshot. Continue is
		/// UnavailableEnabled while selection is required or requested, or while the software is
		/// too old or too new; otherwise it is Normal.
		/// </summary>
		private void SetContinueButtonAvailability()
		{
			MasterStatusFlags csf =
				NodeStatusRegister.Instance.MasterStatusFlags;

			if ( MasterStatusHelper.IsSoftwareTooNew(csf)
				|| MasterStatusHelper.IsSoftwareTooOld(csf)
				|| MasterStatusHelper.IsMasterSelectionRequired(csf)
				|| MasterStatusHelper.IsMasterSelectionRequestedByAnyNode(csf)
			   )
			{
				_btnContinue.State = ButtonState.UnavailableEnabled;
			}
			else
			{
				_btnContinue.State = ButtonState.Normal;
			}
		}

		/// <summary>
		/// The upgrade button is Normal only when the live flags say this node's software is too
		/// old.
		/// </summary>
		private void SetUpgradeSoftwareAvailability()
		{
			MasterStatusFlags csf = NodeStatusRegister.Instance.MasterStatusFlags;

			// Can upgrade only if this node software is too old
			if (MasterStatusHelper.IsSoftwareTooOld(csf))
			{
				_btnUpgradeSoftware.State = ButtonState.Normal;
			}
			else
			{
				_btnUpgradeSoftware.State = ButtonState.UnavailableEnabled;
			}
		}

		/// <summary>
		/// GetMenu receives the six handlers and this dialog's Key for the master status menu, and
		/// buttons are looked up by panel and name. Select-as-master and Advanced start unavailable
		/// until SetGridRowEnabled sees a selected row; show-offline starts at "No", which
		/// SetupNodeList compares against.
		/// </summary>
		private void SetupSoftKeyMenu()
		{
			Delegate[] delegates = new Delegate[] 
			{
				new MultiChangedEventHandler(DoSelectAsMaster),
				new MultiChangedEventHandler(DoShowOffline),
				new MultiChangedEventHandler(DoAdvanced),
				new MultiChangedEventHandler(DoUpgradeSoftware),
				new MultiChangedEventHandler(DoReturnFromMasterStatus),
				new MultiChangedEventHandler(DoReturnFromAdvanced)
			};

			ArrayList initialEventHandlers = new ArrayList( delegates );
			
			MenuController menuController = _paneContentManager.GetMenuController();
			
			DialogMenu = menuController.GetMenu( ApplicationDialogMenu.MasterStatusMenu, initialEventHandlers, Key );

			_btnSelectAsMaster = DialogMenu.GetButton( "MainPanel", "btnSelectAsMaster" );
			_btnSelectAsMaster.State = ButtonState.UnavailableEnabled;

			_btnShowOffLine = DialogMenu.GetButton( "MainPanel", "btnShowOffLine" );
			_btnShowOffLine.SetValue("No");

			_btnAdvanced = DialogMenu.GetButton( "MainPanel", "btnAdvanced" );
			_btnAdvanced.State = ButtonState.UnavailableEnabled;

			_btnUpgradeSoftware = DialogMenu.GetButton( "MainPanel", "btnUpgradeSoftware" );
			_btnContinue = DialogMenu.GetButton( "MainPanel", "btnReturn" );

			SetContinueButtonAvailability();
			SetUpgradeSoftwareAvailability();
		}

		/// <summary>
		/// Uses the first selected row's code as the machine name. It returns without a message
		/// when nothing is selected or the node is not valid; otherwise it shows a confirmation,
		/// and HandleMasterSelection acts on the answer.
		/// </summary>
		private void DoSelectAsMaster(object sender, MultiChangedEventArgs e)
		{
			string[] gridRowCodes = _grid.SelectedRowCodes();
			if ( gridRowCodes.Length == 0 )
			{
				return;
			}
			string nodeMachineName = gridRowCodes[0];

			// Rows are added only in SetupNodeList, after _Nodes has been written, so a selected
			// row code has an entry here.
			if (!_Nodes[nodeMachineName].IsValid)
			{
				return;
			}

			// Extra space has been added after change master as it is not possible to add a linefeed
			// to the string IDs at this time.
			string question = LT.Get("_ChangeMasterMsg").Replace("|", "\r\n\r\n");
			
			// Ask the user if they really want to change the master
			_paneContentManager.GetDialogManager().ShowMessageOkCancel( question, string.Empty, new NavMessageResponseDelegate(HandleMasterSelection) );
			
		}

		/// <summary>
		/// Reads the selection and validity again because the refresh timer may have changed the
		/// rows or the node's state while the question was open. On OK it publishes
		/// PrepareToSetMasterEventArgs for the machine and closes; on cancel the dialog stays open.
		/// </summary>
		private void HandleMasterSelection(object sender, NavMessageResponseEventArgs e)
		{
			if (e.Confirmed == true)
			{
				string[] gridRowCodes = _grid.SelectedRowCodes();
				if ( gridRowCodes.Length > 0 )
				{
					string nodeMachineName = gridRowCodes[0];

					// Check that the selected node is valid
					if ( _Nodes[nodeMachineName].IsValid )
					{
						PrepareToSetMasterEventArgs ptsmeArgs =
							new PrepareToSetMasterEventArgs( nodeMachineName );
						EventMediatorFacade.Publish( ptsmeArgs );
						CloseMasterSelectionForm();
					}
				}
			}
		}

		/// <summary>
		/// The menu template's DomainData is the new toggle value; it is shown as the button's
		/// extra text, which SetupNodeList compares with "Yes". Clearing every row removes the
		/// selection, so the row buttons are disabled before the rows are rebuilt.
		/// </summary>
		private void DoShowOffline(object sender, MultiChangedEventArgs e)
		{
			_btnShowOffLine.AdditionalButtonText = e.EventTemplate.DomainData;
			_showOffLine = (e.EventTemplate.DomainData == "Yes");

			SetGridRowEnabled( false );
			_grid.DeleteAllRows();
			RefreshListBox();
			_grid.ScrollToTop();
		}

		/// <summary>
		/// Switches to the advanced view: fills the details for the current selection, hides the
		/// main-view controls and changes the menu panel. With no selection, UpdateDetails returns
		/// and the details grid keeps whatever it held before.
		/// </summary>
		private void DoAdvanced(object sender, MultiChangedEventArgs e)
		{
			// Toggle the visibility of the advanced view
			UpdateDetails();
			_gridDetails.ScrollToTop();
			_grid.Visible = false;
			_labelGridTitle.Visible = false;
			_labelInfo.Visible = false;
			_labelSoftwareIncompatibility.Visible = false;
			_gridScrollButtons.Visible = false;
			_gridDetails.Visible = true;

			DialogMenu.SetCurrentPanel("AdvancedPanel");
		}

		/// <summary>
		/// Looks on the master candidate's share for an image package and an upgrade package. If
		/// both exist, it uses the upgrade when IsNSUpgradeNewerThanNSImage says so and the image
		/// otherwise; if only one exists, it uses that one. A version refused by the matching
		/// CanInstall helper, or no package at all, ends with a message; otherwise _MsiPath is
		/// stored and the user is asked to confirm.
		/// </summary>
		private void DoUpgradeSoftware(object sender, MultiChangedEventArgs args)
		{
			// Update the screen
			Application.DoEvents();

			// UNC path built from MasterNodeCandidate; a candidate of NODE2 gives
			// \\NODE2\NSImage\NSImage.msi.
			FileInfo imageMsiFi = new FileInfo(
				@"\\" + NodeStatusRegister.Instance.MasterNodeCandidate
				+ @"\NSImage\NSImage.msi");

			FileInfo patchMsiFi = new FileInfo(
				@"\\" + NodeStatusRegister.Instance.MasterNodeCandidate
				+ @"\NSUpgrade\NSUpgrade.msi");

			String question;
			
			// We need to ensure that we get the latest install msi.
			
			if (imageMsiFi.Exists && patchMsiFi.Exists)
			{
				// Pick the latest
				int patchMajor, patchMinor, patchMicro;
				MSIVersionRetriever.GetMsiVersionFromSubjectSummaryInfo(
					patchMsiFi.FullName, out patchMajor, out patchMinor, out patchMicro);

				int imageMajor, imageMinor, imageMicro;
				MSIVersionRetriever.GetMsiVersionFromSubjectSummaryInfo(
					imageMsiFi.FullName, out imageMajor, out imageMinor, out imageMicro);

				// Compares the two versions read from the packages' summary information to pick
				// one package.
				if (InstallHelper.IsNSUpgradeNewerThanNSImage(patchMajor, patchMinor, patchMicro,
					imageMajor, imageMinor, imageMicro))
				{
					// Version text for messages; major 3, minor 1 and micro 7 give "v3.1.7".
					string newVersion = 
						"v"
						+ patchMajor + "."
						+ patchMinor + "."
						+ patchMicro;
					
					if (InstallHelper.CanInstallNSUpgradeMsi(patchMajor, patchMinor, patchMicro))
					{
						_MsiPath = patchMsiFi.FullName;
						question = String.Format(
							LT.Get("Are you sure you want to install {0} {1} on this machine?"),
							LT.Get("8000i Upgrade Installer"),
							newVersion); 
					}
					else
					{
						// Inform the user that the version cannot be installed
						string message = String.Format(
							LT.Get("Can't install 8000i Upgrade Installer {0} over v{1}"),
							newVersion,
							Environment.GetEnvironmentVariable("RUNTIMEOEMREV"));

						_paneContentManager.GetDialogManager().ShowMessageReturn(message, LT.Get("Cannot install older version"));
						return;
					}
				}
				else
				{
					string newVersion = "v" + imageMajor + "." + imageMinor + "." + imageMicro;
					if (InstallHelper.CanInstallNSImageMsi(imageMajor, imageMinor, imageMicro))
					{
						_MsiPath = imageMsiFi.FullName;
						question = String.Format(
							LT.Get("Are you sure you want to install {0} {1} on this machine?"),
							LT.Get("8000i Image Installer"),
							newVersion); 
					}
					else
					{
						// Inform the user that the version cannot be installed
						string message = String.Format(
							LT.Get("Can't install 8000i Image Installer {0} over v{1}"),
							newVersion,
							Environment.GetEnvironmentVariable("RUNTIMEOEMREV"));

						_paneContentManager.GetDialogManager().ShowMessageReturn(message, LT.Get("Cannot install older version"));
						return;
					}
				}
			}
			else if (imageMsiFi.Exists)
			{
				int imageMajor, imageMinor, imageMicro;
				MSIVersionRetriever.GetMsiVersionFromSubjectSummaryInfo(
					imageMsiFi.FullName, out imageMajor, out imageMinor, out imageMicro);

				string newVersion = "v" + imageMajor + "." + imageMinor + "." + imageMicro;

				if (InstallHelper.CanInstallNSImageMsi(imageMajor, imageMinor, imageMicro))
				{
					_MsiPath = imageMsiFi.FullName;
					question = String.Format(
						LT.Get("Are you sure you want to install {0} {1} on this machine?"),
						LT.Get("8000i Image Installer"),
						newVersion); 
				}
				else
				{
					// Inform the user that the version cannot be installed
					string message = String.Format(
						LT.Get("Can't install 8000i Image Installer {0} over v{1}"),
						newVersion,
						Environment.GetEnvironmentVariable("RUNTIMEOEMREV"));

					_paneContentManager.GetDialogManager().ShowMessageReturn(message, LT.Get("Cannot install older version"));
					return;
				}
			}
			else if (patchMsiFi.Exists)
			{
				int patchMajor, patchMinor, patchMicro;
				MSIVersionRetriever.GetMsiVersionFromSubjectSummaryInfo(
					patchMsiFi.FullName, out patchMajor, out patchMinor, out patchMicro);

				string newVersion = 
					"v"
					+ patchMajor + "."
					+ patchMinor + "."
					+ patchMicro;

				if (InstallHelper.CanInstallNSUpgradeMsi(patchMajor, patchMinor, patchMicro))
				{
					_MsiPath = patchMsiFi.FullName;
					question = String.Format(
						LT.Get("Are you sure you want to install {0} {1} on this machine?"),
						LT.Get("8000i Upgrade Installer"),
						newVersion); 
				}
				else
				{
					// Inform the user that the version cannot be installed
					string message = String.Format(
						LT.Get("Can't install 8000i Upgrade Installer {0} over v{1}"),
						newVersion,
						Environment.GetEnvironmentVariable("RUNTIMEOEMREV"));

					_paneContentManager.GetDialogManager().ShowMessageReturn(message, LT.Get("Cannot install older version"));
					return;
				}
			}
			else
			{
				// Inform the user that there is no upgrade.
				string message = String.Format(
					LT.Get("No installer found on the master node ({0})"), NodeConfigHelper.Instance.MasterNode);
				
				_paneContentManager.GetDialogManager().ShowMessageReturn(
					message,
					LT.Get("No upgrade found"));

				return;
			}

			// Ask the user if they want to perform the upgrade
			_paneContentManager.GetDialogManager().ShowMessageOkCancel(
				question,
				LT.Get("Warning"),
				new NavMessageResponseDelegate(DoPatchOkCancel) );
		}

		/// <summary>
		/// Closes only when the snapshot flags say online or offline; in any other state, pressing
		/// the button leaves the dialog open.
		/// </summary>
		private void DoReturnFromMasterStatus(object sender, MultiChangedEventArgs args)
		{
			// Check that the master status has been fixed
			if (MasterStatusHelper.IsOnline(_MasterStatusFlags) ||
				MasterStatusHelper.IsOffline(_MasterStatusFlags))
			{
				CloseMasterSelectionForm();
			}
		}

		/// <summary>
		/// Goes back to the main view; the info and incompatibility labels come back only if
		/// PopulateDialog found text for them.
		/// </summary>
		private void DoReturnFromAdvanced(object sender, MultiChangedEventArgs args)
		{
			DialogMenu.SetCurrentPanel("MainPanel");
			_grid.Visible = true;
			_labelGridTitle.Visible = true;
			if (_showInfoLabel)
			{
				_labelInfo.Visible = true;
			}
			if (_showSoftwareIncompatibilityLabel)
			{
				_labelSoftwareIncompatibility.Visible = true;
			}
			_gridScrollButtons.Visible = true;
			_gridDetails.Visible = false;
		}

		/// <summary>
		/// Each tick merges the current register into the grid through SetupNodeList.
		/// </summary>
		private void _RefreshTimer_Tick(object sender, EventArgs e)
		{
			RefreshListBox();
		}

		/// <summary>
		/// Disabling first makes the timer fire once; the lock is the same one
		/// StartFormCloseTimerIfNecessary takes.
		/// </summary>
		private void _CloseTimer_Tick(object sender, EventArgs e)
		{
			lock (_CloseTimer)
			{
				_CloseTimer.Enabled = false;
				CloseMasterSelectionForm();
			}
		}

		/// <summary>
		/// Stores the flags, recomputes the status strings through MasterStatusStringsHelper's
		/// static properties, and builds a two-line title. It then sets the label texts and
		/// visibility flags, rebuilds the rows, scrolls to the top and arms or disarms the close
		/// timer.
		/// </summary>
		private void PopulateDialog(MasterStatusFlags masterStatusFlags, MasterStatusFlags previousMasterStatusFlags, IDictionary nodeStatusRegister)
		{
			_MasterStatusFlags = masterStatusFlags;
			_PreviousMasterStatusFlags = previousMasterStatusFlags;

			MasterStatusStringsHelper.UpdateStrings(
				masterStatusFlags,
				previousMasterStatusFlags,
				nodeStatusRegister);

			DialogTitle = MasterStatusStringsHelper.MasterStatusText + "\n" + MasterStatusStringsHelper.MasterNodeText;

			SuspendLayout();

			_labelInfo.Text = MasterStatusStringsHelper.ActionText;
			_labelSoftwareIncompatibility.Text = MasterStatusStringsHelper.SoftwareCompatibityStatus;

			// _labelInfo's visibility is applied later in OnResize, while the incompatibility
			// label's visibility is set at once here.
			_showInfoLabel = (_labelInfo.Text.Length != 0);
			_showSoftwareIncompatibilityLabel = (_labelSoftwareIncompatibility.Text.Length > 0);
			_labelSoftwareIncompatibility.Visible = _showSoftwareIncompatibilityLabel;

			_btnContinue.Text = MasterStatusStringsHelper.ContinueButtonText;

			RefreshListBox();
			_grid.ScrollToTop();

			ResumeLayout();

			StartFormCloseTimerIfNecessary(masterStatusFlags);
		}

		/// <summary>
		/// Auto-close applies only to dialogs not opened by the user, and only once the status is
		/// online or offline. Because HandleMasterStatusChanged disables the timer before
		/// PopulateDialog runs, each new resolved status restarts the full countdown.
		/// </summary>
		private void StartFormCloseTimerIfNecessary(MasterStatusFlags masterStatusFlags)
		{
			if (!_FormShownDueToUserRequest &&
				(MasterStatusHelper.IsOnline(masterStatusFlags) ||
				MasterStatusHelper.IsOffline(masterStatusFlags)))
			{
				lock (_CloseTimer)
				{
					_CloseTimer.Enabled = true;
				}
			}
			else
			{
				lock (_CloseTimer)
				{
					_CloseTimer.Enabled = false;
				}
			}
		}

		// This method extracts the machine name as it is possible that 
		// (a) the node status table passed to the dialog may have been more
		// up to date than the one shown in the dialog's grid;
		// (b) the number of nodes may have changed since the dialog was populated;
		// The index in the grid rows may not correspond to the index in
		// the node status table.
		private NavGridRow GetMatchingRow(string machineName)
		{
			// Row zero is the header, so a grid with at most one row has no node rows to match.
			if (_grid.Rows == null || _grid.Rows.Count <= 1)
			{
				return null;
			}

			// Row zero is the header
			for (int index = 1; index < _grid.Rows.Count; index++)
			{
				NavGridRow ngr = (NavGridRow)_grid.Rows[ index ];
				// Match is case-insensitive, so "node1" finds a row coded "NODE1".
				if ( String.Compare( ngr.Code, machineName, true ) == 0 )
				{
					return ngr;
				}
			}
			
			return null;
		}

		/// <summary>
		/// Merges the register into the grid without clearing it: a matching row is updated, or
		/// deleted when it is now hidden, and new visible entries are added. Offline entries are
		/// visible only while the toggle text is "Yes". Rows for machines no longer in the register
		/// stay until DoShowOffline clears the grid.
		/// </summary>
		private void SetupNodeList( IDictionary nodeStatusRegister )
		{
			bool showOffLine = (_btnShowOffLine.AdditionalButtonText == "Yes");

			foreach( NodeStatusRegisterEntry nsre in nodeStatusRegister.Values)
			{
				NavGridRow ngr = GetMatchingRow( nsre.MachineName );
				_Nodes[ nsre.MachineName ] = nsre;

				if ( ngr == null )
				{
					if ( showOffLine || nsre.IsValid )
					{
						// Columns are the display name (with the this-node marker), the uppercased
						// master setting and the translated IsValid text.
						string[] t = new string[] { 
							FormatMachineName(nsre.MachineName), 
							FormatMasterMachineName(nsre.MasterNode), 
							LT.Get( nsre.IsValid.ToString() ) 
						};
						_grid.AddRow( nsre.MachineName, t );
					}
				}
				else
				{
					if ( showOffLine || nsre.IsValid )
					{
						string[] t = new string[] { 
							FormatMachineName(nsre.MachineName), 
							FormatMasterMachineName(nsre.MasterNode), 
							LT.Get( nsre.IsValid.ToString() ) 
						};
						_grid.UpdateRow( nsre.MachineName, t );
					}
					else
					{
						// Need to remove the row
						_grid.DeleteRow( nsre.MachineName );
					}
				}

			}

			// The details grid is refreshed for the selected row on every merge, so the advanced
			// view stays current.
			UpdateDetails();
		}

		/// <summary>
		/// First closes the dialog manager's top dialog. On OK, if the chosen package still exists,
		/// it opens a busy dialog keyed "Busy" and installs; InstallMsiFromMaster closes that
		/// dialog in its finally block.
		/// </summary>
		private void DoPatchOkCancel(object sender, NavMessageResponseEventArgs e)
		{
			_paneContentManager.GetDialogManager().CloseDialog();

			// Check that they pressed the OK button
			if ( e.Confirmed == true )
			{
				// Update the screen
				Application.DoEvents();

				if (File.Exists(_MsiPath))
				{
					NavBusyDialog nbd = new NavBusyDialog("Busy");
					nbd.DialogTitle = LT.Get( "Copying installer..." );
					nbd.CurrentTheme = _currentTheme;
					nbd.Location = _currentTheme.GetLocation( ThemeLocation.TitlePanelAvailableRegion );
					nbd.Size = this.Size;
					_paneContentManager.GetDialogManager().RegisterDialog( nbd );
					_paneContentManager.GetDialogManager().OpenDialog( nbd.Key );
					Application.DoEvents();
					InstallMsiFromMaster( _MsiPath );
				}
			}
		}

		/// <summary>
		/// Copies the package and a cab file with the same base name into D:\&lt;base&gt;, then
		/// runs msiexec. Example: \\NODE2\NSUpgrade\NSUpgrade.msi is copied to
		/// D:\NSUpgrade\NSUpgrade.msi and D:\NSUpgrade\NSUpgrade.cab, with the log at
		/// D:\NSUpgrade.msi.log.
		/// </summary>
		private void InstallMsiFromMaster(string msiPath)
		{
			try
			{
				// Copy the master executable into this client.
				string outermsiName = Path.GetFileName(msiPath);
				string basemsiName = Path.GetFileNameWithoutExtension(msiPath);

				string cabName = basemsiName + ".cab";

				string masterMsiDirPath = Path.GetDirectoryName(msiPath);

				DirectoryInfo devMasterDirectoryInfo = new DirectoryInfo(masterMsiDirPath);

				// The cab's source path is the package path with its file name swapped for base
				// name plus ".cab".
				string inputMsiCabName = msiPath.Replace(outermsiName,cabName);

				FileInfo innerMsiSourceFile = new FileInfo(msiPath);
				FileInfo CabSourceFile = new FileInfo(inputMsiCabName);

				if (devMasterDirectoryInfo.Exists)
				{
					// Copy the file to the target machine.
					string outLocation = @"D:\" + basemsiName;

					if (innerMsiSourceFile.Exists)
					{
						FileInfo innerMsiTargetFile = new FileInfo(Path.Combine(outLocation, outermsiName ));
						FileInfo cabTargetFile = new FileInfo(Path.Combine(outLocation, cabName));
						// Creates D:\<base> if it does not exist yet.
						innerMsiTargetFile.Directory.Create();

						if (innerMsiTargetFile.Exists)
						{
							// Setting the attributes to Normal clears read-only, so CopyTo with
							// overwrite true can replace an earlier copy.
							innerMsiTargetFile.Attributes = FileAttributes.Normal;
						}
                        
						innerMsiSourceFile.CopyTo(innerMsiTargetFile.FullName, true);

						if (CabSourceFile.Exists)
						{			
							if (cabTargetFile.Exists)
							{
								cabTargetFile.Attributes = FileAttributes.Normal;
							}
							CabSourceFile.CopyTo(cabTargetFile.FullName, true);
						}

						string installLog = Path.Combine(@"D:\", outermsiName + ".log");

						ProcessStartInfo psi = new ProcessStartInfo();
						psi.WorkingDirectory = outLocation;
						psi.FileName = Path.Combine(Environment.SystemDirectory, "msiexec.exe");

						// /i installs the copied package, /l with its option letters writes a log
						// to installLog, /passive shows only progress, and /forcerestart restarts
						// the machine after installation.
						psi.Arguments = String.Format("/i \"{0}\" /lvoicewarmup! \"{1}\" /passive /forcerestart", innerMsiTargetFile.FullName, installLog);


                        string startMessage = string.Format( "Executing {0} {1}", psi.FileName, psi.Arguments );
                        TraceLogFilter.Default.WriteLine( TraceLevel.Info, startMessage );
						
						Process installerProcess = Process.Start( psi );
		
						// check that setup has come up to the top.
						installerProcess.WaitForInputIdle();
						IntPtr setupHWND = installerProcess.MainWindowHandle;
						if (setupHWND != IntPtr.Zero)
						{
							WindowOperations.SetWindowPos(
								setupHWND,
								WindowOperations.HWND_TOPMOST,
								0, 0, 0, 0,
								WindowOperations.SWP_NOSIZE | WindowOperations.SWP_NOMOVE);
						}
						// Dispose releases only this process handle; the installer keeps running.
						installerProcess.Dispose();
					}
				}
			}
			finally
			{
				// Closes the busy dialog even when a copy or the process start throws; the
				// exception still propagates. If the directory or package is missing, the busy
				// dialog simply closes with nothing installed.
				if (_paneContentManager.GetDialogManager().TopDialog.Key == "Busy")
				{
					_paneContentManager.GetDialogManager().CloseDialog();
				}
			}
		}

		/// <summary>
		/// Uppercases the name and adds the translated "(This Node)" marker when it matches
		/// Environment.MachineName, ignoring case; "node1" on NODE1 gives "NODE1 (This Node)".
		/// </summary>
		private string FormatMachineName( string machineName )
		{
			string targetMachineName = machineName.ToUpper();
			if ( String.Compare( targetMachineName, Environment.MachineName, true ) == 0 )
			{
				targetMachineName = targetMachineName 
					+ ' '
					+ LT.Get("(This Node)");
			}
			return targetMachineName;
		}

		private string FormatMasterMachineName( string masterMachineName )
		{
			return masterMachineName.ToUpper();
		}

		/// <summary>
		/// Fills the details grid for the first selected node. With only the header present (Count
		/// &lt; 2), the first call adds eleven rows coded "0" to "10"; later calls update those
		/// same codes with the current entry.
		/// </summary>
		private void UpdateDetails()
		{
			string[] gridRowCodes = _grid.SelectedRowCodes();
			if ( gridRowCodes.Length == 0 )
			{
				return;
			}
			string nodeMachineName = gridRowCodes[0];

			NodeStatusRegisterEntry nsre = _Nodes[ nodeMachineName ];
			string[] t = new string[2];
			if ( _gridDetails.Rows.Count < 2 )
			{
				t[0] = LT.Get("Machine Name");
				t[1] = FormatMachineName( nsre.MachineName );
				_gridDetails.AddRow( "0", t, false );

				t[0] = LT.Get("Master Node Setting");
				t[1] = FormatMasterMachineName( nsre.MasterNode );
				_gridDetails.AddRow( "1", t, false );

				t[0] = LT.Get("Online");
				t[1] = LT.Get(nsre.IsValid.ToString());
				_gridDetails.AddRow( "2", t, false );

				t[0] = LT.Get("Master Status Flags");
				t[1] = nsre.MasterStatusFlags.ToString();
				_gridDetails.AddRow( "3", t, false );
			
				t[0] = LT.Get("Entry Creation Time");
				t[1] = FormatDateTime(nsre.NodeStatusRegisterEntryCreationTime);
				_gridDetails.AddRow( "4", t, false );
				
				t[0] = LT.Get("Event Creation Time");
				t[1] = FormatDateTime(nsre.EventCreationTime);
				_gridDetails.AddRow( "5", t, false );

				t[0] = LT.Get("Ready To Act As Master");
				t[1] = LT.Get(nsre.ReadyToActAsMaster.ToString());
				_gridDetails.AddRow( "6", t, false );

				t[0] = LT.Get("Time Last Call To Master Failed");
				t[1] = FormatDateTime(nsre.TimeLastCallToMasterFailed);
				_gridDetails.AddRow( "7", t, false );

				t[0] = LT.Get("Software Version");
				t[1] = nsre.SoftwareVersion;
				_gridDetails.AddRow( "8", t, false );

				t[0] = LT.Get("Last Global Data Update");
				t[1] = FormatDateTime(nsre.LastGlobalDataUpdate);
				_gridDetails.AddRow( "9", t, false );

				t[0] = LT.Get("Database Version");
				t[1] = nsre.DatabaseVersion.ToString();
				_gridDetails.AddRow( "10", t, false );
			}
			else
			{
				t[0] = LT.Get("Machine Name");
				t[1] = FormatMachineName( nsre.MachineName );
				_gridDetails.UpdateRow( "0", t );

				t[0] = LT.Get("Master Node Setting");
				t[1] = FormatMasterMachineName( nsre.MasterNode );
				_gridDetails.UpdateRow( "1", t );

				t[0] = LT.Get("Online");
				t[1] = LT.Get(nsre.IsValid.ToString());
				_gridDetails.UpdateRow( "2", t );

				t[0] = LT.Get("Master Status Flags");
				t[1] = nsre.MasterStatusFlags.ToString();
				_gridDetails.UpdateRow( "3", t );
			
				t[0] = LT.Get("Node Status Registry Entry Creation Time");
				t[1] = FormatDateTime(nsre.NodeStatusRegisterEntryCreationTime);
				_gridDetails.UpdateRow( "4", t );
				
				t[0] = LT.Get("Event Creation Time");
				t[1] = FormatDateTime(nsre.EventCreationTime);
				_gridDetails.UpdateRow( "5", t );

				t[0] = LT.Get("Ready To Act As Master");
				t[1] = LT.Get(nsre.ReadyToActAsMaster.ToString());
				_gridDetails.UpdateRow( "6", t );

				t[0] = LT.Get("Time Last Call To Master Failed");
				t[1] = FormatDateTime(nsre.TimeLastCallToMasterFailed);
				_gridDetails.UpdateRow( "7", t );

				t[0] = LT.Get("Software Version");
				t[1] = nsre.SoftwareVersion;
				_gridDetails.UpdateRow( "8", t );

				t[0] = LT.Get("Last Global Data Update");
				t[1] = FormatDateTime(nsre.LastGlobalDataUpdate);
				_gridDetails.UpdateRow( "9", t );

				t[0] = LT.Get("Database Version");
				t[1] = nsre.DatabaseVersion.ToString();
				_gridDetails.UpdateRow( "10", t );
			}
		}

		/// <summary>
		/// Enables Advanced and Select-as-master whenever at least one row is selected, and
		/// disables them otherwise.
		/// </summary>
		private void GridRowSelected(object sender, GridRowSelectedEventArgs e)
		{
			SetGridRowEnabled( (e.NumRowsSelected > 0) );
		}

		private void SetGridRowEnabled(bool enabled)
		{
			if (enabled)
			{
				_btnAdvanced.State = ButtonState.Normal;
				_btnSelectAsMaster.State = ButtonState.Normal;
			}
			else
			{
				_btnAdvanced.State = ButtonState.UnavailableEnabled;
				_btnSelectAsMaster.State = ButtonState.UnavailableEnabled;
			}
		}

		/// <summary>
		/// Maps each scroll button to the matching grid call, moving by one item, by one page, or
		/// to either end.
		/// </summary>
		private void _gridScrollButtons_ButtonClicked(object sender, NavScrollButtonClickedEventArgs e)
		{
			switch (e.Button)
			{
				case NavScrollButton.BottomOfList:
					_grid.ScrollToBottom();
					break;

				case NavScrollButton.DownOneItem:
					_grid.Scroll( ScrollDirection.Down, 1 );
					break;

				case NavScrollButton.DownOnePage:
					_grid.ScrollPage( ScrollDirection.Down );
					break;

				case NavScrollButton.TopOfList:
					_grid.ScrollToTop();
					break;

				case NavScrollButton.UpOneItem:
					_grid.Scroll( ScrollDirection.Up, 1 );
					break;

				case NavScrollButton.UpOnePage:
					_grid.ScrollPage( ScrollDirection.Up );
					break;
			}
		}

		#region EventHandlers
		/// <summary>
		/// Called through the event mediator after Subscribe(this) in the constructor. It disables
		/// the close timer, updates the button states from the live flags and repopulates;
		/// PopulateDialog arms the timer again if the status is resolved.
		/// </summary>
		[EventHandler( typeof( MasterStatusChangedEventArgs ), true )]
		private void HandleMasterStatusChanged(
			MasterStatusFlags masterStatusFlags,
			MasterStatusFlags previousMasterStatusFlags,
			IDictionary nodeStatusRegister)
		{
			_CloseTimer.Enabled = false;
			SetContinueButtonAvailability();
			SetUpgradeSoftwareAvailability();
			PopulateDialog(masterStatusFlags, previousMasterStatusFlags, nodeStatusRegister);
		}

		/// <summary>
		/// A master node change carries no flags, so it replays the register's last
		/// MasterStatusChangedEventArgs through the same path.
		/// </summary>
		[EventHandler( typeof( MasterNodeChangedEventArgs ), true )]
		private void HandleMasterNodeChanged(
			string masterNodeName,
			string previousMasterNodeName)
		{
			MasterStatusChangedEventArgs mscea =
				NodeStatusRegister.Instance.LastMasterStatusChangedEventArgs;
			HandleMasterStatusChanged(
				mscea.MasterStatusFlags,
				mscea.PreviousMasterStatusFlags,
				mscea.NodeStatusTable);
		}

		/// <summary>
		/// Sentinel values print as "MinValue" or "MaxValue"; any other time is the short date plus
		/// the long time in the current culture.
		/// </summary>
		private string FormatDateTime(DateTime dateToFormat)
		{
			if (dateToFormat == DateTime.MinValue)
			{
				return "MinValue";
			}
			else if (dateToFormat == DateTime.MaxValue)
			{
				return "MaxValue";
			}
			return dateToFormat.ToShortDateString() + " " + dateToFormat.ToLongTimeString();
		}

		/// <summary>
		/// A timed-out entry triggers an immediate merge instead of waiting for the next refresh
		/// tick.
		/// </summary>
		[EventHandler( typeof( NodeStatusRegisterEntryTimedOutEventArgs ), true )]
		private void HandleNodeStatusRegisterEntryTimedOut(NodeStatusRegisterEntry nodeStatusRegisterEntry)
		{
			RefreshListBox();
		}

		/// <summary>
		/// A null table from the register leaves the grid unchanged.
		/// </summary>
		private void RefreshListBox()
		{
			IDictionary nodeStatusTable = NodeStatusRegister.Instance.GetNodeStatusTable();

			if (nodeStatusTable == null)
			{
				return;
			}

			SetupNodeList( nodeStatusTable );
		}
		#endregion

		#region Visual Studio
		/// <summary>
		/// Sets the title and the header rows, two columns for details and three for nodes, and
		/// wires row selection and scroll-button clicks. The sizes and positions set here are only
		/// initial; OnResize replaces them once a theme is set.
		/// </summary>
		private void InitializeComponent()
		{
			this.Name = "MasterStatusDialog";
			DialogTitle = LT.Get( "Master Status Form" );

			_labelTitle.Location = new System.Drawing.Point(0, 0);
			_labelTitle.Size = new System.Drawing.Size(400, 100);

			_labelGridTitle.Text = LT.Get( "Network Nodes" );

			_gridDetails.Initialise(2, 45);
			_gridDetails.AddHeaderRow("", 
				new string[2] 
				{ 
						LT.Get("Property"),
						LT.Get("Value")
				});
			_gridDetails.Visible = false;

			_grid.Initialise(3, 45);
			_grid.AddHeaderRow("", 
				new string[3] 
				{ 
					LT.Get("Machine Name"),
					LT.Get("Master Node Setting"),
					LT.Get("Online")
				});
			_grid.RowSelected += new GridRowClickedEventHandler(GridRowSelected);

			_gridScrollButtons.Size = new Size(50, 400);
			_gridScrollButtons.Location = new Point(400, 100);
			_gridScrollButtons.ButtonClicked +=new NavScrollButtonClickedDelegate(_gridScrollButtons_ButtonClicked);

			BackColor = Color.Gray;
			AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			AutoScaleMode = AutoScaleMode.Font;
			ClientSize = new System.Drawing.Size(86, 329);
		}
		#endregion
	}
}
