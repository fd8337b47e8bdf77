/*
 * Compiles the script sources in a directory into one binary file. README.txt is skipped, and the
 * scripts are taken in ordinal file-name order. Write drives the work. Parse turns each file into
 * a node list, checking each statement line and then the node graph. WriteNode, WriteConditions
 * and WriteList then serialize every node field by field with BinaryWriter. The field order in
 * these methods is the file layout, so any change here must be matched where the file is read. A
 * parse error aborts the build with a FormatException naming the file and, for statement errors,
 * the line.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Shipwreck.ContentBuilder
{
	/// <summary>
	/// Writes the "scripts" content file from the script sources (content/scripts/NAME.txt, format
	/// in content/scripts/README.txt) in the layout ScriptReader.Read reads.
	/// </summary>
	internal static class ScriptWriter
	{
		/// <summary>
		/// ScriptNodeConditionType values (byte), in declaration order from 0.
		/// </summary>
		private static readonly string[] ConditionTypes =
		{
			"HasItem", "HasItems", "EquippedItem", "CheckMarker", "VisitedNode", "HasMoney", "IsStormy", "HasAllQuestItems"
		};

		/// <summary>
		/// DialogDisplayLocation values (byte): Top 0, Bottom 1.
		/// </summary>
		private static readonly string[] Locations = { "top", "bottom" };

		/// <summary>
		/// One parsed condition; Argument stays empty and Count stays 0 when the source leaves them
		/// out.
		/// </summary>
		private class Condition
		{
			public byte Type;
			public string Argument = "";
			public byte Count;
			public bool Negate;
		}

		/// <summary>
		/// Collects one node's statements. Single-value statements such as text or money keep the
		/// last value given, while list statements such as goto or marker append across repeated
		/// lines.
		/// </summary>
		private class Node
		{
			public string Id;
			public bool Start, LogicOnly;
			public byte? Location;
			public string Text = "", Sequence = "", Map = "", MapMarker = "", SoundEffect = "";
			public int MoneyChange;
			public List<Condition> Conditions = new List<Condition>();
			public List<string> Goto = new List<string>();
			public List<KeyValuePair<string, string>> Options = new List<KeyValuePair<string, string>>();
			public List<KeyValuePair<List<Condition>, string>> Switch = new List<KeyValuePair<List<Condition>, string>>();
			public List<string> Markers = new List<string>(), ClearMarkers = new List<string>();
			public List<string> AddItems = new List<string>(), RemoveItems = new List<string>();
			public List<string> Triggers = new List<string>(), DestroyObjects = new List<string>();
		}

		public static void Write(string scriptsSourceDir, string outputFile)
		{
			// Ordinal ordering fixes the script order in the output whatever order the file system
			// lists the files in.
			var scripts = Directory.GetFiles(scriptsSourceDir, "*.txt")
				.Where(f => !string.Equals(Path.GetFileName(f), "README.txt", StringComparison.OrdinalIgnoreCase))
				.OrderBy(f => f, StringComparer.Ordinal)
				.ToList();

			using (var stream = File.Create(outputFile))
			using (var w = new BinaryWriter(stream))
			{
				// Layout: script count, then for each script its file name written twice, its node
				// count, and each node's id followed by the full node record.
				w.Write(scripts.Count);
				foreach (var file in scripts)
				{
					string name = Path.GetFileNameWithoutExtension(file);
					var nodes = Parse(file);
					w.Write(name);
					w.Write(name);
					w.Write(nodes.Count);
					foreach (var node in nodes)
					{
						w.Write(node.Id);
						WriteNode(w, node);
					}
				}
			}
		}

		private static void WriteNode(BinaryWriter w, Node node)
		{
			// The node record starts with its id again, after the id Write already put in front of
			// it.
			w.Write(node.Id);
			w.Write(node.Text);
			w.Write(node.Start);
			// The location is a one-byte presence flag, followed by the location byte only when it
			// is set.
			w.Write(node.Location.HasValue);
			if (node.Location.HasValue)
				w.Write(node.Location.Value);
			w.Write(node.LogicOnly);
			w.Write(node.Sequence);
			WriteConditions(w, node.Conditions);
			WriteList(w, node.Goto);
			// Options are (text id, target node) pairs; Parse has already required either none or
			// exactly two.
			w.Write(node.Options.Count);
			foreach (var option in node.Options)
			{
				w.Write(option.Key);
				w.Write(option.Value);
			}
			// Each switch entry is its condition list followed by the target node; an
			// unconditional entry writes a condition count of 0.
			w.Write(node.Switch.Count);
			foreach (var sw in node.Switch)
			{
				WriteConditions(w, sw.Key);
				w.Write(sw.Value);
			}
			WriteList(w, node.Markers);
			WriteList(w, node.ClearMarkers);
			WriteList(w, node.AddItems);
			WriteList(w, node.RemoveItems);
			// The reader takes triggers before objects to destroy.
			WriteList(w, node.Triggers);
			WriteList(w, node.DestroyObjects);
			w.Write(node.MoneyChange);
			w.Write(node.Map);
			w.Write(node.MapMarker);
			w.Write(node.SoundEffect);
		}

		private static void WriteConditions(BinaryWriter w, List<Condition> conditions)
		{
			// Every list in the format is a 32-bit count followed by that many items.
			w.Write(conditions.Count);
			foreach (var c in conditions)
			{
				w.Write(c.Type);
				w.Write(c.Argument);
				w.Write(c.Count);
				w.Write(c.Negate);
			}
		}

		private static void WriteList(BinaryWriter w, List<string> list)
		{
			w.Write(list.Count);
			foreach (var s in list)
				w.Write(s);
		}

		private static List<Node> Parse(string file)
		{
			var nodes = new List<Node>();
			Node node = null;
			var lines = File.ReadAllLines(file);
			for (int n = 0; n < lines.Length; n++)
			{
				// n stays the raw index, so reported line numbers also count blank and comment
				// lines.
				string line = lines[n].Trim();
				if (line.Length == 0 || line.StartsWith("#"))
					continue;

				try
				{
					// Null separators split on any whitespace and drop empty entries. A text id
					// must therefore be one word, since Single() throws on zero or several.
					var t = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
					var args = t.Skip(1).ToList();
					if (t[0] == "node")
					{
						// A third word other than start is ignored; a bare "node" throws on t[1]
						// and is reported through the catch below.
						node = new Node { Id = t[1], Start = t.Length > 2 && t[2] == "start" };
						if (nodes.Any(x => x.Id == node.Id))
							throw new FormatException("duplicate node " + node.Id);
						nodes.Add(node);
						continue;
					}
					// Statements before the first node header have no node to attach to.
					if (node == null)
						throw new FormatException("expected 'node ID [start]'");

					switch (t[0])
					{
						case "if": node.Conditions.Add(ParseCondition(args)); break;
						case "text": node.Text = args.Single(); break;
						case "location":
							// Matching is case-insensitive, so "Bottom" gives index 1.
							int location = Array.IndexOf(Locations, args.Single().ToLowerInvariant());
							if (location < 0)
								throw new FormatException("location is top or bottom");
							node.Location = (byte)location;
							break;
						case "logic": node.LogicOnly = true; break;
						case "sequence": node.Sequence = args.Single(); break;
						case "goto": node.Goto.AddRange(args); break;
						case "option":
							if (args.Count != 2)
								throw new FormatException("expected 'option TEXT_ID NODE'");
							node.Options.Add(new KeyValuePair<string, string>(args[0], args[1]));
							break;
						case "switch":
							// switch NODE [if CONDITION [and CONDITION ...]]
							var conditions = new List<Condition>();
							// Example: "switch cave if HasItem torch and not CheckMarker lit"
							// gives conditions [HasItem torch] and [not CheckMarker lit], both
							// targeting cave.
							if (args.Count > 1)
							{
								if (args[1] != "if")
									throw new FormatException("expected 'switch NODE if CONDITION'");
								var current = new List<string>();
								// The appended "and" flushes the last group; "switch X if" alone
								// flushes an empty group and fails with "missing condition type".
								foreach (var word in args.Skip(2).Concat(new[] { "and" }))
								{
									if (word == "and")
									{
										conditions.Add(ParseCondition(current));
										current = new List<string>();
									}
									else
										current.Add(word);
								}
							}
							// Without "if" the entry has an empty condition list.
							node.Switch.Add(new KeyValuePair<List<Condition>, string>(conditions, args[0]));
							break;
						case "marker": node.Markers.AddRange(args); break;
						case "clearmarker": node.ClearMarkers.AddRange(args); break;
						case "additem": node.AddItems.AddRange(args); break;
						case "removeitem": node.RemoveItems.AddRange(args); break;
						case "trigger": node.Triggers.AddRange(args); break;
						case "destroy": node.DestroyObjects.AddRange(args); break;
						// Invariant parsing; a leading minus gives a negative change.
						case "money": node.MoneyChange = int.Parse(args.Single(), CultureInfo.InvariantCulture); break;
						case "map":
							// A map statement with no argument throws here; words after the second
							// are ignored.
							node.Map = args[0];
							node.MapMarker = args.Count > 1 ? args[1] : "";
							break;
						case "sfx": node.SoundEffect = args.Single(); break;
						default: throw new FormatException("unknown statement " + t[0]);
					}
				}
				catch (Exception e)
				{
					// Any exception from a line, including index and Single errors, is rethrown
					// with the file and 1-based line in front of its message.
					throw new FormatException(string.Format("{0}:{1}: {2}", file, n + 1, e.Message), e);
				}
			}

			// Graph checks run after all lines, so a goto may name a node defined further down.
			if (!nodes.Any(x => x.Start))
				throw new FormatException(file + ": no start node");
			foreach (var x in nodes)
			{
				if (x.Options.Count != 0 && x.Options.Count != 2)
					throw new FormatException(file + ": node " + x.Id + " needs exactly two options");
				// Goto, option and switch targets must all be nodes of this same file.
				foreach (var target in x.Goto.Concat(x.Options.Select(o => o.Value)).Concat(x.Switch.Select(s => s.Value)))
				{
					if (!nodes.Any(y => y.Id == target))
						throw new FormatException(file + ": node " + x.Id + " goes to unknown node " + target);
				}
			}
			return nodes;
		}

		/// <summary>
		/// [not] TYPE [ARGUMENT [COUNT]], e.g. "not CheckMarker met_mayor" or "HasItems arrow 10".
		/// </summary>
		private static Condition ParseCondition(List<string> words)
		{
			var c = new Condition();
			int i = 0;
			// An optional leading "not" shifts the remaining words by one.
			if (words.Count > 0 && words[0] == "not")
			{
				c.Negate = true;
				i++;
			}
			if (i >= words.Count)
				throw new FormatException("missing condition type");
			// Names match exactly and case-sensitively.
			int type = Array.IndexOf(ConditionTypes, words[i]);
			if (type < 0)
				throw new FormatException("unknown condition " + words[i]);
			// Type is the name's index in ConditionTypes, e.g. HasItems is stored as 1.
			c.Type = (byte)type;
			if (i + 1 < words.Count)
				c.Argument = words[i + 1];
			if (i + 2 < words.Count)
				c.Count = byte.Parse(words[i + 2], CultureInfo.InvariantCulture);
			// At most four words are allowed: not, type, argument and count.
			if (i + 3 < words.Count)
				throw new FormatException("too many words in condition");
			return c;
		}
	}
}
