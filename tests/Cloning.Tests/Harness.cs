using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Linq;
using ICSharpCode.SharpZipLib.Zip;
using System.Threading;
using System.Windows.Forms;
using ProjectorStandin;
using Xunit;

namespace Cloning.Tests
{
    /// <summary>
    /// The tests that drive the program run one at a time. At their end the dialogs that the program
    /// leaves undisposed are disposed while WinForms still runs: under Mono their finalizers fail at
    /// the end of the process.
    /// </summary>
    [CollectionDefinition("ui")]
    public class UiCollection : ICollectionFixture<UiCollection>, IDisposable
    {
        public void Dispose() => Ui.Run(() => { foreach (var f in Ui.Opened) f.Dispose(); });
    }

    /// <summary>One UI thread for every test: forms are made and driven on it, as in the program.</summary>
    public static class Ui
    {
        static readonly Control marshal;

        static Ui()
        {
            var ready = new ManualResetEvent(false);
            Control c = null;
            var t = new Thread(() =>
            {
                c = new Control();
                c.CreateControl();
                ready.Set();
                Application.Run();
            }) { IsBackground = true };
            t.SetApartmentState(ApartmentState.STA);
            t.Start();
            ready.WaitOne();
            marshal = c;
        }

        public static T Run<T>(Func<T> f) => (T)marshal.Invoke(f);
        public static void Run(Action a) => marshal.Invoke(a);
        /// <summary>Starts a handler that may open a modal dialog; the test goes on at once.</summary>
        public static void Post(Action a) => marshal.BeginInvoke(a);

        static FieldInfo FieldInfo(Type t, string name) =>
            t.GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance) ?? FieldInfo(t.BaseType, name);

        public static object Field(object o, string name) => FieldInfo(o.GetType(), name).GetValue(o);

        public static void SetField(object o, string name, object value) => FieldInfo(o.GetType(), name).SetValue(o, value);

        public static T Field<T>(object o, string name) => (T)Field(o, name);

        /// <summary>Calls a form's event handler on the UI thread, as a click does.</summary>
        public static void Click(object form, string handler) =>
            Post(() => form.GetType().GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(form, new object[] { form, EventArgs.Empty }));

        /// <summary>A new empty folder under the test run's temp folder.</summary>
        public static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        public static bool WaitFor(Func<bool> condition, int seconds = 30)
        {
            var end = DateTime.Now.AddSeconds(seconds);
            while (DateTime.Now < end)
            {
                if (Run(condition)) return true;
                Thread.Sleep(100);
            }
            return false;
        }

        public static readonly List<Form> Opened = new List<Form>();

        public static T OpenForm<T>(int seconds = 30) where T : Form
        {
            T form = null;
            WaitFor(() => (form = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible)) != null, seconds);
            if (form != null) Opened.Add(form);
            return form;
        }

        /// <summary>Waits for a file or folder dialog and chooses <paramref name="path"/> in it, as a user does; null cancels.</summary>
        public static void Choose(string path, int seconds = 30)
        {
            Form form = null;
            Assert.True(WaitFor(() => (form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "DialogForm" && f.Visible)) != null, seconds));
            object dialog = Field(form, "owner");
            Post(() =>
            {
                if (path == null)
                    form.DialogResult = DialogResult.Cancel;
                else if (dialog is FolderBrowserDialog)
                {
                    SetField(dialog, "selectedPath", path);
                    form.DialogResult = DialogResult.OK;
                }
                else
                {
                    Field<ComboBox>(dialog, "fileNameComboBox").Text = path;
                    typeof(FileDialog).GetMethod("OnClickOpenSaveButton", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(dialog, new object[] { null, EventArgs.Empty });
                }
            });
            WaitFor(() => !form.Visible);
        }

        /// <summary>Waits for a message box, answers it with the button giving <paramref name="answer"/>, returns its text.</summary>
        public static string Answer(DialogResult answer = DialogResult.OK, int seconds = 30)
        {
            Form box = null;
            if (!WaitFor(() => (box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm" && f.Visible)) != null, seconds))
                return null;
            string text = Run(() => Field<string>(box, "msgbox_text"));
            Post(() => box.DialogResult = answer);
            WaitFor(() => !box.Visible);
            return text;
        }
    }

    /// <summary>
    /// The stand-in projectors every test talks to, on addresses of the network namespace the test
    /// run is in (stubs/netns.sh): two MP-WU5503 and one LP-EU5002.
    /// </summary>
    public static class Projectors
    {
        public static readonly List<Projector> All = new List<Projector>();
        public static readonly Projector P1, P2, P3;
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "projectors");

        static Projectors()
        {
            P1 = Add("127.0.0.2", "Projector-1", "MP-WU5503", 0xA091, 0x2032, 0x1D02);
            P2 = Add("127.0.0.3", "Projector-2", "MP-WU5503", 0xA091, 0x2032, 0x1D02);
            P3 = Add("127.0.0.4", "Projector-3", "LP-EU5002", 0x6111, 0x2032, 0x0500);
            Discovery.Start(All);
        }

        /// <summary>Switches a projector on; one that is not discoverable does not answer discovery, only a scan.</summary>
        public static Projector Add(string address, string name, string model, ushort c1005, ushort c1006, ushort c1007, bool discoverable = true)
        {
            Run("ip", "addr add " + address + "/32 dev lo");
            var p = new Projector(address, name, model, c1005, c1006, c1007, Path.Combine(Root, address));
            p.Start();
            if (discoverable) lock (All) All.Add(p);
            return p;
        }

        /// <summary>Takes a projector away for good: its ports close and its address goes.</summary>
        public static void Remove(Projector p)
        {
            lock (All) All.Remove(p);
            p.Stop();
            Silence(p, false);
            Run("ip", "addr del " + p.Address + "/32 dev lo");
        }

        /// <summary>Switches a projector off (or on again) as the network sees it: its address stays, its packets are dropped.</summary>
        public static void Silence(Projector p, bool silent)
        {
            foreach (string way in new[] { " -s ", " -d " })
                Run("iptables", (silent ? "-A" : "-D") + " INPUT" + way + p.Address + " -j DROP");
        }

        /// <summary>Makes a projector refuse FTP connections, or only the next one (or take them again), while its command port still answers.</summary>
        public static void RefuseFtp(Projector p, bool refused, bool once = false) =>
            Run("iptables", (refused ? "-A" : "-D") + " INPUT -d " + p.Address + " -p tcp --dport 21 --syn"
                + (once ? " -m limit --limit 1/hour --limit-burst 1" : "") + " -j REJECT --reject-with tcp-reset");

        /// <summary>A projector's transfer mode, as a Get of 0x2E00 on its command port reads it.</summary>
        public static int TransferMode(Projector p) =>
            p.Command(new byte[] { 0xBE, 0xEF, 0x03, 0x06, 0x00, 0x0E, 0xB3, 0x02, 0x00, 0x00, 0x2E, 0x00, 0x00 })[1];

        static void Run(string command, string args)
        {
            using (var process = Process.Start(new ProcessStartInfo(command, args) { UseShellExecute = false, RedirectStandardError = true }))
                process.WaitForExit();
        }

        /// <summary>Gives a projector a password file and, if a host is named, an unlock held by that host.</summary>
        public static void SetPassword(Projector p, string password, int errors = 0, string hint = "digits", string unlockedBy = null)
        {
            p.Password = DataFiles.CreatePasswordFile(Encoding.UTF8.GetBytes(password), errors, Encoding.UTF8.GetBytes(hint));
            string auth = Path.Combine(p.Folder, "authenticated.txt");
            if (unlockedBy == null) File.Delete(auth);
            else File.WriteAllText(auth, "host=" + unlockedBy);
        }

        /// <summary>What a projector's password file holds: the password, the error count and the hint.</summary>
        /// <summary>The keys the programs encrypt their password files with: the string in each one's Password.cs.</summary>
        public const string WindowsKey = "cloning_temp_file", MacKey = "YOUR_ARCHIVE_PASSWORD";

        public static (string Password, string Errors, string Hint) ReadPassword(Projector p, string key = WindowsKey)
        {
            var zip = new ZipFile(new MemoryStream(p.Password)) { Password = key };
            var root = XDocument.Load(zip.GetInputStream(zip.GetEntry("cloning_temporary.xml"))).Root.Element("ClPswdObject_");
            Func<string, string> bytes = tag => Encoding.UTF8.GetString(root.Element(tag).Elements("item").Select(i => byte.Parse(i.Value)).ToArray());
            return (bytes("Pass"), root.Element("ErrorCnt").Value, bytes("Hint"));
        }

        public static string UnlockedBy(Projector p)
        {
            string auth = Path.Combine(p.Folder, "authenticated.txt");
            return File.Exists(auth) ? File.ReadAllText(auth) : null;
        }

        /// <summary>Every projector back to no password, switched off and on (a program ended mid-query leaves transfer mode on).</summary>
        public static void Reset()
        {
            foreach (var p in All)
            {
                SetPassword(p, "", hint: "");
                p.PowerCycle();
            }
        }
    }
}
