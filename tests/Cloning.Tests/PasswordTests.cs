/*
 * Tests password set, unlock, lock, password reset and exit in the Windows Forms program, driving
 * its forms through App and Ui. Each test prepares the projectors and opens App, then waits for
 * the rows with WaitListed and checks them. It triggers a handler by name with Ui.Click, fills the
 * sheet that opens and answers the alerts. It finally asserts on table cells read by Column and on
 * Projectors. Every test calls Projectors.Reset when it finishes, so the next test starts from
 * that state.
 */
using System.Net;
using System.Windows.Forms;
using Microsoft.Win32;
using Projector_Data_Cloning_Application;
using Xunit;
using Column = Projector_Data_Cloning_Application.Class.ProjectorList_Column;

namespace Cloning.Tests
{
    /// <summary>
    /// Shares the "ui" collection with the macOS tests, so xUnit never runs these tests at the same
    /// time as those.
    /// </summary>
    [Collection("ui")]
    public class PasswordTests
    {
        /// <summary>
        /// Unlocks made from this machine are expected as "host=" plus this name.
        /// </summary>
        static readonly string Host = Dns.GetHostName();
        const string P1 = "127.0.0.2", P2 = "127.0.0.3";

        /// <summary>
        /// Polls up to 60 seconds until the row shows both the expected status and the expected
        /// lock status.
        /// </summary>
        static bool Shows(App app, string ip, string status, string lockStatus) =>
            Ui.WaitFor(() => app.Cell(ip, Column.Status) == status && app.Cell(ip, Column.Lock_Status) == lockStatus, 60);

        [Fact]
        public void Password_sets_a_new_password_and_hint_on_the_checked_projector()
        {
            // After Reset no projector has a password, as the first-screen test in MacTests
            // expects, so the sheet asks only for a new password and a hint.
            Projectors.Reset();
            using (var app = new App())
            {
                Assert.True(app.WaitListed(P1));
                app.Check(P1);
                Ui.Click(app.Form, "PasswordSet_Click_Async");
                var form = Ui.OpenForm<PasswordSet>();
                // Each Fill sets the listed fields and presses buttonOK. The three attempts check
                // an empty new password, then an empty hint, then a valid pair.
                App.Fill(form, "buttonOK", ("textNewPassword", ""), ("textHint", "digits"));
                Assert.Equal("New password is not entered.", Ui.Answer());
                App.Fill(form, "buttonOK", ("textNewPassword", "1234"), ("textHint", ""));
                Assert.Equal("Hint is not entered.", Ui.Answer());
                App.Fill(form, "buttonOK", ("textNewPassword", "1234"), ("textHint", "digits"));
                Assert.True(Shows(app, P1, "Password:Success", "Unlock"));
                Assert.Equal(("1234", "0", "digits"), Projectors.ReadPassword(Projectors.P1));
                // Here the unlock value must equal "host=" plus this machine's name exactly.
                Assert.Equal("host=" + Host, Projectors.UnlockedBy(Projectors.P1));
            }
            Projectors.Reset();
        }

        [Fact]
        public void Password_counts_each_wrong_current_password_and_the_third_prohibits()
        {
            Projectors.SetPassword(Projectors.P1, "1234");
            using (var app = new App())
            {
                Assert.True(app.WaitListed(P1));
                app.Check(P1);
                Ui.Click(app.Form, "PasswordSet_Click_Async");
                var form = Ui.OpenForm<PasswordSet>();
                // The empty current password is refused without counting: the first wrong attempt
                // below still brings the counter only to 1.
                App.Fill(form, "buttonOK", ("textCurrentPassword", ""), ("textNewPassword", "5678"), ("textHint", "new"));
                Assert.Equal("Current password is not entered.", Ui.Answer());
                for (int wrong = 1; wrong <= 3; wrong++)
                {
                    App.Fill(form, "buttonOK", ("textCurrentPassword", "0000"), ("textNewPassword", "5678"), ("textHint", "new"));
                    string message = Ui.Answer();
                    // The first two wrong attempts report an incorrect password; the third reports
                    // that setting this projector is prohibited.
                    Assert.StartsWith(wrong < 3 ? "Current password is incorrect." : "Could not set password. Setting of this projector is prohibited.", message);
                    Assert.True(Ui.WaitFor(() => Projectors.ReadPassword(Projectors.P1).Errors == wrong.ToString()));
                }
                // After the third failure the row shows Password:Error and Prohibited.
                Assert.True(Shows(app, P1, "Password:Error", "Prohibited"));
                // The prohibited projector keeps its old password.
                Assert.Equal("1234", Projectors.ReadPassword(Projectors.P1).Password);
            }
            Projectors.Reset();
        }

        [Fact]
        public void Password_replaces_the_password_when_the_current_one_is_right()
        {
            Projectors.SetPassword(Projectors.P1, "1234");
            using (var app = new App())
            {
                Assert.True(app.WaitListed(P1));
                app.Check(P1);
                Ui.Click(app.Form, "PasswordSet_Click_Async");
                App.Fill(Ui.OpenForm<PasswordSet>(), "buttonOK", ("textCurrentPassword", "1234"), ("textNewPassword", "5678"), ("textHint", "new"));
                Assert.True(Shows(app, P1, "Password:Success", "Unlock"));
                // A right current password replaces the password and hint and leaves the counter
                // at "0".
                Assert.Equal(("5678", "0", "new"), Projectors.ReadPassword(Projectors.P1));
            }
            Projectors.Reset();
        }

        [Fact]
        public void Unlock_with_the_right_password_leaves_this_host_unlock_on_the_projector()
        {
            Projectors.SetPassword(Projectors.P1, "1234");
            using (var app = new App())
            {
                Assert.True(app.WaitListed(P1));
                Assert.Equal("Lock", app.Cell(P1, Column.Lock_Status));
                app.Check(P1);
                Ui.Click(app.Form, "Unlock_Click");
                // Unlock opens PasswordAuth, whose OK button is btnOK rather than buttonOK.
                App.Fill(Ui.OpenForm<PasswordAuth>(), "btnOK", ("textPassword", "1234"));
                Assert.True(Shows(app, P1, "Unlock:Success", "Unlock"));
                Assert.Equal("host=" + Host, Projectors.UnlockedBy(Projectors.P1));
            }
            Projectors.Reset();
        }

        [Fact]
        public void Unlock_counts_wrong_passwords_cancel_leaves_it_locked_and_the_third_prohibits()
        {
            Projectors.SetPassword(Projectors.P1, "1234");
            using (var app = new App())
            {
                Assert.True(app.WaitListed(P1));
                app.Check(P1);
                Ui.Click(app.Form, "Unlock_Click");
                var form = Ui.OpenForm<PasswordAuth>();
                App.Fill(form, "btnOK", ("textPassword", "0000"));
                Assert.Equal("The password is incorrect. Please enter the correct password.", Ui.Answer());
                // One wrong entry raises the projector's error counter to 1.
                Assert.True(Ui.WaitFor(() => Projectors.ReadPassword(Projectors.P1).Errors == "1"));
                App.Fill(form, "btnCancel");
                // Cancel shows Unlock:Cancel and keeps Lock. The counter is not cleared by it,
                // since the next two wrong attempts bring it to 3.
                Assert.True(Shows(app, P1, "Unlock:Cancel", "Lock"));
                Assert.Null(Projectors.UnlockedBy(Projectors.P1));

                Ui.Click(app.Form, "Unlock_Click");
                form = Ui.OpenForm<PasswordAuth>();
                App.Fill(form, "btnOK", ("textPassword", "0000"));
                // The second wrong attempt, at a counter of 2, carries a further sentence about
                // failing once more; StartsWith ignores the rest.
                Assert.StartsWith("The password is incorrect. Please enter the correct password. If authentication fails once", Ui.Answer());
                App.Fill(form, "btnOK", ("textPassword", "0000"));
                // The third wrong attempt reports the prohibition.
                Assert.Equal("The password is incorrect. Setting of this projector is prohibited.", Ui.Answer());
                Assert.True(Shows(app, P1, "Unlock:Error", "Prohibited"));
                Assert.Equal("3", Projectors.ReadPassword(Projectors.P1).Errors);
            }
            Projectors.Reset();
        }

        [Fact]
        public void Lock_removes_this_host_unlock_and_shows_another_host_unlock_as_Occupied()
        {
            Projectors.SetPassword(Projectors.P1, "1234", unlockedBy: Host);
            Projectors.SetPassword(Projectors.P2, "1234", unlockedBy: Host);
            using (var app = new App())
            {
                Assert.True(app.WaitListed(P1, P2));
                Assert.Equal("Unlock", app.Cell(P1, Column.Lock_Status));
                Assert.Equal("Unlock", app.Cell(P2, Column.Lock_Status));
                // Another host unlocks Projector-2 in the meantime.
                Projectors.SetPassword(Projectors.P2, "1234", unlockedBy: "another-host");
                app.Check(P1, P2);
                Ui.Click(app.Form, "Lock_Click");
                Assert.True(Shows(app, P1, "Lock:Success", "Lock"));
                // P2 is not locked because another host holds it: the status is Lock:Error and the
                // lock status is Occupied.
                Assert.True(Shows(app, P2, "Lock:Error", "Occupied"));
                Assert.Null(Projectors.UnlockedBy(Projectors.P1));
                Assert.Equal("host=another-host", Projectors.UnlockedBy(Projectors.P2));
            }
            Projectors.Reset();
        }

        [Fact]
        public void Password_Reset_appears_only_after_the_switch_and_clears_the_password()
        {
            // What Program.Main does for -PasswordResetEnable.
            using (var key = Registry.CurrentUser.CreateSubKey(@"Software\Norverix\ProjectorDataCloningApplication"))
                key.SetValue("PasswordResetEnable", "1");
            // The registry value is written before App starts, so the form it opens comes up with
            // the switch on.
            Projectors.SetPassword(Projectors.P1, "1234");
            using (var app = new App())
            {
                // With the value set, the menu item is available on the new form.
                Assert.True(Ui.Run(() => Ui.Field<ToolStripMenuItem>(app.Form, "passwordResetToolStripMenuItem").Available));
                Assert.True(app.WaitListed(P1));
                app.Check(P1);
                Ui.Click(app.Form, "passwordResetToolStripMenuItem_Click");
                // Password reset reports Password reset:Success and No password without asking for
                // the current password.
                Assert.True(Shows(app, P1, "Password reset:Success", "No password"));
                Assert.Equal(("", "0", ""), Projectors.ReadPassword(Projectors.P1));
            }
            // The switch lasts one run: the exit removes it.
            using (var app = new App())
                Assert.False(Ui.Run(() => Ui.Field<ToolStripMenuItem>(app.Form, "passwordResetToolStripMenuItem").Available));
            Projectors.Reset();
        }

        [Fact]
        public void Exit_asks_first_refuses_during_an_operation_and_locks_what_this_host_unlocked()
        {
            Projectors.SetPassword(Projectors.P1, "1234", unlockedBy: Host);
            using (var app = new App())
            {
                // Waits for all three rows, the third listed by its literal address.
                Assert.True(app.WaitListed(P1, P2, "127.0.0.4"));
                Assert.Equal("Unlock", app.Cell(P1, Column.Lock_Status));

                Ui.Click(app.Form, "Close_ToolStripMenuItem_Click");
                // Answering Cancel keeps the form open, as the IsDisposed check shows.
                Assert.Equal("Are you sure you want to exit the application?", Ui.Answer(DialogResult.Cancel));
                Assert.False(Ui.Run(() => app.Form.IsDisposed));

                // The window's close box while a Read runs.
                app.Check(P2);
                // Read needs a destination folder, and the temporary directory is used for it.
                Ui.Run(() => Ui.Field<Control>(app.Form, "Read_Text").Text = System.IO.Path.GetTempPath());
                Ui.Click(app.Form, "Read_ClickAsync");
                // Closing is requested while Read runs; it is refused with an alert, and the Read
                // still completes.
                Ui.Post(() => app.Form.Close());
                Assert.Equal("You can not close the form until processing is complete.", Ui.Answer());
                Assert.True(Ui.WaitFor(() => app.Cell(P2, Column.Status) == "Read:Completed", 60));

                // Dispose is called inside the using so that the form's disposal can be checked
                // before the block ends.
                app.Dispose();
                Assert.True(Ui.Run(() => app.Form.IsDisposed));
            }
            // Leaving the program removed the unlock this machine held on P1.
            Assert.Null(Projectors.UnlockedBy(Projectors.P1));
            Projectors.Reset();
        }
    }
}
