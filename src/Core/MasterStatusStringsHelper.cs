/*
 * Turns a master status into five display texts, each passed through LT, so a key missing from the
 * string table is shown as written. UpdateStrings must run before the properties are read, and
 * every call overwrites all five. The master node name comes from NodeStatusRegister.Instance,
 * while the node entries are looked up in the table passed in.
 */
using System;
using System.Collections;

using Torrimex.Toolkit.LanguageTranslation;

namespace Torrimex.Obdatra.ServerStatusTracking
{
	/// <summary>
	/// The texts with which the master status dialog tells the master status.
	/// </summary>
	public static class MasterStatusStringsHelper
	{
		public static string MasterStatusText { get; private set; }
		public static string MasterNodeText { get; private set; }
		public static string ActionText { get; private set; }
		public static string SoftwareCompatibityStatus { get; private set; }
		public static string ContinueButtonText { get; private set; }

		public static void UpdateStrings(MasterStatusFlags flags, MasterStatusFlags previousFlags, IDictionary nodeStatusTable)
		{
			string masterNode = NodeStatusRegister.Instance.MasterNodeCandidate;
			NodeStatusRegisterEntry masterEntry = null;
			if (masterNode != null)
			{
				masterEntry = (NodeStatusRegisterEntry)nodeStatusTable[masterNode];
			}
			// Each lookup gives null when the table has no such machine. The table from
			// NodeStatusRegister.GetNodeStatusTable matches machine names without regard to case.
			NodeStatusRegisterEntry ownEntry = (NodeStatusRegisterEntry)nodeStatusTable[Environment.MachineName];

			// Resolved means the flags hold Online or Offline, which the register sets only when
			// no conflict bit is set.
			bool resolved = MasterStatusHelper.IsOnline(flags) || MasterStatusHelper.IsOffline(flags);
			if (MasterStatusHelper.IsOnline(flags))
			{
				MasterStatusText = LT.Get("Master Status: Online");
			}
			else if (MasterStatusHelper.IsOffline(flags))
			{
				MasterStatusText = LT.Get("Master Status: Offline");
			}
			else
			{
				MasterStatusText = LT.Get("Master Status: Action Required");
			}

			// The candidate is upper-cased, so "node1" shows as "Master Node: NODE1". When no
			// candidate is known, the translated "None" is shown instead.
			MasterNodeText = String.Format(LT.Get("Master Node: {0}"),
				masterNode == null ? LT.Get("None") : masterNode.ToUpper());

			ActionText = String.Empty;
			// Only the first matching condition is described, in this order. With both
			// MasterSelectionRequired and SoftwareTooOld set, the text asks only for a master to
			// be selected.
			if (MasterStatusHelper.IsMasterSelectionRequired(flags))
			{
				ActionText = LT.Get("Select the master node for this node.");
			}
			else if (MasterStatusHelper.IsMasterSelectionRequestedByAnyNode(flags))
			{
				ActionText = LT.Get("Another node asks for the master node to be selected.");
			}
			else if (MasterStatusHelper.IsSoftwareTooOld(flags))
			{
				ActionText = LT.Get("Upgrade this node's software from the master node.");
			}
			else if (MasterStatusHelper.IsSoftwareTooNew(flags))
			{
				ActionText = LT.Get("Upgrade the master node's software, or select another master node.");
			}

			SoftwareCompatibityStatus = String.Empty;
			// Set only when the candidate master has an entry and a version conflict is flagged.
			// Example: own version 1.2.0 against the master's 1.3.0 gives "This node's software
			// v1.2.0 is older than the master's v1.3.0".
			if (masterEntry != null &&
				(MasterStatusHelper.IsSoftwareTooOld(flags) || MasterStatusHelper.IsSoftwareTooNew(flags)))
			{
				SoftwareCompatibityStatus = String.Format(
					LT.Get(MasterStatusHelper.IsSoftwareTooOld(flags)
						? "This node's software v{0} is older than the master's v{1}"
						: "This node's software v{0} is newer than the master's v{1}"),
					ownEntry.SoftwareVersion,
					masterEntry.SoftwareVersion);
			}

			// Continue once a conflict that showed the dialog is resolved, else return
			ContinueButtonText = LT.Get(resolved
				&& !MasterStatusHelper.IsOnline(previousFlags) && !MasterStatusHelper.IsOffline(previousFlags)
				? "Continue" : "Return");
		}
	}
}
