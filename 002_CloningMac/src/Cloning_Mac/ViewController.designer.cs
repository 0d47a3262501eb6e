using Foundation;

namespace Cloning_Mac
{
    [Register ("ViewController")]
    partial class ViewController
    {
        [Outlet]
        AppKit.NSButton btnLockStatusRefresh { get; set; }

        [Outlet]
        AppKit.NSButton btnReadDataFolder { get; set; }

        [Outlet]
        AppKit.NSButton btnWriteDataFile { get; set; }

        [Outlet]
        AppKit.NSTextField lbTargetModel { get; set; }

        [Outlet]
        AppKit.NSButton LockButton { get; set; }

        [Outlet]
        AppKit.NSTableColumn ModelName { get; set; }

        [Outlet]
        AppKit.NSButton PasswordButton { get; set; }

        [Outlet]
        AppKit.NSTableColumn PJName { get; set; }

        [Outlet]
        AppKit.NSTableView ProductTable { get; set; }

        [Outlet]
        AppKit.NSTextField Read_Data_Folder { get; set; }

        [Outlet]
        AppKit.NSButton ReadButton { get; set; }

        [Outlet]
        AppKit.NSTextField Selected_Projector { get; set; }

        [Outlet]
        AppKit.NSButton UnlockButton { get; set; }

        [Outlet]
        AppKit.NSButton ViewOpiton { get; set; }

        [Outlet]
        AppKit.NSTextField Write_Data_File { get; set; }

        [Outlet]
        AppKit.NSButton WriteButton { get; set; }

        [Action ("btnLock_Click:")]
        partial void btnLock_Click (AppKit.NSButton sender);

        [Action ("btnLockStatusRefresh_Click:")]
        partial void btnLockStatusRefresh_Click (AppKit.NSButton sender);

        [Action ("btnOption:")]
        partial void btnOption (Foundation.NSObject sender);

        [Action ("btnPassword_Click:")]
        partial void btnPassword_Click (AppKit.NSButton sender);

        [Action ("btnRead_Click:")]
        partial void BtnRead_Click (AppKit.NSButton sender);

        [Action ("btnUnlock_Click:")]
        partial void btnUnlock_Click (AppKit.NSButton sender);

        [Action ("btnWrite_Click:")]
        partial void BtnWrite_Click (AppKit.NSButton sender);

        [Action ("Read_Data_FolderClicked:")]
        partial void Read_Data_FolderClicked (AppKit.NSButton sender);

        [Action ("Write_Data_FileClicked:")]
        partial void Write_Data_FileClicked (AppKit.NSButton sender);

        void ReleaseDesignerOutlets ()
        {
            if (btnReadDataFolder != null) {
                btnReadDataFolder.Dispose ();
                btnReadDataFolder = null;
            }

            if (btnWriteDataFile != null) {
                btnWriteDataFile.Dispose ();
                btnWriteDataFile = null;
            }

            if (btnLockStatusRefresh != null) {
                btnLockStatusRefresh.Dispose ();
                btnLockStatusRefresh = null;
            }

            if (lbTargetModel != null) {
                lbTargetModel.Dispose ();
                lbTargetModel = null;
            }

            if (LockButton != null) {
                LockButton.Dispose ();
                LockButton = null;
            }

            if (ModelName != null) {
                ModelName.Dispose ();
                ModelName = null;
            }

            if (PasswordButton != null) {
                PasswordButton.Dispose ();
                PasswordButton = null;
            }

            if (PJName != null) {
                PJName.Dispose ();
                PJName = null;
            }

            if (ProductTable != null) {
                ProductTable.Dispose ();
                ProductTable = null;
            }

            if (Read_Data_Folder != null) {
                Read_Data_Folder.Dispose ();
                Read_Data_Folder = null;
            }

            if (ReadButton != null) {
                ReadButton.Dispose ();
                ReadButton = null;
            }

            if (Selected_Projector != null) {
                Selected_Projector.Dispose ();
                Selected_Projector = null;
            }

            if (UnlockButton != null) {
                UnlockButton.Dispose ();
                UnlockButton = null;
            }

            if (ViewOpiton != null) {
                ViewOpiton.Dispose ();
                ViewOpiton = null;
            }

            if (Write_Data_File != null) {
                Write_Data_File.Dispose ();
                Write_Data_File = null;
            }

            if (WriteButton != null) {
                WriteButton.Dispose ();
                WriteButton = null;
            }
        }
    }
}
