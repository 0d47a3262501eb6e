/*
 * Covers the same behaviours in the Mac program, driven through MacApp with text commands such as
 * click, check (a 1-based row number), type, sort and table. Results are read back through Await
 * on printed lines, or through Row and Table cells. In those cells, index 0 is the check mark, 1
 * the name, 2 the model, 3 the address, 4 the job status and 5 the lock status. Beyond the list
 * features, the tests cover Read and Write jobs and the choosing and keeping of the data folder
 * and file.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using ProjectorStandin;
using Xunit;

namespace Cloning.Tests
{
    [Collection("ui")]
    public class MacJobTests
    {
        /// <summary>
        /// Reading P1 to P3 runs Projectors' static constructor, which starts the three projectors
        /// and discovery.
        /// </summary>
        static readonly string[] Three = { Projectors.P1.Address, Projectors.P2.Address, Projectors.P3.Address };

        /// <summary>
        /// xUnit makes a new instance for each test, so every test starts with all projectors reset
        /// to no password and power-cycled.
        /// </summary>
        public MacJobTests() { Projectors.Reset(); }

        /// <summary>
        /// A missing row gives null through ?., and null &gt; 0 is false, so the wait goes on until
        /// every address has a non-empty lock status cell, for up to 60 s, and then mac.Ready must
        /// also hold.
        /// </summary>
        static bool Listed(MacApp mac, params string[] ips) =>
            mac.WaitFor(() => ips.All(ip => mac.Row(ip)?[5].Length > 0), 60) && mac.Ready();

        [Fact]
        public void Mac_Discovery_Reset_from_the_menu_and_the_options_sheet_finds_projectors_again()
        {
            using (var mac = new MacApp())
            {
                Assert.True(Listed(mac, Three));
                var late = Projectors.Add("127.0.0.12", "Projector-12", "LP-EU5002", 0x6111, 0x2032, 0x0500);
                try
                {
                    // The menu item must find the projector added after start within 20 s.
                    mac.Send("click Discovery Reset");
                    Assert.True(mac.WaitFor(() => mac.Row(late.Address)?[1] == "Projector-12", 20));
                }
                finally { Projectors.Remove(late); }
                var later = Projectors.Add("127.0.0.13", "Projector-13", "LP-EU5002", 0x6111, 0x2032, 0x0500);
                try
                {
                    // The options sheet's own reset button must do the same; Close is sent before
                    // the wait, and the closing line is awaited first.
                    mac.Send("click ViewOpiton");
                    mac.Await("=== Sheet: ViewOption");
                    mac.Send("click btnResetStatus");
                    mac.Send("click Close");
                    Assert.NotNull(mac.Await("=== Closed: ViewOption"));
                    Assert.True(mac.WaitFor(() => mac.Row(later.Address)?[1] == "Projector-13", 20));
                }
                finally { Projectors.Remove(later); }
            }
        }

        [Fact]
        public void Mac_offline_projector_is_greyed_unchecked_and_cannot_be_checked()
        {
            var gone = Projectors.Add("127.0.0.14", "Projector-14", "MP-WU5503", 0xA091, 0x2032, 0x1D02);
            using (var mac = new MacApp())
            {
                Assert.True(Listed(mac, gone.Address));
                // FindIndex is zero-based while check takes a 1-based row number, hence the + 1.
                int row = mac.Table().FindIndex(r => r[3] == gone.Address) + 1;
                mac.Send("check " + row);
                Assert.True(mac.WaitFor(() => mac.Row(gone.Address)[0] == "[x]"));
                Projectors.Silence(gone, true);
                // The test takes a row of more than six cells as the offline form; mac.ToString()
                // is given as the failure message.
                Assert.True(mac.WaitFor(() => mac.Row(gone.Address).Length > 6 && mac.Row(gone.Address)[0] == "[ ]", 40), mac.ToString());
                // Skip(1).Take(2) gives the name and model cells, which empty to "" and "Unknown"
                // while offline.
                Assert.Equal(new[] { "", "Unknown" }, mac.Row(gone.Address).Skip(1).Take(2));
                // A check on the grey row, followed by a fresh table after 1 s, must leave its box
                // empty.
                mac.Send("check " + row);
                mac.Send("table");
                System.Threading.Thread.Sleep(1000);
                Assert.Equal("[ ]", mac.Row(gone.Address)[0]);
                Projectors.Silence(gone, false);
                // Six cells again mark the row as back online.
                Assert.True(mac.WaitFor(() => mac.Row(gone.Address).Length == 6, 40), mac.ToString());
            }
            Projectors.Remove(gone);
        }

        [Fact]
        public void Mac_Lock_Status_is_filled_and_refreshed_by_its_button()
        {
            using (var mac = new MacApp())
            {
                Assert.True(Listed(mac, Three));
                Assert.Equal("No password", mac.Row("127.0.0.2")[5]);
                // SetPassword gives only P1 a password and deletes any unlock file, so P1 must
                // read Lock and P2 still No password after the refresh.
                Projectors.SetPassword(Projectors.P1, "1234");
                try
                {
                    mac.Send("click btnLockStatusRefresh");
                    Assert.True(mac.WaitFor(() => mac.Row("127.0.0.2")[5] == "Lock" && mac.Row("127.0.0.3")[5] == "No password", 30));
                }
                finally { Projectors.Reset(); }
            }
        }

        [Fact]
        public void Mac_manual_discovery_adds_a_projector_found_in_the_range_and_Close_closes_it()
        {
            var hidden = Projectors.Add("127.0.0.15", "Projector-15", "MP-WU5503", 0xA091, 0x2032, 0x1D02, discoverable: false);
            try
            {
                using (var mac = new MacApp())
                {
                    Assert.True(Listed(mac, Three));
                    mac.Send("click Manual discovery...");
                    mac.Await("=== Sheet: ManualDiscovery");
                    foreach (var box in new[] { "S_IPBox1 127", "S_IPBox2 0", "S_IPBox3 0", "S_IPBox4 15", "E_IP 15" })
                        mac.Send("type " + box);
                    mac.Send("click StartButton");
                    Assert.True(mac.WaitFor(() => mac.Row("127.0.0.15")?[2] == "MP-WU5503", 30), mac.ToString());
                    // CloseButton must close the sheet once the scan has finished.
                    mac.Send("click CloseButton");
                    Assert.NotNull(mac.Await("=== Closed: ManualDiscovery"));
                }
            }
            finally { Projectors.Remove(hidden); }
        }

        [Fact]
        public void Mac_manual_discovery_Cancel_stops_the_scan()
        {
            var last = Projectors.Add("127.0.0.16", "Projector-16", "MP-WU5503", 0xA091, 0x2032, 0x1D02, discoverable: false);
            try
            {
                using (var mac = new MacApp())
                {
                    Assert.True(Listed(mac, Three));
                    mac.Send("click Manual discovery...");
                    mac.Await("=== Sheet: ManualDiscovery");
                    foreach (var box in new[] { "S_IPBox1 127", "S_IPBox2 0", "S_IPBox3 0", "S_IPBox4 1", "E_IP 16" })
                        mac.Send("type " + box);
                    mac.Send("click StartButton");
                    mac.Send("click CancelButton");
                    Assert.NotNull(mac.Await("Status_Label: Canceled"));
                    // The 3 s pause lets any scan work still running after the Cancel show up
                    // before the sheet closes and the table is printed again.
                    System.Threading.Thread.Sleep(3000);
                    mac.Send("click CloseButton");
                    Assert.NotNull(mac.Await("=== Closed: ManualDiscovery"));
                    mac.Send("table");
                    System.Threading.Thread.Sleep(1000);
                    Assert.Null(mac.Row("127.0.0.16"));
                }
            }
            finally { Projectors.Remove(last); }
        }

        [Fact]
        public void Mac_Read_Data_Folder_and_Write_Data_File_are_chosen_kept_and_checked()
        {
            string folder = Ui.NewFolder();
            string data = Path.Combine(folder, "data.zip"), other = Path.Combine(folder, "other.zip");
            // data.zip holds P3's data bytes and other.zip plain text, so one file must be taken
            // and the other refused.
            File.WriteAllBytes(data, Projectors.P3.Data);
            File.WriteAllText(other, "not a data file");
            using (var mac = new MacApp())
            {
                Assert.True(Listed(mac, Three));
                // The folder is chosen through the button and the refused file through the menu
                // item, so both ways of choosing are exercised.
                mac.Choose("btnReadDataFolder", folder);
                Assert.NotNull(mac.Await("Read_Data_Folder: " + folder));
                mac.Choose("Write Data File...", other);
                Assert.Contains("Selected file is incorrect.", mac.Answer());
                // The accepted file sets the target model label to P3's model.
                mac.Choose("btnWriteDataFile", data);
                Assert.NotNull(mac.Await("lbTargetModel: LP-EU5002"));
                // Typing a path into the file box must be refused; the file can only be chosen.
                mac.Send("type Write_Data_File " + other);
                Assert.NotNull(mac.Await("=== Write_Data_File is not editable"));
                // The program is closed by answering its box with button 1, and the test waits for
                // the termination line so the settings are written before the next start.
                mac.Send("close");
                mac.Answer(1);
                mac.Await("=== Terminated");
            }
            using (var mac = new MacApp())
            {
                // A fresh start must show both paths kept from the first run.
                Assert.NotNull(mac.Await("Read_Data_Folder: " + folder));
                Assert.NotNull(mac.Await("Write_Data_File: " + data));
            }
        }

        [Fact]
        public void Mac_Read_saves_the_data_file_of_the_one_checked_projector()
        {
            string folder = Ui.NewFolder();
            using (var mac = new MacApp())
            {
                Assert.True(Listed(mac, Three));
                mac.Choose("Read Data Folder...", folder);
                mac.Await("Read_Data_Folder: " + folder);
                mac.Send("click ReadButton");
                Assert.Contains("Please select a projector.", mac.Answer());
                // Checking rows 1 and 2 makes Read refuse two projectors; checking row 2 again
                // clears it, leaving row 1, whose address is read from the first table row.
                mac.Send("check 1");
                mac.Send("check 2");
                mac.Send("click ReadButton");
                Assert.Contains("Only one projector can be selected.", mac.Answer());
                mac.Send("check 2");
                string ip = mac.Table()[0][3];
                var projector = Projectors.All.First(p => p.Address == ip);
                // The download is tried again when the projector refuses its first FTP connection.
                Projectors.RefuseFtp(projector, true, once: true);
                try
                {
                    // Select all is sent while the read runs and must be reported as disabled.
                    mac.Send("click ReadButton");
                    mac.Send("click Select all");
                    Assert.NotNull(mac.Await("=== Select all is disabled"));
                    Assert.NotNull(mac.Await("Reading..."));
                    // The job status is polled until it starts with Read:, and compared after the
                    // finally block has removed the FTP rule.
                    Assert.True(mac.WaitFor(() => mac.Row(ip)[4].StartsWith("Read:"), 60));
                }
                finally { Projectors.RefuseFtp(projector, false, once: true); }
                Assert.Equal("Read:Completed", mac.Row(ip)[4]);
                // The read leaves row 1 as the only checked row.
                Assert.Single(mac.Table(), r => r[0] == "[x]");
                string file = Directory.GetFiles(folder).Single();
                Assert.Matches("^" + projector.Name + "_" + ip.Replace(".", "\\.") + @"_\d{12}\.zip$", Path.GetFileName(file));
                // The saved file must hold exactly the projector's data.
                Assert.Equal(projector.Data, File.ReadAllBytes(file));
            }
        }

        [Fact]
        public void Mac_Write_sends_the_data_file_to_the_checked_projectors_of_its_model_only()
        {
            string file = Path.Combine(Ui.NewFolder(), "cloned.zip");
            // The data file carries the same three codes and model as P1 and P2, so only those two
            // are targets of the write.
            byte[] cloned = DataFiles.CreateDataFile(0xA091, 0x2032, 0x1D02, "MP-WU5503", "cloned on the Mac");
            File.WriteAllBytes(file, cloned);
            using (var mac = new MacApp())
            {
                Assert.True(Listed(mac, Three));
                mac.Choose("btnWriteDataFile", file);
                mac.Await("lbTargetModel: MP-WU5503");
                mac.Send("click Target Model select");
                Assert.True(mac.WaitFor(() => mac.Row("127.0.0.2")[0] == "[x]" && mac.Row("127.0.0.3")[0] == "[x]" && mac.Row("127.0.0.4")[0] == "[ ]"), mac.ToString());
                mac.Send("click Select all");
                Assert.True(mac.WaitFor(() => mac.Row("127.0.0.4")[0] == "[x]"));
                // With the other model's row added by Select all, Write is refused with this box.
                mac.Send("click WriteButton");
                Assert.Contains("A projector that is not the target of writing Write Data File is selected.", mac.Answer());

                mac.Send("click Target Model select");
                Assert.True(mac.WaitFor(() => mac.Row("127.0.0.4")[0] == "[ ]"));
                mac.Send("click WriteButton");
                // Neither projector has a password, so a box is shown for each; answering both
                // with button 2 lets the write go on to Write:Completed on both rows.
                for (int i = 0; i < 2; i++)
                    Assert.Contains("Password is not set.", mac.Answer(2, 60));
                Assert.True(mac.WaitFor(() => mac.Row("127.0.0.2")[4] == "Write:Completed" && mac.Row("127.0.0.3")[4] == "Write:Completed", 60));
                // Both projectors must now hold the written bytes exactly.
                Assert.Equal(cloned, Projectors.P1.Data);
                Assert.Equal(cloned, Projectors.P2.Data);

                // A password that cannot be sent during a write leaves the projector out of transfer mode.
                Assert.True(mac.Ready());
                mac.Send("check " + (mac.Table().FindIndex(r => r[3] == "127.0.0.3") + 1));
                mac.Send("click WriteButton");
                // Answering with button 1 opens the PassSet sheet, whose fields are filled while
                // P1 refuses every FTP connection.
                Assert.Contains("Password is not set.", mac.Answer(1, 60));
                mac.Await("=== Sheet: PassSet");
                Projectors.RefuseFtp(Projectors.P1, true);
                try
                {
                    foreach (var entry in new[] { "type NewPassword 1234", "type Hint digits", "click OKState" })
                        mac.Send(entry);
                    // The row must show Password:Error, and the program must be ready again.
                    Assert.True(mac.WaitFor(() => mac.Row("127.0.0.2")[4] == "Password:Error", 60), mac.ToString());
                    Assert.True(mac.Ready());
                }
                finally { Projectors.RefuseFtp(Projectors.P1, false); }
                Assert.Equal(0, Projectors.TransferMode(Projectors.P1));
            }
        }

        [Fact]
        public void Mac_options_sheet_selection_and_sorting_by_a_column_header()
        {
            using (var mac = new MacApp())
            {
                Assert.True(Listed(mac, Three));
                mac.Send("click ViewOpiton");
                mac.Await("=== Sheet: ViewOption");
                // The options sheet's buttons check and then clear all three rows.
                mac.Send("click btnPSelectAll");
                Assert.True(mac.WaitFor(() => Three.All(ip => mac.Row(ip)[0] == "[x]")));
                mac.Send("click btnPCancelAll");
                Assert.True(mac.WaitFor(() => Three.All(ip => mac.Row(ip)[0] == "[ ]")));
                mac.Send("click Close");
                mac.Await("=== Closed: ViewOption");

                // The first sort by Model Name puts the lone LP-EU5002 row first, since its name
                // sorts before MP-WU5503; the second sort puts it last.
                mac.Send("sort Model Name");
                Assert.True(mac.WaitFor(() => mac.Table()[0][2] == "LP-EU5002"), mac.ToString());
                mac.Send("sort Model Name");
                Assert.True(mac.WaitFor(() => mac.Table().Last()[2] == "LP-EU5002"));
            }
        }
    }
}
