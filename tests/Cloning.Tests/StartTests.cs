/*
 * Checks the main window's layout and the about box, then tests PJCommand against a local TCP
 * listener that plays the projector. In the listener tests a server task reads each 13-byte
 * command frame and sends chosen replies, while the test thread calls PJCommand_init and
 * GetCloningTransferMode on the same port. The second listener test times a reply to arrive after
 * PJCommand's wait, then checks that the next call returns the next reply, not the stale one.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using Projector_Data_Cloning_Application;
using Xunit;

namespace Cloning.Tests
{
    [Collection("ui")]
    public class StartTests
    {
        [Fact]
        public void Main_window_opens_with_its_six_columns_menus_and_buttons()
        {
            using (var app = new App())
            {
                // Header texts are read on the UI thread; the first column has an empty header.
                var columns = Ui.Run(() => app.List.Columns.Cast<ColumnHeader>().Select(c => c.Text).ToArray());
                Assert.Equal(new[] { "", "Projector Name", "Model Name", "IPAddress", "Status", "Lock Status" }, columns);
                foreach (var button in new[] { "Read", "Write", "Unlock", "Lock", "Password_Set" })
                    Assert.True(Ui.Run(() => Ui.Field<Button>(app.Form, button).Visible), button);
                var menus = Ui.Run(() => Ui.Field<MenuStrip>(app.Form, "menuStrip1").Items.Cast<ToolStripItem>().Select(m => m.Text).ToArray());
                Assert.Equal(new[] { "&File", "&Option", "&Help" }, menus);
            }
        }

        [Fact]
        public void Help_Version_shows_the_about_box_with_the_version()
        {
            using (var app = new App())
            {
                Ui.Click(app.Form, "VersionToolStripMenuItem_Click");
                // Finds the open Version form shown by the menu click.
                var about = Ui.OpenForm<Projector_Data_Cloning_Application.Version>();
                Assert.NotNull(about);
                string text = Ui.Run(() => string.Join(" ", about.Controls.OfType<Label>().Select(l => l.Text)));
                Assert.Contains("Projector Data Cloning Application", text);
                // The text must carry the assembly version of the application itself.
                Assert.Contains("Version " + typeof(Main).Assembly.GetName().Version, text);
                // Posted rather than run, and the form's closing is then awaited by polling
                // Visible.
                Ui.Post(() => about.AcceptButton.PerformClick());
                Assert.True(Ui.WaitFor(() => !about.Visible));
            }
        }

        [Fact]
        public void PJCommand_Get_sends_the_frame_built_by_HTCPJCMD()
        {
            var listener = new TcpListener(IPAddress.Loopback, 9720);
            listener.Start();
            try
            {
                var frame = new byte[13];
                var server = System.Threading.Tasks.Task.Run(() =>
                {
                    using (var s = listener.AcceptSocket())
                    {
                        // Receive may return fewer bytes than asked, so it loops until the whole
                        // 13-byte frame has arrived.
                        for (int got = 0; got < 13; ) got += s.Receive(frame, got, 13 - got, SocketFlags.None);
                        // The reply from which GetCloningTransferMode must produce the value 1.
                        s.Send(new byte[] { 0x1D, 0x01, 0x00 });
                    }
                });
                var pj = new PJCommand("127.0.0.1");
                Assert.True(pj.PJCommand_init());
                ushort value = 0;
                Assert.True(pj.GetCloningTransferMode(ref value));
                Assert.Equal(1, value);
                // Waiting on the server makes sure the frame is fully received, and rethrows any
                // server error, before it is compared.
                server.Wait();
                // The exact bytes GetCloningTransferMode sent.
                Assert.Equal(new byte[] { 0xBE, 0xEF, 0x03, 0x06, 0x00, 0x0E, 0xB3, 0x02, 0x00, 0x00, 0x2E, 0x00, 0x00 }, frame);
            }
            finally { listener.Stop(); }
        }

        [Fact]
        public void PJCommand_takes_a_late_reply_before_it_sends_the_next_command()
        {
            var listener = new TcpListener(IPAddress.Loopback, 9720);
            listener.Start();
            try
            {
                var server = System.Threading.Tasks.Task.Run(() =>
                {
                    using (var s = listener.AcceptSocket())
                    {
                        var frame = new byte[13];
                        // Reads one full 13-byte command into frame, looping over partial
                        // receives.
                        Action read = () => { for (int got = 0; got < 13; ) got += s.Receive(frame, got, 13 - got, SocketFlags.None); };
                        byte[] late = { 0x1D, 0x01, 0x00 }, next = { 0x1D, 0x02, 0x00 };
                        read();
                        System.Threading.Thread.Sleep(6000);   // the first reply comes after the 5 s wait
                        // A next command already sent is answered in the same packet.
                        if (s.Available >= 13) { read(); s.Send(late.Concat(next).ToArray()); }
                        else { s.Send(late); read(); s.Send(next); }
                    }
                });
                var pj = new PJCommand("127.0.0.1");
                Assert.True(pj.PJCommand_init());
                ushort value = 0;
                // The first call gets no reply within its wait and fails.
                Assert.False(pj.GetCloningTransferMode(ref value));
                // This call sees the value 2 instead of 1 only if the late reply was dropped.
                Assert.True(pj.GetCloningTransferMode(ref value));
                Assert.Equal(2, value);
                server.Wait();
            }
            finally { listener.Stop(); }
        }
    }
}
