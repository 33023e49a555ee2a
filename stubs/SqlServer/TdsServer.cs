// Stand-in for the SQL Server database that keeps the licences, which can't be had here. It speaks
// the part of TDS that Mono's SqlClient uses for the library's four stored procedures, on
// 127.0.0.1, and keeps the licences in memory. Any other procedure is answered with an error.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;

namespace SqlServerStandIn
{
	public sealed class TdsServer : IDisposable
	{
		// The procedure and column names as the library writes them.
		private const string LoadProcedure = "ᒗᓌᓜᓈᒵᓒᓌᓎᓗᓜᓎᓜᓈᒰᓎᓝ";
		private const string SaveProcedure = "ᒗᓌᓜᓈᒵᓒᓌᓎᓗᓜᓎᓜᓈᒾᓙᓍᓊᓝᓎ";
		private const string DeleteProcedure = "ᒗᓌᓜᓈᒵᓒᓌᓎᓗᓜᓎᓜᓈᒭᓎᓕᓎᓝᓎ";
		private const string UsageProcedure = "ᒗᓌᓜᓈᒵᓒᓌᓎᓗᓜᓎᓜᓈᒰᓎᓝᒾᓜᓊᓐᓎ";
		private const string LicenseColumn = "ᒵᓒᓌᓎᓗᓜᓎᒿᓊᓕᓞᓎ";
		private const string InstalledColumn = "ᒲᓗᓜᓝᓊᓕᓕᒭᓊᓝᓎ";
		private const string LicenseIdParameter = "@LicenseID";
		private const string LicenseParameter = "@ᒩᒵᓒᓌᓎᓗᓜᓎᒿᓊᓕᓞᓎ";

		private static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
		private const int MaxPacket = 4096;

		private readonly string owner;
		private readonly TcpListener listener;
		/// <summary>
		/// Licences live only in this list, so they are lost when the process ends, unlike SQL
		/// Server, which keeps its tables on disk.
		/// </summary>
		private readonly List<StoredLicense> licenses = new List<StoredLicense>();

		private sealed class StoredLicense
		{
			public Guid Id;
			public string Text;
			public DateTime Stored;
		}

		/// <summary>
		/// A server on 127.0.0.1 at the port whose procedures are named after the database owner.
		/// </summary>
		public TdsServer(int port, string owner)
		{
			this.owner = owner;
			listener = new TcpListener(IPAddress.Loopback, port);
		}

		public static void Main(string[] args)
		{
			TdsServer server = new TdsServer(int.Parse(args[0]), args.Length > 1 ? args[1] : "dbo");
			server.Start();
			Console.WriteLine("Listening on 127.0.0.1:" + args[0]);
			Thread.Sleep(Timeout.Infinite);
		}

		public void Start()
		{
			listener.Start();
			new Thread(Accept) { IsBackground = true }.Start();
		}

		public void Dispose()
		{
			listener.Stop();
		}

		private void Accept()
		{
			try
			{
				while (true)
				{
					TcpClient client = listener.AcceptTcpClient();
					new Thread(() => Serve(client)) { IsBackground = true }.Start();
				}
			}
			catch (SocketException)
			{
				// The listener was stopped.
			}
			catch (ObjectDisposedException)
			{
			}
		}

		private void Serve(TcpClient client)
		{
			using (client)
			using (NetworkStream stream = client.GetStream())
			{
				try
				{
					byte type;
					byte[] message;
					while ((message = ReadMessage(stream, out type)) != null)
						Send(stream, Answer(type, message));
				}
				catch (IOException)
				{
					// The client went away.
				}
			}
		}

		private byte[] Answer(byte type, byte[] message)
		{
			TokenWriter reply = new TokenWriter();
			switch (type)
			{
				case 0x12: // PRELOGIN: a version, and no encryption.
					reply.Bytes(0x00, 0x00, 11, 0x00, 6, 0x01, 0x00, 17, 0x00, 1, 0xFF);
					reply.Bytes(0x0F, 0x00, 0x07, 0xD0, 0x00, 0x00, 0x02);
					break;
				// The login is acknowledged without looking at the user name or password, unlike
				// SQL Server, which rejects a login it can't authenticate.
				case 0x10: // LOGIN7: the collation, then the acknowledgement.
					reply.Bytes(0xE3);
					reply.Short(8);
					reply.Bytes(7, 5);
					reply.Bytes(Collation);
					reply.Bytes(0);
					string program = "SqlServerStandIn";
					reply.Bytes(0xAD);
					reply.Short(1 + 4 + 1 + program.Length * 2 + 4);
					reply.Bytes(1, 0x74, 0x00, 0x00, 0x04);
					reply.BText(program);
					reply.Bytes(15, 0, 0, 0);
					reply.Done(0, 0);
					break;
				case 0x03:
					try
					{
						Call(new RpcReader(message), reply);
					}
					catch (Exception e)
					{
						reply = new TokenWriter();
						// Any failure is reported as error 50000 with severity 16 and the
						// exception's text, unlike SQL Server, whose error numbers depend on the
						// cause.
						reply.Error(e.Message);
					}
					break;
				default:
					// SQL batches and any other message type get an error here, where SQL Server
					// would run them.
					reply.Error("Only stored procedure calls are served.");
					break;
			}
			return reply.ToArray();
		}

		private void Call(RpcReader rpc, TokenWriter reply)
		{
			string procedure = rpc.Procedure;
			Dictionary<string, object> parameters = rpc.Parameters;
			lock (licenses)
			{
				// Procedure names are matched exactly, including case, unlike SQL Server under a
				// case-insensitive collation, which would also accept other casings.
				if (procedure == owner + LoadProcedure)
				{
					reply.Columns(new[] { LicenseColumn, InstalledColumn }, new byte[] { 0xE7, 0x6F });
					foreach (StoredLicense license in licenses)
					{
						reply.Bytes(0xD1);
						reply.Plp(license.Text);
						reply.DateTime(license.Stored);
					}
					reply.Done(0x10, licenses.Count);
				}
				else if (procedure == owner + SaveProcedure)
				{
					Guid id = (Guid)parameters[LicenseIdParameter];
					licenses.RemoveAll(l => l.Id == id);
					licenses.Add(new StoredLicense { Id = id, Text = (string)parameters[LicenseParameter], Stored = DateTime.Now });
					reply.Done(0x10, 1);
				}
				else if (procedure == owner + DeleteProcedure)
				{
					Guid id = (Guid)parameters[LicenseIdParameter];
					reply.Done(0x10, licenses.RemoveAll(l => l.Id == id));
				}
				else if (procedure == owner + UsageProcedure)
				{
					List<string> types = new List<string>();
					List<int> counts = new List<int>();
					foreach (StoredLicense license in licenses)
					{
						XmlDocument doc = new XmlDocument();
						doc.LoadXml(license.Text);
						foreach (XmlElement item in doc.SelectNodes("licenses/licensedata/license"))
						{
							int index = types.IndexOf(item.GetAttribute("type"));
							if (index < 0)
							{
								types.Add(item.GetAttribute("type"));
								counts.Add(1);
							}
							else
								counts[index]++;
						}
					}
					reply.Columns(types.ToArray(), Array.ConvertAll(types.ToArray(), t => (byte)0x26));
					reply.Bytes(0xD1);
					foreach (int count in counts)
					{
						reply.Bytes(4);
						reply.Int(count);
					}
					reply.Done(0x10, 1);
				}
				else
					throw new InvalidOperationException("Could not find stored procedure '" + procedure + "'.");
			}
		}

		/// <summary>
		/// Reads one message, which may span packets, or returns null when the client has closed.
		/// </summary>
		private static byte[] ReadMessage(Stream stream, out byte type)
		{
			MemoryStream message = new MemoryStream();
			byte[] header = new byte[8];
			type = 0;
			do
			{
				if (!ReadFully(stream, header, 8))
					return null;
				type = header[0];
				byte[] body = new byte[((header[2] << 8) | header[3]) - 8];
				if (!ReadFully(stream, body, body.Length))
					return null;
				message.Write(body, 0, body.Length);
			} while ((header[1] & 0x01) == 0);
			return message.ToArray();
		}

		private static bool ReadFully(Stream stream, byte[] buffer, int count)
		{
			for (int read = 0, n; read < count; read += n)
				if ((n = stream.Read(buffer, read, count - read)) == 0)
					return false;
			return true;
		}

		/// <summary>
		/// Sends a reply in packets of at most 4096 bytes, the last one marked as such.
		/// </summary>
		private static void Send(Stream stream, byte[] reply)
		{
			int offset = 0;
			byte packetId = 1;
			do
			{
				int length = Math.Min(MaxPacket - 8, reply.Length - offset);
				bool last = offset + length == reply.Length;
				byte[] packet = new byte[length + 8];
				packet[0] = 0x04;
				packet[1] = (byte)(last ? 0x01 : 0x00);
				packet[2] = (byte)(packet.Length >> 8);
				packet[3] = (byte)packet.Length;
				packet[6] = packetId++;
				Buffer.BlockCopy(reply, offset, packet, 8, length);
				stream.Write(packet, 0, packet.Length);
				offset += length;
			} while (offset < reply.Length);
		}

		/// <summary>
		/// Reads a stored procedure call: its name and its uniqueidentifier and NText parameters.
		/// </summary>
		private sealed class RpcReader
		{
			public readonly string Procedure;
			public readonly Dictionary<string, object> Parameters = new Dictionary<string, object>();

			public RpcReader(byte[] message)
			{
				BinaryReader reader = new BinaryReader(new MemoryStream(message), Encoding.Unicode);
				reader.ReadBytes(reader.ReadInt32() - 4);
				Procedure = Text(reader, reader.ReadUInt16());
				reader.ReadUInt16();
				while (reader.BaseStream.Position < message.Length)
				{
					string name = Text(reader, reader.ReadByte());
					reader.ReadByte();
					byte type = reader.ReadByte();
					if (type == 0x24)
					{
						reader.ReadByte();
						int length = reader.ReadByte();
						Parameters[name] = length == 0 ? null : (object)new Guid(reader.ReadBytes(16));
					}
					else if (type == 0x63)
					{
						reader.ReadBytes(4 + 5);
						int length = reader.ReadInt32();
						Parameters[name] = length == -1 ? null : Encoding.Unicode.GetString(reader.ReadBytes(length));
					}
					else
						throw new NotSupportedException("Parameter " + name + " has an unsupported type.");
				}
			}

			private static string Text(BinaryReader reader, int characters)
			{
				return Encoding.Unicode.GetString(reader.ReadBytes(characters * 2));
			}
		}

		/// <summary>
		/// Builds the tokens of a reply.
		/// </summary>
		private sealed class TokenWriter
		{
			private readonly MemoryStream buffer = new MemoryStream();

			public byte[] ToArray() { return buffer.ToArray(); }
			public void Bytes(params byte[] bytes) { buffer.Write(bytes, 0, bytes.Length); }
			public void Short(int value) { Bytes(BitConverter.GetBytes((ushort)value)); }
			public void Int(int value) { Bytes(BitConverter.GetBytes(value)); }

			public void BText(string text)
			{
				Bytes((byte)text.Length);
				Bytes(Encoding.Unicode.GetBytes(text));
			}

			public void USText(string text)
			{
				Short(text.Length);
				Bytes(Encoding.Unicode.GetBytes(text));
			}

			/// <summary>
			/// Column metadata: NVARCHAR(MAX) (0xE7), DATETIMN (0x6F) or INTN (0x26) columns.
			/// </summary>
			public void Columns(string[] names, byte[] types)
			{
				Bytes(0x81);
				Short(names.Length);
				for (int i = 0; i < names.Length; i++)
				{
					Int(0);
					Short(0x0001);
					Bytes(types[i]);
					if (types[i] == 0xE7)
					{
						Short(0xFFFF);
						Bytes(Collation);
					}
					else
						Bytes((byte)(types[i] == 0x6F ? 8 : 4));
					BText(names[i]);
				}
			}

			public void Plp(string text)
			{
				byte[] bytes = Encoding.Unicode.GetBytes(text);
				Bytes(BitConverter.GetBytes((ulong)bytes.Length));
				if (bytes.Length > 0)
				{
					Int(bytes.Length);
					Bytes(bytes);
				}
				Int(0);
			}

			public void DateTime(DateTime time)
			{
				Bytes(8);
				Int((time.Date - new DateTime(1900, 1, 1)).Days);
				Bytes(BitConverter.GetBytes((uint)(time.TimeOfDay.Ticks * 300 / TimeSpan.TicksPerSecond)));
			}

			public void Done(int status, long rows)
			{
				Bytes(0xFD);
				Short(status);
				Short(0);
				Bytes(BitConverter.GetBytes(rows));
			}

			public void Error(string message)
			{
				string server = "SqlServerStandIn";
				Bytes(0xAA);
				Short(4 + 1 + 1 + 2 + message.Length * 2 + 1 + server.Length * 2 + 1 + 4);
				Int(50000);
				Bytes(1, 16);
				USText(message);
				BText(server);
				Bytes(0);
				Int(1);
				Done(0x02, 0);
			}
		}
	}
}
