// Projector stand-in: plays one or more projectors on this machine's loopback addresses, for the
// two cloning programs to find, read, write and lock. A real projector is a device these machines
// lack; this program does its part of the protocol (../../../shared/NOTES.md sections 3 and 4):
// discovery on UDP 2363, the command port on TCP 9720 and an FTP folder on TCP 21.
//
//   mono ProjectorStandin.exe [--root FOLDER] ADDRESS,NAME,MODEL,CODE1005,CODE1006,CODE1007 ...
//
// Each projector keeps its files in FOLDER/ADDRESS (FOLDER defaults to ./projectors).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace ProjectorStandin
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string root = "projectors";
            var projectors = new List<Projector>();
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--root") { root = args[++i]; continue; }
                string[] f = args[i].Split(',');
                projectors.Add(new Projector(f[0], f[1], f[2], Convert.ToUInt16(f[3], 16),
                    Convert.ToUInt16(f[4], 16), Convert.ToUInt16(f[5], 16), Path.Combine(root, f[0])));
            }
            foreach (var p in projectors)
            {
                p.Start();
                Console.WriteLine("{0}: {1} {2} {3}", p.Address, p.Name, p.Model, p.Folder);
            }
            Discovery.Start(projectors);
            Thread.Sleep(Timeout.Infinite);
        }
    }

    /// <summary>One projector: its settings, its command port and its FTP folder.</summary>
    public class Projector
    {
        public const string DataFile = "pj_data.zip";
        public const string PasswordFile = "cloning_temporary.zip";

        public readonly string Address, Name, Model, Folder;
        public readonly ushort Code1005, Code1006, Code1007;
        public byte[] Data;
        public byte[] Password;
        public readonly byte[] Mac;
        readonly Dictionary<int, ushort> values = new Dictionary<int, ushort>();
        readonly List<Socket> listeners = new List<Socket>();
        readonly object sync = new object();
        DateTime rebootEnd = DateTime.MinValue;

        public Projector(string address, string name, string model, ushort c1005, ushort c1006, ushort c1007, string folder)
        {
            Address = address; Name = name; Model = model; Folder = folder;
            Code1005 = c1005; Code1006 = c1006; Code1007 = c1007;
            Mac = new byte[] { 0x00, 0x00, 0x87 }.Concat(IPAddress.Parse(address).GetAddressBytes().Skip(1)).ToArray();
            Data = DataFiles.CreateDataFile(c1005, c1006, c1007, model, "settings of " + name);
            Password = DataFiles.CreatePasswordFile(new byte[0], 0, new byte[0]);
            Directory.CreateDirectory(folder);
        }

        public void Start()
        {
            var address = IPAddress.Parse(Address);
            Listen(new IPEndPoint(address, 9720), ServeCommands);
            Listen(new IPEndPoint(address, 21), s => new FtpSession(this, s).Run());
        }

        /// <summary>Switched off and on again: transfer and FTP mode are off.</summary>
        public void PowerCycle()
        {
            lock (sync) values.Clear();
        }

        /// <summary>Closes the ports: the projector stops answering.</summary>
        public void Stop()
        {
            foreach (var l in listeners) l.Close();
        }

        void Listen(IPEndPoint ep, Action<Socket> serve)
        {
            var listener = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            listener.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            listener.Bind(ep);
            listener.Listen(16);
            listeners.Add(listener);
            new Thread(() =>
            {
                while (true)
                {
                    Socket s;
                    try { s = listener.Accept(); } catch { return; }
                    new Thread(() => { try { serve(s); } catch { } finally { s.Close(); } }) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
        }

        void ServeCommands(Socket s)
        {
            var frame = new byte[13];
            while (true)
            {
                for (int got = 0; got < 13; )
                {
                    int n = s.Receive(frame, got, 13 - got, SocketFlags.None);
                    if (n == 0) return;
                    got += n;
                }
                s.Send(Command(frame));
            }
        }

        /// <summary>Answers one 13-byte frame: Get gives 1D lo hi, Set and Exe give 06, anything else 15.</summary>
        public byte[] Command(byte[] f)
        {
            var nak = new byte[] { 0x15 };
            if (f[0] != 0xBE || f[1] != 0xEF || f[2] != 0x03 || f[3] != 0x06) return nak;
            int action = f[7] | f[8] << 8, code = f[9] | f[10] << 8;
            ushort value = (ushort)(f[11] | f[12] << 8);
            lock (sync)
            {
                if (action == 2)
                {
                    ushort v;
                    if (!Get(code, out v)) return nak;
                    return new byte[] { 0x1D, (byte)v, (byte)(v >> 8) };
                }
                if (action == 1 && Set(code, value)) return new byte[] { 0x06 };
                if (action == 6 && Execute(code)) return new byte[] { 0x06 };
                return nak;
            }
        }

        bool Get(int code, out ushort v)
        {
            switch (code)
            {
                case 0x1005: v = Code1005; return true;
                case 0x1006: v = Code1006; return true;
                case 0x1007: v = Code1007; return true;
                case 0x6000: v = (ushort)(DateTime.Now < rebootEnd ? 1 : 0); return true;
                case 0x2E00: case 0x2A00: case 0x2E02: case 0x2E04:
                    values.TryGetValue(code, out v); return true;
            }
            v = 0;
            return false;
        }

        bool Set(int code, ushort value)
        {
            switch (code)
            {
                case 0x2E00: case 0x2A00:
                    values[code] = value; return true;
                case 0x2E01:    // read request: the data file appears in the FTP folder
                    File.WriteAllBytes(Path.Combine(Folder, DataFile), Data);
                    values[0x2E02] = 0; return true;
                case 0x2E03:    // write request: the uploaded data file becomes the settings
                    string uploaded = Path.Combine(Folder, DataFile);
                    if (File.Exists(uploaded)) { Data = File.ReadAllBytes(uploaded); File.Delete(uploaded); values[0x2E04] = 0; }
                    else values[0x2E04] = 3;
                    return true;
                case 0x2E05:    // 0: the password file appears in the FTP folder; 1: the uploaded one is taken
                    string path = Path.Combine(Folder, PasswordFile);
                    if (value == 0) File.WriteAllBytes(path, Password);
                    else if (File.Exists(path)) { Password = File.ReadAllBytes(path); File.Delete(path); }
                    else return false;
                    return true;
            }
            return false;
        }

        bool Execute(int code)
        {
            switch (code)
            {
                case 0x2E06:    // password reset
                    Password = DataFiles.CreatePasswordFile(new byte[0], 0, new byte[0]);
                    return true;
                case 0x2E07:    // CPU reboot: busy for a moment, then standby with the modes off
                    rebootEnd = DateTime.Now.AddSeconds(1);
                    values[0x2E00] = 0;
                    values[0x2A00] = 0;
                    return true;
            }
            return false;
        }

        /// <summary>FTP is open while FTP mode is on (Set 0x2A00 to 4).</summary>
        public bool FtpOpen
        {
            get { lock (sync) { ushort v; return values.TryGetValue(0x2A00, out v) && v == 4; } }
        }
    }
}
