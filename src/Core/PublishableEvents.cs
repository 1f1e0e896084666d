/*
 * Defines the events published through EventMediatorFacade. The mediator matches the first
 * constructor's parameter names to properties without regard to case and passes their values to
 * handlers in constructor order. Every parameter here therefore has a property of the same name,
 * and a value added to an event needs both. Each event's values cannot be changed once it is
 * built.
 */
using System;
using System.Collections;

using Torrimex.Obdatra.ServerStatusTracking;

namespace Torrimex.Obdatra.EventMediatorPublishableEvents
{
	/// <summary>
	/// NodeStatusRegister publishes this when its flags change. The table is a copy taken at that
	/// moment, so later reports do not change which entries it holds, though the entries themselves
	/// are shared.
	/// </summary>
	public class MasterStatusChangedEventArgs : EventArgs
	{
		private MasterStatusFlags _masterStatusFlags;
		private MasterStatusFlags _previousMasterStatusFlags;
		private IDictionary _nodeStatusTable;

		public MasterStatusChangedEventArgs(MasterStatusFlags masterStatusFlags, MasterStatusFlags previousMasterStatusFlags, IDictionary nodeStatusTable)
		{
			_masterStatusFlags = masterStatusFlags;
			_previousMasterStatusFlags = previousMasterStatusFlags;
			_nodeStatusTable = nodeStatusTable;
		}

		public MasterStatusFlags MasterStatusFlags
		{
			get { return _masterStatusFlags; }
		}

		public MasterStatusFlags PreviousMasterStatusFlags
		{
			get { return _previousMasterStatusFlags; }
		}

		public IDictionary NodeStatusTable
		{
			get { return _nodeStatusTable; }
		}
	}

	/// <summary>
	/// Either name is null when no candidate was known.
	/// </summary>
	public class MasterNodeChangedEventArgs : EventArgs
	{
		private string _masterNodeName;
		private string _previousMasterNodeName;

		public MasterNodeChangedEventArgs(string masterNodeName, string previousMasterNodeName)
		{
			_masterNodeName = masterNodeName;
			_previousMasterNodeName = previousMasterNodeName;
		}

		public string MasterNodeName
		{
			get { return _masterNodeName; }
		}

		public string PreviousMasterNodeName
		{
			get { return _previousMasterNodeName; }
		}
	}

	/// <summary>
	/// Carries the entry after the register has marked it invalid.
	/// </summary>
	public class NodeStatusRegisterEntryTimedOutEventArgs : EventArgs
	{
		private NodeStatusRegisterEntry _nodeStatusRegisterEntry;

		public NodeStatusRegisterEntryTimedOutEventArgs(NodeStatusRegisterEntry nodeStatusRegisterEntry)
		{
			_nodeStatusRegisterEntry = nodeStatusRegisterEntry;
		}

		public NodeStatusRegisterEntry NodeStatusRegisterEntry
		{
			get { return _nodeStatusRegisterEntry; }
		}
	}

	/// <summary>
	/// NodeStatusRegister handles this on the publisher's thread and stores the name in
	/// configuration as this node's master.
	/// </summary>
	public class PrepareToSetMasterEventArgs : EventArgs
	{
		private string _nodeMachineName;

		public PrepareToSetMasterEventArgs(string nodeMachineName)
		{
			_nodeMachineName = nodeMachineName;
		}

		public string NodeMachineName
		{
			get { return _nodeMachineName; }
		}
	}
}
