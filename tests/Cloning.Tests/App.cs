using System;
using System.Linq;
using System.Windows.Forms;
using Projector_Data_Cloning_Application;
using Column = Projector_Data_Cloning_Application.Class.ProjectorList_Column;

namespace Cloning.Tests
{
    /// <summary>The Windows Forms program's main window, opened as Program.Main opens it, and closed through File > Exit.</summary>
    public sealed class App : IDisposable
    {
        public readonly Main Form;

        public App()
        {
            Form = Ui.Run(() => { var m = new Main(); m.Show(); return m; });
        }

        public ListView List => Ui.Field<ListView>(Form, "listView1");

        public string Cell(string ip, Column column) =>
            Ui.Run(() => List.Items.Cast<ListViewItem>().Where(i => i.SubItems[(int)Column.IPAddress].Text == ip)
                .Select(i => i.SubItems[(int)column].Text).FirstOrDefault());

        public ListViewItem Row(string ip) =>
            Ui.Run(() => List.Items.Cast<ListViewItem>().FirstOrDefault(i => i.SubItems[(int)Column.IPAddress].Text == ip));

        /// <summary>Checks exactly the rows of these addresses, as clicks on their boxes do.</summary>
        public void Check(params string[] ips) =>
            Ui.Run(() => { foreach (ListViewItem i in List.Items) i.Checked = ips.Contains(i.SubItems[(int)Column.IPAddress].Text); });

        /// <summary>Waits until discovery and the status worker have filled the row of each address.</summary>
        public bool WaitListed(params string[] ips) =>
            Ui.WaitFor(() => ips.All(ip => List.Items.Cast<ListViewItem>().Any(i =>
                i.SubItems[(int)Column.IPAddress].Text == ip && i.SubItems[(int)Column.Lock_Status].Text != "")), 60);

        /// <summary>Fills in a dialog's text boxes and clicks one of its buttons.</summary>
        public static void Fill(Form dialog, string button, params (string Box, string Text)[] boxes)
        {
            Ui.WaitFor(() => dialog.Enabled);   // a dialog is disabled while it writes to the projector
            Ui.Run(() => { foreach (var b in boxes) Ui.Field<TextBox>(dialog, b.Box).Text = b.Text; });
            Ui.Post(() => Ui.Field<Button>(dialog, button).PerformClick());
        }

        public void Dispose()
        {
            // Discovery answers still on their way would reach the closed window from the thread
            // pool and end the test process; the search stops first, as it would before an exit.
            Ui.Run(() =>
            {
                Ui.Field<Timer>(Form, "discoverySendPacketTimer").Stop();
                Ui.Field<System.Net.Sockets.UdpClient>(Form, "udpClient")?.Close();
            });
            System.Threading.Thread.Sleep(500);
            for (int i = 0; i < 60 && !Ui.Run(() => Form.IsDisposed); i++)
            {
                Ui.Click(Form, "Close_ToolStripMenuItem_Click");
                string text = Ui.Answer(DialogResult.OK, 10);
                if (text == null || text.StartsWith("Are you sure")) Ui.WaitFor(() => Form.IsDisposed, 30);
                else System.Threading.Thread.Sleep(1000);
            }
        }
    }
}
