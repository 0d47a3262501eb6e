/*
 * Drives the macOS program through its text console to test password setting, unlocking, locking,
 * password reset, the options and version sheets, and exit. Each test prepares projector state
 * through Projectors, starts a MacApp with Start and selects rows with Check. It then alternates
 * Send with Await or Answer, and asserts both on what the program prints and on what Projectors
 * reports afterwards. Start, Check and Shows wrap MacApp's polling so that each step waits for the
 * table to settle instead of sleeping. Table cells are read by position: 0 is the check mark, 3
 * the address, 4 the status and 5 the lock status.
 */
using System.Linq;
using System.Net;
using Xunit;

namespace Cloning.Tests
{
    /// <summary>
    /// xUnit never runs tests of the same collection in parallel, so these tests never share
    /// projectors or the console with another "ui" test running at the same moment.
    /// </summary>
    [Collection("ui")]
    public class MacPasswordTests : System.IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test and disposes it afterwards, so Reset runs both
        /// before and after every test here.
        /// </summary>
        public MacPasswordTests() { Projectors.Reset(); }
        public void Dispose() { Projectors.Reset(); }

        /// <summary>
        /// Unlocks made from this machine are checked against a value ending in "host=" plus this
        /// name.
        /// </summary>
        static readonly string Host = Dns.GetHostName();
        /// <summary>
        /// The first two projectors by address; the third is taken from Projectors.P3.Address where
        /// it is needed.
        /// </summary>
        const string P1 = "127.0.0.2", P2 = "127.0.0.3";

        /// <summary>
        /// Starts the program with the given switches and returns it once the table lists all three
        /// projectors with a lock status and the main buttons are enabled. Row returns null for a
        /// row not yet printed, so ?[5] makes the length test false instead of throwing, and
        /// &amp;&amp; keeps Ready from running until the rows are there. On timeout the assertion
        /// message carries the whole console output.
        /// </summary>
        static MacApp Start(params string[] args)
        {
            var mac = new MacApp(args);
            Assert.True(mac.WaitFor(() => new[] { P1, P2, Projectors.P3.Address }.All(ip => mac.Row(ip)?[5].Length > 0), 60) && mac.Ready(), mac.ToString());
            return mac;
        }

        /// <summary>
        /// Checks each address by its 1-based row number, as the "check" command takes it, then
        /// waits until every one of them shows "[x]". For rows at positions 0 and 1 the commands
        /// are "check 1" and "check 2"; an address missing from the latest table gives FindIndex -1
        /// and so "check 0".
        /// </summary>
        static void Check(MacApp mac, params string[] ips)
        {
            foreach (var ip in ips)
                mac.Send("check " + (mac.Table().FindIndex(r => r[3] == ip) + 1));
            Assert.True(mac.WaitFor(() => ips.All(ip => mac.Row(ip)[0] == "[x]")));
        }

        /// <summary>
        /// Polls for up to 60 seconds until the row shows both the expected status in column 4 and
        /// the expected lock status in column 5.
        /// </summary>
        static bool Shows(MacApp mac, string ip, string status, string lockStatus) =>
            mac.WaitFor(() => mac.Row(ip)[4] == status && mac.Row(ip)[5] == lockStatus, 60);

        [Fact]
        public void Mac_Password_sets_a_new_password_and_hint_and_refuses_empty_entries()
        {
            using (var mac = Start())
            {
                Check(mac, P1);
                mac.Send("click PasswordButton");
                // Await moves the mark past the sheet header, so the Answer calls below only see
                // alerts printed after the sheet opened.
                mac.Await("=== Sheet: PassSet");
                mac.Send("click OKState");
                // The empty fields are refused in order: first the new password, then the hint,
                // each with its own alert.
                Assert.Contains("New password is not entered.", mac.Answer());
                mac.Send("type NewPassword 1234");
                mac.Send("click OKState");
                Assert.Contains("Hint is not entered.", mac.Answer());
                mac.Send("type Hint digits");
                mac.Send("click OKState");
                Assert.NotNull(mac.Await("=== Closed: PassSet"));
                Assert.True(Shows(mac, P1, "Password:Success", "Unlock"), mac.ToString());
                // The tuple is password, error count and hint, so the typed values come back with
                // a count of "0".
                Assert.Equal(("1234", "0", "digits"), Projectors.ReadPassword(Projectors.P1, Projectors.MacKey));
                // Only the end of the value is compared, and == true turns a null from a projector
                // nobody unlocked into false.
                Assert.True(mac.WaitFor(() => Projectors.UnlockedBy(Projectors.P1)?.EndsWith("host=" + Host) == true));
            }
        }

        [Fact]
        public void Mac_Password_counts_each_wrong_current_password_and_the_third_prohibits()
        {
            // The projector already has a password, so the sheet needs the current one and each
            // wrong entry counts.
            Projectors.SetPassword(Projectors.P1, "1234");
            using (var mac = Start())
            {
                Check(mac, P1);
                mac.Send("click PasswordButton");
                mac.Await("=== Sheet: PassSet");
                for (int wrong = 1; wrong <= 3; wrong++)
                {
                    // All three fields are retyped each round, so the wrong current password is
                    // the only thing that can cause the refusal.
                    foreach (var entry in new[] { "CurrentPassword 0000", "NewPassword 5678", "Hint new" })
                        mac.Send("type " + entry);
                    mac.Send("click OKState");
                    // Rounds 1 and 2 report an incorrect password; round 3 reports that setting
                    // failed, and the sheet then closes without another click.
                    Assert.Contains(wrong < 3 ? "Current password is incorrect." : "Could not set password.", mac.Answer());
                    // The projector's error counter follows the round number: 1, then 2, then 3.
                    Assert.True(mac.WaitFor(() => Projectors.ReadPassword(Projectors.P1, Projectors.MacKey).Errors == wrong.ToString()), mac.ToString());
                }
                Assert.NotNull(mac.Await("=== Closed: PassSet"));
                Assert.True(mac.WaitFor(() => mac.Row(P1)[5] == "Prohibited"), mac.ToString());
                // The prohibited projector keeps its old password.
                Assert.Equal("1234", Projectors.ReadPassword(Projectors.P1, Projectors.MacKey).Password);
            }
        }

        [Fact]
        public void Mac_Unlock_counts_wrong_passwords_cancel_leaves_it_locked_and_the_right_one_unlocks()
        {
            Projectors.SetPassword(Projectors.P1, "1234");
            using (var mac = Start())
            {
                // With a password set and no unlock recorded, the projector starts out as Lock.
                Assert.Equal("Lock", mac.Row(P1)[5]);
                Check(mac, P1);
                mac.Send("click UnlockButton");
                mac.Await("=== Sheet: PasswordAuth");
                mac.Send("type textPassword 0000");
                mac.Send("click OKState");
                Assert.Contains("The password is incorrect.", mac.Answer());
                // A single wrong entry already raises the projector's error counter to 1.
                Assert.True(mac.WaitFor(() => Projectors.ReadPassword(Projectors.P1, Projectors.MacKey).Errors == "1"), mac.ToString());
                mac.Send("click CancelState");
                Assert.NotNull(mac.Await("=== Closed: PasswordAuth"));
                Assert.True(mac.WaitFor(() => mac.Row(P1)[5] == "Lock"));
                Assert.Null(Projectors.UnlockedBy(Projectors.P1));

                // Ready polls the screen until ReadButton shows as enabled, so the second Unlock
                // click is sent only once the main buttons are back.
                Assert.True(mac.Ready());
                mac.Send("click UnlockButton");
                mac.Await("=== Sheet: PasswordAuth");
                mac.Send("type textPassword 1234");
                mac.Send("click OKState");
                Assert.True(Shows(mac, P1, "Unlock:Success", "Unlock"), mac.ToString());
                Assert.True(mac.WaitFor(() => Projectors.UnlockedBy(Projectors.P1)?.EndsWith("host=" + Host) == true));
            }
        }

        [Fact]
        public void Mac_Unlock_with_a_third_wrong_password_prohibits()
        {
            // errors: 1 presets the counter as if one wrong attempt had been made, so two more
            // attempts reach three.
            Projectors.SetPassword(Projectors.P1, "1234", errors: 1);
            using (var mac = Start())
            {
                Check(mac, P1);
                mac.Send("click UnlockButton");
                mac.Await("=== Sheet: PasswordAuth");
                // The loop variable is the counter value that each attempt produces, 2 and then 3;
                // both attempts get the same incorrect-password alert.
                for (int wrong = 2; wrong <= 3; wrong++)
                {
                    mac.Send("type textPassword 0000");
                    mac.Send("click OKState");
                    Assert.Contains("The password is incorrect.", mac.Answer());
                }
                Assert.True(mac.WaitFor(() => mac.Row(P1)[5] == "Prohibited"), mac.ToString());
                Assert.Equal("3", Projectors.ReadPassword(Projectors.P1, Projectors.MacKey).Errors);
            }
        }

        [Fact]
        public void Mac_Lock_removes_this_host_unlock_and_shows_another_host_unlock_as_Occupied()
        {
            // Both projectors start unlocked by this machine, so the program lists each as Unlock.
            Projectors.SetPassword(Projectors.P1, "1234", unlockedBy: Host);
            Projectors.SetPassword(Projectors.P2, "1234", unlockedBy: Host);
            using (var mac = Start())
            {
                Assert.Equal("Unlock", mac.Row(P1)[5]);
                Assert.Equal("Unlock", mac.Row(P2)[5]);
                // P2's unlock is rewritten to another host after the table is shown, so the
                // program's row still says Unlock while the projector is held elsewhere.
                Projectors.SetPassword(Projectors.P2, "1234", unlockedBy: "another-host");
                mac.Send("click LockButton");
                // Lock with nothing checked is refused with an alert.
                Assert.Contains("Please select a projector.", mac.Answer());
                Check(mac, P1, P2);
                mac.Send("click LockButton");
                // P1 returns to Lock, while P2 is reported as Occupied and keeps the other host's
                // unlock.
                Assert.True(mac.WaitFor(() => mac.Row(P1)[5] == "Lock" && mac.Row(P2)[5] == "Occupied", 60), mac.ToString());
                Assert.Null(Projectors.UnlockedBy(Projectors.P1));
                Assert.Equal("host=another-host", Projectors.UnlockedBy(Projectors.P2));
            }
        }

        [Fact]
        public void Mac_Password_Reset_appears_only_with_the_switch_and_clears_the_password()
        {
            using (var mac = Start())
            {
                // Without the switch, the menu text is absent from everything printed so far.
                Assert.DoesNotContain("Password Reset", mac.ToString());
                mac.Send("click ViewOpiton");
                mac.Await("=== Sheet: ViewOption");
                mac.Send("click Close");
                mac.Await("=== Closed: ViewOption");
                Assert.DoesNotContain("PasswordReset [button]", mac.ToString());
                // The console answers a click on a control it cannot act on with "=== No action",
                // which is the expected result here.
                mac.Send("click ResetPasswordClick");
                Assert.NotNull(mac.Await("=== No action ResetPasswordClick:"));
            }
            Projectors.SetPassword(Projectors.P1, "1234");
            using (var mac = Start("-PasswordResetEnable"))
            {
                mac.Send("screen");
                // Await returns the menu line, and the conditional turns "contains the item" into
                // a non-null or null value for NotNull.
                Assert.NotNull(mac.Await("menu:").Contains("Password Reset") ? "" : null);
                mac.Send("click ViewOpiton");
                mac.Await("=== Sheet: ViewOption");
                Assert.NotNull(mac.Await("PasswordReset [button]"));
                mac.Send("click Close");
                mac.Await("=== Closed: ViewOption");
                Check(mac, P1);
                mac.Send("click Password Reset");
                Assert.True(mac.WaitFor(() => mac.Row(P1)[5] == "No password", 60), mac.ToString());
                // ReadPassword is called here without MacKey; a cleared password reads as an empty
                // password and hint and a zero counter.
                Assert.Equal(("", "0", ""), Projectors.ReadPassword(Projectors.P1));
            }
        }

        [Fact]
        public void Mac_options_sheet_opens_manual_discovery_and_the_version_window_shows_Info_plist()
        {
            using (var mac = Start())
            {
                mac.Send("click ViewOpiton");
                mac.Await("=== Sheet: ViewOption");
                mac.Send("click btnMDiscovery");
                Assert.NotNull(mac.Await("=== Sheet: ManualDiscovery"));
                mac.Send("click CloseButton");
                Assert.NotNull(mac.Await("=== Closed: ManualDiscovery"));

                // The version window prints its fields as labelled lines, which are awaited in the
                // order they appear.
                mac.Send("click Version");
                Assert.NotNull(mac.Await("AppName: Projector Data Cloning Application : Version 1.0"));
                Assert.NotNull(mac.Await("Copyright: Copyright"));
                mac.Send("click OK");
                Assert.NotNull(mac.Await("=== Closed: VersionInfomation"));
            }
        }

        [Fact]
        public void Mac_Exit_is_refused_while_unlocked_asks_first_and_the_close_box_locks_and_saves()
        {
            Projectors.SetPassword(Projectors.P1, "1234", unlockedBy: Host);
            using (var mac = Start())
            {
                Assert.Equal("Unlock", mac.Row(P1)[5]);
                // Quitting from the menu while a projector is unlocked is refused with an alert.
                mac.Send("click Quit Projector Data Cloning Application");
                Assert.Contains("There is a projector in the Unlock state.", mac.Answer());
                mac.Send("close");
                // The close box asks for confirmation instead; button 2 leaves the program
                // running, since the next close shows the same question.
                Assert.Contains("Are you sure you want to exit the application?", mac.Answer(2));
                mac.Send("close");
                Assert.Contains("Are you sure you want to exit the application?", mac.Answer(1));
                // Button 1 confirms, the program terminates within 60 seconds, and the unlock made
                // from this machine is gone.
                Assert.NotNull(mac.Await("=== Terminated", 60));
                Assert.Null(Projectors.UnlockedBy(Projectors.P1));
            }
        }
    }
}
