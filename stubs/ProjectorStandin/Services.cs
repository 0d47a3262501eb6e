// Projector stand-in (see Program.cs): FTP folder, discovery answers and the projector's files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using ICSharpCode.SharpZipLib.Zip;

namespace ProjectorStandin
{
    /// <summary>
    /// One FTP control connection, as much as FtpWebRequest uses: log-in as root with the password
    /// constant of Cloning_Send.cs, passive mode, binary download, upload and delete.
    /// </summary>
    class FtpSession
    {
        const string User = "root", Pass = "<ftp-password>";
        readonly Projector projector;
        readonly Socket control;
        readonly StreamReader reader;
        Socket passive;
        string user;
        bool loggedIn;

        public FtpSession(Projector projector, Socket control)
        {
            this.projector = projector;
            this.control = control;
            reader = new StreamReader(new NetworkStream(control), Encoding.ASCII);
        }

        void Reply(string line) { control.Send(Encoding.ASCII.GetBytes(line + "\r\n")); }

        public void Run()
        {
            Reply("220 projector FTP ready");
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                int sp = line.IndexOf(' ');
                string cmd = (sp < 0 ? line : line.Substring(0, sp)).ToUpperInvariant();
                string arg = sp < 0 ? "" : line.Substring(sp + 1);
                if (cmd == "QUIT") { Reply("221 bye"); return; }
                if (cmd == "USER") { user = arg; Reply("331 password required"); continue; }
                if (cmd == "PASS")
                {
                    loggedIn = user == User && arg == Pass && projector.FtpOpen;
                    Reply(loggedIn ? "230 logged in" : "530 login incorrect");
                    continue;
                }
                if (!loggedIn) { Reply("530 not logged in"); continue; }
                // Only the file name of the argument is used, so any directory part a client sends
                // is dropped.
                string file = Path.Combine(projector.Folder, Path.GetFileName(arg));
                switch (cmd)
                {
                    // PWD always answers with the root, and CWD succeeds without changing folder,
                    // so every file lands in the projector's one folder; a full FTP server tracks
                    // a working directory.
                    case "PWD": Reply("257 \"/\""); break;
                    case "CWD": Reply("250 ok"); break;
                    case "TYPE": Reply("200 type set"); break;
                    case "OPTS": Reply("200 ok"); break;
                    case "PASV":
                        passive?.Close();
                        var local = (IPEndPoint)control.LocalEndPoint;
                        passive = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                        passive.Bind(new IPEndPoint(local.Address, 0));
                        passive.Listen(1);
                        int port = ((IPEndPoint)passive.LocalEndPoint).Port;
                        Reply(string.Format("227 Entering Passive Mode ({0},{1},{2})",
                            local.Address.ToString().Replace('.', ','), port >> 8, port & 0xFF));
                        break;
                    case "SIZE":
                        if (File.Exists(file)) Reply("213 " + new FileInfo(file).Length);
                        else Reply("550 no such file");
                        break;
                    case "RETR":
                        if (!File.Exists(file)) { Reply("550 no such file"); break; }
                        Transfer(data => { byte[] b = File.ReadAllBytes(file); data.Send(b); });
                        break;
                    case "STOR":
                        Transfer(data =>
                        {
                            using (var f = File.Create(file))
                            {
                                var b = new byte[8192];
                                int n;
                                while ((n = data.Receive(b)) > 0) f.Write(b, 0, n);
                            }
                        });
                        break;
                    case "DELE":
                        if (File.Exists(file)) { File.Delete(file); Reply("250 deleted"); }
                        else Reply("550 no such file");
                        break;
                    case "LIST": case "NLST":
                        // Both LIST and NLST send bare file names, one per line; a full FTP server
                        // sends a detailed listing for LIST.
                        Transfer(data => data.Send(Encoding.ASCII.GetBytes(string.Join("", Directory.GetFiles(projector.Folder).Select(p => Path.GetFileName(p) + "\r\n")))));
                        break;
                    default: Reply("502 not implemented"); break;
                }
            }
        }

        void Transfer(Action<Socket> work)
        {
            if (passive == null) { Reply("425 use PASV first"); return; }
            Reply("150 opening data connection");
            using (Socket data = passive.Accept())
            {
                work(data);
                data.Shutdown(SocketShutdown.Both);
            }
            passive.Close();
            passive = null;
            Reply("226 transfer complete");
        }
    }

    /// <summary>Answers each DeviceSearch on 224.0.5.128:2363 with one DeviceAnswer per projector.</summary>
    public static class Discovery
    {
        public static void Start(List<Projector> projectors)
        {
            var group = IPAddress.Parse("224.0.5.128");
            var udp = new UdpClient();
            udp.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            udp.Client.Bind(new IPEndPoint(group, 2363));
            udp.JoinMulticastGroup(group, IPAddress.Loopback);
            new System.Threading.Thread(() =>
            {
                while (true)
                {
                    var from = new IPEndPoint(IPAddress.Any, 0);
                    byte[] req = udp.Receive(ref from);
                    if (req.Length < 18 || req[0] != 0x01 || req[1] != 0x00 || Encoding.ASCII.GetString(req, 2, 12) != "DeviceSearch")
                        continue;
                    var asker = new IPEndPoint(new IPAddress(req.Skip(14).Take(4).ToArray()), 4001);
                    foreach (var p in projectors.ToArray())
                    {
                        using (var answer = new UdpClient(new IPEndPoint(IPAddress.Parse(p.Address), 0)))
                        {
                            try { answer.Send(Answer(p), 186, asker); } catch (SocketException) { }
                        }
                    }
                }
            }) { IsBackground = true }.Start();
        }

        public static byte[] Answer(Projector p)
        {
            var a = new byte[186];
            a[0] = 0x01; a[1] = 0x01;
            Encoding.ASCII.GetBytes("DeviceAnswer").CopyTo(a, 2);
            IPAddress.Parse(p.Address).GetAddressBytes().CopyTo(a, 14);
            p.Mac.CopyTo(a, 18);
            Encoding.ASCII.GetBytes(p.Name).Take(63).ToArray().CopyTo(a, 24);
            Encoding.ASCII.GetBytes(p.Model).Take(31).ToArray().CopyTo(a, 90);
            a[185] = 0x10;  // network enabled
            return a;
        }
    }

    /// <summary>The projector's files: its settings data file and its password file.</summary>
    public static class DataFiles
    {
        /// <summary>
        /// A zip holding the settings, whose 96-byte archive comment carries the model codes and
        /// name: n1 = C[4], k = C[5], n2 = C[6]; codes XOR key C[61..66] at C[7+n1]; name length
        /// XOR k and the name XOR key C[67..] at C[7+n2].
        /// </summary>
        public static byte[] CreateDataFile(ushort c1005, ushort c1006, ushort c1007, string model, string settings)
        {
            var ms = new MemoryStream();
            using (var zip = new ZipOutputStream(ms))
            {
                zip.PutNextEntry(new ZipEntry("settings.txt"));
                byte[] s = Encoding.ASCII.GetBytes(settings);
                zip.Write(s, 0, s.Length);
            }
            byte[] file = ms.ToArray();
            byte[] name = Encoding.ASCII.GetBytes(model);
            var rnd = new Random(c1005 ^ c1006 ^ c1007);
            var c = new byte[96];
            rnd.NextBytes(c);
            const int n1 = 0, n2 = 10;
            c[4] = n1; c[6] = n2;
            byte[] codes = { (byte)(c1005 >> 8), (byte)c1005, (byte)(c1006 >> 8), (byte)c1006, (byte)(c1007 >> 8), (byte)c1007 };
            for (int i = 0; i < 6; i++) c[7 + n1 + i] = (byte)(codes[i] ^ c[61 + i]);
            for (int i = 0; i < name.Length; i++) c[7 + n2 + i] = (byte)(name[i] ^ c[67 + i]);
            c[5] = (byte)(c[7 + n2] ^ name.Length);
            // The end record is the file's last 22 bytes; its comment length goes at +20.
            file[file.Length - 2] = 0x60;
            file[file.Length - 1] = 0x00;
            return file.Concat(c).ToArray();
        }

        /// <summary>
        /// The password file: a zip holding cloning_temporary.xml. The programs encrypt the ones they
        /// upload; the stand-in makes its own unencrypted, which both programs read whatever key they hold.
        /// </summary>
        public static byte[] CreatePasswordFile(byte[] password, int errorCount, byte[] hint)
        {
            Func<string, byte[], string> list = (tag, bytes) => "<" + tag + ">\r\n<count>" + bytes.Length + "</count>\r\n<item_version>0</item_version>\r\n"
                + string.Concat(bytes.Select(b => "<item>" + b + "</item>\r\n")) + "</" + tag + ">\r\n";
            string xml = "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\" ?>\r\n<!DOCTYPE boost_serialization>\r\n"
                + "<boost_serialization signature=\"serialization::archive\" version=\"14\">\r\n"
                + "<ClPswdObject_ class_id=\"0\" tracking_level=\"0\" version=\"0\">\r\n"
                + list("Pass", password) + "<ErrorCnt>" + errorCount + "</ErrorCnt>\r\n" + list("Hint", hint)
                + "</ClPswdObject_>\r\n</boost_serialization>\r\n";
            var ms = new MemoryStream();
            using (var zip = new ZipOutputStream(ms))
            {
                zip.PutNextEntry(new ZipEntry("cloning_temporary.xml"));
                byte[] b = Encoding.UTF8.GetBytes(xml);
                zip.Write(b, 0, b.Length);
            }
            return ms.ToArray();
        }
    }
}
