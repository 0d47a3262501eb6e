using System.IO;
using Model_Identification;
using Xunit;

namespace Cloning.Tests
{
    /// <summary>The learned model table, opened and closed as both programs do at start and exit.</summary>
    public class ModelTableTests
    {
        [Fact]
        public void Learned_model_table_keeps_names_with_markup_characters_and_never_replaces_a_table_it_could_not_read()
        {
            string folder = Ui.NewFolder();
            var table = new Model_Auto_Table(folder);
            table.Init();
            // A name with "&" and "<" checks that markup characters survive saving and loading.
            table.Model_Table_Add("MP-A&B<1>", "A09120991D02");
            table.Close();
            table = new Model_Auto_Table(folder);
            table.Init();
            Assert.Equal("MP-A&B<1>", table.Model_Table_Check_string("A09120991D02"));

            // A table file that cannot be read must come through Init and Close byte for byte,
            // rather than be replaced by an empty table.
            string zip = Path.Combine(folder, "model_name_table.zip");
            File.WriteAllText(zip, "not a zip");
            table = new Model_Auto_Table(folder);
            table.Init();
            table.Close();
            Assert.Equal("not a zip", File.ReadAllText(zip));
        }
    }
}
