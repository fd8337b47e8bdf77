/*
 * Holds dialog scripts and reads them from a binary stream. Read takes an Int32 script count, then
 * a name and a script for each. A script is a name plus keyed nodes, and each node carries fixed
 * fields, conditions, gotos, options, switch branches and string lists. Every field is read
 * strictly in stream order, so the order here must match whatever wrote the data, and one field
 * out of place shifts every later read.
 */
using System.Collections.Generic;
using System.IO;

namespace Shipwreck.Content
{
	public class ScriptData
	{
		public Dictionary<string, ScriptNode> Nodes = new Dictionary<string, ScriptNode>();
		public string ScriptName;
	}

	public class ScriptDBData
	{
		public Dictionary<string, ScriptData> Scripts = new Dictionary<string, ScriptData>();
	}

	public class ScriptNode
	{
		public string ID = string.Empty;

		public bool Start;

		/// <summary>
		/// Null when the node's presence flag in the stream is false.
		/// </summary>
		public DialogDisplayLocation? Location;
		public bool LogicOnly;
		public int MoneyChange;
		public string Sequence = string.Empty;
		public string Text = string.Empty;
		public List<ScriptNodeCondition> Conditions = new List<ScriptNodeCondition>();
		public List<string> Goto = new List<string>();
		public List<ScriptOption> Options = new List<ScriptOption>();
		public List<ScriptSwitchOption> Switch = new List<ScriptSwitchOption>();
		public List<string> Markers = new List<string>();
		public List<string> ClearMarkers = new List<string>();
		public List<string> AddItems = new List<string>();
		public List<string> RemoveItems = new List<string>();
		public List<string> DestroyObjects = new List<string>();
		public List<string> Triggers = new List<string>();
		public string Map = string.Empty;
		public string MapMarker = string.Empty;
		public string SoundEffect = string.Empty;

		public override string ToString()
		{
			return string.Format("{0} {1} ({2})", ID, Text, Start);
		}
	}

	public class ScriptOption
	{
		public string Goto = string.Empty;
		public string Text = string.Empty;
	}

	public class ScriptNodeCondition
	{
		public string Argument = string.Empty;
		public byte Count;
		public bool Negate;
		public ScriptNodeConditionType Type;

		public override string ToString()
		{
			// With Negate true and Argument "key", this gives "not " followed by the Type name, a
			// space and "key".
			return string.Format("{0}{1} {2}", Negate ? "not " : "", Type, Argument);
		}
	}

	public class ScriptSwitchOption
	{
		public List<ScriptNodeCondition> Conditions = new List<ScriptNodeCondition>();
		public string Target;

		/// <summary>
		/// Creates a new instance of the ScriptSwitchOption class.
		/// </summary>
		public ScriptSwitchOption()
		{
		}

		/// <summary>
		/// Creates a new instance of the ScriptSwitchOption class.
		/// </summary>
		/// <param name="conditions">
		/// The ScriptNodeConditions applied to this option.
		/// </param>
		/// <param name="target">
		/// The target Node ID.
		/// </param>
		public ScriptSwitchOption(List<ScriptNodeCondition> conditions, string target)
		{
			// Keeps the caller's list itself rather than a copy, so later changes to that list
			// show here, and a null argument replaces the default empty list.
			Conditions = conditions;
			Target = target;
		}
	}

	public static class ScriptReader
	{
		/// <summary>
		/// A zero or negative count reads no scripts. A repeated script name overwrites the earlier
		/// entry, so the last one wins.
		/// </summary>
		public static ScriptDBData Read(BinaryReader input)
		{
			var dbData = new ScriptDBData();

			var scriptAmount = input.ReadInt32();
			while (scriptAmount-- > 0)
			{
				var name = input.ReadString();
				var data = ReadScript(input);
				dbData.Scripts[name] = data;
			}

			return dbData;
		}

		private static ScriptNodeCondition ReadCondition(BinaryReader input)
		{
			var condition = new ScriptNodeCondition();

			condition.Type = (ScriptNodeConditionType)input.ReadByte();
			condition.Argument = input.ReadString();
			condition.Count = input.ReadByte();
			condition.Negate = input.ReadBoolean();

			return condition;
		}

		private static ScriptNode ReadNode(BinaryReader input)
		{
			var node = new ScriptNode();
			node.ID = input.ReadString();
			node.Text = input.ReadString();
			node.Start = input.ReadBoolean();
			// A flag precedes the optional location, and the location byte is read only when that
			// flag is true.
			if (input.ReadBoolean())
				node.Location = (DialogDisplayLocation)input.ReadByte();
			node.LogicOnly = input.ReadBoolean();
			node.Sequence = input.ReadString();

			var amount = input.ReadInt32();
			while (amount-- > 0)
			{
				var condition = ReadCondition(input);
				node.Conditions.Add(condition);
			}

			ReadStringList(input, node.Goto);

			amount = input.ReadInt32();
			while (amount-- > 0)
			{
				var option = ReadOption(input);
				node.Options.Add(option);
			}

			amount = input.ReadInt32();
			while (amount-- > 0)
			{
				var sw = ReadSwitch(input);
				node.Switch.Add(sw);
			}

			// Triggers are read before DestroyObjects, the reverse of their declaration order in
			// ScriptNode; only the stream order counts.
			ReadStringList(input, node.Markers);
			ReadStringList(input, node.ClearMarkers);

			ReadStringList(input, node.AddItems);
			ReadStringList(input, node.RemoveItems);

			ReadStringList(input, node.Triggers);
			ReadStringList(input, node.DestroyObjects);

			node.MoneyChange = input.ReadInt32();
			node.Map = input.ReadString();
			node.MapMarker = input.ReadString();
			node.SoundEffect = input.ReadString();

			return node;
		}

		private static ScriptOption ReadOption(BinaryReader input)
		{
			var option = new ScriptOption();

			// Text comes before Goto in the stream, opposite to the field order above.
			option.Text = input.ReadString();
			option.Goto = input.ReadString();

			return option;
		}

		private static ScriptData ReadScript(BinaryReader input)
		{
			var data = new ScriptData();

			data.ScriptName = input.ReadString();

			var amount = input.ReadInt32();
			while (amount-- > 0)
			{
				var key = input.ReadString();
				var node = ReadNode(input);
				// Nodes are keyed by this separate key, which is not checked against node.ID, and
				// a duplicate key keeps the last node.
				data.Nodes[key] = node;
			}

			return data;
		}

		private static void ReadStringList(BinaryReader input, List<string> list)
		{
			// Used for every plain string list. Items are appended, so the list keeps anything
			// already in it.
			var amount = input.ReadInt32();
			while (amount-- > 0)
				list.Add(input.ReadString());
		}

		private static ScriptSwitchOption ReadSwitch(BinaryReader input)
		{
			// A switch branch is its condition list followed by the target node ID.
			var sso = new ScriptSwitchOption();

			var conditionAmount = input.ReadInt32();
			while (conditionAmount-- > 0)
			{
				var condition = ReadCondition(input);
				sso.Conditions.Add(condition);
			}

			sso.Target = input.ReadString();

			return sso;
		}
	}
}
