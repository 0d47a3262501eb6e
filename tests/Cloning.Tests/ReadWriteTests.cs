/*
 * Drives the main window through the read and write flows, choosing folders and files, checking
 * projectors in the list and reading back messages, labels, status cells and stored bytes.
 * Controls are reached by field name and touched on the UI thread through Ui.Run, and the Text
 * helper wraps that for reads. Each test opens its own App and disposes it, and the folder test
 * opens a second App to show the choice survives a restart. Files go into fresh folders from
 * Ui.NewFolder, so no test sees another's output.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Projector_Data_Cloning_Application;
using ProjectorStandin;
using Xunit;
using Column = Projector_Data_Cloning_Application.Class.ProjectorList_Column;

namespace Cloning.Tests
{
    /// <summary>
    /// Tests in the "ui" collection run one after another in xUnit, so the windows and dialogs of
    /// two tests never overlap.
    /// </summary>
    [Collection("ui")]
    public class ReadWriteTests
    {
        /// <summary>
        /// Returns the Text of the named control, read inside Ui.Run so the control is touched on
        /// its own thread.
        /// </summary>
        static string Text(App app, string control) => Ui.Run(() => Ui.Field<Control>(app.Form, control).Text);

        [Fact]
        public void Read_Data_Folder_is_chosen_from_the_button_or_the_menu_and_kept_for_the_next_start()
        {
            string first = Ui.NewFolder(), second = Ui.NewFolder();
            using (var app = new App())
            {
                // The button and the menu item must both end in the same Read_Text, so each route
                // is clicked with a different folder.
                Ui.Click(app.Form, "Read_Send_Click");
                Ui.Choose(first);
                Assert.Equal(first, Text(app, "Read_Text"));
                Ui.Click(app.Form, "readDataFolderToolStripMenuItem_Click");
                Ui.Choose(second);
                Assert.Equal(second, Text(app, "Read_Text"));
            }
            // A fresh App must start with the last folder chosen, not the first.
            using (var app = new App())
                Assert.Equal(second, Text(app, "Read_Text"));
        }

        [Fact]
        public void Write_Data_File_shows_the_model_of_a_data_file_and_refuses_another_file()
        {
            string folder = Ui.NewFolder();
            string data = Path.Combine(folder, "data.zip"), other = Path.Combine(folder, "other.zip");
            // The file holds the data of Projectors.P3, whose model name the label must then show.
            File.WriteAllBytes(data, Projectors.P3.Data);
            File.WriteAllText(other, "not a data file");
            using (var app = new App())
            {
                Ui.Click(app.Form, "Write_Send_Click");
                Ui.Choose(data);
                Assert.Equal(data, Text(app, "Write_Text"));
                Assert.Equal("LP-EU5002", Text(app, "lbModelName"));

                // Choosing a file that is not a data file brings up an error and resets both the
                // path and the model label to "None".
                Ui.Click(app.Form, "writeDataFileToolStripMenuItem_Click");
                Ui.Choose(other);
                Assert.Equal("Selected file is incorrect.", Ui.Answer());
                Assert.Equal("None", Text(app, "Write_Text"));
                Assert.Equal("None", Text(app, "lbModelName"));
            }
        }

        [Fact]
        public void Read_saves_the_checked_projector_data_file_in_the_Read_Data_Folder()
        {
            string folder = Ui.NewFolder();
            using (var app = new App())
            {
                // Waits until P1 appears in the list before checking it; the assertion fails if it
                // never does.
                Assert.True(app.WaitListed(Projectors.P1.Address));
                // Sets the folder directly instead of through the chooser.
                Ui.Run(() => Ui.Field<Control>(app.Form, "Read_Text").Text = folder);
                app.Check(Projectors.P1.Address);
                Ui.Click(app.Form, "Read_ClickAsync");
                // Status is polled with a limit of 60; on failure the message shows the last
                // status seen.
                Assert.True(Ui.WaitFor(() => app.Cell("127.0.0.2", Column.Status) == "Read:Completed", 60), app.Cell("127.0.0.2", Column.Status));
                // Single throws unless the read left exactly one file in the folder.
                string file = Directory.GetFiles(folder).Single();
                // The name is the projector name, its address and twelve digits, with a .zip
                // extension.
                Assert.Matches(@"^Projector-1_127\.0\.0\.2_\d{12}\.zip$", Path.GetFileName(file));
                Assert.Equal(Projectors.P1.Data, File.ReadAllBytes(file));
            }
        }

        [Fact]
        public void Read_refuses_no_projector_two_projectors_and_a_missing_folder()
        {
            using (var app = new App())
            {
                Assert.True(app.WaitListed(Projectors.P1.Address, Projectors.P2.Address));
                // With no address given nothing is checked, which must give the first refusal.
                app.Check();
                Ui.Click(app.Form, "Read_ClickAsync");
                Assert.Equal("Please select a projector.", Ui.Answer());
                app.Check(Projectors.P1.Address, Projectors.P2.Address);
                Ui.Click(app.Form, "Read_ClickAsync");
                Assert.Equal("Only one projector can be selected.", Ui.Answer());
                app.Check(Projectors.P1.Address);
                // The missing folder is reported only once exactly one projector is checked, so
                // this order reaches each message in turn.
                Ui.Run(() => Ui.Field<Control>(app.Form, "Read_Text").Text = "/nonexistent/folder");
                Ui.Click(app.Form, "Read_ClickAsync");
                Assert.Equal("Read Data Folder not found.", Ui.Answer());
            }
        }

        [Fact]
        public void Write_sends_the_data_file_to_every_checked_projector_of_its_model()
        {
            string file = Path.Combine(Ui.NewFolder(), "cloned.zip");
            // The file targets model MP-WU5503 and carries its own content, so the byte checks
            // below show it reached both projectors.
            byte[] cloned = DataFiles.CreateDataFile(0xA091, 0x2032, 0x1D02, "MP-WU5503", "cloned settings");
            File.WriteAllBytes(file, cloned);
            using (var app = new App())
            {
                Assert.True(app.WaitListed(Projectors.P1.Address, Projectors.P2.Address));
                Ui.Click(app.Form, "Write_Send_Click");
                Ui.Choose(file);
                app.Check(Projectors.P1.Address, Projectors.P2.Address);
                Ui.Click(app.Form, "Write_ClickAsync");
                // Neither projector has a password: the program asks whether to set one; No writes without.
                for (int i = 0; i < 2; i++)
                    Assert.StartsWith("Password is not set.", Ui.Answer(DialogResult.No, 60));
                // Both status cells must reach Write:Completed before the stored data is compared.
                Assert.True(Ui.WaitFor(() => app.Cell("127.0.0.2", Column.Status) == "Write:Completed"
                    && app.Cell("127.0.0.3", Column.Status) == "Write:Completed", 60));
                Assert.Equal(cloned, Projectors.P1.Data);
                Assert.Equal(cloned, Projectors.P2.Data);
            }
        }

        [Fact]
        public void Write_refuses_no_data_file_and_a_projector_of_another_model()
        {
            string file = Path.Combine(Ui.NewFolder(), "data.zip");
            File.WriteAllBytes(file, Projectors.P1.Data);
            using (var app = new App())
            {
                Assert.True(app.WaitListed(Projectors.P1.Address, Projectors.P3.Address));
                // "None" in Write_Text counts as no data file chosen.
                Ui.Run(() => Ui.Field<Control>(app.Form, "Write_Text").Text = "None");
                app.Check(Projectors.P1.Address);
                Ui.Click(app.Form, "Write_ClickAsync");
                Assert.Equal("Please select a Write Data File.", Ui.Answer());
                Ui.Run(() => Ui.Field<Control>(app.Form, "Write_Text").Text = file);
                // P3 is of another model than the file built from P1's data, so the mixed
                // selection is refused.
                app.Check(Projectors.P1.Address, Projectors.P3.Address);
                Ui.Click(app.Form, "Write_ClickAsync");
                Assert.StartsWith("A projector that is not the target of writing Write Data File is selected.", Ui.Answer());
            }
        }
    }
}
