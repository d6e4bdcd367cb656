// Stand-in for the game executable (not to be had), as the mission editor's live link starts
// it: Game -mission "GROUP/NAME" [--LiveLink]. It prints the mission it is asked to run; with
// --LiveLink it connects to the editor's pipe OFPLiveLink<its process id> and prints each message
// it receives until the editor closes the pipe. A message is its length (32-bit), then a 32-bit
// type: 0 reloads the mission (its name follows), 1 moves an entity (its name, position x y z and
// rotation x y z w). Numbers are little-endian; a string is its byte count and UTF-8 bytes.
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Text;

static class Program
{
	static int Main(string[] args)
	{
		int missionIndex = Array.IndexOf(args, "-mission");
		if (missionIndex < 0 || missionIndex + 1 >= args.Length)
		{
			Console.Error.WriteLine("usage: Game -mission GROUP/NAME [--LiveLink]");
			return 1;
		}
		Console.WriteLine("game: running mission " + args[missionIndex + 1]);
		if (!args.Contains("--LiveLink"))
			return 0;

		using (NamedPipeClientStream pipe = new NamedPipeClientStream(".", "OFPLiveLink" + Process.GetCurrentProcess().Id, PipeDirection.In))
		{
			pipe.Connect(30000);
			Console.WriteLine("game: live link connected");
			BinaryReader reader = new BinaryReader(pipe, Encoding.UTF8);
			byte[] length;
			while ((length = reader.ReadBytes(4)).Length == 4)
			{
				BinaryReader message = new BinaryReader(new MemoryStream(reader.ReadBytes(BitConverter.ToInt32(length, 0))), Encoding.UTF8);
				int type = message.ReadInt32();
				if (type == 0)
					Console.WriteLine("game: reload mission " + ReadString(message));
				else if (type == 1)
					Console.WriteLine("game: move {0} to {1:0.###} {2:0.###} {3:0.###} rotation {4:0.###} {5:0.###} {6:0.###} {7:0.###}", ReadString(message),
						message.ReadSingle(), message.ReadSingle(), message.ReadSingle(), message.ReadSingle(), message.ReadSingle(), message.ReadSingle(), message.ReadSingle());
				else
					Console.WriteLine("game: unknown message " + type);
			}
			Console.WriteLine("game: live link closed");
		}
		return 0;
	}

	static string ReadString(BinaryReader reader)
	{
		return Encoding.UTF8.GetString(reader.ReadBytes(reader.ReadInt32()));
	}
}
