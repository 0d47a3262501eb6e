/*
 * Tests the list side of the main window. Manual discovery through the Add_projector dialog scans
 * an address range, adds and learns models, keeps its input rules and can be cancelled. The
 * selection menu items leave grey rows unchecked, and column header clicks sort the rows. Handle
 * calls a private handler directly, with no posting, so callers wrap it in Ui.Run and read the
 * event args right after. Checked gives the checked rows' addresses sorted, so comparisons do not
 * depend on list order. Addresses keeps the displayed order, which the sorting test compares.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Projector_Data_Cloning_Application;
using Xunit;
using Column = Projector_Data_Cloning_Application.Class.ProjectorList_Column;

namespace Cloning.Tests
{
    [Collection("ui")]
    public class ListTests
    {
        /// <summary>
        /// The form is passed as sender, as Ui.Click does, but the call is synchronous on the
        /// calling thread.
        /// </summary>
        static void Handle(object form, string handler, object args) =>
            form.GetType().GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new[] { form, args });

        static string[] Checked(App app) =>
            Ui.Run(() => app.List.Items.Cast<ListViewItem>().Where(i => i.Checked).Select(i => i.SubItems[(int)Column.IPAddress].Text).OrderBy(s => s).ToArray());

        static string[] Addresses(App app) =>
            Ui.Run(() => app.List.Items.Cast<ListViewItem>().Select(i => i.SubItems[(int)Column.IPAddress].Text).ToArray());

        [Fact]
        public void Manual_discovery_adds_the_projectors_found_in_the_range_and_learns_new_models()
        {
            // Neither answers discovery; one is of a model 001's lists do not know.
            var known = Projectors.Add("127.0.0.7", "Projector-7", "MP-WU5503", 0xA091, 0x2032, 0x1D02, discoverable: false);
            // Its middle code differs from the known projector's; the three codes written as hex
            // and joined, A091 + 2099 + 1D02, give the key "A09120991D02" looked up after the
            // restart.
            var learned = Projectors.Add("127.0.0.8", "Projector-8", "MP-NEW01", 0xA091, 0x2099, 0x1D02, discoverable: false);
            try
            {
                using (var app = new App())
                {
                    Ui.Click(app.Form, "Add_projector_ToolStripMenuItem_Click");
                    var form = Ui.OpenForm<Add_projector>();
                    App.Fill(form, "Start", ("S_IPBox1", "127"), ("S_IPBox2", "0"), ("S_IPBox3", "0"), ("S_IPBox4", "1"), ("E_IP", "8"));
                    Assert.True(Ui.WaitFor(() => Ui.Field<Label>(form, "Status_Label").Text == "Completed", 60));
                    Assert.Equal("MP-WU5503", app.Cell("127.0.0.7", Column.Model));
                    Assert.Equal("MP-NEW01", app.Cell("127.0.0.8", Column.Model));
                    // An address that was already listed and lies in the range keeps its model.
                    Assert.Equal("MP-WU5503", app.Cell("127.0.0.2", Column.Model));
                    Ui.Post(() => Ui.Field<Button>(form, "Close_Form").PerformClick());
                    // The dialog is closed and disposed before App.Dispose runs the exit path.
                    Assert.True(Ui.WaitFor(() => form.IsDisposed));
                }
                // The learned model table is written on exit and read at the next start.
                Assert.True(File.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Norverix", "model_name_table.zip")));
                // A second window reads the table written at the first one's exit; auto_Table is
                // static, so the lookup sees what the new start loaded.
                using (var app = new App())
                    Assert.Equal("MP-NEW01", Main.auto_Table.Model_Table_Check_string("A09120991D02"));
            }
            finally { Projectors.Remove(known); Projectors.Remove(learned); }
        }

        [Fact]
        public void Manual_discovery_keeps_its_input_rules_and_Cancel_stops_a_scan_it_will_not_close_during()
        {
            var last = Projectors.Add("127.0.0.9", "Projector-9", "MP-WU5503", 0xA091, 0x2032, 0x1D02, discoverable: false);
            try
            {
                using (var app = new App())
                {
                    Ui.Click(app.Form, "Add_projector_ToolStripMenuItem_Click");
                    var form = Ui.OpenForm<Add_projector>();
                    var letter = new KeyPressEventArgs('a');
                    var digit = new KeyPressEventArgs('7');
                    // Both key presses go through the handler on the UI thread: the letter is
                    // marked handled, so it is dropped, and the digit passes.
                    Ui.Run(() => { Handle(form, "S_IPBox1_KeyPress", letter); Handle(form, "S_IPBox1_KeyPress", digit); });
                    Assert.True(letter.Handled);
                    Assert.False(digit.Handled);
                    // An entry of 300 in the first box becomes 255, and the end address's first
                    // box E_IP1 shows the same 255, so the end range follows the start's first
                    // number.
                    App.Fill(form, "Start", ("S_IPBox1", "300"), ("S_IPBox2", "0"), ("S_IPBox3", "0"), ("S_IPBox4", "1"), ("E_IP", "9"));
                    Assert.Equal("255", Ui.Run(() => Ui.Field<TextBox>(form, "S_IPBox1").Text));
                    Assert.Equal("255", Ui.Run(() => Ui.Field<TextBox>(form, "E_IP1").Text));
                    // The next input waits until Start is enabled again.
                    Ui.WaitFor(() => Ui.Field<Button>(form, "Start").Enabled);
                    // Pasted text that is no number stays for Start to refuse.
                    Assert.Null(Ui.Run(() => { try { Ui.Field<TextBox>(form, "S_IPBox1").Text = "1a"; return null; } catch (Exception e) { return e; } }));
                    // Start is posted because its refusal opens a modal message box, which
                    // Ui.Answer then reads and closes.
                    Ui.Post(() => Ui.Field<Button>(form, "Start").PerformClick());
                    Assert.Equal("The entered content is invalid.", Ui.Answer());

                    // A valid range is started again; Cancel and a close are both posted while the
                    // scan runs.
                    App.Fill(form, "Start", ("S_IPBox1", "127"), ("S_IPBox2", "0"), ("S_IPBox3", "0"), ("S_IPBox4", "1"), ("E_IP", "9"));
                    Ui.Post(() => Ui.Field<Button>(form, "Cancel").PerformClick());
                    Ui.Post(() => form.Close());
                    // The close is refused with this box while processing goes on; after the
                    // Cancel, Start is enabled again and the label reads Canceled.
                    Assert.Equal("You can not close the form until processing is complete.", Ui.Answer());
                    Assert.True(Ui.WaitFor(() => Ui.Field<Button>(form, "Start").Enabled));
                    Assert.Equal("Canceled", Ui.Run(() => Ui.Field<Label>(form, "Status_Label").Text));
                    Assert.Null(app.Row("127.0.0.9"));
                    // Once the scan is over, the same close succeeds and disposes the form.
                    Ui.Post(() => form.Close());
                    Assert.True(Ui.WaitFor(() => form.IsDisposed));
                }
            }
            finally { Projectors.Remove(last); }
        }

        [Fact]
        public void Select_all_Cancel_all_and_Target_Model_select_leave_offline_rows_alone()
        {
            var gone = Projectors.Add("127.0.0.11", "Projector-11", "MP-WU5503", 0xA091, 0x2032, 0x1D02);
            using (var app = new App())
            {
                Assert.True(app.WaitListed("127.0.0.2", "127.0.0.3", "127.0.0.4", gone.Address));
                Projectors.Silence(gone, true);
                // The row must be grey before the menu items run, so they see it as offline.
                Assert.True(Ui.WaitFor(() => app.Row(gone.Address).SubItems[(int)Column.Checkbox].ForeColor == Color.Gray, 40));

                Ui.Click(app.Form, "SelectToolStripMenuItem_Click");
                Assert.True(Ui.WaitFor(() => Checked(app).SequenceEqual(new[] { "127.0.0.2", "127.0.0.3", "127.0.0.4" })));
                Ui.Click(app.Form, "CancelCToolStripMenuItem_Click");
                Assert.True(Ui.WaitFor(() => Checked(app).Length == 0));

                Ui.Run(() => Ui.Field<Label>(app.Form, "lbModelName").Text = "MP-WU5503");
                Ui.Click(app.Form, "TargetModelSelectMenuItem_Click");
                Assert.True(Ui.WaitFor(() => Checked(app).SequenceEqual(new[] { "127.0.0.2", "127.0.0.3" })));
            }
            Projectors.Remove(gone);
        }

        [Fact]
        public void A_column_header_click_sorts_by_that_column_and_a_second_click_reverses()
        {
            var tenth = Projectors.Add("127.0.0.10", "Projector-10", "LP-EU5002", 0x6111, 0x2032, 0x0500);
            try
            {
                using (var app = new App())
                {
                    Assert.True(app.WaitListed("127.0.0.2", "127.0.0.3", "127.0.0.4", tenth.Address));
                    // The same args object is used for both clicks on the address column.
                    var byAddress = new ColumnClickEventArgs((int)Column.IPAddress);
                    Ui.Run(() => Handle(app.Form, "listView1_ColumnClick", byAddress));
                    Assert.Equal(new[] { "127.0.0.2", "127.0.0.3", "127.0.0.4", "127.0.0.10" }, Addresses(app));
                    // A second click on the same column reverses the order.
                    Ui.Run(() => Handle(app.Form, "listView1_ColumnClick", byAddress));
                    Assert.Equal(new[] { "127.0.0.10", "127.0.0.4", "127.0.0.3", "127.0.0.2" }, Addresses(app));

                    // Another column keeps the direction (descending now): checked rows first.
                    app.Check("127.0.0.3");
                    var byCheck = new ColumnClickEventArgs((int)Column.Checkbox);
                    // With the direction still descending, the one checked row sorts first; the
                    // next click on the same column puts it last.
                    Ui.Run(() => Handle(app.Form, "listView1_ColumnClick", byCheck));
                    Assert.Equal("127.0.0.3", Addresses(app).First());
                    Ui.Run(() => Handle(app.Form, "listView1_ColumnClick", byCheck));
                    Assert.Equal("127.0.0.3", Addresses(app).Last());
                }
            }
            finally { Projectors.Remove(tenth); }
        }
    }
}
