/*
 * Keeps one entry per machine name, matched without case. This node's own entry is built from its
 * configuration and the RUNTIMEOEMREV environment variable. A report, a master chosen through
 * PrepareToSetMasterEventArgs, or a timeout found by the one-second thread-pool timer each runs
 * WorkOutMasterStatus. That method recomputes the master candidate and then the flags under the
 * lock, and publishes the resulting events only after releasing it. The candidate must come first,
 * because the flag computation compares versions against the candidate's entry.
 */
using System;
using System.Collections;
using System.Threading;

using Torrimex.Obdatra.Common;
using Torrimex.Obdatra.EventMediator;
using Torrimex.Obdatra.EventMediatorInterface;
using Torrimex.Obdatra.EventMediatorPublishableEvents;

namespace Torrimex.Obdatra.ServerStatusTracking
{
	/// <summary>
	/// The register of every node's last status report, keyed by machine name, and the
	/// master status that this node works out from them.
	/// </summary>
	public class NodeStatusRegister
	{
		private static NodeStatusRegister _instance = new NodeStatusRegister();
		public static NodeStatusRegister Instance
		{
			get { return _instance; }
		}

		private Hashtable _entries = new Hashtable(StringComparer.OrdinalIgnoreCase);
		private NodeStatusRegisterEntry _ownEntry;
		private MasterStatusFlags _masterStatusFlags;
		private string _masterNodeCandidate;
		private MasterStatusChangedEventArgs _lastMasterStatusChangedEventArgs;
		private Timer _timeOutTimer;

		private NodeStatusRegister()
		{
			// The master named in configuration becomes this node's MasterNode. An empty string
			// there means none has been chosen, which sets MasterSelectionRequired.
			_ownEntry = new NodeStatusRegisterEntry(
				Environment.MachineName,
				NodeConfigHelper.Instance.MasterNode,
				Environment.GetEnvironmentVariable("RUNTIMEOEMREV"));
			_entries[_ownEntry.MachineName] = _ownEntry;

			// The candidate comes first because the flags read _masterNodeCandidate. The initial
			// event has equal current and previous flags and is stored, not published.
			_masterNodeCandidate = WorkOutMasterNodeCandidate();
			_masterStatusFlags = WorkOutMasterStatusFlags();
			_ownEntry.MasterStatusFlags = _masterStatusFlags;
			_lastMasterStatusChangedEventArgs =
				new MasterStatusChangedEventArgs(_masterStatusFlags, _masterStatusFlags, GetNodeStatusTable());

			// Subscribing lets HandlePrepareToSetMaster receive its event. The timer first fires
			// after one second and then every second, on a thread-pool thread.
			EventMediatorFacade.Subscribe(this);
			_timeOutTimer = new Timer(new TimerCallback(CheckTimeOuts), null, 1000, 1000);
		}

		public MasterStatusFlags MasterStatusFlags
		{
			get { return _masterStatusFlags; }
		}

		public MasterStatusChangedEventArgs LastMasterStatusChangedEventArgs
		{
			get { return _lastMasterStatusChangedEventArgs; }
		}

		public string MasterNodeCandidate
		{
			get { return _masterNodeCandidate; }
		}

		/// <summary>
		/// Stores a node's status report in place of its last one.
		/// </summary>
		public void ReportNodeStatus(NodeStatusRegisterEntry entry)
		{
			// Replaces by machine name regardless of case, so a report from "node2" replaces one
			// from "NODE2". An entry built by the constructor has IsValid true and a fresh
			// EventCreationTime, which brings a timed-out node back.
			lock (_entries)
			{
				_entries[entry.MachineName] = entry;
			}
			WorkOutMasterStatus();
		}

		public IDictionary GetNodeStatusTable()
		{
			lock (_entries)
			{
				// Returns a copy that callers can enumerate without the lock, but the entries in
				// it are the same objects. WorkOutMasterStatus calls this while already holding
				// the lock, which works because Monitor locks are re-entrant on the same thread.
				return new Hashtable(_entries, StringComparer.OrdinalIgnoreCase);
			}
		}

		/// <summary>
		/// The false argument means this runs on the publisher's thread. It saves the choice to
		/// configuration and to this node's entry and then recomputes. From then on this node's own
		/// master takes precedence over any other node's choice.
		/// </summary>
		[EventHandler(typeof(PrepareToSetMasterEventArgs), false)]
		private void HandlePrepareToSetMaster(string nodeMachineName)
		{
			NodeConfigHelper.Instance.MasterNode = nodeMachineName;
			_ownEntry.MasterNode = nodeMachineName;
			WorkOutMasterStatus();
		}

		private void CheckTimeOuts(object state)
		{
			ArrayList timedOut = new ArrayList();
			lock (_entries)
			{
				foreach (NodeStatusRegisterEntry entry in _entries.Values)
				{
					// This node's own entry never times out, and an entry already invalid is
					// skipped, so each timeout is reported once. Example: with the 5000 ms
					// default, a node that last reported 5.2 s ago is marked invalid.
					if (entry != _ownEntry && entry.IsValid &&
						(DateTime.Now - entry.EventCreationTime).TotalMilliseconds > AppSettingsHelper.MillisecondsBeforeNodeStatusTimesOut)
					{
						entry.IsValid = false;
						timedOut.Add(entry);
					}
				}
			}

			// Events are published after the lock is released, so no subscriber runs while
			// _entries is locked.
			foreach (NodeStatusRegisterEntry entry in timedOut)
			{
				EventMediatorFacade.Publish(new NodeStatusRegisterEntryTimedOutEventArgs(entry));
			}
			if (timedOut.Count > 0)
			{
				WorkOutMasterStatus();
			}
		}

		// Works the flags and the master candidate out again, and publishes what has changed.
		private void WorkOutMasterStatus()
		{
			MasterStatusChangedEventArgs statusChanged = null;
			MasterNodeChangedEventArgs masterChanged = null;
			lock (_entries)
			{
				string candidate = WorkOutMasterNodeCandidate();
				// Compared without case, so a change only in letter case publishes no
				// MasterNodeChangedEventArgs and keeps the old spelling.
				if (String.Compare(candidate, _masterNodeCandidate, true) != 0)
				{
					masterChanged = new MasterNodeChangedEventArgs(candidate, _masterNodeCandidate);
					_masterNodeCandidate = candidate;
				}

				MasterStatusFlags flags = WorkOutMasterStatusFlags();
				// The own entry's flags are updated on every pass, even when nothing is published.
				_ownEntry.MasterStatusFlags = flags;
				if (flags != _masterStatusFlags)
				{
					statusChanged = new MasterStatusChangedEventArgs(flags, _masterStatusFlags, GetNodeStatusTable());
					_masterStatusFlags = flags;
					_lastMasterStatusChangedEventArgs = statusChanged;
				}
			}

			// Status is published before the master change, so a subscriber to both sees the new
			// flags first.
			if (statusChanged != null)
			{
				EventMediatorFacade.Publish(statusChanged);
			}
			if (masterChanged != null)
			{
				EventMediatorFacade.Publish(masterChanged);
			}
		}

		/// <summary>
		/// Any disagreement among the masters named by valid entries, this node's included, sets
		/// MasterSelectionRequired. Example: own entry NODE1, NODE2 names node1, NODE3 names NODE4.
		/// The first two agree when case is ignored, but NODE4 differs, so the bit is set whatever
		/// order the Hashtable gives.
		/// </summary>
		private MasterStatusFlags WorkOutMasterStatusFlags()
		{
			MasterStatusFlags flags = 0;
			string masterNamed = null;
			foreach (NodeStatusRegisterEntry entry in _entries.Values)
			{
				if (!entry.IsValid)
				{
					continue;
				}
				if (entry.MasterNode.Length > 0)
				{
					if (masterNamed != null && String.Compare(masterNamed, entry.MasterNode, true) != 0)
					{
						flags |= MasterStatusFlags.MasterSelectionRequired;
					}
					masterNamed = entry.MasterNode;
				}
				// Another node whose report carries MasterSelectionRequired sets
				// MasterSelectionRequestedByAnyNode here.
				if (entry != _ownEntry && MasterStatusHelper.IsMasterSelectionRequired(entry.MasterStatusFlags))
				{
					flags |= MasterStatusFlags.MasterSelectionRequestedByAnyNode;
				}
			}
			if (_ownEntry.MasterNode.Length == 0)
			{
				flags |= MasterStatusFlags.MasterSelectionRequired;
			}

			NodeStatusRegisterEntry masterEntry = null;
			if (_masterNodeCandidate != null)
			{
				masterEntry = (NodeStatusRegisterEntry)_entries[_masterNodeCandidate];
			}
			// The master counts as online only when its entry exists and has not timed out. When
			// the candidate is this node, it is always online, since the own entry never times
			// out.
			bool masterOnline = masterEntry != null && masterEntry.IsValid;
			if (masterOnline)
			{
				Version ownVersion = InstallHelper.ParseVersion(_ownEntry.SoftwareVersion);
				Version masterVersion = InstallHelper.ParseVersion(masterEntry.SoftwareVersion);
				// Versions are compared only when both parse, so an unset RUNTIMEOEMREV skips the
				// check. Example: own 1.2.3 against the master's 1.10.0 sets SoftwareTooOld,
				// because components compare as numbers.
				if (ownVersion != null && masterVersion != null)
				{
					if (ownVersion < masterVersion)
					{
						flags |= MasterStatusFlags.SoftwareTooOld;
					}
					else if (ownVersion > masterVersion)
					{
						flags |= MasterStatusFlags.SoftwareTooNew;
					}
				}
			}

			// Online or Offline is set only when no conflict bit is set, and then tells whether
			// the master is reachable.
			if (flags == 0)
			{
				flags = masterOnline ? MasterStatusFlags.Online : MasterStatusFlags.Offline;
			}
			return flags;
		}

		// This node's master, else the master that the other nodes name
		private string WorkOutMasterNodeCandidate()
		{
			// This node's own choice comes first. Otherwise the result is the first valid entry
			// that names a master, in Hashtable order, which is unspecified when nodes disagree.
			// The result is null when no entry names one.
			if (_ownEntry.MasterNode.Length > 0)
			{
				return _ownEntry.MasterNode;
			}
			foreach (NodeStatusRegisterEntry entry in _entries.Values)
			{
				if (entry.IsValid && entry.MasterNode.Length > 0)
				{
					return entry.MasterNode;
				}
			}
			return null;
		}
	}
}
