using Foundation;

namespace Cloning_Mac
{
    partial class MainWindow
    {
        void ReleaseDesignerOutlets()
        {
        }
    }
}
