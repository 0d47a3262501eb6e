/*
 * Controls whether the main window may close and provides the app's alert dialogs. Closing is
 * refused while ViewController reports a read/write or status check in progress. Otherwise the
 * user must confirm. The app controller then refreshes lock status, clears authentication files if
 * any projectors are authenticated, deletes temporary files and runs end processing before the
 * window may close. DeleteUnlockAsync retries an FTP delete of each authenticated projector's
 * authentication file. The static mainWindow, set when the delegate is constructed, is the window
 * that sheet-style dialogs attach to.
 */
using Foundation;
using AppKit;
using System;
using System.Threading.Tasks;
using System.Threading;

namespace Cloning_Mac
{
    public class MainWindowDelegate : NSWindowDelegate
    {
        /// <summary>
        /// Show and Question attach their sheets to this window, so a MainWindowDelegate must be
        /// constructed before either is called.
        /// </summary>
        public static AppKit.NSWindow mainWindow;

        public MainWindowDelegate(MainWindow main)
        {
            mainWindow = main;
        }
        //---------------------------------
        // Operation when the window is closed
        //--------------------------------- 
        public override bool WindowShouldClose(NSObject sender)
        {
            // Do not finish if it is processing at the end.
            if (ViewController.ReadWriteState == true || ViewController.StatusCheckState == true)
            {
                ShowModal("It can not be finished.", "There is a projector under processing.\n" +
                    "Please re - execute after ending.");
                // Returning false vetoes the close and the window stays open.
                return false;
            }

            //Number of locks acquired
            int Count = ViewController.listAuthenticated.Count;

            // End operation check
            try
            {
                // Only Yes confirms; answering No falls through to the else branch and keeps the
                // window open.
                if (Question("Projector Data Cloning Application", "Are you sure you want to exit the application?"))
                {
                    AppDelegate appDelegate = (AppDelegate)NSApplication.SharedApplication.Delegate;
                    bool Ret = true;
                    // Without the app controller no cleanup can run, so the close is refused
                    // without a message.
                    if (appDelegate.Controller == null) { return false; }

                    //Interrupt prevention of main thread
                    InvokeOnMainThread(() =>
                    {
                        //End of measurement
                        if (appDelegate.Controller.LockStatusRefresh().IsFaulted) { Ret = false; return; }

                        //When performing lock execution
                        if (ViewController.listAuthenticated.Count > 0)
                        {
                            // Authentication files are cleared only when at least one projector is
                            // listed; a false result here also skips TimeEndAsync below.
                            Ret = appDelegate.Controller.ClearAuthenticatedFileAsync();
                        }

                        //Delete temporarily created files
                        appDelegate.Controller.EndDeleteFile();

                        //Automatic end processing
                        if (Ret) { Ret = appDelegate.Controller.TimeEndAsync(); }
                    });

                    // InvokeOnMainThread waits for the block to finish, so Ret already holds the
                    // outcome here; a failure at any step shows this message and keeps the window
                    // open.
                    if (!Ret) { ShowModal("It can not be finished.", "Failed to communicate with the projector.\nPlease wait a while and try again."); }
                    return Ret;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                // Any exception thrown during cleanup is shown to the user and also vetoes the
                // close.
                ShowModal("It can not be finished.", e.Message);
                return false;
            }
        }


        //---------------------------------
        //Exit processing
        //--------------------------------- 
        public async Task<bool> DeleteUnlockAsync()
        {
            int Count = ViewController.listAuthenticated.Count;
            int EndCount = 0;
            //Completion method
            bool Judge = false;
            FTP_Client FTP = null;

            // Each authenticated projector gets its own retry loop with Judge and EndCount reset,
            // so the final Judge reflects only the last projector processed.
            for (int i = 0; i < Count; i++)
            {
                Judge = false;
                EndCount = 0;
                //Execute without error
                while (Judge == false)
                {
                    try
                    {
                        //FTP instance creation
                        FTP = new FTP_Client(ViewController.listAuthenticated[i]);

                        //FTP setting
                        FTP.FTP_init();

                        //FTP login
                        FTP.FTP_On();
                        // Short pause after login before the delete request is sent.
                        await Task.Delay(10);

                        //Lock setting
                        Judge = await FTP.FTP_AuthenticateFile_DeleteAsync();

                        //Ending FTP
                        FTP.End_Socket();

                        //FTP instance erasure
                        FTP = null;

                        //Break if it takes more than a fixed number of times
                        if (Judge == false) { EndCount++; }

                    }
                    catch
                    {
                        //Ending FTP
                        FTP?.End_Socket();

                        //FTP instance erasure
                        FTP = null;
                        // An exception counts as a failed attempt, like a false result, and the
                        // socket is closed if the client was created. After the sixth failure
                        // EndCount is 6, exceeds 5, and the loop gives up on that projector.
                        EndCount++;
                    }
                    //Break if it takes more than a fixed number of times
                    if (EndCount > 5) { break; }

                    //Sleep 0.1 seconds
                    Thread.Sleep(100);
                }
            }
            // With an empty list no loop runs and Judge stays false, so the dialog appears and
            // false is returned.
            if (Judge == false) { ShowModal("", "Failed to communicate with the projector.\nPlease wait a while and try again.");}
            return Judge;
        }


        //---------------------------------
        // Complete Window Display
        //---------------------------------
        public static void Show(string Message, string Info)
        {
            //Confirmation dialog settings
            NSAlert Pop_up_dialog = new NSAlert
            {
                AlertStyle = NSAlertStyle.Informational,
                Icon = NSImage.ImageNamed("NSInfo"),
                MessageText = "Projector Data Cloning Application\n",
                InformativeText = Message + "\n" + Info,
            };
            Pop_up_dialog.AddButton("OK");
            // Runs as a sheet on mainWindow, whereas ShowModal runs an application-modal alert
            // that is not tied to any window.
            Pop_up_dialog.RunSheetModal(mainWindow);
        }


        //---------------------------------
        // Modal window display
        //---------------------------------
        public static void ShowModal(string Message, string Info)
        {
            //Confirmation dialog settings
            NSAlert Pop_up_dialog = new NSAlert
            {
                AlertStyle = NSAlertStyle.Warning,
                Icon = NSImage.ImageNamed("NSCaution"),
                MessageText = "Projector Data Cloning Application\n" + Message,
                InformativeText = Info,
            };
            Pop_up_dialog.AddButton("OK");
            Pop_up_dialog.RunModal();
        }

        //---------------------------------
        // Yes / No question window display
        //---------------------------------
        public static bool Question(string Message, string Info)
        {
            //Confirmation dialog settings
            NSAlert Pop_up_dialog = new NSAlert
            {
                AlertStyle = NSAlertStyle.Informational,
                Icon = NSImage.ImageNamed("NSInfo"),
                InformativeText = Info,
                MessageText = Message,
            };
            Pop_up_dialog.AddButton("Yes");
            Pop_up_dialog.AddButton("No");

            nint Result = Pop_up_dialog.RunSheetModal(mainWindow);

            // AppKit returns 1000 for the first button added, so only Yes gives true.
            if (Result == 1000)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
