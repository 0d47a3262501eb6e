/*
 * Checks the main window's automatic listing against the projectors that Projectors starts. They
 * fill rows with name and model, and Discovery Reset finds one added later. A projector whose
 * packets are dropped turns grey and unchecked, and black again once it answers. Lock Status
 * follows a password change after its refresh button. Each test opens its own App and closes it
 * when leaving the using block.
 */
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using System.Text;
using ProjectorStandin;
using Xunit;
using Column = Projector_Data_Cloning_Application.Class.ProjectorList_Column;

namespace Cloning.Tests
{
    /// <summary>
    /// The "ui" collection runs these tests one at a time with the other UI tests, all sharing the
    /// one UI thread of Ui.
    /// </summary>
    [Collection("ui")]
    public class DiscoveryTests
    {
        [Fact]
        public void Discovery_lists_every_projector_and_Discovery_Reset_searches_again()
        {
            using (var app = new App())
            {
                // WaitListed polls for up to 60 s until each row has a non-empty Lock Status, so
                // the name and model cells below are read only after the row is filled.
                Assert.True(app.WaitListed(Projectors.P1.Address, Projectors.P2.Address, Projectors.P3.Address));
                Assert.Equal("Projector-1", app.Cell("127.0.0.2", Column.Name));
                Assert.Equal("MP-WU5503", app.Cell("127.0.0.2", Column.Model));
                Assert.Equal("Projector-3", app.Cell("127.0.0.4", Column.Name));
                Assert.Equal("LP-EU5002", app.Cell("127.0.0.4", Column.Model));

                // A projector switched on later is found at once by Discovery Reset, not at the next 30 s search.
                var late = Projectors.Add("127.0.0.5", "Projector-4", "LP-EU5002", 0x6111, 0x2032, 0x0500);
                try
                {
                    // Ui.Click posts the handler and returns at once, so the new row is polled
                    // for, up to 10 s.
                    Ui.Click(app.Form, "discoveryResetToolStripMenuItem_Click");
                    Assert.True(Ui.WaitFor(() => app.Cell("127.0.0.5", Column.Name) == "Projector-4", 10));
                }
                finally { Projectors.Remove(late); }
            }
        }

        [Fact]
        public void A_projector_that_stops_answering_is_greyed_and_unchecked()
        {
            // Added before the window opens and discoverable, so the first discovery lists it with
            // the others.
            var gone = Projectors.Add("127.0.0.6", "Projector-5", "MP-WU5503", 0xA091, 0x2032, 0x1D02);
            using (var app = new App())
            {
                Assert.True(app.WaitListed(gone.Address));
                app.Check(gone.Address);
                Assert.True(app.Row(gone.Address).Checked);
                // Silence drops the address's packets in both directions; within 40 s the row must
                // both lose its check and turn grey.
                Projectors.Silence(gone, true);
                Assert.True(Ui.WaitFor(() => !app.Row(gone.Address).Checked
                    && app.Row(gone.Address).SubItems[(int)Column.Checkbox].ForeColor == Color.Gray, 40));
                Assert.Equal(("", "Unknown"), (app.Cell(gone.Address, Column.Name), app.Cell(gone.Address, Column.Model)));
                // A grey row cannot be checked again (the form's own ItemCheck rule; Mono does not
                // apply the rule's answer to a check made from code, so the handler is asked directly).
                var args = new ItemCheckEventArgs(Ui.Run(() => app.Row(gone.Address).Index), CheckState.Checked, CheckState.Unchecked);
                // Run inside Ui.Run, so the handler has set args.NewValue on the UI thread before
                // the assertion reads it.
                Ui.Run(() => app.Form.GetType().GetMethod("listView1_ItemCheck", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(app.Form, new object[] { app.List, args }));
                Assert.Equal(CheckState.Unchecked, args.NewValue);
                // Letting the packets through again must bring the row back to black without
                // restarting the window.
                Projectors.Silence(gone, false);
                Assert.True(Ui.WaitFor(() => app.Row(gone.Address).SubItems[(int)Column.Checkbox].ForeColor == Color.Black, 40));
            }
            Projectors.Remove(gone);
        }

        [Fact]
        public void Lock_Status_is_filled_for_each_row_and_refreshed_by_its_button()
        {
            using (var app = new App())
            {
                Assert.True(app.WaitListed(Projectors.P1.Address));
                Assert.Equal("No password", app.Cell("127.0.0.2", Column.Lock_Status));
                // Only P1 gets a password, with an error count of 0, while P2 keeps none, so after
                // the refresh the two rows must show different values.
                Projectors.P1.Password = DataFiles.CreatePasswordFile(Encoding.UTF8.GetBytes("1234"), 0, Encoding.UTF8.GetBytes("digits"));
                // The finally block's Reset returns every projector to no password and
                // power-cycles it, so later tests start from the same state.
                try
                {
                    Ui.Click(app.Form, "btnLockStatusRefresh_Click");
                    Assert.True(Ui.WaitFor(() => app.Cell("127.0.0.2", Column.Lock_Status) == "Lock"
                        && app.Cell("127.0.0.3", Column.Lock_Status) == "No password", 30));
                }
                finally { Projectors.Reset(); }
            }
        }
    }
}
