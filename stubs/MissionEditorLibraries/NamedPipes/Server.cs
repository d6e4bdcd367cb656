// Stand-in for the maker's NamedPipes library (not to be had): a named pipe server that sends
// messages to the one client that connects, handing on to System.IO.Pipes.
using System;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;

namespace NamedPipes
{
	/// <summary>A message built field by field: little-endian numbers, strings as a length and UTF-8 bytes.</summary>
	public class Message
	{
		readonly MemoryStream m_data = new MemoryStream();
		readonly BinaryWriter m_writer;

		public Message() { m_writer = new BinaryWriter(m_data, Encoding.UTF8); }

		public void WriteInt32(int value) { m_writer.Write(value); }
		public void WriteFloat(float value) { m_writer.Write(value); }
		public void WriteString(string value) { byte[] b = Encoding.UTF8.GetBytes(value); m_writer.Write(b.Length); m_writer.Write(b); }

		/// <summary>The bytes written so far.</summary>
		public byte[] ToArray() { m_writer.Flush(); return m_data.ToArray(); }
	}

	/// <summary>Waits for a client on the pipe and sends it each message, preceded by its length.</summary>
	public class Server
	{
		readonly string m_name;
		readonly ManualResetEvent m_connected = new ManualResetEvent(false);
		NamedPipeServerStream m_pipe;

		public Server(string name) { m_name = name; }

		public bool IsRunning { get { return m_pipe != null; } }

		public void Start()
		{
			m_connected.Reset();
			m_pipe = new NamedPipeServerStream(m_name, PipeDirection.Out, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
			m_pipe.BeginWaitForConnection(OnConnected, m_pipe);
		}

		void OnConnected(IAsyncResult result)
		{
			try { ((NamedPipeServerStream)result.AsyncState).EndWaitForConnection(result); m_connected.Set(); }
			catch (ObjectDisposedException) { }
			catch (IOException) { }
		}

		/// <summary>
		/// Sends the message to the client, waiting up to ten seconds for it to connect; a message
		/// that finds no client is dropped.
		/// </summary>
		public void SendMessage(Message message)
		{
			if (m_pipe == null || !m_connected.WaitOne(10000) || !m_pipe.IsConnected)
				return;
			byte[] data = message.ToArray();
			m_pipe.Write(BitConverter.GetBytes(data.Length), 0, 4);
			m_pipe.Write(data, 0, data.Length);
			m_pipe.Flush();
		}

		public void Stop()
		{
			if (m_pipe != null)
				m_pipe.Dispose();
			m_pipe = null;
		}
	}
}
