using System;
using System.Reflection;
using System.Windows.Forms;

namespace Projector_Data_Cloning_Application {
    /// <summary>
    /// About box opened by Help > Version: the product name and the assembly's version.
    /// </summary>
    public partial class Version : Form {
        public Version() {
            InitializeComponent();
            labelProductName.Text = typeof(Version).Assembly.GetCustomAttribute<AssemblyProductAttribute>().Product;
            labelVersion.Text = "Version " + typeof(Version).Assembly.GetName().Version;
        }
    }
}
