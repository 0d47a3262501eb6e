/*
 * Finds projectors on the local network, lists them in a table and runs read, write, lock, unlock
 * and password jobs on the checked rows. A one-shot timer multicasts a search packet from each
 * IPv4 adapter. A UDP receive callback parses the replies into table rows and matching
 * ProjectorItem entries. Two BackgroundWorkers poll: one pings the entries about every ten
 * seconds, and the other probes the lock state of entries marked -1. Read, write, lock, unlock and
 * password jobs each disable the buttons, stop the timer and both workers, work through the
 * checked rows, then restart them. Rows and entries are matched by IP string, and
 * listAuthenticated holds the IPs counted as unlocked.
 */
using System;
using System.Net.Sockets;
using System.Net;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using Foundation;
using AppKit;
using System.IO;
using System.Text;
using System.Threading;
using System.Timers;
using System.Linq;
using System.Net.NetworkInformation;
using Model_Identification;
using static Model_Identification.Model_Enum;

namespace Cloning_Mac
{
    public partial class ViewController : NSViewController
    {
        /// <summary>
        /// Column order of the product table. GetSubItemData and SetSubItemData take these values
        /// as column numbers. LIST_ITEM_CHECKBOX has no text column, so the getter returns an empty
        /// string for it and the setter ignores it.
        /// </summary>
        public enum List_Items
        {
            LIST_ITEM_CHECKBOX = 0,
            LIST_ITEM_PJNAME,
            LIST_ITEM_MODELNAME,
            LIST_ITEM_IPADDRESS,
            LIST_ITEM_STATUS,
            LIST_ITEM_LOCKSTATUS
        }

        /// <summary>
        /// Mirrors whether the job buttons are usable: EnableButtons sets it true and
        /// DisableButtons sets it false.
        /// </summary>
        public static bool CheckState { get; set; } = true;
        /// <summary>
        /// True while status_DoWork is probing an entry's lock state through GetPasswordAsync. It
        /// is set false again after each entry.
        /// </summary>
        public static bool StatusCheckState = false;
        /// <summary>
        /// True while the buttons are disabled for a job. While it is set, ReceiveCallback adds no
        /// new rows, so the table does not grow under a running job.
        /// </summary>
        public static bool ReadWriteState = false;
        /// <summary>
        /// IP addresses this session treats as unlocked. Jobs add an IP after a successful password
        /// dialog or an authenticated probe. They remove it when the projector reports no password,
        /// loses its authentication, is locked, or has just been written.
        /// </summary>
        public static List<string> listAuthenticated { get; set; } = new List<string> { };
        /// <summary>
        /// Set by ResetNetwork so the next timer tick schedules one more search 5 seconds later
        /// instead of 30. The tick clears it.
        /// </summary>
        private bool ResetDiscovery;
        /// <summary>
        /// Row highlight color for the table, stored by List_Highlighting together with ColorPos.
        /// </summary>
        public static NSColor SetBackColor { get; set; } = NSColor.Clear;
        /// <summary>
        /// Index of the highlighted row, or -1 when no row is highlighted.
        /// </summary>
        public static int ColorPos { get; set; } = -1;
        /// <summary>
        /// Number of table columns including the checkbox. LIST_ITEM_LOCKSTATUS is 5, so this is 6,
        /// and ManualDiscovery_Add sizes its new-row array with it.
        /// </summary>
        private const int List_Data = (int)List_Items.LIST_ITEM_LOCKSTATUS + 1;
        private AppDelegate appDelegate;
        private ManualDiscovery discovery;
        private PassSet passSet;
        private PasswordAuth pass_auth;
        private Processing Process;
        private Read read;
        public int List_Count { get; set; }
        public string GetFolderPath { get; set; } = "";
        public string GetFilePath { get; set; } = "";
        public List<NSButton> CheckBox { get; set; } = new List<NSButton> { };
        public ProductTableDataSource dataSource { get; set; }
        /// <summary>
        /// Non-loopback IPv4 addresses of this host, filled by Discovery_InitAsync. The timer tick
        /// sends one search packet from each of them.
        /// </summary>
        private List<IPAddress> AdapterAddressList = new List<IPAddress> { };
        /// <summary>
        /// Both are resolved by GetPath and become the text "None" if the lookup throws. CachesPath
        /// holds the working files pj_data.zip, cloning_temporary.zip/.xml and authenticated.txt.
        /// </summary>
        private String DesktopPath, CachesPath;
        /// <summary>
        /// Makes ViewDidAppear's setup run only the first time the view appears.
        /// </summary>
        private bool LoadFlag = false;
        /// <summary>
        /// Background-polled state for each discovered projector, matched to table rows by
        /// IPAddress, not by index. LockStatus -1 asks status_DoWork to probe the entry.
        /// LockStateChange and ConnectionStateChange ask the workers to push a new value into the
        /// row.
        /// </summary>
        private List<ProjectorItem> ProjectorList;
        /// <summary>
        /// Listens for discovery replies. Replacing or closing it makes the pending receive fail,
        /// and ReceiveCallback treats that as the end of its loop.
        /// </summary>
        private UdpClient udpClient;
        /// <summary>
        /// One-shot timer (AutoReset false) that sends search packets. Jobs stop it and later
        /// restart it with a 1 ms interval, so a search goes out almost at once.
        /// </summary>
        private System.Timers.Timer timer;
        private BackgroundWorker pingWorker;
        /// <summary>
        /// True from the start of ping_DoWork until its completion handler runs. PollingStartAsync
        /// restarts the ping worker only when this is false.
        /// </summary>
        private bool pingRunningFlg;
        /// <summary>
        /// Runs status_DoWork. statusRunningFlg plays the same role for it that pingRunningFlg
        /// plays for the ping worker.
        /// </summary>
        private BackgroundWorker statusWorker;
        private bool statusRunningFlg;
        /// <summary>
        /// File name, without folder, of the last zip saved by a read job.
        /// </summary>
        private string LastReadDataPath;
        /// <summary>
        /// True from LockStatusRefresh until status_DoWork finishes its next pass. While it is set,
        /// ReceiveCallback neither renames rows nor adds new ones, and a second refresh request
        /// returns at once.
        /// </summary>
        private bool bLockStatusRefresh;
        /// <summary>
        /// Created and initialized by DataSettings with the program folder under Library, and
        /// closed in ViewWillDisappear.
        /// </summary>
        public static Model_Auto_Table auto_Table = null;
        /// <summary>
        /// Loop-exit flags for the two workers. PollingStop writes them from another thread, hence
        /// volatile. Each completion handler resets its flag to false so that a restarted worker
        /// loops again.
        /// </summary>
        private volatile bool StatusThreadEnd;
        private volatile bool PingThreadEnd;
        /// <summary>
        /// Connection used by CheckModel and Cloning_ModelCheck. Each closes any leftover instance
        /// before opening a new one and closes it again in finally.
        /// </summary>
        private PJCommand PJCommand;

        /// <summary>
        /// Used when the view controller is created from the storyboard with its native handle.
        /// </summary>
        public ViewController(IntPtr handle) : base(handle)
        {

        }

        public ViewController() : base()
        {

        }

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();
            // Registers this controller with the app delegate. DisableButtons and EnableButtons
            // call appDelegate, so neither may run before this line.
            appDelegate = NSApplication.SharedApplication.Delegate as AppDelegate;
            appDelegate.Controller = this;
        }

        public override void ViewDidAppear()
        {
            base.ViewDidAppear();

            // ViewDidAppear fires each time the view reappears, and LoadFlag limits the setup
            // below to the first time.
            if (LoadFlag) return;
            // Must run first, because DeleteTemporaryFile and UISetting build their paths from
            // CachesPath and DesktopPath.
            GetPath();
            //Delete temporary files at startup
            DeleteTemporaryFile();
            // UISetting copies the remembered write file into the caches folder, so it runs after
            // the cleanup above. It also creates dataSource, which discovery replies later add
            // rows to.
            UISetting();
            DataSettings();
            // A client left from an earlier discovery is closed so that Discovery_InitAsync can
            // bind the reply port again.
            if (udpClient != null)
            {
                udpClient.Close();
                udpClient = null;
            }

            try
            {
                // Cloning is started but not awaited. The catch only sees exceptions thrown while
                // starting it, and the finally runs without waiting for discovery to bind.
                var task = Cloning();
            }
            catch (Exception ex)
            {
            }
            finally
            {
                EnableButtons();
                LoadFlag = true;
            }
        }
        private void GetPath()
        {
            // Takes the first user Desktop and Caches directories. On any exception both paths
            // become the text "None", and later path building then uses that text as it is.
            try
            {
                var target = NSSearchPathDirectory.DesktopDirectory;
                var domain = NSSearchPathDomain.User;
                var directories = NSSearchPath.GetDirectories(target, domain, true);
                DesktopPath = directories[0];
                target = NSSearchPathDirectory.CachesDirectory;
                var CachesDirectories = NSSearchPath.GetDirectories(target, domain, true);
                CachesPath = CachesDirectories[0];
            }
            catch (Exception ex)
            {
                DesktopPath = "None";
                CachesPath = "None";
            }
        }

        private void UISetting()
        {
            //Make it non-editable
            Read_Data_Folder.Editable = false;
            Write_Data_File.Editable = false;

            lbTargetModel.StringValue = "None";
            //Setting of directory path
            NSUserDefaults ProjectorData = NSUserDefaults.StandardUserDefaults;
            // Restores the folder saved by ViewWillDisappear under this key. An empty value or a
            // folder that no longer exists falls back to the desktop.
            var path = ProjectorData.StringForKey("Read_Path_data");
            if (path == null || path == "")
            {
                Read_Data_Folder.StringValue = DesktopPath;
            }
            else
            {
                Read_Data_Folder.StringValue = path;
                if (!System.IO.Directory.Exists(path))
                {
                    Read_Data_Folder.StringValue = DesktopPath;
                }
            }
            // The write file saved under this key is shown again only if the file still exists and
            // Identification accepts it. Otherwise both the field and the target model label show
            // "None".
            path = ProjectorData.StringForKey("Write_Path_data");
            if (path == null || path == "")
            {
                Write_Data_File.StringValue = "None";
            }
            else
            {
                Write_Data_File.StringValue = path;
                if (File.Exists(path))
                {
                    // A working copy is placed in the caches folder unless one is already there.
                    // DeleteTemporaryFile has just removed it, so at startup the copy is normally
                    // made.
                    string PathStr = $"{CachesPath}/pj_data.zip";
                    if (!File.Exists(PathStr))
                        File.Copy(path, PathStr);
                }
                else
                {
                    Write_Data_File.StringValue = "None";
                }
                // This also runs when the field has just been set to "None", and its result alone
                // decides whether the label shows the file's model name.
                if (Identification.Model_Identification_Processing(Write_Data_File.StringValue))
                {
                    lbTargetModel.StringValue = Identification.FileModelName;
                }
                else
                {
                    lbTargetModel.StringValue = "None";
                    Write_Data_File.StringValue = "None";
                }

            }
            // No rows exist yet, so the selected-count label starts at zero.
            Selected_Projector.StringValue = "0";
            //Initializing Forms
            dataSource = new ProductTableDataSource(this);
            ProductTable.DataSource = dataSource;
            // The delegate receives the same dataSource instance, so rows added later through
            // dataSource.Products reach both after a reload.
            ProductTable.Delegate = new ProductTableDelegate(this, dataSource);
        }

        private void DataSettings()
        {
            string ApplicationPath = Path.GetDirectoryName(NSBundle.MainBundle.BundlePath);

            var target = NSSearchPathDirectory.LibraryDirectory;
            var domain = NSSearchPathDomain.User;
            var directories = NSSearchPath.GetDirectories(target, domain, true);
            string ProgramFolder = directories[0];
            ProgramFolder += "/Norverix";
            // File.Exists is false for a directory, so CreateDirectory runs on every start. It
            // does nothing when the folder already exists.
            if (!File.Exists(ProgramFolder))
            {
                Directory.CreateDirectory(ProgramFolder);
            }

            // The table object is rooted in the program folder and initialized once here.
            // ViewWillDisappear closes it.
            auto_Table = new Model_Auto_Table(ProgramFolder);
            auto_Table.Init();
        }

        private async Task<bool> Cloning()
        {
            // The whole startup runs on a pool thread, so the blocking wait on the discovery
            // binding below does not hold the main thread. UI calls are sent to the main thread
            // with InvokeOnMainThread.
            return await Task.Run(() =>
            {
                try
                {
                    InvokeOnMainThread(() =>
                    {
                        DisableButtons();
                    });
                    // A fresh list is created before the UDP client is bound, so ReceiveCallback
                    // always has a list to add entries to.
                    ProjectorList = new List<ProjectorItem>();
                    // This local name shadows the ManualDiscovery field. Result blocks until the
                    // adapter list is filled and the reply port is bound. The timer and workers
                    // below start whatever it returns.
                    var discovery = Discovery_InitAsync();
                    var result = discovery.Result;
                    InvokeOnMainThread(() =>
                    {
                        EnableButtons();
                    });

                    // The first search goes out one second after startup. The tick itself
                    // schedules every later one.
                    timer = new System.Timers.Timer();
                    timer.AutoReset = false;
                    timer.Interval = 1000; //1sec.
                    timer.Elapsed += discoverySendPacketTimer_Tick;
                    timer.Start();

                    // Both workers support cancellation because PollingStop ends them with
                    // CancelAsync before each user job.
                    pingWorker = new BackgroundWorker();
                    pingWorker.WorkerReportsProgress = true;
                    pingWorker.WorkerSupportsCancellation = true;
                    pingWorker.DoWork += new DoWorkEventHandler(this.ping_DoWork);
                    pingWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.ping_RunWorkerCompleted);
                    pingWorker.RunWorkerAsync();

                    statusWorker = new BackgroundWorker();
                    statusWorker.WorkerReportsProgress = true;
                    statusWorker.WorkerSupportsCancellation = true;
                    statusWorker.DoWork += new DoWorkEventHandler(this.status_DoWork);
                    statusWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.status_RunWorkerCompleted);
                    statusWorker.RunWorkerAsync();
                }
                catch (Exception ex)
                {
                    // Any exception during setup is swallowed and only reported through the
                    // returned false.
                    return false;
                }
                return true;
            });
        }

        private void DeleteTemporaryFile()
        {
            string filepath_PjData = $"{CachesPath}/pj_data.zip";
            string filepath_CloningTmp = $"{CachesPath}/cloning_temporary.zip";
            string filepath_CloningTmp_xml = $"{CachesPath}/cloning_temporary.xml";
            string filepath_authenticated = $"{CachesPath}/authenticated.txt";
            // The four single files are deleted only if present, so a clean cache raises nothing.
            // The Cloning_Application folder under caches is removed together with everything
            // under it by DeleteDirectory.
            string authenticatedPath = CachesPath + "/Cloning_Application";

            if (File.Exists(filepath_PjData))
            {
                System.IO.File.Delete(filepath_PjData);
            }

            if (File.Exists(filepath_CloningTmp))
            {
                System.IO.File.Delete(filepath_CloningTmp);
            }

            if (File.Exists(filepath_CloningTmp_xml))
            {
                System.IO.File.Delete(filepath_CloningTmp_xml);
            }

            if (File.Exists(filepath_authenticated))
            {
                System.IO.File.Delete(filepath_authenticated);
            }

            if (Directory.Exists(authenticatedPath))
            {
                DeleteDirectory(authenticatedPath);
            }
        }

        private void DeleteDirectory(string targetDirectoryPath)
        {
            if (!Directory.Exists(targetDirectoryPath))
                return;

            //Delete files in a directory
            string[] filePaths = Directory.GetFiles(targetDirectoryPath);
            foreach (string filePath in filePaths)
            {
                // Attributes are set to Normal first, clearing any read-only flag before
                // File.Delete.
                File.SetAttributes(filePath, FileAttributes.Normal);
                File.Delete(filePath);
            }

            //Delete subdirectory
            string[] directoryPaths = Directory.GetDirectories(targetDirectoryPath);
            // Subfolders are emptied depth-first by recursion, so the final non-recursive
            // Directory.Delete finds the folder empty.
            foreach (string directoryPath in directoryPaths)
            {
                DeleteDirectory(directoryPath);
            }

            //Delete diretory
            Directory.Delete(targetDirectoryPath, false);
        }

        //Read the lock status of the Projector
        private void status_DoWork(object sender, DoWorkEventArgs e)
        {
            // Each pass walks ProjectorList. Entries with LockStatus -1 are probed through
            // GetPasswordAsync. Then any entry whose LockStateChange is set has its lock text
            // written to the table row with the same IP.
            statusRunningFlg = true;
            // StatusThreadEnd is set by PollingStop. status_RunWorkerCompleted clears it again so
            // that the next RunWorkerAsync loops.
            while (!StatusThreadEnd)
            {
                for (int i = 0; i < ProjectorList.Count; i++)
                {
                    if (ProjectorList[i].LockStatus == -1)
                    {
                        StatusCheckState = true;
                        // The async probe is blocked on with Result because this is already a
                        // worker thread. The probe switches transfer mode on and off around its
                        // password read.
                        var task = GetPasswordAsync(ProjectorList[i].IPAddress);
                        // Codes: 0 unlocked, 1 locked, 2 prohibited, 3 no password, 4 error, 5
                        // occupied. A -1 from a failed transfer-mode step falls into the last else
                        // and is stored as 4. Such an entry is then not probed again until
                        // LockStatus is reset to -1.
                        int iPassword = task.Result;
                        if (iPassword == 0)
                        {
                            //Authenticated
                            ProjectorList[i].LockStatus = 0;
                            ProjectorList[i].LockStateChange = true;
                        }
                        else if (iPassword == 1)
                        {
                            //Locked
                            ProjectorList[i].LockStatus = 1;
                            ProjectorList[i].LockStateChange = true;
                        }
                        else if (iPassword == 2)
                        {
                            //Prohibited
                            ProjectorList[i].LockStatus = 2;
                            ProjectorList[i].LockStateChange = true;
                        }
                        else if (iPassword == 3)
                        {
                            //no password
                            ProjectorList[i].LockStatus = 3;
                            ProjectorList[i].LockStateChange = true;
                        }
                        else if (iPassword == 4)
                        {
                            //Error
                            ProjectorList[i].LockStatus = 4;
                            ProjectorList[i].LockStateChange = true;
                        }
                        else if (iPassword == 5)
                        {
                            //Occupied
                            ProjectorList[i].LockStatus = 5;
                            ProjectorList[i].LockStateChange = true;
                        }
                        else
                        {
                            ProjectorList[i].LockStatus = 4;
                            ProjectorList[i].LockStateChange = true;
                        }
                    }
                    // The row is searched by IP because ProjectorList order and table order can
                    // differ. The flag is cleared only when a row is found, so an entry without a
                    // row keeps its flag set.
                    if (ProjectorList[i].LockStateChange == true)
                    {
                        try
                        {
                            //LockStatus change
                            int iCount = ListCount();
                            for (int j = 0; j < iCount; j++)
                            {
                                string ipaddr = GetSubItemData(j, (int)List_Items.LIST_ITEM_IPADDRESS);
                                if (ProjectorList[i].IPAddress == ipaddr)
                                {
                                    var status = ProjectorList[i].LockStatus;
                                    switch (status)
                                    {
                                        // Besides showing Unlock, case 0 records the IP in
                                        // listAuthenticated if it is absent, so jobs treat the
                                        // projector as already unlocked.
                                        case 0:
                                            SetSubItemData(j, (int)List_Items.LIST_ITEM_LOCKSTATUS, "Unlock");
                                            bool flg = false;
                                            for (int k = 0; k < listAuthenticated.Count; k++)
                                            {
                                                if (listAuthenticated[k] == ipaddr)
                                                {
                                                    flg = true;
                                                    break;
                                                }
                                            }
                                            if (!flg)
                                            {
                                                listAuthenticated.Add(ipaddr);
                                            }
                                            break;
                                        case 1:
                                            SetSubItemData(j, (int)List_Items.LIST_ITEM_LOCKSTATUS, "Lock");
                                            break;
                                        case 2:
                                            SetSubItemData(j, (int)List_Items.LIST_ITEM_LOCKSTATUS, "Prohibited");
                                            break;
                                        case 3:
                                            SetSubItemData(j, (int)List_Items.LIST_ITEM_LOCKSTATUS, "No password");
                                            break;
                                        case 4:
                                            SetSubItemData(j, (int)List_Items.LIST_ITEM_LOCKSTATUS, "Error");
                                            break;
                                        case 5:
                                            SetSubItemData(j, (int)List_Items.LIST_ITEM_LOCKSTATUS, "Occupied");
                                            break;
                                    }
                                    ProjectorList[i].LockStateChange = false;
                                    break;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Any exception while updating a row ends this pass over ProjectorList
                            // early. The outer loop starts a new pass after the sleep.
                            break;
                        }

                    }
                    // StatusCheckState is cleared after every entry, whether it was probed or not.
                    StatusCheckState = false;
                    // Cancellation is checked after every entry, so PollingStop does not have to
                    // wait for the whole list to be probed.
                    if (statusWorker.CancellationPending == true)
                    {
                        e.Cancel = true;
                        return;
                    }
                }
                // A lock-status refresh ends after the first pass that follows it, because entries
                // reset to -1 are probed during that pass. The flag is then cleared and the
                // refresh button re-enabled.
                if (bLockStatusRefresh == true)
                {
                    bLockStatusRefresh = false;
                    LockStatusRefresh(true);
                }
                // A 100 ms pause between passes. Entries that already have a lock status cost no
                // network call, so most passes only look for pending changes.
                Thread.Sleep(100);
                if (statusWorker.CancellationPending == true)
                {
                    e.Cancel = true;
                    return;
                }
            }
            e.Result = 0;
        }

        /// <summary>
        /// Runs when status_DoWork returns. Clearing StatusThreadEnd here is what lets
        /// PollingStartAsync start the loop again.
        /// </summary>
        private void status_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            statusRunningFlg = false;
            StatusThreadEnd = false;
        }

        //Confirmation of ping
        private void ping_DoWork(object sender, DoWorkEventArgs e)
        {
            // Each sweep pings every entry in parallel and then pushes changed connection states
            // into the table. Between sweeps the loop sleeps 10 ms at a time.
            DateTime baseDateTime = DateTime.Now;
            List<string> pingIPHistory = new List<string>();

            pingRunningFlg = true;
            while (!PingThreadEnd)
            {
                // TimeSpan.Seconds is the seconds component, not the total. Since the check runs
                // every 10 ms, it first exceeds 9 at about ten seconds elapsed.
                if ((DateTime.Now - baseDateTime).Seconds > 9)
                {
                    //ping
                    Parallel.For(0, ProjectorList.Count, i =>
                    {
                        // Each iteration pings one entry. It flags a change only when Connection
                        // actually flips, so a steady state causes no table update.
                        string ip = ProjectorList[i].IPAddress;
                        using (var ping = new System.Net.NetworkInformation.Ping())
                        {
                            try
                            {
                                var pingReply = ping.Send(ip);
                                // Any reply status other than Success counts as disconnected.
                                if (pingReply.Status == IPStatus.Success)
                                {
                                    if (ProjectorList[i].Connection != 1)
                                    {
                                        ProjectorList[i].Connection = 1;
                                        ProjectorList[i].ConnectionStateChange = true;
                                    }
                                }
                                else
                                {
                                    if (ProjectorList[i].Connection != 0)
                                    {
                                        ProjectorList[i].Connection = 0;
                                        ProjectorList[i].ConnectionStateChange = true;

                                        // On a disconnect, every entry that is now disconnected
                                        // has its row's projector name cleared and its model set
                                        // to Model_Name_Unknown, unless the row shows
                                        // Status_Write_Completed. ReloadTable runs for every entry
                                        // matched to a row.
                                        for (int j = 0; j < ProjectorList.Count; j++)
                                        {
                                            int iCount = ListCount();
                                            for (int k = 0; k < iCount; k++)
                                            {
                                                string ipaddr = GetSubItemData(k, (int)List_Items.LIST_ITEM_IPADDRESS);
                                                if (ProjectorList[j].IPAddress == ipaddr)
                                                {
                                                    if (ProjectorList[j].Connection == 0)
                                                    {
                                                        string str = GetSubItemData(k, (int)List_Items.LIST_ITEM_STATUS);
                                                        if (!(str.Equals(Status_Write_Completed)))
                                                        {
                                                            SetSubItemData(k, (int)List_Items.LIST_ITEM_PJNAME, "");
                                                            SetSubItemData(k, (int)List_Items.LIST_ITEM_MODELNAME, Model_Name_Unknown);
                                                        }
                                                    }
                                                    ReloadTable();
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            catch
                            {
                                // Any exception from the ping is treated like a failed reply, but
                                // without clearing the row's name and model.
                                if (ProjectorList[i].Connection != 0)
                                {
                                    ProjectorList[i].Connection = 0;
                                    ProjectorList[i].ConnectionStateChange = true;
                                }
                            }
                            ping.Dispose();
                            // A return here only leaves the current Parallel.For iteration. The
                            // cancellation checks after the sweep are what end the worker.
                            if (pingWorker.CancellationPending == true)
                            {
                                e.Cancel = true;
                                return;
                            }
                        }
                    });
                    // After the sweep, changed entries are applied to their rows. A disconnected
                    // row loses Connected and its checkbox through SetItemCheck, so jobs no longer
                    // act on it and the selected count drops.
                    int Count = ProjectorList.Count;
                    for (int i = 0; i < Count; i++)
                    {
                        if (ProjectorList[i].ConnectionStateChange == true)
                        {
                            try
                            {
                                //Status change (Connection: 0 = Disconnection, 1 = Connection)
                                int iCount = ListCount();
                                for (int j = 0; j < iCount; j++)
                                {
                                    string ipaddr = GetSubItemData(j, (int)List_Items.LIST_ITEM_IPADDRESS);
                                    if (ProjectorList[i].IPAddress == ipaddr)
                                    {
                                        switch (ProjectorList[i].Connection)
                                        {
                                            case 0:
                                                dataSource.Products[j].Connected = false;
                                                SetItemCheck(j, false);
                                                ReloadTable();
                                                break;
                                            case 1:
                                                dataSource.Products[j].Connected = true;
                                                ReloadTable();
                                                break;
                                            default:
                                                ReloadTable();
                                                break;
                                        }
                                        ProjectorList[i].ConnectionStateChange = false;
                                        break;
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // An exception ends this apply loop early. Entries still flagged
                                // are applied after the next sweep, because their flag stays set.
                                break;
                            }
                            if (pingWorker.CancellationPending == true)
                            {
                                e.Cancel = true;
                                return;
                            }
                        }
                    }
                    // baseDateTime restarts only after a sweep, so the ten seconds count from the
                    // end of the last sweep, not from its start.
                    baseDateTime = DateTime.Now;
                }
                else
                {
                    Thread.Sleep(10);
                }
                if (pingWorker.CancellationPending == true)
                {
                    e.Cancel = true;
                    return;
                }
            }
            e.Result = 0;
        }

        /// <summary>
        /// Clearing PingThreadEnd here lets the next RunWorkerAsync run its loop. pingRunningFlg
        /// false tells PollingStartAsync the worker may be restarted.
        /// </summary>
        private void ping_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            pingRunningFlg = false;
            PingThreadEnd = false;
        }

        public async Task<bool> Discovery_InitAsync()
        {
            bool flag = false;
            // The adapter list is rebuilt from scratch and any previous client is disposed. The
            // old pending receive then ends with ObjectDisposedException, and ReceiveCallback
            // returns without re-arming.
            AdapterAddressList.Clear();
            if (udpClient != null)
            {
                udpClient.Dispose();
                udpClient = null;
            }
            try
            {
                //Binding
                flag = await Task.Run(() =>
                {
                    NSHost host = NSHost.Current;
                    if (host == null) return false;
                    bool found = false;
                    foreach (IPAddress address in host)
                    {
                        if (address.AddressFamily == AddressFamily.InterNetwork)
                        {
                            if (address.ToString() != "127.0.0.1")
                            {
                                found = true;
                                AdapterAddressList.Add(address);
                            }
                        }
                    }
                    return found;
                });
                if (flag == false)
                    return flag;
            }
            catch (Exception ex)
            {
                flag = false;
                return flag;
            }
            try
            {
                // Replies are received on port 4001 on all interfaces. If binding or starting the
                // receive throws, false is returned and no receive loop runs.
                IPEndPoint localEp = new IPEndPoint(IPAddress.Any, 4001);
                udpClient = new UdpClient(localEp);
                // One receive is pending at a time. ReceiveCallback arms the next one after
                // handling each datagram.
                udpClient.BeginReceive(ReceiveCallback, udpClient);
            }
            catch (Exception ex)
            {
                return false;
            }
            flag = true;
            return flag;
        }

        private void discoverySendPacketTimer_Tick(object sender, EventArgs e)
        {
            // Stopped first so the interval can be changed and the timer started again at the end
            // of the tick.
            timer.Stop();

            for (int i = 0; i < AdapterAddressList.Count; i++)
            {
                //ここから送信
                IPAddress address = AdapterAddressList[i];
                // Search packet of 18 bytes: 0x01 0x00, then the 12 ASCII bytes of "DeviceSearch"
                // at offsets 2 to 13, then the sending adapter's four IPv4 bytes at offsets 14 to
                // 17.
                byte[] buffer = new byte[18];
                buffer[0] = 0x01;   //fixed value
                buffer[1] = 0x00;   //fixed value
                byte[] headerTxt = Encoding.ASCII.GetBytes("DeviceSearch");
                Array.Copy(headerTxt, 0, buffer, 2, headerTxt.Length);
                // Only IPv4 adapters are in the list, so the address is four bytes and fills the
                // last four slots exactly.
                Array.Copy(address.GetAddressBytes(), 0, buffer, 14, address.GetAddressBytes().Length);
                System.Net.Sockets.Socket sending_socket = null;
                try
                {
                    // A new socket is made for each adapter and bound to that adapter's address
                    // with source port 2363, so each packet carries that adapter as its source.
                    sending_socket = new System.Net.Sockets.Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                    //バインドするローカルのIPアドレスと送信元ポート番号を設定
                    EndPoint localEp = (EndPoint)new IPEndPoint(address, 2363);
                    sending_socket.Bind(localEp);

                    IPAddress remoteIP = IPAddress.Parse("224.0.5.128");
                    //マルチキャストグループに参加する
                    MulticastOption multiOpt;
                    multiOpt = new MulticastOption(remoteIP, IPAddress.Any);
                    // The socket joins the multicast group on any interface before sending to the
                    // group on the same port, 2363.
                    sending_socket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership, multiOpt);
                    EndPoint remoteEP = new IPEndPoint(remoteIP, 2363);
                    // The socket is closed after a send that returns a count. An exception closes
                    // it in the catch, and that adapter is skipped until the next tick.
                    if (sending_socket.SendTo(buffer, remoteEP) >= 0)
                    {
                        if (sending_socket != null)
                        {
                            sending_socket.Close();
                            sending_socket = null;
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (sending_socket != null)
                    {
                        sending_socket.Close();
                    }
                }
            }
            // Normally the next search comes 30 seconds later. After ResetNetwork the interval is
            // 5 seconds and the flag is cleared, so a reset gives searches about 5 and 10 seconds
            // after it, then every 30 seconds.
            if (ResetDiscovery == false)
            {
                timer.AutoReset = false;
                timer.Interval = 1000 * 30;
                timer.Start();
            }
            else
            {
                ResetDiscovery = false;
                timer.AutoReset = false;
                timer.Interval = 1000 * 5;
                timer.Start();
            }
        }
        /// <summary>
        /// Table reloads are always sent to the main thread, so the workers and the UDP callback
        /// can call this.
        /// </summary>
        public void ReloadTable()
        {
            InvokeOnMainThread(() => ProductTable.ReloadData());
        }
        private void SetItemCheck(int index, bool state)
        {
            // The row's Select flag is set before the checkbox with the same index. The
            // selected-count label is refreshed in finally, even if the checkbox update throws.
            dataSource.Products[index].Select = state;
            try
            {
                if (dataSource.Products[index].Select == true)
                {
                    InvokeOnMainThread(() =>
                    {
                        CheckBox[index].State = NSCellStateValue.On;
                    });
                }
                else
                {
                    InvokeOnMainThread(() =>
                    {
                        CheckBox[index].State = NSCellStateValue.Off;
                    });
                }
            }
            catch (Exception ex)
            {
            }
            finally
            {
                InvokeOnMainThread(() =>
                {
                    SetProjectorCount(ListCheckCount());
                });
            }
        }
        /// <summary>
        /// Only enables or disables the refresh button, on the main thread. The parameterless async
        /// overload performs the refresh itself.
        /// </summary>
        private void LockStatusRefresh(bool flag)
        {
            InvokeOnMainThread(() =>
            {
                btnLockStatusRefresh.Enabled = flag;
            });
        }

        /// <summary>
        /// Returns 0 instead of throwing when dataSource is not yet created.
        /// </summary>
        private int ListCount()
        {
            try
            {
                return dataSource.Products.Count;
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Reads one text column of a row. A bad index, a missing dataSource or the checkbox column
        /// all give an empty string, so callers comparing IPs just find no match.
        /// </summary>
        private string GetSubItemData(int index, int column)
        {
            try
            {
                switch (column)
                {
                    case (int)List_Items.LIST_ITEM_PJNAME:
                        return dataSource.Products[index].PJName;
                    case (int)List_Items.LIST_ITEM_MODELNAME:
                        return dataSource.Products[index].ModelName;
                    case (int)List_Items.LIST_ITEM_IPADDRESS:
                        return dataSource.Products[index].IPAddress;
                    case (int)List_Items.LIST_ITEM_STATUS:
                        return dataSource.Products[index].Status;
                    case (int)List_Items.LIST_ITEM_LOCKSTATUS:
                        return dataSource.Products[index].LockStatus;
                    default:
                        return "";
                }
            }
            catch (Exception ex)
            {
                return "";
            }
        }
        /// <summary>
        /// Writes one text column and reloads the table. Unknown columns and failing writes are
        /// ignored silently, and the checkbox column cannot be written through here.
        /// </summary>
        private void SetSubItemData(int index, int column, string str)
        {
            try
            {
                switch (column)
                {
                    case (int)List_Items.LIST_ITEM_PJNAME:
                        dataSource.Products[index].PJName = str;
                        break;
                    case (int)List_Items.LIST_ITEM_MODELNAME:
                        dataSource.Products[index].ModelName = str;
                        break;
                    case (int)List_Items.LIST_ITEM_IPADDRESS:
                        dataSource.Products[index].IPAddress = str;
                        break;
                    case (int)List_Items.LIST_ITEM_STATUS:
                        dataSource.Products[index].Status = str;
                        break;
                    case (int)List_Items.LIST_ITEM_LOCKSTATUS:
                        dataSource.Products[index].LockStatus = str;
                        break;
                }
                ReloadTable();
            }
            catch (Exception ex)
            {
            }
        }

        //Receiving from udp
        private void ReceiveCallback(IAsyncResult ar)
        {
            // The client comes from AsyncState rather than the field, so EndReceive pairs with the
            // client that began this receive even after the field was replaced.
            UdpClient udp = (UdpClient)ar.AsyncState;
            IPEndPoint remoteEP = null;
            byte[] rcvBytes;
            try
            {
                rcvBytes = udp.EndReceive(ar, ref remoteEP);
            }
            catch (SocketException)
            {
                // Socket errors and a disposed client end the receive loop here: no new
                // BeginReceive is issued.
                return;
            }
            catch (ObjectDisposedException)
            {
                return;
            }
            int Index = 0;
            // Replies shorter than 186 bytes are ignored. 186 is the smallest length that reaches
            // the attribute byte at offset 185 read below.
            if (rcvBytes.Length >= 186)
            {
                //Check the packet header
                if ((rcvBytes[Index] == 0x01) && (rcvBytes[Index + 1] == 0x01))
                {
                    // Reply header: 0x01 0x01, then the 12 ASCII bytes "DeviceAnswer" at offsets 2
                    // to 13.
                    Index += 2;
                    if (Encoding.ASCII.GetString(rcvBytes, Index, 12) == "DeviceAnswer")
                    {
                        Index += 12;
                        //Projector IPAddress
                        //受信したデータからIPアドレスを取得する
                        string ipaddr = string.Format("{0}.{1}.{2}.{3}", rcvBytes[Index], rcvBytes[Index + 1], rcvBytes[Index + 2], rcvBytes[Index + 3]);
                        // Offsets 14 to 17 give the dotted address text: bytes a, b, c, d become
                        // "a.b.c.d". This text is the key matched against table rows and
                        // ProjectorList.
                        Index += 4;
                        //Projector MacAddress
                        //受信したデータからMacアドレスを取得する
                        string macaddr = string.Format("{0:X2}-{1:X2}-{2:X2}-{3:X2}-{4:X2}-{5:X2}",
                                                        rcvBytes[Index], rcvBytes[Index + 1], rcvBytes[Index + 2],
                                                        rcvBytes[Index + 3], rcvBytes[Index + 4], rcvBytes[Index + 5]);
                        // Offsets 18 to 23 give the MAC address as six two-digit uppercase hex
                        // pairs joined by hyphens.
                        Index += 6;
                        //Projector Name
                        int iPrjNameSz = 0;
                        // The projector name field is 64 bytes at offsets 24 to 87. The name ends
                        // at the first zero byte or fills the field, and Index always advances by
                        // the full 64.
                        for (int i = 0; i < 64; i++)
                        {
                            if (rcvBytes[Index + i] == 0) break;
                            iPrjNameSz++;
                        }
                        string prjname = Encoding.ASCII.GetString(rcvBytes, Index, iPrjNameSz);
                        Index += 64;
                        //Projector Category
                        string prjCategory = Encoding.ASCII.GetString(rcvBytes, Index, 2);
                        // The 2-character category sits at offsets 88 and 89.
                        Index += 2;
                        //Model Name & Model ID
                        int iModelNameSz = 0;
                        // The model name field is 32 bytes at offsets 90 to 121, cut at the first
                        // zero byte.
                        for (int i = 0; i < 32; i++)
                        {
                            if (rcvBytes[Index + i] == 0) break;
                            iModelNameSz++;
                        }
                        string modelname = Encoding.ASCII.GetString(rcvBytes, Index, iModelNameSz);

                        // Only models whose names start with one of these prefixes, compared
                        // without case, are handled. Any other reply is dropped, and only the
                        // receive is re-armed.
                        if (modelname.IndexOf("CP-", StringComparison.OrdinalIgnoreCase) == 0 || modelname.IndexOf("TCP-", StringComparison.OrdinalIgnoreCase) == 0 ||
                            modelname.IndexOf("HCP-", StringComparison.OrdinalIgnoreCase) == 0 || modelname.IndexOf("HMP-", StringComparison.OrdinalIgnoreCase) == 0 ||
                            modelname.IndexOf("LP-", StringComparison.OrdinalIgnoreCase) == 0 || modelname.IndexOf("LCP-", StringComparison.OrdinalIgnoreCase) == 0 ||
                            modelname.IndexOf("MP-", StringComparison.OrdinalIgnoreCase) == 0 || modelname.IndexOf("MMP-", StringComparison.OrdinalIgnoreCase) == 0 ||
                            modelname.IndexOf("MC-", StringComparison.OrdinalIgnoreCase) == 0 || modelname.IndexOf("MMX-", StringComparison.OrdinalIgnoreCase) == 0)

                        {
                            // Skips the whole 32-byte model field and 63 more bytes, landing on
                            // offset 90 + 32 + 63 = 185.
                            Index += 32;
                            Index += 63;
                            //lockStatus
                            byte attr = (byte)((rcvBytes[Index] & 0x10) >> 4);
                            if (attr == 1)
                            {
                                //No write permission
                                bool flg_2 = false;
                                // If this IP already has a row, only that row's name and model are
                                // refreshed, plus the matching ProjectorList entry when one
                                // exists. During a lock-status refresh the row is just marked as
                                // found and left unchanged.
                                int iPjListCount = dataSource.Products.Count;
                                if (dataSource.Products != null && iPjListCount > 0)
                                {
                                    for (int i = 0; i < iPjListCount; i++)
                                    {
                                        var prjName_2 = dataSource.Products[i].PJName;
                                        var modelName_2 = dataSource.Products[i].ModelName;
                                        if (dataSource.Products[i].IPAddress == ipaddr)
                                        {
                                            if (bLockStatusRefresh == true)
                                            {
                                                flg_2 = true;
                                                break;
                                            }
                                            int index_2 = -1;
                                            for (int j = 0; j < ProjectorList.Count; j++)
                                            {
                                                if (ipaddr == ProjectorList[j].IPAddress)
                                                {
                                                    index_2 = j;
                                                    break;
                                                }
                                            }
                                            if (prjName_2 != prjname)
                                            {
                                                SetSubItemData(i, (int)List_Items.LIST_ITEM_PJNAME, prjname);
                                                if (index_2 != -1)
                                                {
                                                    ProjectorList[index_2].ProjectorName = prjname;
                                                }
                                            }
                                            if (modelName_2 != modelname)
                                            {
                                                SetSubItemData(i, (int)List_Items.LIST_ITEM_MODELNAME, modelname);
                                                if (index_2 != -1)
                                                {
                                                    ProjectorList[index_2].ModelName = modelname;
                                                }
                                            }
                                            flg_2 = true;
                                            break;
                                        }
                                    }
                                }
                                else
                                {
                                    flg_2 = false;
                                }
                                // A new row is added only when no row has this IP, no job is
                                // running and no lock-status refresh is in progress. This keeps
                                // the table and ProjectorList stable under a job.
                                if ((ReadWriteState == false) && (bLockStatusRefresh == false) && (flg_2 == false))
                                {
                                    try
                                    {
                                        //List add
                                        var t = AddListAsync(prjname, modelname, ipaddr, "", "");
                                        if (t.IsFaulted != true)
                                        {
                                            ProjectorItem item = new ProjectorItem
                                            {
                                                IPAddress = ipaddr,
                                                MacAddress = macaddr,
                                                ProjectorName = prjname,
                                                ModelName = modelname,
                                                Connection = 1,
                                                LockStatus = -1,
                                                Status = -1
                                            };
                                            ProjectorList.Add(item);
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // The next receive is armed once a datagram has been handled, whether it matched or
            // not.
            udp.BeginReceive(ReceiveCallback, udp);
        }

        //Authentication information file deletion
        public bool ClearAuthenticatedFileAsync()
        {
            // Asks the projector at each IP in listAuthenticated to delete its authentication
            // file, stopping at the first failure. An empty list returns false because flag starts
            // false. The list itself is left unchanged.
            try
            {
                bool flag = false;
                for (int i = 0; i < listAuthenticated.Count; i++)
                {
                    Write write = new Write();
                    var task = write.Delete_AuthenticatedFileAsync(listAuthenticated[i]);
                    flag = task.Result;

                    if (flag == false)
                        break;
                }
                return flag;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        private async Task PollingStop()
        {
            try
            {
                // For each busy worker, the loop-exit flag is set and cancellation requested. Then
                // a pool thread polls IsBusy every 10 ms until the worker has really ended, so
                // neither worker is running when the caller continues.
                if (pingWorker.IsBusy == true)
                {
                    //Release the InterruptStat by Cancel
                    PingThreadEnd = true;
                    if (pingWorker.IsBusy == true)
                    {
                        pingWorker.CancelAsync();
                    }
                    await Task.Run(async () =>
                    {
                        while (pingWorker.IsBusy == true)
                        {
                            await Task.Delay(10);
                        }
                    });
                }

                // The status worker is stopped second. Its loop may be blocked inside a probe, so
                // this wait can last as long as one lock-status query.
                if (statusWorker.IsBusy == true)
                {
                    //Release the InterruptStat by Cancel
                    StatusThreadEnd = true;
                    if (statusWorker.IsBusy == true)
                    {
                        statusWorker.CancelAsync();
                    }
                    await Task.Run(async () =>
                    {
                        while (statusWorker.IsBusy == true)
                        {
                            await Task.Delay(10);
                        }
                    });
                }
            }
            catch (Exception ex)
            {

            }

        }

        /// <summary>
        /// A worker is restarted only if its running flag is false, after waiting for IsBusy to
        /// drop, because BackgroundWorker.RunWorkerAsync throws on a worker that is still busy.
        /// </summary>
        private async Task PollingStartAsync()
        {
            if (!pingRunningFlg)
            {
                await Task.Run(async () =>
                {
                    while (pingWorker.IsBusy == true)
                    {
                        await Task.Delay(10);
                    }
                });
                pingWorker.RunWorkerAsync();
            }
            if (!statusRunningFlg)
            {
                await Task.Run(async () =>
                {
                    while (statusWorker.IsBusy == true)
                    {
                        await Task.Delay(10);
                    }
                });
                statusWorker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Disables every job control here and in the app delegate, and sets ReadWriteState so that
        /// ReceiveCallback stops adding rows. It touches views directly, so it needs the main
        /// thread.
        /// </summary>
        private void DisableButtons()
        {
            btnReadDataFolder.Enabled = false;
            btnWriteDataFile.Enabled = false;
            ViewOpiton.Enabled = false;
            ReadButton.Enabled = false;
            WriteButton.Enabled = false;
            UnlockButton.Enabled = false;
            LockButton.Enabled = false;
            PasswordButton.Enabled = false;
            btnLockStatusRefresh.BezelColor = NSColor.LightGray;
            btnLockStatusRefresh.Enabled = false;
            Read_Data_Folder.Enabled = false;
            Write_Data_File.Enabled = false;
            CheckState = false;
            ReadWriteState = true;
            appDelegate.EnableButtons(false);
        }

        /// <summary>
        /// Reverse of DisableButtons. Jobs call it when they end, which restores CheckState to true
        /// and ReadWriteState to false.
        /// </summary>
        private void EnableButtons()
        {
            btnReadDataFolder.Enabled = true;
            btnWriteDataFile.Enabled = true;
            ViewOpiton.Enabled = true;
            ReadButton.Enabled = true;
            WriteButton.Enabled = true;
            UnlockButton.Enabled = true;
            LockButton.Enabled = true;
            PasswordButton.Enabled = true;
            btnLockStatusRefresh.BezelColor = NSColor.Black;
            btnLockStatusRefresh.Enabled = true;
            Read_Data_Folder.Enabled = true;
            Write_Data_File.Enabled = true;
            CheckState = true;
            ReadWriteState = false;
            appDelegate.EnableButtons(true);
        }
        /// <summary>
        /// Highlights one row in blue or clears the highlight. Clearing ignores target and resets
        /// ColorPos to -1, so at most one row is highlighted at a time.
        /// </summary>
        private void List_Highlighting(int target, bool flag)
        {
            NSColor backcolor;
            if (flag)
            {
                backcolor = NSColor.Blue;
                ColorPos = target;
            }
            else
            {
                backcolor = NSColor.Black;
                ColorPos = -1;
            }
            SetBackColor = backcolor;
            ReloadTable();
        }
        /// <summary>
        /// Writes the Status text of one row, then re-binds the data source and a new delegate
        /// before the reload.
        /// </summary>
        private void List_StatusUpdate(int target, NSColor color, string str)
        {
            dataSource.Products[target].Status = str;
            ProductTable.DataSource = dataSource;
            ProductTable.Delegate = new ProductTableDelegate(this, dataSource);
            ReloadTable();
        }
        /// <summary>
        /// Same pattern for the model name. Jobs set it to Model_Name_Unknown when a projector
        /// fails its model check, and later jobs refuse rows with that model.
        /// </summary>
        private void List_ModelNameUpdate(int target, string str)
        {
            dataSource.Products[target].ModelName = str;
            ProductTable.DataSource = dataSource;
            ProductTable.Delegate = new ProductTableDelegate(this, dataSource);
            ReloadTable();
        }
        /// <summary>
        /// Writes the lock text only, without re-binding the table.
        /// </summary>
        private void List_LockStatusUpdate(int target, NSColor color, string str)
        {
            dataSource.Products[target].LockStatus = str;
            ReloadTable();
        }

        public void ManualDiscovery_Add(string IPAddress, string ModelName)
        {
            // An existing row with this IP is marked connected, and it takes the given model only
            // if its own model is empty or unknown. Otherwise a new row is added with just the
            // model and IP filled in.
            int iCount = dataSource.Products.Count;
            bool flg = false;
            for (int i = 0; i < iCount; i++)
            {
                if (dataSource.Products[i].IPAddress == IPAddress)
                {
                    flg = true;
                    if (dataSource.Products[i].Connected == false)
                    {
                        dataSource.Products[i].Connected = true;
                        ReloadTable();
                    }
                    if (dataSource.Products[i].ModelName == "" || dataSource.Products[i].ModelName == Model_Name_Unknown)
                    {
                        dataSource.Products[i].ModelName = ModelName;
                    }
                    ReloadTable();
                    break;
                }
            }
            if (flg == false)
            {
                // All six column slots start empty. Only model and IP are set, so the new row's
                // name, status and lock text stay blank until discovery or the status worker fills
                // them.
                string[] newItems = new string[List_Data];
                for (int i = 0; i < List_Data; i++)
                {
                    newItems[i] = "";
                }
                newItems[(int)List_Items.LIST_ITEM_MODELNAME] = ModelName;
                newItems[(int)List_Items.LIST_ITEM_IPADDRESS] = IPAddress;
                var task = AddListAsync(newItems[(int)List_Items.LIST_ITEM_PJNAME], newItems[(int)List_Items.LIST_ITEM_MODELNAME], newItems[(int)List_Items.LIST_ITEM_IPADDRESS],
                                    newItems[(int)List_Items.LIST_ITEM_STATUS], newItems[(int)List_Items.LIST_ITEM_LOCKSTATUS]);
                // The new ProjectorItem has LockStatus -1, so status_DoWork probes it on its next
                // pass. MacAddress stays empty because no reply was parsed.
                if (task.IsFaulted != true)
                {
                    //Add projector item
                    ProjectorItem item = new ProjectorItem
                    {
                        IPAddress = IPAddress,
                        MacAddress = "",
                        ProjectorName = "",
                        ModelName = ModelName,
                        Connection = 1,
                        LockStatus = -1,
                        Status = -1,
                        ConnectionStateChange = false,
                        LockStateChange = false
                    };
                    ProjectorList.Add(item);
                }
            }

        }

        //Creating an Authentication Information file
        public bool CreateAuthenticatedFile(bool flag)
        {
            // Writes authenticated.txt in caches with "host=" followed by this machine's host
            // name, or just "host=" when flag is false. ConfirmAuthenticatedFile reads the latter
            // as not authenticated. Returns false only when the write throws.
            bool state = false;
            string fileName = "authenticated.txt";
            string filePath = $"{CachesPath}/{fileName}";
            try
            {
                if (flag)
                {
                    File.WriteAllText(filePath, "host=" + Dns.GetHostName(), System.Text.Encoding.UTF8);
                }
                else
                {
                    File.WriteAllText(filePath, "host=");
                }
                state = true;
            }
            catch (Exception ex)
            {
            }
            return state;
        }

        //If hostname matches authentication information file
        public int ConfirmAuthenticatedFile()
        {
            int flg = 0;     // 0 = Not authenticated, 1 = Authenticated by this host, 2 = Occupied
            string authenticatedHost = "";
            try
            {
                // CachesPath is looked up again here, so this method does not depend on GetPath
                // having run.
                var target = NSSearchPathDirectory.CachesDirectory;
                var domain = NSSearchPathDomain.User;
                var directories = NSSearchPath.GetDirectories(target, domain, true);
                CachesPath = directories[0];

                string str = File.ReadAllText($"{CachesPath}/authenticated.txt", System.Text.Encoding.UTF8);
                // Only text starting with "host=" yields a host. Everything after those five
                // characters is compared as it is, so trailing characters such as a newline make
                // it differ from Dns.GetHostName.
                if (str.IndexOf("host=", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    authenticatedHost = str.Substring(5);
                }

                // Example: a file holding "host=alpha" gives 1 on host alpha and 2 on host beta.
                // "host=", any other text, or a missing file (the read throws and is caught) gives
                // 0.
                if (authenticatedHost.Length > 0 && authenticatedHost != Dns.GetHostName())
                {
                    flg = 2;
                }
                else if (authenticatedHost.Length > 0 && authenticatedHost == Dns.GetHostName())
                {
                    flg = 1;
                }
                else
                {
                    flg = 0;
                }
            }
            catch (Exception ex)
            {
            }
            return flg;
        }

        //Read the lock status
        private async Task<int> GetPasswordAsync(string IP)
        {
            // Returns the lock code used by status_DoWork: -1 when transfer mode or the password
            // read fails, otherwise 0 to 5 as traced below. It also adds or removes the IP in
            // listAuthenticated along the way.
            int Auth = -1;
            Write write = new Write();
            Password password = new Password();
            bool authflag = false;
            // Transfer mode is switched on only for the read and switched off before the result is
            // interpreted. A failed read still switches it off.
            if (!write.TransferMode_ON(IP))
            {
                //Transfer mode failed
                return Auth;
            }
            if (!write.Read_Password(IP, ref password, ref authflag))
            {
                //Reading failed
                write.TransferMode_OFF(IP);
                return Auth;
            }
            if (!write.TransferMode_OFF(IP))
            {
                //TRANSFER mode failed
                return Auth;
            }

            // authflag comes from Read_Password. When it is set, ConfirmAuthenticatedFile decides:
            // 1 means this host holds the authentication, 2 means another host does, and 0 falls
            // through to the general checks below.
            if (authflag == true)
            {
                int check = ConfirmAuthenticatedFile();
                if (check == 1)
                {
                    // A password count of "0" means no password. The projector's authentication
                    // file is deleted and the IP leaves listAuthenticated, giving 3.
                    if (password.xml_Pass_Count == "0")
                    {
                        await write.Delete_AuthenticatedFileAsync(IP);
                        //no password
                        Auth = 3;
                        for (int i = 0; i < listAuthenticated.Count; i++)
                        {
                            if (IP == listAuthenticated[i])
                            {
                                //delete from list
                                listAuthenticated.RemoveAt(i);
                                break;
                            }
                        }
                    }
                    else
                    {
                        //Authenticated
                        Auth = 0;
                        // Authenticated by this host with a password set: the IP is added to
                        // listAuthenticated if missing, giving 0.
                        bool flg = false;
                        for (int j = 0; j < listAuthenticated.Count; j++)
                        {
                            if (IP == listAuthenticated[j])
                            {
                                flg = true;
                                break;
                            }
                        }
                        if (flg == false)
                        {
                            listAuthenticated.Add(IP);
                        }
                    }
                    return Auth;
                }
                else if (check == 2)
                {
                    // Another host holds the authentication. This gives 3 if no password is set,
                    // after the same cleanup, and 5 otherwise.
                    if (password.xml_Pass_Count == "0")
                    {
                        await write.Delete_AuthenticatedFileAsync(IP);
                        //no password
                        Auth = 3;
                        for (int i = 0; i < listAuthenticated.Count; i++)
                        {
                            if (IP == listAuthenticated[i])
                            {
                                //Delete from list
                                listAuthenticated.RemoveAt(i);
                                break;
                            }
                        }
                    }
                    else
                    {
                        //Occupied
                        Auth = 5;
                    }
                    return Auth;
                }
            }
            else
            {
                // Without authflag, an IP still in listAuthenticated has lost its authentication,
                // so it is removed and 4 is returned. An IP not in the list falls through.
                for (int i = 0; i < listAuthenticated.Count; i++)
                {
                    if (IP == listAuthenticated[i])
                    {
                        //Delete from list
                        listAuthenticated.RemoveAt(i);
                        Auth = 4;
                        return Auth;
                    }
                }
            }

            // General checks: an error count of "3" gives 2. A non-null count other than "0" gives
            // 0 if the IP is listed as authenticated, else 1. A count of "0" gives 3. A null count
            // gives 4, because string.Compare(null, "0") is negative.
            if (string.Compare(password.xml_ErrCnt, "3") == 0)
            {
                //Projector settings prohibited status
                Auth = 2;
            }
            else if (password.xml_Pass_Count != null && string.Compare(password.xml_Pass_Count, "0") != 0)
            {
                //Locked
                bool flg = false;
                for (int j = 0; j < listAuthenticated.Count; j++)
                {
                    if (IP == listAuthenticated[j])
                    {
                        //Unlocked
                        Auth = 0;
                        flg = true;
                        break;
                    }
                }
                if (flg == false)
                {
                    Auth = 1;
                }
            }
            else if (string.Compare(password.xml_Pass_Count, "0") == 0)
            {
                //No password
                Auth = 3;
            }
            else
            {
                Auth = 4;
            }
            return Auth;
        }

        /// <summary>
        /// Caches the current row count in List_Count.
        /// </summary>
        private void List_Set()
        {
            List_Count = dataSource.Products.Count;
        }
        private bool confirmProjectorZipFormat()
        {
            // Reads the four bytes that start 118 bytes before the end of the write file and
            // compares them with the ZIP end-of-central-directory signature. An open, seek or read
            // failure, such as a file shorter than 118 bytes, returns false.
            bool flg = false;
            byte[] tempZip = new byte[4];
            try
            {
                FileStream fileStream = File.OpenRead(Write_Data_File.StringValue);
                fileStream.Seek(-22 - 96, SeekOrigin.End);  //Read from the end, going back 118 bytes
                fileStream.Read(tempZip, 0, 4);
                fileStream.Close();
            }
            catch (Exception ex)
            {
                return flg;
            }
            // Only an exact match of all four bytes returns true. A short read leaves zeros in
            // tempZip, and zeros cannot match.
            if ((tempZip[0] == 0x50) && (tempZip[1] == 0x4B) && (tempZip[2] == 0x05) && (tempZip[3] == 0x06))
            {
                flg = true;
            }
            return flg;
        }
        public bool ReadDataFolder()
        {
            bool flag = false;
            // A modal folder-only picker opens at the current read folder. OK stores the chosen
            // path in GetFolderPath and in the text field and returns true. Cancel or an exception
            // returns false and leaves the field unchanged.
            var openPanel = new NSOpenPanel();
            openPanel.CanChooseFiles = false;
            openPanel.CanChooseDirectories = true;
            openPanel.AllowsMultipleSelection = false;
            openPanel.Message = "Read Data Folder";
            openPanel.DirectoryUrl = NSUrl.CreateFileUrl(new[] { Read_Data_Folder.StringValue });
            try
            {
                var button = openPanel.RunModal();
                if (button == (int)NSModalResponse.OK)
                {
                    GetFolderPath = openPanel.Url.Path;
                    SetFolderPath();
                }
                else
                {
                    return flag;
                }
            }
            catch (Exception ex)
            {
                return flag;
            }
            finally
            {
                openPanel.Dispose();
            }


            return true;
        }

        /// <summary>
        /// Sends the field update to the main thread, so it may be called from any thread.
        /// </summary>
        public void SetFolderPath()
        {
            InvokeOnMainThread(() =>
            {
                Read_Data_Folder.StringValue = GetFolderPath;
            });
        }


        public bool WriteDataFile()
        {
            if (Write_Data_File.StringValue == "None" || Write_Data_File.StringValue == "")
            {
                Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            }
            else
            {
                Path.GetDirectoryName(Write_Data_File.StringValue);
            }
            bool flag = false;

            // A modal picker limited to .zip files opens at the current write file, or at the
            // desktop when none is set.
            var openPanel = new NSOpenPanel
            {
                CanChooseFiles = true,
                CanChooseDirectories = false,
                AllowsMultipleSelection = false
            };
            openPanel.Message = "Write Data File";

            if (Write_Data_File.StringValue == "None" || Write_Data_File.StringValue == null)
            {
                openPanel.DirectoryUrl = NSUrl.CreateFileUrl(DesktopPath.Split());
            }
            else
            {
                openPanel.DirectoryUrl = NSUrl.FromFilename(Write_Data_File.StringValue);
            }

            try
            {
                var fileTypes = new string[] { "zip" };
                openPanel.AllowedFileTypes = fileTypes;
                var button = openPanel.RunModal();
                if (button == (int)NSModalResponse.OK)
                {
                    string PathStr_2;
                    string PathStr = $"{CachesPath}/pj_data.zip";

                    // The cached pj_data.zip is replaced only when SetFilePath accepts the chosen
                    // file. Pressing OK returns true even when the file is rejected.
                    PathStr_2 = openPanel.Filename;

                    if (SetFilePath(PathStr_2))
                    {
                        // File.Delete does not throw when the cached copy is missing, so the
                        // delete-then-copy also works for the first selection.
                        System.IO.File.Delete(PathStr);
                        System.IO.File.Copy(PathStr_2, PathStr);
                    }


                }
                else
                {
                    return flag;
                }
            }
            catch (Exception ex)
            {
                return flag;
            }
            finally
            {
                openPanel.Dispose();
            }
            return true;
        }


        /// <summary>
        /// Identification decides whether the file is valid and supplies FileModelName for the
        /// target label. A rejected file shows a message and resets both field and label to "None",
        /// which the write job checks for.
        /// </summary>
        public bool SetFilePath(string path)
        {
            if (Identification.Model_Identification_Processing(path))
            {
                Write_Data_File.StringValue = path;
                lbTargetModel.StringValue = Identification.FileModelName;
                return true;
            }
            else
            {
                MainWindowDelegate.Show("Selected file is incorrect.", "");
                lbTargetModel.StringValue = "None";
                Write_Data_File.StringValue = "None";
                return false;
            }
        }

        //Add projector information to ProductTable
        public async Task AddListAsync(string PJName, string ModelName, string IPAddr, string Status, string LStatus)
        {
            // Creates dataSource on demand, appends the row, then re-binds and reloads on the main
            // thread. If that throws, the row just appended is removed again. The task completes
            // after a further 100 ms delay.
            if (dataSource == null)
            {
                dataSource = new ProductTableDataSource(this);
            }
            dataSource.Products.Add(new TableSetup(false, PJName, ModelName, IPAddr, Status, LStatus));
            try
            {
                InvokeOnMainThread(() =>
                {
                    ProductTable.DataSource = dataSource;
                    ReloadTable();
                });
            }
            catch (Exception ex)
            {
                dataSource.Products.RemoveAt(dataSource.Products.Count - 1);
            }
            await Task.Delay(100);
        }

        //Displays the number of selected projectors
        public void SetProjectorCount(int Count)
        {
            // Writes the label directly, so it needs the main thread.
            Selected_Projector.StringValue = Count.ToString();
        }
        //Number of projectors with Checkbox checked.
        public int ListCheckCount()
        {

            // Counts the rows whose Select flag is set. An empty table returns 0 early.
            if (dataSource.Products.Count <= 0) return 0;
            int i_ResultCount = 0;
            for (int i = 0; i < dataSource.Products.Count; i++)
            {
                if (dataSource.Products[i].Select == true)
                    i_ResultCount += 1;
            }
            return i_ResultCount;
        }
        //Get the index of the Checkbox with the checkbox checked.
        private int ListCheckIndex(int Target)
        {
            // Target is a 1-based position among the checked rows. With rows 1 and 3 checked, 1
            // returns 1, 2 returns 3 and 3 returns -1. Any exception also returns -1.
            int i_Result = -1;
            int i_Count = 0;
            try
            {
                for (int i = 0; i < dataSource.Products.Count; i++)
                {
                    if (dataSource.Products[i].Select == true)
                    {
                        i_Count += 1;
                        if (i_Count == Target)
                        {
                            i_Result = i;
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                return -1;
            }
            return i_Result;
        }

        public async Task LockStatusRefresh()
        {
            // bLockStatusRefresh stays true until status_DoWork finishes its next pass, so a
            // second click before then has no effect.
            if (bLockStatusRefresh == true)
            {
                //Forced exit due to double execution
                return;
            }
            else
            {
                btnLockStatusRefresh.Enabled = false;
            }
            // The workers are stopped before ProjectorList is rebuilt, so neither worker walks the
            // list while it is cleared.
            await PollingStop();
            int Count = dataSource.Products.Count;
            // Clears every row's lock text, so rows show blank until they are probed again.
            for (int i = 0; i < Count; i++)
            {
                List_LockStatusUpdate(i, NSColor.Black, "");
            }
            // ProjectorList is rebuilt in table order from a copy. Entries whose IP matches no row
            // are dropped. Each kept entry gets LockStatus -1, so the status worker probes it
            // again.
            List<ProjectorItem> tmpProjectorList = new List<ProjectorItem>();
            int tmpProjectorListCount = ProjectorList.Count;
            for (int i = 0; i < tmpProjectorListCount; i++)
            {
                var item = ProjectorList[i];
                tmpProjectorList.Add(item);
            }
            ProjectorList.Clear();
            for (int i = 0; i < Count; i++)
            {
                string str = dataSource.Products[i].IPAddress;
                for (int j = 0; j < tmpProjectorList.Count; j++)
                {
                    ProjectorItem proj = tmpProjectorList[j];
                    if (proj.IPAddress == str)
                    {
                        proj.LockStatus = -1;
                        ProjectorList.Add(proj);
                        break;
                    }
                }
            }
            // Set just before the workers restart. status_DoWork clears it and re-enables the
            // refresh button after its first pass.
            bLockStatusRefresh = true;
            await PollingStartAsync();
        }

        private async Task password_Reset()
        {
            // Exactly one row must be checked. Two or more rows, or none, show a modal message and
            // return before anything is stopped.
            int Count = ListCheckCount();
            if (Count >= 2)
            {
                MainWindowDelegate.ShowModal("", "Only one projector can be selected.");
                return;
            }
            else if (Count == 0)
            {
                MainWindowDelegate.ShowModal("", "Please select a projector.");
                return;
            }

            // Buttons, timer and workers are stopped for the duration of the reset. Both the early
            // return on -1 and the finally below restore all three.
            DisableButtons();
            if (timer.Enabled == true)
            {
                timer.Stop();
            }

            await PollingStop();
            int Target = ListCheckIndex(1);  //Get the index of the Checkbox with the checkbox checked.

            if (Target == -1)
            {
                EnableButtons();
                if (timer.Enabled == false)
                {
                    //Restart timer
                    timer.Interval = 1;
                    timer.Start();
                }
                await PollingStartAsync();
                return;
            }

            List_Highlighting(Target, true);
            // The status text marks the row as busy. Every failure path below changes it to
            // "Password reset:Error".
            List_StatusUpdate(Target, NSColor.Black, "Password reset");

            string IPAddr = dataSource.Products[Target].IPAddress;
            Write write = new Write();
            var result = false;
            try
            {
                // Blocking projector calls run through Task.Run so the main thread stays
                // responsive while they are awaited.
                result = await Task.Run(() =>
                  {
                      return write.TransferMode_ON(IPAddr);
                  });
                if (result == false)
                {
                    List_StatusUpdate(Target, NSColor.Red, "Password reset:Error");
                    List_Highlighting(Target, false);
                    return;
                }
                Password password = new Password();
                bool authflag = false;
                // check stays 0 unless authflag is set, so the projector's authentication file is
                // deleted below only when this host held the authentication.
                int check = 0;
                await Task.Run(() =>
                  {
                      result = write.Read_Password(IPAddr, ref password, ref authflag);
                  });
                if (authflag == true)
                {
                    await Task.Run(() =>
                    {
                        check = ConfirmAuthenticatedFile();
                    });
                    // Another host holds the authentication and a password exists, so the reset is
                    // refused and the lock column shows Occupied. int.Parse throws on a
                    // non-numeric count, and the catch reports that as an error.
                    if (check == 2)
                    {
                        if (password.xml_Pass_Count != null && int.Parse(password.xml_Pass_Count) > 0)
                        {
                            List_StatusUpdate(Target, NSColor.Red, "Password reset:Error");
                            List_LockStatusUpdate(Target, NSColor.Black, "Occupied");
                            List_Highlighting(Target, false);
                            return;
                        }
                    }
                }
                else
                {
                    // Without authflag, the IP no longer counts as authenticated in this session.
                    for (int i = 0; i < listAuthenticated.Count; i++)
                    {
                        if (IPAddr == listAuthenticated[i])
                        {
                            listAuthenticated.RemoveAt(i);
                            break;
                        }
                    }
                }

                // The reset runs only after the checks above. On success with check 1, the
                // projector's authentication file is also deleted and the IP leaves
                // listAuthenticated.
                result = await Task.Run(() =>
                   {
                       return write.PasswordReset(IPAddr);
                   });
                if (result == true)
                {
                    if (check == 1)
                    {
                        //When deleting authentication information
                        await Task.Run(() =>
                         {
                             return write.Delete_AuthenticatedFileAsync(IPAddr);
                         });
                        for (int i = 0; i < listAuthenticated.Count; i++)
                        {
                            if (IPAddr == listAuthenticated[i])
                            {
                                listAuthenticated.RemoveAt(i);
                                break;
                            }
                        }
                    }
                    List_StatusUpdate(Target, NSColor.Blue, "Password reset:Success");
                    List_LockStatusUpdate(Target, NSColor.Black, "");

                    //Clear the lock status information
                    for (int i = 0; i < ProjectorList.Count; i++)
                    {
                        // The entry's LockStatus goes back to -1, so status_DoWork probes the
                        // projector again once polling restarts.
                        if (ProjectorList[i].IPAddress == IPAddr)
                        {
                            ProjectorList[i].LockStatus = -1;
                            break;
                        }
                    }
                    MainClass.CFlag = false;
                }
                else
                {
                    List_StatusUpdate(Target, NSColor.Red, "Password reset:Error");
                    return;
                }
            }
            catch
            {
                List_StatusUpdate(Target, NSColor.Red, "Password reset:Error");
                return;
            }
            finally
            {
                // Runs on every exit from the try, including the early error returns: highlight
                // off, transfer mode off, buttons on, timer restarted with a 1 ms interval so a
                // search goes out at once, and polling restarted.
                List_Highlighting(Target, false);
                result = await Task.Run(() =>
                {
                    return write.TransferMode_OFF(IPAddr);
                });
                EnableButtons();
                if (timer.Enabled == false)
                {
                    //Restart timer
                    timer.Interval = 1;
                    timer.Start();
                }
                await PollingStartAsync();
            }

        }
        public override void PrepareForSegue(NSStoryboardSegue segue, NSObject sender)
        {
            base.PrepareForSegue(segue, sender);

            // Each segue gives the destination controller a reference back to this one and stores
            // the controller in a field. Jobs call PerformSegue and then read that field, relying
            // on this method having run during the call.
            switch (segue.Identifier)
            {

                case "OptionSegue":
                    var viewOption = segue.DestinationController as ViewOption;
                    viewOption.Presentor = this;
                    // Option sheet events: Reset re-runs discovery, and Select and Cancel check or
                    // uncheck all rows.
                    viewOption.Reset += (s, e) => {
                        ResetNetwork();
                    };
                    // A manual search stops the timer and polling, shows the manual discovery
                    // controller, and checks PageState once a second until it reports done. Then
                    // it restarts both.
                    viewOption.Manual += async (s, e) =>
                    {
                        viewOption.CloseSheet();
                        if ((timer != null) && (timer.Enabled == true))
                        {
                            timer.Stop();
                        }

                        await PollingStop();
                        PerformSegue("ManualSegue", this);
                        // discovery here is the ManualDiscovery field, which the ManualSegue case
                        // below sets during PerformSegue.
                        while(!discovery.PageState)
                        {
                            await Task.Delay(1000);
                        }

                        if ((timer != null) && (timer.Enabled == false))
                        {
                            //Restart timer
                            timer.Interval = 1;
                            timer.Start();
                        }
                        await PollingStartAsync();
                    };
                    viewOption.Select += (s, e) => {
                        SelectAll();
                    };
                    viewOption.Cancel += (s, e) => {
                        CancelAll();
                    };
                    viewOption.PassReset += (s, e) =>
                    {
                        // password_Reset is not awaited. The sheet closes unless the part that
                        // runs before its first pending await has already faulted.
                        var task = password_Reset();
                        if (task.IsFaulted == false)
                        {
                            viewOption.CloseSheet();
                        }
                    }; 
                    break;
                case "ManualSegue":
                    // Start events from the manual discovery controller add or refresh a row
                    // through ManualDiscovery_Add.
                    discovery = segue.DestinationController as ManualDiscovery;
                    discovery.Presentor = this;
                    discovery.Start += (s, e) => {
                        ManualDiscovery_Add(discovery.IPAddr, discovery.ModelName);
                    };
                    break;
                case "SeguePassSet":
                    passSet = segue.DestinationController as PassSet;
                    passSet.Presentor = this;
                    break;
                case "SeguePasswordAuth":
                    pass_auth = segue.DestinationController as PasswordAuth;
                    pass_auth.Presentor = this;
                    break;
                case "ProcessSegue":
                    Process = segue.DestinationController as Processing;
                    Process.Presentor = this;
                    break;
                default:
                    break;
            }
        }

        //Reset the network from the options menu
        public void ResetNetwork()
        {
            // Stops the search timer, then re-binds discovery on the main thread with up to three
            // attempts 100 ms apart. Finally it restarts the timer with a 5-second interval and
            // ResetDiscovery set.
            if ((timer != null) && (timer.Enabled == true))
            {
                timer.Stop();
            }
            // The async lambda hands control back to InvokeOnMainThread at its first pending
            // await, so the timer restart below does not wait for the attempts to finish.
            InvokeOnMainThread(async () =>
            {
                var result = false;
                int Count = 0;
                while (result == false)
                {
                    result = await Discovery_InitAsync();
                    Count++;
                    if (Count >= 3)
                    {
                        break;
                    }
                    await Task.Delay(100);
                }
                // The app delegate's buttons are re-enabled after the attempts, whether or not one
                // of them succeeded.
                appDelegate.EnableButtons(true);
            });
            if ((timer != null) && (timer.Enabled == false))
            {
                ResetDiscovery = true;
                timer.AutoReset = false;
                timer.Interval = 1000 * 5;
                //Restart timer
                timer.Start();
            }
        }

        //If the menu is the same as manual search
        public async Task ManualDiscoveryAsync()
        {
            // Same sequence as the Manual option event: stop the timer and polling, show the
            // manual discovery controller, wait until its PageState is true, then restart both.
            if ((timer != null) && (timer.Enabled == true))
            {
                timer.Stop();
            }
            await PollingStop();
            PerformSegue("ManualSegue", this);
            while (!discovery.PageState)
            {
                await Task.Delay(1000);
            }
            if ((timer != null) && (timer.Enabled == false))
            {
                //Restart timer
                timer.Interval = 1;
                timer.Start();
            }
            await PollingStartAsync();
        }

        //Checks all the checkboxes of the projectors with the target model name.
        public void TargetModelSelect()
        {
            // Checks connected rows whose model equals the target model label and unchecks the
            // other connected rows. Disconnected rows keep their state. An empty table or a label
            // of "None" leaves everything as it is.
            int Count = dataSource.Products.Count;
            string strTop = lbTargetModel.StringValue;
            if (Count <= 0 || strTop == "None")
                return;
            {
                for (int i = 0; i < Count; i++)
                {
                    // Exceptions for a single row, such as a missing checkbox at that index, are
                    // swallowed, so the remaining rows are still processed.
                    try
                    {
                        if (dataSource.Products[i] == null) continue;
                        if (dataSource.Products[i].Connected == false) continue;
                        if (dataSource.Products[i].ModelName == strTop)
                        {
                            dataSource.Products[i].Select = true;
                            CheckBox[i].State = NSCellStateValue.On;
                        }
                        else
                        {
                            dataSource.Products[i].Select = false;
                            CheckBox[i].State = NSCellStateValue.Off;
                        }
                    }
                    catch (Exception ex)
                    {
                    }
                }
            }
            ReloadTable();
            SetProjectorCount(ListCheckCount());
        }

        /// <summary>
        /// Checks every connected row. Disconnected rows are skipped, so the selected count can
        /// stay below the row count.
        /// </summary>
        public void SelectAll()
        {
            int Count = dataSource.Products.Count;
            for (int i = 0; i < Count; i++)
            {
                try
                {
                    if (dataSource.Products[i] == null) continue;
                    if (dataSource.Products[i].Connected == false) continue;
                    dataSource.Products[i].Select = true;
                    CheckBox[i].State = NSCellStateValue.On;
                }
                catch (Exception ex)
                {
                }
            }
            ReloadTable();
            SetProjectorCount(ListCheckCount());
        }

        /// <summary>
        /// Unchecks rows up to the checkbox count rather than the row count. Connection state is
        /// not considered.
        /// </summary>
        public void CancelAll()
        {
            int Count = CheckBox.Count;
            for (int i = 0; i < Count; i++)
            {
                try
                {
                    if (dataSource.Products[i] == null) continue;
                    dataSource.Products[i].Select = false;
                    CheckBox[i].State = NSCellStateValue.Off;
                }
                catch (Exception ex)
                {
                }
            }
            ReloadTable();
            SetProjectorCount(ListCheckCount());
        }

        /// <summary>
        /// Public entry to the password reset job used by the option sheet.
        /// </summary>
        public async Task ResetPassword()
        {
            await password_Reset();
        }

        /// <summary>
        /// Lock button action. It runs the whole lock job and discards its result.
        /// </summary>
        async partial void btnLock_Click(NSButton sender)
        {
            await btnLockAsync();
        }

        private async Task<bool> btnLockAsync()
        {
            // At least one row must be checked. Any number of rows can be locked in one run.
            if (ListCheckCount() == 0)
            {
                MainWindowDelegate.Show("Please select a projector.", "");
                return false;
            }

            DisableButtons();
            if (timer.Enabled == true)
            {
                timer.Stop();
            }
            await PollingStop();
            var delList = new List<string>();
            delList.Clear();
            // Rows are handled in table order. Each checked row is highlighted while it is worked
            // on and unhighlighted afterwards.
            for (int i = 0; i < dataSource.Products.Count; i++)
            {
                if (dataSource.Products[i].Select == true)
                {
                    List_StatusUpdate(i, NSColor.Black, "");
                    List_Highlighting(i, true);
                    await Task.Delay(100);
                    string IP = dataSource.Products[i].IPAddress;
                    string Model = dataSource.Products[i].ModelName;
                    // Rows without a known model are marked Lock:Error and skipped without
                    // contacting the projector.
                    if (Model.Equals("") || Model.Equals(Model_Name_Unknown))
                    {
                        List_Highlighting(i, false);
                        List_StatusUpdate(i, NSColor.Red, "Lock:Error");
                        await Task.Delay(100);
                        continue;
                    }

                    // Only IPs in listAuthenticated are contacted. A checked row whose IP is not
                    // listed is just highlighted and released, with no status change.
                    for (int j = 0; j < listAuthenticated.Count; j++)
                    {
                        if (listAuthenticated[j] == IP)
                        {
                            List_StatusUpdate(i, NSColor.Black, "Password checking...");
                            Write write = new Write();

                            if (!await Task.Run(() =>
                                 {
                                     return write.TransferMode_ON(IP);
                                 }))
                            {
                                List_Highlighting(i, false);
                                List_StatusUpdate(i, NSColor.Red, "Lock:Error");
                                await Task.Delay(100);
                                continue;
                            }

                            Password password = new Password();
                            bool authflag = false;
                            await Task.Run(() =>
                              {
                                  return write.Read_Password(IP, ref password, ref authflag);
                              });
                            // An error count of "3" shows Prohibited, and a count of "0" shows No
                            // password. In both cases transfer mode is closed and nothing else is
                            // changed.
                            if (password.xml_ErrCnt == "3")
                            {
                                List_StatusUpdate(i, NSColor.Black, "");
                                List_LockStatusUpdate(i, NSColor.Black, "Prohibited");
                                await Task.Run(() =>
                                 {
                                     return write.TransferMode_OFF(IP);
                                 });
                                break;
                            }
                            else
                            {
                                if (password.xml_Pass_Count == "0")
                                {
                                    List_StatusUpdate(i, NSColor.Black, "");
                                    List_LockStatusUpdate(i, NSColor.Black, "No password");
                                    await Task.Run(() =>
                                     {
                                         return write.TransferMode_OFF(IP);
                                     });
                                    break;
                                }

                                // When authflag is set and this host holds the authentication
                                // (check 1), the projector's authentication file is deleted and
                                // the IP is queued in delList. On success the row shows Lock.
                                if (authflag)
                                {
                                    var check = ConfirmAuthenticatedFile();
                                    if (check == 1)
                                    {
                                        delList.Add(IP);
                                        bool task = await Task.Run(() =>
                                         {
                                             return write.Delete_AuthenticatedFileAsync(IP).Result;
                                         });
                                        if (task)
                                        {
                                            List_StatusUpdate(i, NSColor.Blue, "Lock:Success");
                                            List_LockStatusUpdate(i, NSColor.Black, "Lock");
                                        }
                                        else
                                        {
                                            List_StatusUpdate(i, NSColor.Red, "Lock:Error");
                                        }
                                    }
                                    else if (check == 2)
                                    {
                                        List_StatusUpdate(i, NSColor.Red, "Lock:Error");
                                        List_LockStatusUpdate(i, NSColor.Black, "Occupied");
                                    }
                                    else
                                    {
                                        List_StatusUpdate(i, NSColor.Red, "Lock:Error");
                                        List_LockStatusUpdate(i, NSColor.Red, "Error");
                                    }
                                }
                                else
                                {
                                    List_StatusUpdate(i, NSColor.Black, "Lock:Error");
                                    List_LockStatusUpdate(i, NSColor.Black, "Error");
                                }
                                await Task.Run(() =>
                                 {
                                     return write.TransferMode_OFF(IP);
                                 });
                                break;
                            }
                        }
                    }
                    List_Highlighting(i, false);
                    await Task.Delay(100);
                }
            }
            // IPs are removed from listAuthenticated only after all rows are done, so the list is
            // not changed while the per-row search above walks it.
            for (int i = 0; i < delList.Count; i++)
            {
                for (int j = 0; j < listAuthenticated.Count; j++)
                {
                    if (listAuthenticated[j] == delList[i])
                    {
                        listAuthenticated.RemoveAt(j);
                        break;
                    }
                }
            }

            // The timer and polling restart before the buttons come back.
            if (timer.Enabled == false)
            {
                //Restar timer
                timer.Interval = 1;
                timer.Start();
            }
            await PollingStartAsync();
            EnableButtons();
            return true;

        }
        async partial void btnLockStatusRefresh_Click(NSButton sender)
        {
            await btnLockStatusRefresh_ClickAsync();
        }
        /// <summary>
        /// Refresh button job. It returns true once LockStatusRefresh has restarted the workers or
        /// returned early.
        /// </summary>
        private async Task<bool> btnLockStatusRefresh_ClickAsync()
        {
            await LockStatusRefresh();
            return true;
        }
        partial void btnOption(NSObject sender)
        {
        }
        async partial void btnPassword_Click(NSButton sender)
        {
            await btnPassword_ClickAsync();
        }
        private async Task<bool> btnPassword_ClickAsync()
        {
            // Password setting works on exactly one checked row. Any other count shows a message
            // before anything is stopped.
            int Count = ListCheckCount();
            if (Count >= 2)
            {
                MainWindowDelegate.Show("Only one projector can be selected.", "");
                return false;
            }
            else if (Count == 0)
            {
                MainWindowDelegate.Show("Please select a projector.", "");
                return false;
            }
            DisableButtons();
            if (timer.Enabled == true)
            {
                timer.Stop();
            }
            await PollingStop();
            int Target = ListCheckIndex(1);  //Get the index of the Checkbox with the checkbox checked.
            if (Target == -1)
            {
                EnableButtons();
                if (timer.Enabled == false)
                {
                    //Restart timer
                    timer.Interval = 1;
                    timer.Start();
                }
                await PollingStartAsync();
                return false;
            }
            List_Highlighting(Target, true);
            List_StatusUpdate(Target, NSColor.Black, "Password setting...");

            string IPAddr = dataSource.Products[Target].IPAddress;
            Write write = new Write();
            var result = false;
            try
            {
                string strModelName = dataSource.Products[Target].ModelName;
                // An empty or unknown model fails early with a message. The finally still runs and
                // switches transfer mode off, although it was never switched on.
                if (strModelName.Equals("") || strModelName.Equals(Model_Name_Unknown))
                {
                    List_StatusUpdate(Target, NSColor.Red, "Password setting:Error");
                    List_Highlighting(Target, false);
                    await Task.Delay(100);
                    MainWindowDelegate.Show(Unknown_model_Message, "");
                    return false;
                }

                result = await Task.Run(() =>
                 {
                     return write.TransferMode_ON(IPAddr);
                 });
                if (result == false)
                {
                    List_StatusUpdate(Target, NSColor.Red, "Password setting:Error");
                    List_Highlighting(Target, false);
                    await Task.Delay(100);
                    return false;
                }
                Password password = new Password();
                bool authflag = false;
                await Task.Run(() =>
                  {
                      result = write.Read_Password(IPAddr, ref password, ref authflag);
                  });
                // When authflag is set and no password exists, the projector's authentication file
                // is deleted and the IP leaves listAuthenticated. When a password exists and
                // another host holds the authentication (check 2), the job is refused as Occupied.
                if (authflag)
                {
                    if (password.xml_Pass_Count == "0")
                    {
                        result = await Task.Run(() =>
                         {
                             return write.Delete_AuthenticatedFileAsync(IPAddr).Result;
                         });
                        for (int i = 0; i < listAuthenticated.Count; i++)
                        {
                            if (IPAddr == listAuthenticated[i])
                            {
                                listAuthenticated.RemoveAt(i);
                                break;
                            }
                        }
                    }
                    else
                    {
                        int check = 0;
                        await Task.Run(() =>
                        {
                            check = ConfirmAuthenticatedFile();
                        });
                        if (check == 2)
                        {
                            if (password.xml_Pass_Count != null && int.Parse(password.xml_Pass_Count) > 0)
                            {
                                List_StatusUpdate(Target, NSColor.Red, "Password setting:Error");
                                List_LockStatusUpdate(Target, NSColor.Black, "Occupied");
                                List_Highlighting(Target, false);
                                await Task.Delay(100);
                                return false;
                            }
                        }
                    }
                }
                else
                {
                    // Without authflag, the IP no longer counts as authenticated.
                    for (int i = 0; i < listAuthenticated.Count; i++)
                    {
                        if (IPAddr == listAuthenticated[i])
                        {
                            listAuthenticated.RemoveAt(i);
                            break;
                        }
                    }
                }

                // A count of "3" refuses the job as Prohibited. A count that parses to 0 or more
                // opens the password dialog. A negative or null count shows the cannot-set
                // message, and a non-numeric count throws into the catch.
                if (string.Compare(password.xml_ErrCnt, "3") == 0)
                {
                    MainWindowDelegate.Show("Setting of this projector is not permitted.", "");
                    List_StatusUpdate(Target, NSColor.Red, "Password setting:Error");
                    List_LockStatusUpdate(Target, NSColor.Black, "Prohibited");
                    List_Highlighting(Target, false);
                    await Task.Delay(100);
                    return false;
                }
                else if (password.xml_Pass_Count != null && int.Parse(password.xml_Pass_Count) >= 0)
                {
                    // PerformSegue assigns passSet through PrepareForSegue, so its fields can be
                    // filled right afterwards.
                    PerformSegue("SeguePassSet", this);

                    passSet.strProjectorName = dataSource.Products[Target].PJName;
                    passSet.strModelName = dataSource.Products[Target].ModelName;
                    passSet.strIPAddress = dataSource.Products[Target].IPAddress;
                    passSet.strPassword = password.xml_Pass;
                    passSet.strHint = password.xml_Hint;
                    // A null error count is treated as 0.
                    if (password.xml_ErrCnt == null)
                    {
                        passSet.ErrorCount = 0;
                    }
                    else
                    {
                        passSet.ErrorCount = int.Parse(password.xml_ErrCnt);
                    }
                    if (password.xml_Pass_Count == "0")
                    {
                        List_LockStatusUpdate(Target, NSColor.Black, "No password");
                        passSet.bNoPassword = true;
                    }
                    else
                    {
                        // Before the dialog, the lock column shows Unlock if the IP is in
                        // listAuthenticated and Lock otherwise.
                        bool flg = false;
                        for (int i = 0; i < listAuthenticated.Count; i++)
                        {
                            if (listAuthenticated[i] == dataSource.Products[Target].IPAddress)
                            {
                                flg = true;
                                break;
                            }
                        }
                        if (flg)
                        {
                            List_LockStatusUpdate(Target, NSColor.Black, "Unlock");
                        }
                        else
                        {
                            List_LockStatusUpdate(Target, NSColor.Black, "Lock");
                        }
                        passSet.bNoPassword = false;
                        // At an error count of 2, a modal warning is shown before the dialog.
                        if (passSet.ErrorCount == 2)
                        {
                            MainWindowDelegate.ShowModal("", "If authentication fails once, it will be impossible to write to this projector.");
                        }
                    }
                    // init prepares the dialog. The job then checks PageState once a second until
                    // the dialog has closed.
                    passSet.init();
                    while (passSet.PageState == false)
                    {
                        await Task.Delay(1000);
                    }
                    // OK marks the row unlocked, adds the IP to listAuthenticated if missing,
                    // writes this host into authenticated.txt and writes the authentication file
                    // to the projector. Abort shows Prohibited. Cancel and any other result only
                    // set the status.
                    if (passSet.DialogResult == DialogResultData.OK)
                    {
                        List_StatusUpdate(Target, NSColor.Blue, "Password:Success");
                        List_LockStatusUpdate(Target, NSColor.Black, "Unlock");
                        bool flg = false;
                        for (int i = 0; i < listAuthenticated.Count; i++)
                        {
                            if (listAuthenticated[i] == dataSource.Products[Target].IPAddress)
                            {
                                flg = true;
                                break;
                            }
                        }
                        if (flg == false)
                        {
                            listAuthenticated.Add(dataSource.Products[Target].IPAddress);
                        }
                        CreateAuthenticatedFile(true);
                        await Task.Run(() =>
                         {
                             return write.Write_AuthenticatedFile(IPAddr);
                         });
                        return true;
                    }
                    else if (passSet.DialogResult == DialogResultData.Cancel)
                    {
                        List_StatusUpdate(Target, NSColor.Black, "Password:Cancel");
                        return false;
                    }
                    else if (passSet.DialogResult == DialogResultData.Abort)
                    {
                        List_StatusUpdate(Target, NSColor.Red, "Password:Error");
                        List_LockStatusUpdate(Target, NSColor.Black, "Prohibited");
                        return false;
                    }
                    else if (passSet.DialogResult == DialogResultData.None)
                    {
                        List_StatusUpdate(Target, NSColor.Red, "Password:Error");
                        return false;
                    }
                    else
                    {
                        List_StatusUpdate(Target, NSColor.Red, "Password:Error");
                        return false;
                    }
                }
                else
                {
                    MainWindowDelegate.ShowModal("", "Can not setting this projector.");
                    List_StatusUpdate(Target, NSColor.Red, "Password setting:Error");
                    List_Highlighting(Target, false);
                    await Task.Delay(100);
                    return false;
                }

            }
            catch (Exception ex)
            {
                List_StatusUpdate(Target, NSColor.Red, "Password setting:Error");
                return false;
            }
            finally
            {
                // Always restores the highlight, transfer mode, buttons, timer and polling,
                // whichever return above was taken.
                List_Highlighting(Target, false);
                await Task.Delay(100);
                result = await Task.Run(() =>
                {
                    return write.TransferMode_OFF(IPAddr);
                });
                EnableButtons();
                if (timer.Enabled == false)
                {
                    //Start timer
                    timer.Interval = 1;
                    timer.Start();
                }
                await PollingStartAsync();
            }
        }
        /// <summary>
        /// Read button action. It runs the read job and discards its result.
        /// </summary>
        async partial void BtnRead_Click(NSButton sender)
        {
            await BtnRead_ClickAsync();
        }
        private async Task<bool> BtnRead_ClickAsync()
        {
            bool fileOutputFlag = false;
            // A read works on exactly one checked row. Any other count shows a message.
            int Count = ListCheckCount();
            if (Count >= 2)
            {
                MainWindowDelegate.Show("Only one projector can be selected.", "");
                return false;
            }
            else if (Count == 0)
            {
                MainWindowDelegate.Show("Please select a projector.", "");
                return false;
            }
            var Check = new Foundation.NSFileManager();
            // The read folder must exist before anything is stopped. NSFileManager.FileExists is
            // also true for a folder.
            if (!Check.FileExists(Read_Data_Folder.StringValue))
            {
                MainWindowDelegate.Show("Read Data Folder not found.", "");
                Check.Dispose();
                return false;
            }

            DisableButtons();
            if (timer.Enabled == true)
            {
                timer.Stop();
            }
            await PollingStop();
            int Target = ListCheckIndex(1);  //Get the index of the Checkbox with the checkbox checked.
            if (Target == -1)
            {
                EnableButtons();
                if (timer.Enabled == false)
                {
                    //Restart timer
                    timer.Interval = 1;
                    timer.Start();
                }
                await PollingStartAsync();
                return false;
            }
            List_Highlighting(Target, true);
            List_StatusUpdate(Target, NSColor.Black, "Reading...");

            string pjName = dataSource.Products[Target].PJName;
            string modelName = dataSource.Products[Target].ModelName;
            string IP = dataSource.Products[Target].IPAddress;
            try
            {
                // An empty or unknown model ends the read with an error status.
                if ((modelName.Equals("") || modelName.Equals(Model_Name_Unknown)))
                {
                    List_StatusUpdate(Target, NSColor.Red, Status_Read_Error);
                    Check.Dispose();
                    MainWindowDelegate.Show("Read Data Folder not found.", "");
                    return false;
                }

                if (modelName.Equals("") || modelName.Equals(Model_Name_Unknown))
                {
                    List_StatusUpdate(Target, NSColor.Red, Status_Read_Error);
                    return false;
                }
                // Cloning_ModelCheck runs on a pool thread but is waited for with Result. A
                // failing check marks the row's model unknown, so later jobs skip the row.
                var modelCheck = System.Threading.Tasks.Task.Run(() =>
                {
                    return Cloning_ModelCheck(IP);
                });
                if (!modelCheck.Result)
                {
                    List_ModelNameUpdate(Target, Model_Name_Unknown);
                    List_StatusUpdate(Target, NSColor.Red, Status_Read_Error);
                    return false;
                }
                read = new Read();
                // Read_Load runs for the row's IP. The steps below then check the cached
                // pj_data.zip and copy it into the read folder.
                fileOutputFlag = await Task.Run(() =>
                    {
                        return read.Read_Load(IP);
                    });
                if (fileOutputFlag)
                {
                    List_StatusUpdate(Target, NSColor.Blue, "Read:Completed");
                    if (Read_Data_Folder.StringValue != "None" && Read_Data_Folder != null)
                    {
                        string time = DateTime.Now.ToString("yyMMddHHmmss");
                        // The file name is the projector name, the IP and a 12-digit time stamp
                        // (two digits each for year, month, day, hour, minute and second), with a
                        // .zip extension.
                        string filename = $"{pjName}_{IP}_{time}.zip";
                        // Both paths are made absolute. A projector name such as "../x" would
                        // resolve into the parent folder, and the StartsWith test rejects that
                        // with a read error.
                        string folderFullPath = Path.GetFullPath(Read_Data_Folder.StringValue).TrimEnd('/') + "/";
                        string destinationPath = Path.GetFullPath(Read_Data_Folder.StringValue + "/" + filename);
                        if (!destinationPath.StartsWith(folderFullPath, StringComparison.Ordinal))
                        {
                            List_StatusUpdate(Target, NSColor.Red, Status_Read_Error);
                            Check.Dispose();
                            return false;
                        }
                        // An older file with the same name is replaced.
                        if (System.IO.File.Exists(destinationPath))
                        {
                            System.IO.File.Delete(destinationPath);
                        }
                        if (!Check.FileExists(Read_Data_Folder.StringValue))
                        {
                            MainWindowDelegate.Show("Read Data Folder not found.", "");
                            List_StatusUpdate(Target, NSColor.Red, Status_Read_Error);
                            Check.Dispose();
                            return false;
                        }
                        Check.Dispose();
                        // The cached file must identify as a model, and that model must equal the
                        // row's model. Otherwise the read is an error and nothing is copied.
                        if (!Identification.Model_Identification_Processing(CachesPath + "/pj_data.zip"))
                        {
                            List_StatusUpdate(Target, NSColor.Red, Status_Read_Error);
                            if (System.IO.File.Exists(destinationPath))
                            {
                                System.IO.File.Delete(destinationPath);
                            }
                            return false;
                        }
                        else if (!Identification.FileModelName.Equals(modelName))
                        {
                            List_StatusUpdate(Target, NSColor.Red, Status_Read_Error);
                            if (System.IO.File.Exists(destinationPath))
                            {
                                System.IO.File.Delete(destinationPath);
                            }
                            return false;
                        }
                        System.IO.File.Copy(CachesPath + "/pj_data.zip", destinationPath);
                        // Only the file name is remembered, not the folder.
                        LastReadDataPath = filename;
                    }
                }
                else
                {
                    List_StatusUpdate(Target, NSColor.Red, Status_Read_Error);
                    return false;
                }

            }
            catch (UnauthorizedAccessException ex)
            {
                // Permission errors show the system message in a modal dialog as well as the error
                // status.
                List_StatusUpdate(Target, NSColor.Red, Status_Read_Error);
                MainWindowDelegate.ShowModal("", ex.Message);
                return false;
            }
            catch (Exception ex)
            {
                List_StatusUpdate(Target, NSColor.Red, Status_Read_Error);
                return false;
            }
            finally
            {
                // Runs on every exit from the try: highlight off, buttons on, timer restarted at
                // once, and polling restarted.
                List_Highlighting(Target, false);
                EnableButtons();
                if (timer.Enabled == false)
                {
                    //Restate timer
                    timer.Interval = 1;
                    timer.Start();
                }
                await PollingStartAsync();
            }

            //Normal end
            return true;
        }

		/// <summary>
		/// Unlock button action. It runs the unlock job and discards its result.
		/// </summary>
		async partial void btnUnlock_Click(NSButton sender)
		{
			await btnUnlock_ClickAsync();
		}

		private async Task<bool> btnUnlock_ClickAsync()
		{
            // Any number of checked rows are unlocked, one after another in table order.
            if (ListCheckCount() == 0)
            {
                MainWindowDelegate.Show("Please select a projector.", "");
                return false;
            }
            DisableButtons();
            if (timer.Enabled == true)
            {
                timer.Stop();
            }
            await PollingStop();
            for (int i = 0; i < dataSource.Products.Count; i++)
            {
                if (dataSource.Products[i].Select == true)
                {
                    bool result = false;
                    List_Highlighting(i, true);
                    List_StatusUpdate(i, NSColor.Black, "Password checking...");

                    string IP = dataSource.Products[i].IPAddress;
                    string Model = dataSource.Products[i].ModelName;
                    // Rows without a known model are skipped with Unlock:Error.
                    if (Model.Equals("") || Model.Equals(Model_Name_Unknown))
                    {
                        List_StatusUpdate(i, NSColor.Red, "Unlock:Error");
                        List_Highlighting(i, false);
                        await Task.Delay(100);
                        continue;
                    }
                    Write write = new Write();
                    // result2 becomes 1 only if an exception escapes the try for this row. The
                    // switch below then marks the row and closes transfer mode.
                    int result2 = 0;
                    try
                    {
                        if (!await Task.Run(() =>
                         {
                             return write.TransferMode_ON(IP);
                         }))
                        {
                            List_StatusUpdate(i, NSColor.Red, "Unlock:Error");
                            List_Highlighting(i, false);
                            await Task.Delay(100);
                            continue;
                        }
                        
                        Password password = new Password();
                        bool authflag = false;
                        await Task.Run(() =>
                         {
                             result=write.Read_Password(IP, ref password, ref authflag);
                         });
                        // An error count of "3" means prohibited: a message, the status, transfer
                        // mode off, then the next row.
                        if (password.xml_ErrCnt == "3")
                        {
                            MainWindowDelegate.Show("Setting of this projector is not permitted.", "");
                            List_StatusUpdate(i, NSColor.Red, "Unlock:Error");
                            List_LockStatusUpdate(i, NSColor.Black, "Prohibited");
                            List_Highlighting(i, false);
                            await Task.Delay(100);
                            await Task.Run(()=>
                                {
                                    return write.TransferMode_OFF(IP);
                                });
                            continue;
                        }
                        else
                        {
                            // When authflag is set and no password exists, the projector file and
                            // the local entry are cleaned up. When another host holds the
                            // authentication and a password exists, the row is refused as
                            // Occupied.
                            if (authflag == true)
                            {
                                if (password.xml_Pass_Count == "0")
                                {
                                    await Task.Run(()=>
                                        {
                                            return write.Delete_AuthenticatedFileAsync(IP).Result;
                                        });
                                    for (int j = 0; j < listAuthenticated.Count; j++)
                                    {
                                        if (IP == listAuthenticated[j])
                                        {
                                            listAuthenticated.RemoveAt(j);
                                            break;
                                        }
                                    }
                                }
                                else
                                {
                                    if (ConfirmAuthenticatedFile() == 2)
                                    {
                                        if (password.xml_Pass_Count != null && int.Parse(password.xml_Pass_Count) > 0)
                                        {
                                            List_StatusUpdate(i, NSColor.Red, "Unlock:Error");
                                            List_LockStatusUpdate(i, NSColor.Black, "Occupied");
                                            List_Highlighting(i, false);
                                            await Task.Delay(100);
                                            await Task.Run(()=>
                                                {
                                                    return write.TransferMode_OFF(IP);
                                                });
                                            continue;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Without authflag the IP is dropped from listAuthenticated, so
                                // the projector will need the password dialog below.
                                for (int j = 0; j < listAuthenticated.Count; j++)
                                {
                                    if (listAuthenticated[j] == IP)
                                    {
                                        listAuthenticated.RemoveAt(j);
                                        break;
                                    }
                                }
                            }

                            // With a password set, an IP still in listAuthenticated is reported as
                            // unlocked at once. Otherwise the authentication dialog opens.
                            if (password.xml_Pass_Count != null && int.Parse(password.xml_Pass_Count) > 0)
                            {
                                bool flg = false;
                                for (int j = 0; j < listAuthenticated.Count; j++)
                                {
                                    if (IP == listAuthenticated[j])
                                    {
                                        flg = true;
                                        break;
                                    }
                                }
                                if (flg)
                                {
                                    List_StatusUpdate(i, NSColor.Blue, "Unlock:Success");
                                    List_LockStatusUpdate(i, NSColor.Black, "Unlock");
                                    List_Highlighting(i, false);
                                    await Task.Delay(100);
                                    await Task.Run(()=>
                                        {
                                            return write.TransferMode_OFF(IP);
                                        });
                                    continue;
                                }
                                else
                                {
                                    List_LockStatusUpdate(i, NSColor.Black, "Lock");
                                    //CP-Pass password authentication screen
                                    PerformSegue("SeguePasswordAuth", this);

                                    // pass_auth was assigned during PerformSegue. It receives the
                                    // row's identity and the projector's password data before
                                    // init.
                                    pass_auth.ProjectorName = dataSource.Products[i].PJName;
                                    pass_auth.ModelName = dataSource.Products[i].ModelName;
                                    pass_auth.IPAddress = dataSource.Products[i].IPAddress;
                                    pass_auth.Password = password.xml_Pass;
                                    pass_auth.Hint = password.xml_Hint;
                                    if (password.xml_ErrCnt == null)
                                    {
                                        pass_auth.ErrorCount = 0;
                                    }
                                    else
                                    {
                                        pass_auth.ErrorCount = int.Parse(password.xml_ErrCnt);
                                    }
                                    if (pass_auth.ErrorCount == 2)
                                    {
                                        MainWindowDelegate.ShowModal("", "If authentication fails once, it will be impossible to write to this projector.");
                                    }
                                    pass_auth.init();
                                    while (!pass_auth.PageState)
                                    {
                                        await Task.Delay(1000);
                                    }
                                    // OK adds the IP to listAuthenticated, writes this host into
                                    // authenticated.txt and writes the authentication file to the
                                    // projector. Abort shows Prohibited. Cancel and any other
                                    // result only set the status.
                                    if (pass_auth.DialogResult == DialogResultData.OK)
                                    {
                                        List_StatusUpdate(i, NSColor.Blue, "Unlock:Success");
                                        List_LockStatusUpdate(i, NSColor.Black, "Unlock");
                                        listAuthenticated.Add(dataSource.Products[i].IPAddress);
                                        CreateAuthenticatedFile(true);
                                        bool task = await Task.Run(() =>
                                         {
                                             return write.Write_AuthenticatedFile(IP);
                                         });
                                        result = task;
                                    }
                                    else if (pass_auth.DialogResult == DialogResultData.Cancel)
                                    {
                                        List_StatusUpdate(i, NSColor.Black, "Unlock:Cancel");
                                    }
                                    else if (pass_auth.DialogResult == DialogResultData.Abort)
                                    {
                                        List_StatusUpdate(i, NSColor.Red, "Unlock:Error");
                                        List_LockStatusUpdate(i, NSColor.Black, "Prohibited");
                                    }
                                    else if (pass_auth.DialogResult == DialogResultData.None)
                                    {
                                        List_StatusUpdate(i, NSColor.Red, "Unlock:Error");
                                    }
                                    else
                                    {
                                        List_StatusUpdate(i, NSColor.Red, "Unlock:Error");
                                    }
                                    List_Highlighting(i, false);
                                    await Task.Delay(100);
                                    await Task.Run(() =>
                                     {
                                         return write.TransferMode_OFF(IP);
                                     });
                                    continue;
                                }

                            }
                            else
                            {
                                // No password: the lock column shows No password and the IP leaves
                                // listAuthenticated. Any other count that is not above zero just
                                // clears the status.
                                if (password.xml_Pass_Count == "0")
                                {
                                    List_StatusUpdate(i, NSColor.Black, "");
                                    List_LockStatusUpdate(i, NSColor.Black, "No password");
                                    for (int j = 0; j < listAuthenticated.Count; j++)
                                    {
                                        if (listAuthenticated[j] == IP)
                                        {
                                            listAuthenticated.RemoveAt(j);
                                            break;
                                        }
                                    }

                                    List_Highlighting(i, false);
                                    await Task.Delay(100);
                                    await Task.Run(() =>
                                     {
                                         return write.TransferMode_OFF(IP);
                                     });
                                    continue;
                                }
                                else
                                {
                                    List_StatusUpdate(i, NSColor.Black, "");
                                    List_Highlighting(i, false);
                                    await Task.Delay(100);
                                    await Task.Run(() =>
                                     {
                                         return write.TransferMode_OFF(IP);
                                     });
                                }
                            }
                        }
                    }
                    catch
                    {
                        result2 = 1;
                    }
                    // Only the exception path reaches this switch with 1. Every other path has
                    // already set its status and closed transfer mode.
                    switch (result2)
                    {
                        case 1:
                            List_StatusUpdate(i, NSColor.Red, "Unlock:Error");
                            List_Highlighting(i, false);
                            await Task.Delay(100);
                            await Task.Run(()=>
                                {
                                    return write.TransferMode_OFF(IP);
                                });
                            break;
                    }
                }
           }
           // After all rows are done, the buttons, timer and polling are restored.
           EnableButtons();
           if (timer.Enabled == false)
           {
               //Restart timer
               timer.Interval = 1;
               timer.Start();
           }
           await PollingStartAsync();
           return true;

        }

		/// <summary>
		/// Write button action. It runs the write job and discards its result.
		/// </summary>
		async partial void BtnWrite_Click(NSButton sender)
		{
			await BtnWrite_ClickAsync();
		}

        //Write
		private async Task<bool> BtnWrite_ClickAsync()
		{
            // Three preconditions come before anything stops: at least one checked row, a chosen
            // write file, and that file accepted by Identification, which also refreshes
            // FileModelName and FileModel_ID.
            if (ListCheckCount() == 0)
            {
                MainWindowDelegate.Show("Please select a projector.", "");
                return false;
            }
            if (Write_Data_File.StringValue == "None" || Write_Data_File.StringValue == "")
            {
                MainWindowDelegate.Show("Please select a Write Data File.", "");
                return false;
            }
            if (!Identification.Model_Identification_Processing(Write_Data_File.StringValue))
            {
                MainWindowDelegate.Show("Write file is incorrect.", "");
                Write_Data_File.StringValue = "None";
                lbTargetModel.StringValue = "None";
                return false;
            }
            int Count = dataSource.Products.Count;
            // Every checked row's model must equal the file's model name or its model ID. For
            // example, a file whose model name is A accepts checked rows showing A or its ID,
            // while one checked row showing B cancels the whole job.
            for (int i = 0; i < Count; i++)
            {
                if (dataSource.Products[i].Select == true && dataSource.Products[i].ModelName != Identification.FileModelName && dataSource.Products[i].ModelName != Identification.FileModel_ID)
                {
                    MainWindowDelegate.Show("A projector that is not the target of writing Write Data File is selected.", "");
                    return false;
                }
            }
            try
            {
                // The write file is copied fresh into caches as pj_data.zip. A copy failure shows
                // a message and ends the job before anything is stopped.
                if (System.IO.File.Exists(CachesPath + "/pj_data.zip"))
                {
                    System.IO.File.Delete(CachesPath + "/pj_data.zip");
                }
                System.IO.File.Copy(Write_Data_File.StringValue, CachesPath + "/pj_data.zip");
            }
            catch
            {
                MainWindowDelegate.Show("Write file not found.", "");
                return false;
            }

            DisableButtons();
            if (timer.Enabled == true)
            {
                timer.Stop();
            }
            await PollingStop();
            for (int i = 0; i < dataSource.Products.Count; i++)
            {
                if (dataSource.Products[i].Select == true)
                {
                    List_Highlighting(i, true);

                    // For each row, the model must be known, and CheckModel must confirm that the
                    // ID read from the projector matches the file's ID. A mismatch marks the row's
                    // model unknown.
                    if (dataSource.Products[i].ModelName.Equals("") || dataSource.Products[i].ModelName.Equals(Model_Name_Unknown))
                    {
                        List_StatusUpdate(i, NSColor.Red, "Write:Error");
                        List_Highlighting(i, false);
                        await Task.Delay(100);
                        continue;
                    }
                    else
                    {
                        if (!CheckModel(dataSource.Products[i].IPAddress, dataSource.Products[i].ModelName))     //CheckModel
                        {
                            List_ModelNameUpdate(i, Model_Name_Unknown);
                            List_StatusUpdate(i, NSColor.Red, "Write:Error");
                            List_Highlighting(i, false);
                            await Task.Delay(100);
                            continue;
                        }
                    }

                    List_StatusUpdate(i, NSColor.Black, "Get Password...");
                    {
                        // Password Check
                        string IP = dataSource.Products[i].IPAddress;
                        Write write = new Write();
                        if (!await Task.Run(() =>
                         {
                             return write.TransferMode_ON(IP);
                         }))
                        {
                            List_StatusUpdate(i, NSColor.Red, "Write:Error");
                            List_Highlighting(i, false);
                            await Task.Delay(100);
                            continue;
                        }
                        Password password = new Password();
                        bool authflag = false;
                        // The Write object is given the selected file's path before the password
                        // read.
                        write.WriteFilePath = Write_Data_File.StringValue;

                        var result = await Task.Run(() =>
                        {
                            return write.Read_Password(IP, ref password, ref authflag);
                        });
                        // An error count of "3" means prohibited: the row gets the status,
                        // transfer mode is closed, then the next row.
                        if (password.xml_ErrCnt == "3")
                        {
                            MainWindowDelegate.Show("Setting of this projector is not permitted.", "");
                            List_StatusUpdate(i, NSColor.Red, "Write:Error");
                            List_LockStatusUpdate(i, NSColor.Black, "Prohibited");
                            List_Highlighting(i, false);
                            await Task.Run(() =>
                             {
                                 return write.TransferMode_OFF(IP);
                             });
                            continue;
                        }
                        else
                        {
                            // Same authflag handling as the unlock job. No password cleans up,
                            // another host's authentication with a password refuses the row as
                            // Occupied, and without authflag the IP leaves listAuthenticated.
                            if (authflag == true)
                            {
                                if (password.xml_Pass_Count == "0")
                                {
                                    await Task.Run(() =>
                                     {
                                         return write.Delete_AuthenticatedFileAsync(IP).Result;
                                     });
                                    for (int j = 0; j < listAuthenticated.Count; j++)
                                    {
                                        if (IP == listAuthenticated[j])
                                        {
                                            listAuthenticated.RemoveAt(j);
                                            break;
                                        }
                                    }
                                }
                                else
                                {
                                    if (ConfirmAuthenticatedFile() == 2)
                                    {
                                        if (password.xml_Pass_Count != null && int.Parse(password.xml_Pass_Count) > 0)
                                        {
                                            List_StatusUpdate(i, NSColor.Red, "Write:Error");
                                            List_LockStatusUpdate(i, NSColor.Black, "Occupied");
                                            List_Highlighting(i, false);
                                            await Task.Delay(100);
                                            await Task.Run(() =>
                                             {
                                                 return write.TransferMode_OFF(IP);
                                             });
                                            continue;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                for (int j = 0; j < listAuthenticated.Count; j++)
                                {
                                    if (IP == listAuthenticated[j])
                                    {
                                        listAuthenticated.RemoveAt(j);
                                        break;
                                    }
                                }
                            }

                            // No password is set, so transfer mode is closed and the user is asked
                            // whether to set a password before writing.
                            if (password.xml_Pass_Count == "0")
                            {
                                List_StatusUpdate(i, NSColor.Black, "");
                                List_LockStatusUpdate(i, NSColor.Black, "No password");
                                for (int j = 0; j < listAuthenticated.Count; j++)
                                {
                                    if (listAuthenticated[j] == dataSource.Products[i].IPAddress)
                                    {
                                        listAuthenticated.RemoveAt(j);
                                        break;
                                    }
                                }
                                await Task.Run(() =>
                                 {
                                     return write.TransferMode_OFF(IP);
                                 });
                                string title = "Password is not set.";
                                string content = "Do you want to set password?";
                                string Name = "Projector Name : " + dataSource.Products[i].PJName;
                                string Model = "Model Name / ID : " + dataSource.Products[i].ModelName;
                                string Address = "IP Address : " + dataSource.Products[i].IPAddress;
                                string message = title + "\n" + content + "\n\n" + Name + "\n" + Model + "\n" + Address;

                                var alert = new NSAlert();
                                alert.AlertStyle = NSAlertStyle.Informational;
                                alert.InformativeText = message;
                                alert.MessageText = "Projector Data Cloning Application";

                                alert.AddButton("Yes");
                                alert.AddButton("No");
                                var rslt = alert.RunModal();

                                // 1000 is the value RunModal returns for the first added button,
                                // Yes.
                                if (rslt == 1000)
                                {
                                    // Yes: the password dialog is prepared, then transfer mode is
                                    // reopened and the password re-read, since transfer mode was
                                    // closed before the alert.
                                    PerformSegue("SeguePassSet", this);
                                    passSet.strProjectorName = dataSource.Products[i].PJName;
                                    passSet.strModelName = dataSource.Products[i].ModelName;
                                    passSet.strIPAddress = dataSource.Products[i].IPAddress;
                                    passSet.strPassword = password.xml_Pass;
                                    passSet.strHint = password.xml_Hint;
                                    if (password.xml_ErrCnt == null)
                                    {
                                        passSet.ErrorCount = 0;
                                    }
                                    else
                                    {
                                        passSet.ErrorCount = int.Parse(password.xml_ErrCnt);
                                    }
                                    passSet.bNoPassword = true;
                                    if (passSet.ErrorCount == 2)
                                    {
                                        MainWindowDelegate.ShowModal("", "If authentication fails once, it will be impossible to write to this projector.");
                                    }
                                    if (!await Task.Run(() =>
                                     {
                                         return write.TransferMode_ON(IP);
                                     }))
                                    {
                                        List_StatusUpdate(i, NSColor.Red, "Write:Error");
                                        List_Highlighting(i, false);
                                        await Task.Delay(100);
                                        continue;
                                    }
                                    await Task.Run(() =>
                                     {
                                         authflag = false;
                                         return write.Read_Password(IP, ref password, ref authflag);
                                     });
                                    if (authflag == true)
                                    {
                                        if (ConfirmAuthenticatedFile() == 2)
                                        {
                                            List_StatusUpdate(i, NSColor.Red, "Write:Error");
                                            List_LockStatusUpdate(i, NSColor.Black, "Occupied");
                                            List_Highlighting(i, false);
                                            await Task.Delay(100);
                                            await Task.Run(() =>
                                             {
                                                 return write.TransferMode_OFF(IP);
                                             });
                                            continue;
                                        }
                                    }
                                    else
                                    {
                                        for (int j = 0; j < listAuthenticated.Count; j++)
                                        {
                                            if (listAuthenticated[j] == IP)
                                            {
                                                listAuthenticated.RemoveAt(j);
                                                break;
                                            }
                                        }
                                    }

                                    // If the re-read now shows a password count above zero, the
                                    // row is marked Lock and skipped.
                                    if (password.xml_Pass_Count != null && int.Parse(password.xml_Pass_Count) > 0)
                                    {
                                        List_StatusUpdate(i, NSColor.Red, "Write:Error");
                                        List_LockStatusUpdate(i, NSColor.Black, "Lock");
                                        List_Highlighting(i, false);
                                        await Task.Delay(100);
                                        await Task.Run(() =>
                                         {
                                             return write.TransferMode_OFF(IP);
                                         });
                                        continue;
                                    }
                                    List_StatusUpdate(i, NSColor.Black, "Password setting...");
                                    passSet.init();
                                    while (passSet.PageState == false)
                                    {
                                        await Task.Delay(1000);
                                    }
                                    // OK counts the IP as authenticated and records this host.
                                    // Cancel falls through and writes without a password. None and
                                    // any other result skip the row.
                                    if (passSet.DialogResult == DialogResultData.OK)
                                    {
                                        List_StatusUpdate(i, NSColor.Blue, "Password:Success");
                                        List_LockStatusUpdate(i, NSColor.Black, "Unlock");
                                        listAuthenticated.Add(IP);
                                        CreateAuthenticatedFile(true);
                                        await Task.Run(() =>
                                         {
                                             return write.Write_AuthenticatedFile(IP);
                                         });
                                    }
                                    else if (passSet.DialogResult == DialogResultData.Cancel)
                                    {
                                    }
                                    else if (passSet.DialogResult == DialogResultData.None)
                                    {
                                        List_StatusUpdate(i, NSColor.Red, "Password:Error");
                                        List_Highlighting(i, false);
                                        await Task.Delay(100);
                                        await Task.Run(() =>
                                         {
                                             return write.TransferMode_OFF(IP);
                                         });
                                        continue;
                                    }
                                    else
                                    {
                                        List_StatusUpdate(i, NSColor.Red, "Password:Error");
                                        List_Highlighting(i, false);
                                        await Task.Delay(100);
                                        await Task.Run(() =>
                                         {
                                             return write.TransferMode_OFF(IP);
                                         });
                                        continue;
                                    }
                                }
                                else
                                {
                                    // No: transfer mode is reopened and the password re-read with
                                    // the same checks, then the write goes ahead without a
                                    // password.
                                    if (!await Task.Run(()=>
                                        {
                                            return write.TransferMode_ON(IP);
                                        }))
                                    {
                                        List_StatusUpdate(i, NSColor.Red, "Write:Error");
                                        List_Highlighting(i, false);
                                        await Task.Delay(100);
                                        continue;
                                    }
                                    await Task.Run(() =>
                                     {
                                         authflag = false;
                                         return write.Read_Password(IP, ref password, ref authflag);
                                     });
                                    if (authflag == true)
                                    {
                                        if (ConfirmAuthenticatedFile() == 2)
                                        {
                                            List_StatusUpdate(i, NSColor.Red, "Write:Error");
                                            List_LockStatusUpdate(i, NSColor.Black, "Occupied");
                                            List_Highlighting(i, false);
                                            await Task.Delay(100);
                                            await Task.Run(()=>
                                                {
                                                    return write.TransferMode_OFF(IP);
                                                });
                                            continue;
                                        }
                                    }
                                    else
                                    {
                                        for (int j = 0; j < listAuthenticated.Count; j++)
                                        {
                                            if (listAuthenticated[j] == IP)
                                            {
                                                listAuthenticated.RemoveAt(j);
                                                break;
                                            }
                                        }
                                    }
                                    if (password.xml_Pass_Count != null && int.Parse(password.xml_Pass_Count) > 0)
                                    {
                                        List_StatusUpdate(i, NSColor.Red, "Write:Error");
                                        List_LockStatusUpdate(i, NSColor.Black, "Lock");
                                        List_Highlighting(i, false);
                                        await Task.Delay(100);
                                        await Task.Run(()=>
                                            {
                                                return write.TransferMode_OFF(IP);
                                            });
                                        continue;
                                    }
                                }
                            }
                            else if (password.xml_Pass_Count != null && password.xml_Pass_Count != "0")
                            {
                                // A password is set. An IP that is not listed must pass the
                                // authentication dialog first, and only OK continues to the write;
                                // every other result skips the row.
                                bool flg = false;
                                for (int j = 0; j < listAuthenticated.Count; j++)
                                {
                                    if (listAuthenticated[j] == IP)
                                    {
                                        flg = true;
                                        break;
                                    }
                                }
                                if (flg == false)
                                {
                                    List_LockStatusUpdate(i, NSColor.Black, "Lock");
                                    PerformSegue("SeguePasswordAuth", this);

                                    pass_auth.ProjectorName = dataSource.Products[i].PJName;
                                    pass_auth.ModelName = dataSource.Products[i].ModelName;
                                    pass_auth.IPAddress = dataSource.Products[i].IPAddress;
                                    pass_auth.Password = password.xml_Pass;
                                    pass_auth.Hint = password.xml_Hint;
                                    if (password.xml_ErrCnt == null)
                                    {
                                        pass_auth.ErrorCount = 0;
                                    }
                                    else
                                    {
                                        pass_auth.ErrorCount = int.Parse(password.xml_ErrCnt);
                                    }
                                    if (pass_auth.ErrorCount == 2)
                                    {
                                        MainWindowDelegate.ShowModal("", "If authentication fails once, it will be impossible to write to this projector.");
                                    }
                                    pass_auth.init();
                                    while (pass_auth.PageState == false)
                                    {
                                        await Task.Delay(1000);
                                    }
                                    if (pass_auth.DialogResult == DialogResultData.OK)
                                    {
                                        List_StatusUpdate(i, NSColor.Blue, "Unlock:Success");
                                        List_LockStatusUpdate(i, NSColor.Black, "Unlock");
                                        listAuthenticated.Add(IP);
                                        CreateAuthenticatedFile(true);
                                        await Task.Run(() =>
                                         {
                                             return write.Write_AuthenticatedFile(IP);
                                         });
                                    }
                                    else if (pass_auth.DialogResult == DialogResultData.Cancel)
                                    {
                                        List_StatusUpdate(i, NSColor.Black, "Unlock:Cancel");
                                        List_Highlighting(i, false);
                                        await Task.Delay(100);
                                        await Task.Run(() =>
                                         {
                                             return write.TransferMode_OFF(IP);
                                         });
                                        continue;
                                    }
                                    else if (pass_auth.DialogResult == DialogResultData.Abort)
                                    {
                                        List_StatusUpdate(i, NSColor.Red, "Unlock:Error");
                                        List_LockStatusUpdate(i, NSColor.Black, "Prohibited");
                                        List_Highlighting(i, false);
                                        await Task.Delay(100);
                                        await Task.Run(() =>
                                         {
                                             return write.TransferMode_OFF(IP);
                                         });
                                        continue;
                                    }
                                    else if (pass_auth.DialogResult == DialogResultData.None)
                                    {
                                        List_StatusUpdate(i, NSColor.Red, "Unlock:Error");
                                        List_Highlighting(i, false);
                                        await Task.Delay(100);
                                        await Task.Run(() =>
                                         {
                                             return write.TransferMode_OFF(IP);
                                         });
                                        continue;
                                    }
                                    else
                                    {
                                        List_StatusUpdate(i, NSColor.Red, "Unlock:Error");
                                        List_Highlighting(i, false);
                                        await Task.Delay(100);
                                        await Task.Run(() =>
                                         {
                                             return write.TransferMode_OFF(IP);
                                         });
                                        continue;
                                    }
                                }
                                else
                                {
                                    // An IP already in listAuthenticated goes straight to the
                                    // write.
                                    List_LockStatusUpdate(i, NSColor.Black, "Unlock");
                                }
                            }
                            else
                            {
                                // A null password count skips the row with Write:Error.
                                List_StatusUpdate(i, NSColor.Red, "Write:Error");
                                List_Highlighting(i, false);
                                await Task.Delay(100);
                                await Task.Run(() =>
                                 {
                                     return write.TransferMode_OFF(IP);
                                 });
                                continue;
                            }
                            bool writeResult = true;
                            // The write file must still exist. The cached pj_data.zip is copied
                            // back from it if it has gone; Read_Setting_File, for one, deletes
                            // that cache file.
                            if (!System.IO.File.Exists(Write_Data_File.StringValue))
                            {
                                MainWindowDelegate.Show("Write file not found.", "");
                                writeResult = false;
                            }
                            if (writeResult)
                            {
                                if (!System.IO.File.Exists(CachesPath + "/pj_data.zip"))
                                {
                                    System.IO.File.Copy(Write_Data_File.StringValue, CachesPath + "/pj_data.zip");
                                }
                            }
                            if (writeResult)
                            {
                                //Writing Start
                                List_StatusUpdate(i, NSColor.Black, "Writing...");
                                // Write_Load runs the transfer. On success the projector is
                                // rebooted with CPUReboot and the row is marked
                                // Status_Write_Completed, which ping_DoWork does not clear when
                                // the projector drops off the network.
                                result = await Task.Run(() =>
                                 {
                                     return write.Write_Load(IP);
                                 });
                            }
                            else
                            {
                                result = false;
                            }
                            if (result)
                            {

                                List_StatusUpdate(i, NSColor.Black, "Rebooting...");
                                result = await Task.Run(() =>
                                 {
                                     return write.CPUReboot(IP);
                                 });
                                List_StatusUpdate(i, NSColor.Blue, Status_Write_Completed);
                                // After a completed write the IP is dropped from
                                // listAuthenticated, and if it was listed the lock column shows
                                // Lock.
                                for (int j = 0; j < listAuthenticated.Count; j++)
                                {
                                    if (listAuthenticated[j] == IP)
                                    {
                                        listAuthenticated.RemoveAt(j);
                                        List_LockStatusUpdate(i, NSColor.Black, "Lock");
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                // A failed write closes transfer mode and marks the row
                                // Write:Error.
                                await Task.Run(() =>
                                 {
                                     return write.TransferMode_OFF(IP);
                                 });
                                List_StatusUpdate(i, NSColor.Red, "Write:Error");
                            }
                            List_Highlighting(i, false);
                            await Task.Delay(100);
                        }
                    }
                }
            }
            EnableButtons();
            if (timer.Enabled == false)
            {
                //Restart timer
                timer.Interval = 1;
                timer.Start();
            }
            await PollingStartAsync();
            return true;
        }
        /// <summary>
        /// Button action. ReadDataFolder updates the field itself, so its result is not needed
        /// here.
        /// </summary>
        partial void Read_Data_FolderClicked(NSButton sender)
        {
            ReadDataFolder();
        }
        partial void Write_Data_FileClicked(NSButton sender)
        {
            WriteDataFile();
        }
        public override void ViewWillDisappear()
        {
            base.ViewWillDisappear();
            try
            {
                // Saves both paths under the keys UISetting reads at startup, so the text "None"
                // is stored when no write file is chosen. Then it closes auto_Table. Errors are
                // ignored.
                NSUserDefaults ProjectorData = NSUserDefaults.StandardUserDefaults;
                ProjectorData.SetString(Read_Data_Folder.StringValue, "Read_Path_data");
                ProjectorData.SetString(Write_Data_File.StringValue, "Write_Path_data");
                ProjectorData.Synchronize();
                auto_Table.Close();

            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Public entry to the same cache cleanup that runs at startup.
        /// </summary>
        public void EndDeleteFile()
        {
            DeleteTemporaryFile();
        }
        public bool TimeEndAsync()
        {
            bool flg = true;
            try
            {
                // Shutdown helper: stops the search timer, starts PollingStop on the main thread
                // without waiting for it, and closes the UDP client, which ends the receive loop.
                // Returns false if any step throws, for example when called before startup created
                // the timer.
                if (timer.Enabled == true)
                {
                    timer.Stop();
                }
                InvokeOnMainThread(() =>
                {
                    var task = PollingStop();
                });
                udpClient.Close();
            }
            catch (Exception ex)
            {
                flg = false;
            }
            return flg;
        }
        public override void ViewDidDisappear()
        {
            base.ViewDidDisappear();
        }
        /// <summary>
        /// Passes straight through to the base class.
        /// </summary>
        public override NSObject RepresentedObject
        {
            get
            {
                return base.RepresentedObject;
            }
            set
            {
                base.RepresentedObject = value;
            }
        }

        //Determine if it is the correct model
        private bool CheckModel(string IPAddr, string Model)
        {
            // Reads three 16-bit values from the projector and joins them as four uppercase hex
            // digits each. For example, 0x0012, 0xAB00 and 0x1210 give "0012AB001210". The third
            // value must also pass OEM_ID_Check. The result is true only if the joined ID equals
            // the write file's FileModel_ID.
            bool check = false;
            UInt16 buf = default(UInt16);
            string ModelID = "";
            try
            {
                // A leftover connection is closed first. The finally closes the new one on every
                // path, including the early returns.
                if (PJCommand != null)
                {
                    PJCommand.Close_Socket();
                    PJCommand = null;
                }
                PJCommand = new PJCommand(IPAddr);
                if (!PJCommand.PJCommand_init()) return check;
                if (PJCommand.GetSocket() == null)
                {
                    return check;
                }
                if (!PJCommand.Command_Get((int)Projector.Model_Judge1005, ref buf)) return check;
                ModelID += buf.ToString("X4");
                buf = 0;
                if (!(PJCommand.Command_Get((int)Projector.Model_Judge1006, ref buf))) return check;
                ModelID += buf.ToString("X4");
                buf = 0;
                if (!PJCommand.Command_Get((int)Projector.Model_Judge1007, ref buf)) return check;
                if (!OEM_ID_Check(buf)) return check;
                ModelID += buf.ToString("X4");
                // The write file is identified again here, so FileModel_ID reflects the current
                // file. If the file no longer identifies, both fields reset to "None" and the
                // check fails.
                if (!Identification.Model_Identification_Processing(Write_Data_File.StringValue))
                {
                    Write_Data_File.StringValue = "None";
                    lbTargetModel.StringValue = "None";
                }
                else
                {
                    if (ModelID.Equals(Identification.FileModel_ID))
                    {
                        check = true;
                    }
                }
            }
            catch (Exception ex)
            {
                check = false;
            }
            finally
            {
                if (PJCommand != null)
                {
                    PJCommand.Close_Socket();
                    PJCommand = null;
                }
            }
            return check;
        }

        private bool Cloning_ModelCheck(string IPAddr)
        {
            // Lighter check used by reads: only the third value is read, and it must pass
            // OEM_ID_Check. Any failure or exception returns false.
            bool check = false;
            UInt16 buf = default(UInt16);
            try
            {
                if (PJCommand != null)
                {
                    PJCommand.Close_Socket();
                    PJCommand = null;
                }
                PJCommand = new PJCommand(IPAddr);
                if (!PJCommand.PJCommand_init()) return check;
                if (PJCommand.GetSocket() == null)
                {
                    return check;
                }

                if (!PJCommand.Command_Get((int)Projector.Model_Judge1007, ref buf)) return check;
                if (!OEM_ID_Check(buf)) return check;
                check = true;
            }
            catch (Exception ex)
            {
                check = false;
            }
            finally
            {
                if (PJCommand != null)
                {
                    PJCommand.Close_Socket();
                    PJCommand = null;
                }
            }
            return check;
        }

        //Get the first model name from the contents of the select file
        private string Get_Text_Model_Name(string text)
        {
            // Takes the text before the first '/' and then its first space-separated word, so "X1
            // / Y2" gives "X1". The text "None" gives an empty string.
            string model_name = "";
            if (text.Equals("None") || text == null)
            {
                return model_name;
            }
            else
            {
                model_name = text.Split('/')[0].Split(' ')[0];
            }
            return model_name;
        }

        //Get the first model ID from the contents of the select file
        private string Get_Text_Model_ID(string text)
        {
            // Takes the part after the first '/' and then its second space-separated word. "X1 /
            // Y2" gives " Y2", whose second word is "Y2". Text without a '/', or without that
            // space, makes the index throw.
            string model_id = "";
            if (text.Equals("None") || text == null)
            {
                return model_id;
            }
            else
            {
                model_id = text.Split('/')[1].Split(' ')[1];
            }
            return model_id;
        }

        //OEM_ID Execution availability judgment
        public static bool OEM_ID_Check(UInt16 data)
        {
            // Element 0 of BitConverter.GetBytes is the low byte on a little-endian machine. For
            // 0x1210 it is 0x10, which is accepted; 0x1211 gives 0x11, which is rejected.
            int OEM_ID = BitConverter.GetBytes(data)[0];
            if (OEM_ID == 0x00 || OEM_ID == 0x02 || OEM_ID == 0x10 || OEM_ID == 0x12)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Reads settings file
        /// </summary>
        /// <param name="ipaddress">Projector IP address</param>
        public static string Read_Setting_File(string ipaddress)
        {
            // Runs Read_Load for the IP and returns the model name that Identification finds in
            // the cached pj_data.zip. It returns Model_Name_Unknown if the read, the
            // identification or anything else fails.
            bool readResult = false;

            // The caches folder is looked up here because the method is static and cannot use
            // CachesPath.
            var target = NSSearchPathDirectory.CachesDirectory;
            var domain = NSSearchPathDomain.User;
            var directories = NSSearchPath.GetDirectories(target, domain, true);
            string filepath = directories[0];
            

            try
            {
                Read read = new Read();
                readResult = read.Read_Load(ipaddress);
                string write_Text = Model_Name_Unknown;
                if (readResult
                    && Identification.Model_Identification_Processing(filepath + "/pj_data.zip"))
                {
                    write_Text = Identification.FileModelName;
                    return write_Text;
                }
                else
                {
                    return write_Text;
                }
            }
            catch
            {
                return Model_Name_Unknown;
            }
            finally
            {
                // The cached pj_data.zip is deleted on every exit, including success.
                // BtnWrite_ClickAsync copies the write file back if it finds the cache copy
                // missing.
                if (System.IO.File.Exists(filepath + "/pj_data.zip"))
                {
                    System.IO.File.Delete(filepath + "/pj_data.zip");
                }
            }
        }


	}
}
