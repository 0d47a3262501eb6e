using Foundation;

namespace Cloning_Mac
{
    partial class MainWindowController
    {
        void ReleaseDesignerOutlets()
        {
        }
    }
}
