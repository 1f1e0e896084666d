/*
 * Defines the bit flags in which a master status is expressed, one test for each flag, and the
 * record that the register keeps for each node's report.
 */
using System;

namespace Torrimex.Obdatra.ServerStatusTracking
{
	/// <summary>
	/// The values are distinct powers of two, so several conditions can be set at once.
	/// NodeStatusRegister sets Online or Offline only when it has set no other bit.
	/// </summary>
	[Flags]
	public enum MasterStatusFlags
	{
		Online = 1,
		Offline = 2,
		MasterSelectionRequired = 4,
		MasterSelectionRequestedByAnyNode = 8,
		SoftwareTooOld = 16,
		SoftwareTooNew = 32
	}

	public static class MasterStatusHelper
	{
		/// <summary>
		/// Each test is true when its bit is set, whatever other bits are set. For example,
		/// MasterSelectionRequired | SoftwareTooOld (4 + 16 = 20) passes both
		/// IsMasterSelectionRequired and IsSoftwareTooOld.
		/// </summary>
		public static bool IsOnline(MasterStatusFlags flags)
		{
			return (flags & MasterStatusFlags.Online) != 0;
		}

		public static bool IsOffline(MasterStatusFlags flags)
		{
			return (flags & MasterStatusFlags.Offline) != 0;
		}

		public static bool IsMasterSelectionRequired(MasterStatusFlags flags)
		{
			return (flags & MasterStatusFlags.MasterSelectionRequired) != 0;
		}

		public static bool IsMasterSelectionRequestedByAnyNode(MasterStatusFlags flags)
		{
			return (flags & MasterStatusFlags.MasterSelectionRequestedByAnyNode) != 0;
		}

		public static bool IsSoftwareTooOld(MasterStatusFlags flags)
		{
			return (flags & MasterStatusFlags.SoftwareTooOld) != 0;
		}

		public static bool IsSoftwareTooNew(MasterStatusFlags flags)
		{
			return (flags & MasterStatusFlags.SoftwareTooNew) != 0;
		}
	}

	/// <summary>
	/// One node's last status report.
	/// </summary>
	public class NodeStatusRegisterEntry
	{
		/// <summary>
		/// Both times are taken at construction, and the register measures its timeout from
		/// EventCreationTime. IsValid stays true until the register times the entry out.
		/// MasterStatusFlags starts at 0, with no bit set.
		/// </summary>
		public NodeStatusRegisterEntry(string machineName, string masterNode, string softwareVersion)
		{
			MachineName = machineName;
			MasterNode = masterNode;
			SoftwareVersion = softwareVersion;
			IsValid = true;
			NodeStatusRegisterEntryCreationTime = DateTime.Now;
			EventCreationTime = DateTime.Now;
		}

		public string MachineName { get; set; }
		public string MasterNode { get; set; }
		public bool IsValid { get; set; }
		public MasterStatusFlags MasterStatusFlags { get; set; }
		public DateTime NodeStatusRegisterEntryCreationTime { get; set; }
		public DateTime EventCreationTime { get; set; }
		public bool ReadyToActAsMaster { get; set; }
		public DateTime TimeLastCallToMasterFailed { get; set; }
		public string SoftwareVersion { get; set; }
		public DateTime LastGlobalDataUpdate { get; set; }
		public int DatabaseVersion { get; set; }
	}
}
