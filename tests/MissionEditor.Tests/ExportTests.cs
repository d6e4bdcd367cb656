using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using MoonSharp.Interpreter;
using Xunit;

namespace MissionEditor.Tests
{
	/// <summary>The export jobs run from the start; what is written is read back.</summary>
	public class ExportTests
	{
		/// <summary>
		/// A shared mission with one rifleman assigned to a two-waypoint path and a Lua script. No
		/// player is set here, so each test adds one or leaves it out.
		/// </summary>
		const string Mission = "add Rifleman 800 -800\nadd Waypoint 300 -300\nadd Waypoint 400 -300\n" +
			"set Waypoint WaypointProperties NextWaypoint WaypointI1\nset Rifleman AssignedWaypointProperties AssignedWaypoint Waypoint\n" +
			"add MissionScript 100 -100\nset MissionScript LuaScriptProperties Script Started = true\n";

		[Fact]
		public void AMissionIsWrittenForEachPlatformAsTextAndBinaryAndReadsBack()
		{
			string deploy = Path.Combine(Path.GetTempPath(), "me-export-" + Guid.NewGuid().ToString("N"));
			try
			{
				// Win compile writes compiled .lub scripts; Xbox360 binary writes packed XML and
				// plain .lua.
				string output = StartJobTests.Run(Mission + "set Rifleman CharacterProperties ControlMode Player\n" +
					"export " + deploy + " Demo Tests Win compile\nexport " + deploy + " Demo Tests Xbox360 binary\n");
				// One "exported Demo" line is expected for each of the two exports.
				Assert.Equal(2, output.Split(new[] { "exported Demo" }, StringSplitOptions.None).Length - 1);
				// Output lands in data_<platform>/missions/<folder>/<name>.
				string win = Path.Combine(deploy, "data_win/missions/Tests/Demo"), x360 = Path.Combine(deploy, "data_x360/missions/Tests/Demo");
				string[] files = { "startup.instances.xml", "templates.dat", "mission.xml", "ui_data.xml", "multiplayer_data.xml" };
				Assert.Equal(files.Concat(new[] { "level.lub", "waypoints.lub" }).OrderBy(f => f),
					Directory.GetFiles(win, "*", SearchOption.AllDirectories).Select(Path.GetFileName).OrderBy(f => f));
				Assert.Equal(files.Concat(new[] { "level.lua", "waypoints.lua" }).OrderBy(f => f),
					Directory.GetFiles(x360, "*", SearchOption.AllDirectories).Select(Path.GetFileName).OrderBy(f => f));

				// Binary XML holds the same document as the text form; ui data is always text.
				XmlDocument instances = new XmlDocument();
				instances.Load(Path.Combine(win, "startup.instances.xml"));
				// The Xbox 360 file is read big-endian, and its content must equal the text form.
				Assert.Equal(instances.DocumentElement.OuterXml, ReadBinaryXml(Path.Combine(x360, "startup.instances.xml"), true).OuterXml);
				XmlElement rifleman = (XmlElement)instances.SelectSingleNode("/instances/instance[@name='rifleman']");
				Assert.Equal("dstring", ((XmlElement)rifleman.SelectSingleNode(".//values[@name='persona']/value[@name='name']")).GetAttribute("type"));
				Assert.Equal("vector3", ((XmlElement)rifleman.SelectSingleNode(".//value[@name='m_position']")).GetAttribute("type"));
				// The url keeps %id% unexpanded.
				Assert.Equal("missions/%id%/startup.instances.xml", ReadBinaryXml(Path.Combine(x360, "mission.xml"), true).SelectSingleNode("instances/@url").Value);
				XmlDocument ui = new XmlDocument();
				ui.Load(Path.Combine(x360, "ui_data.xml"));
				Assert.Equal("Rifleman", ui.SelectSingleNode("//MissionParam[@name='playerID']/@value").Value);

				// Package byte order follows the platform: Windows little-endian, Xbox 360
				// big-endian.
				foreach (var (folder, little) in new[] { (win, true), (x360, false) })
				{
					Dictionary<string, string> templates = ReadPackage(Path.Combine(folder, "templates.dat"), little);
					Assert.Equal("US", templates["templates/Rifleman/1.defaults/ofpentity/army"]);
					Assert.Equal("aisoldier", templates["templates/Rifleman/0.components/7.name"]);
					Assert.Equal("1", templates["templates/Rifleman/1.defaults/aisoldier/unitai/experience"]);
				}

				// No standard modules are loaded. Running the compiled chunk is what fills the
				// Waypoints global.
				Script lua = new Script(CoreModules.None);
				using (Stream compiled = File.OpenRead(Path.Combine(win, "scripts/waypoints.lub")))
					lua.Call(lua.LoadStream(compiled));
				// Marker names appear lowercased in the generated script.
				Assert.Equal("waypointi1", lua.Globals.Get("Waypoints").Table.Get("waypoint").Table.Get("next").String);
				Assert.Contains("assign(\"rifleman\", \"waypoint\")", File.ReadAllText(Path.Combine(x360, "scripts/waypoints.lua")));
			}
			finally
			{
				if (Directory.Exists(deploy))
					Directory.Delete(deploy, true);
			}
		}

		[Fact]
		public void ALuaSyntaxErrorAndAMissingPlayerBlockTheExport()
		{
			string deploy = Path.Combine(Path.GetTempPath(), "me-export-" + Guid.NewGuid().ToString("N"));
			try
			{
				// The unclosed parenthesis is a Lua syntax error, and no marker is set to Player,
				// so both blockers appear.
				string output = StartJobTests.Run(Mission + "set MissionScript LuaScriptProperties Script Started = (true end\nexport " + deploy + " Demo Tests\n");
				Assert.Contains("blocker: Error in \"level.lua\" in line 1: ')' expected", output);
				Assert.Contains("blocker: There are no playable characters in the mission.", output);
				Assert.Contains("export blocked", output);
			}
			finally
			{
				if (Directory.Exists(deploy))
					Directory.Delete(deploy, true);
			}
		}

		/// <summary>Reads the packed XML form that XmlUtils.SaveBinaryXmlToFile writes.</summary>
		static XmlElement ReadBinaryXml(string file, bool bigEndian)
		{
			using (BinaryReader reader = new BinaryReader(File.OpenRead(file)))
			{
				// The file starts with the four ASCII bytes "BXML", followed by the root element.
				Assert.Equal("BXML", Encoding.ASCII.GetString(reader.ReadBytes(4)));
				return ReadElement(new XmlDocument(), reader, bigEndian);
			}
		}

		/// <summary>
		/// Element layout: name, attribute count, then name/value pairs, text, child count, then
		/// children. Every string is length-prefixed.
		/// </summary>
		static XmlElement ReadElement(XmlDocument doc, BinaryReader r, bool big)
		{
			XmlElement element = doc.CreateElement(ReadString(r, big));
			for (int i = ReadInt(r, big); i > 0; --i)
				element.SetAttribute(ReadString(r, big), ReadString(r, big));
			string text = ReadString(r, big);
			// Empty text is skipped so the element compares equal to the one loaded from text.
			if (text.Length > 0)
				element.InnerText = text;
			for (int i = ReadInt(r, big); i > 0; --i)
				element.AppendChild(ReadElement(doc, r, big));
			return element;
		}

		/// <summary>Reads a package that DataItems.BinaryPacker writes, as item paths and their values.</summary>
		static Dictionary<string, string> ReadPackage(string file, bool little)
		{
			Dictionary<string, string> items = new Dictionary<string, string>();
			using (BinaryReader r = new BinaryReader(File.OpenRead(file)))
			{
				// The header is "gotm", then the name "templates", then one bin of strings for
				// each four-byte type code.
				Assert.Equal("gotm", Encoding.ASCII.GetString(r.ReadBytes(4)));
				Assert.Equal("templates", ReadString(r, !little));
				Dictionary<string, List<string>> bins = new Dictionary<string, List<string>>();
				for (int i = ReadInt(r, !little); i > 0; --i)
				{
					string type = Encoding.ASCII.GetString(r.ReadBytes(4));
					// A bin lists a type's values, and items of that type store an index into it.
					bins[type] = Enumerable.Range(0, ReadInt(r, !little)).Select(_ => ReadString(r, !little)).ToList();
				}
				ReadItem(r, !little, null, bins, items);
			}
			return items;
		}

		/// <summary>An item's path is its parent's, then its key in a dictionary, or its index and name in a list.</summary>
		static void ReadItem(BinaryReader r, bool big, string path, Dictionary<string, List<string>> bins, Dictionary<string, string> items)
		{
			// Kind 3 is a value and kind 2 a dictionary whose children follow their keys; any
			// other kind is a list.
			byte kind = r.ReadByte();
			string name = ReadString(r, big);
			// Only the root takes its own name as its path; callers pass the path for every child.
			path = path ?? name;
			if (kind == 3)
			{
				string type = Encoding.ASCII.GetString(r.ReadBytes(4));
				// Type codes are padded to four bytes with spaces. "flt " holds 1 float, "vec3" 3
				// and "quat" 4.
				int floats = type == "flt " ? 1 : type == "vec3" ? 3 : type == "quat" ? 4 : 0;
				// Binned types come first. Then bool is one byte, "i32 " an int, float types are
				// joined by spaces, and anything else is an inline string.
				items[path] = bins.ContainsKey(type) ? bins[type][ReadInt(r, big)] : type == "bool" ? r.ReadByte().ToString()
					: type == "i32 " ? ReadInt(r, big).ToString() : floats > 0 ? string.Join(" ", Enumerable.Range(0, floats).Select(_ => ReadFloat(r, big)))
					: ReadString(r, big);
				return;
			}
			int count = ReadInt(r, big);
			for (int i = 0; i < count; ++i)
			{
				if (kind == 2)
					ReadItem(r, big, path + "/" + ReadString(r, big), bins, items);
				else
				{
					// The child's name is only peeked and the position restored, because ReadItem
					// reads kind and name again. This gives paths like
					// "templates/Rifleman/0.components/7.name".
					long start = r.BaseStream.Position;
					r.ReadByte();
					string childName = ReadString(r, big);
					r.BaseStream.Position = start;
					ReadItem(r, big, path + "/" + i + "." + childName, bins, items);
				}
			}
		}

		static byte[] Ordered(byte[] bytes, bool big)
		{
			// Bytes are reversed when the file's order differs from the machine's.
			if (big == BitConverter.IsLittleEndian)
				Array.Reverse(bytes);
			return bytes;
		}

		static int ReadInt(BinaryReader r, bool big) { return BitConverter.ToInt32(Ordered(r.ReadBytes(4), big), 0); }
		static float ReadFloat(BinaryReader r, bool big) { return BitConverter.ToSingle(Ordered(r.ReadBytes(4), big), 0); }
		/// <summary>
		/// A string is a four-byte length followed by that many UTF-8 bytes, with no terminator.
		/// </summary>
		static string ReadString(BinaryReader r, bool big) { return Encoding.UTF8.GetString(r.ReadBytes(ReadInt(r, big))); }
	}
}
