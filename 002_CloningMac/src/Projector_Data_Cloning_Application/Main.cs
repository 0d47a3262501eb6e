/*
 * Main form of a tool that finds projectors on the local network by UDP multicast, lists them in
 * listView1, and reads, writes, locks, unlocks or sets passwords on the checked rows. Discovery
 * replies arrive in ReceiveCallback, which adds a row to listView1 and a matching ProjectorItem to
 * ProjectorList. Two BackgroundWorkers poll that list: one pings each projector and grays out rows
 * that stop answering, the other asks each new projector for its lock state through GetPassword.
 * Rows and ProjectorList items are matched by IP address, never by index, because sorting reorders
 * the rows. Each button action disables the controls, stops the discovery timer and both workers,
 * works through the checked rows with awaited Task.Run calls, then starts all three again.
 * listAuthenticated and a temp file named authenticated.txt record which projectors this host has
 * unlocked.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Windows.Forms;
using System.Threading;
using Model_Identification;
using Microsoft.Win32;
using System.Text;
using System.ComponentModel;
using System.Threading.Tasks;
using NetFwTypeLib;
using System.Reflection;

namespace Projector_Data_Cloning_Application
{
    public partial class Main : Form
    {
        public int List_Count { get; set; }

        //ファイルの保存先のパス
        private string DL_File_Path = Path.GetDirectoryName(Path.GetTempPath());

        //リストビューの項目数
        private int List_Data = 6;

        //選択可能状態か不可能状態のフラグ処理
        private bool CheckState = true;

        /// <summary>
        /// Set by the status worker while it is handling a projector and cleared after each list
        /// entry; while true the form refuses to close and column clicks are ignored.
        /// </summary>
        private bool StatusCheckState = false;

        /// <summary>
        /// Comparer holding the sort column and order; ListAdd and ManualDiscovery_Add change its
        /// Order while adding a row and put it back afterwards.
        /// </summary>
        private ListViewItemComparer listViewItemSorter;

        /// <summary>
        /// True from DisableButtons to EnableButtons: check boxes cannot change, discovery replies
        /// do not add new rows and the form refuses to close.
        /// </summary>
        private bool ReadWriteState=false;

        /// <summary>
        /// Projector state shared by the UI thread, the UDP receive callback, the ping worker
        /// (which runs its checks in parallel) and the status worker; items are found by IPAddress.
        /// </summary>
        private List<ProjectorItem> ProjectorList;       //List内のProjector情報

        /// <summary>
        /// IPv4 addresses of this host, filled by Discovery_Init; the discovery timer sends one
        /// search packet from each of them.
        /// </summary>
        private List<IPAddress> AdapterAddressList = new List<IPAddress>();

        /// <summary>
        /// Listener bound to UDP port 4001 on all addresses; Discovery_Init closes and replaces it,
        /// and the form closes it on exit.
        /// </summary>
        private UdpClient udpClient;


        /// <summary>
        /// 認証したIPAddressを保存するリスト
        /// </summary>
        public List<string> listAuthenticated = new List<string>();

        /// <summary>
        /// Fires after 1 ms the first time, then its handler sets 30000 ms; every operation stops
        /// it and restarts it with 1 ms so a search is sent at once when the operation ends.
        /// </summary>
        private System.Windows.Forms.Timer discoverySendPacketTimer;

        private Ping _ping = new System.Net.NetworkInformation.Ping();
        /// <summary>
        /// Runs ping_DoWork, which refreshes the Connection state of each ProjectorList item and
        /// colors the matching rows.
        /// </summary>
        private BackgroundWorker pingWorker;
        /// <summary>
        /// True while ping_DoWork is running; cleared in ping_RunWorkerCompleted so PollingStart
        /// knows it may start the worker again.
        /// </summary>
        private bool pingRunningFlg;

        /// <summary>
        /// Runs status_DoWork, which fills the Lock Status column for items whose LockStatus is -1.
        /// </summary>
        private BackgroundWorker statusWorker;
        /// <summary>
        /// True while status_DoWork runs; cleared in status_RunWorkerCompleted and checked by
        /// PollingStart.
        /// </summary>
        private bool statusRunningFlg;

        /// <summary>
        /// Set only after a successful Read has copied pj_data.zip into the read folder; FileSave
        /// copies from this path and shows an error when it does not exist.
        /// </summary>
        private string    LastReadDataPath;     //Readで取り込んだファイルのパスを保持する。

        /// <summary>
        /// Set by the Lock Status button; while true, discovery replies change no rows, and the
        /// status worker clears it after one full pass and enables the button again.
        /// </summary>
        private bool      bLockStatusRefresh;   //Lock状態の再取得

        /// <summary>
        /// Static so it can be reached without a form reference; created by DataSettings at start
        /// and closed in Main_FormClosing.
        /// </summary>
        public static Model_Auto_Table auto_Table = null;

        /// <summary>Model_Identification.dllの会社名</summary>
        private const string Comp_Name = "Norverix";
        /// <summary>
        /// Set by PollingStop to end the status loop and reset to false in
        /// status_RunWorkerCompleted; volatile because it is written on the UI thread and read on
        /// the worker thread.
        /// </summary>
        private volatile Boolean StatusThreadEnd = false;
        /// <summary>
        /// Same role as StatusThreadEnd for the ping loop; reset in ping_RunWorkerCompleted.
        /// </summary>
        private volatile Boolean PingThreadEnd = false;

        /// <summary>
        /// One command connection at a time; CheckModel and Cloning_ModelCheck close any leftover
        /// one before opening a new one and always close it in their finally blocks.
        /// </summary>
        private PJCommand PJCommand;

        /// <summary>
        /// コンストラクタです。
        /// </summary>
        public Main()
        {
            // The designer adds four empty rows and four columns; List_Set and Columns.Clear below
            // replace both, so the list starts empty with six columns.
            InitializeComponent();
            
            // Full path of the running program, used as the application of the firewall rule so
            // that rule covers this executable only.
            string path = Assembly.GetEntryAssembly().Location;

            // Firewall rules can only be changed by an elevated process, so a non-admin start
            // skips this block and discovery replies may be blocked by the firewall.
            if (IsUserAnAdmin())
            {
                //OsVersion取得のエラー回避のための記述
                var os = Environment.OSVersion;
                // On Windows NT version 5.1 and later 5.x versions no rule is created; the user is
                // only told to set up the firewall by hand.
                if (os.Platform == PlatformID.Win32NT && os.Version.Major == 5 && os.Version.Minor >= 1)
                {
                    MsgBox.Show(this, "Please set up a firewall.", "Projector Data Cloning Application", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                else
                {
                    //INetFwRuleオブジェクトを作成する
                    INetFwRule ruleAllow = (INetFwRule)Activator.CreateInstance(
                        Type.GetTypeFromProgID("HNetCfg.FWRule"));

                    //INetFwPolicy2オブジェクトを作成
                    INetFwPolicy2 firewallPolicy = (INetFwPolicy2)Activator.CreateInstance(
                        Type.GetTypeFromProgID("HNetCfg.FwPolicy2"));

                    // ルールを削除する
                    foreach (INetFwRule r in firewallPolicy.Rules)
                    {
                        // Any rule left from an earlier start is removed by name before a new one
                        // is added, so restarting does not pile up duplicate rules.
                        if (r.Name == "Projector Data Cloning Application")
                        {
                            firewallPolicy.Rules.Remove("Projector Data Cloning Application");
                        }

                        // The form title set by the designer is the same text as the fixed name
                        // above; both checks are kept so either name is removed.
                        if (r.Name == this.Text)
                        {
                            firewallPolicy.Rules.Remove(this.Text);
                        }
                    }

                    //ルールの設定
                    ruleAllow.Action = NET_FW_ACTION_.NET_FW_ACTION_ALLOW;
                    // The new rule allows all traffic for this program on every interface type,
                    // enabled at once, and is named after the form title so the removal loop finds
                    // it next time.
                    ruleAllow.Description = "Allow Projector Data Cloning Application";
                    ruleAllow.ApplicationName = path;
                    ruleAllow.Enabled = true;
                    ruleAllow.InterfaceTypes = "All";
                    ruleAllow.Name = this.Text;

                    //ルールを追加
                    firewallPolicy.Rules.Add(ruleAllow);
                }
            }

            // Minimum and maximum equal the designer size, so the window cannot be resized; the
            // designer also hides the maximize box.
            this.MaximumSize = this.Size;
            this.MinimumSize = this.Size;

            SelectToolStripMenuItem.Enabled = true;
            CancelToolStripMenuItem.Enabled = true;

            // The count label shows how many rows are checked; ReLoad updates it on every check
            // change.
            Connected_Label_Projectors.Text = "0";

            // Starts with no authenticated projectors; DeleteTemporaryFile below also removes the
            // authenticated.txt file of an earlier run.
            listAuthenticated.Clear();

            // Details view is needed for columns and check boxes to show.
            listView1.View = View.Details;
            // Clears the designer's placeholder rows and resets List_Count.
            List_Set();
            // Column order here must match the indexes of Class.ProjectorList_Column and
            // Class.ProjectorList_Row used everywhere, and the count must equal List_Data (6).
            listView1.Columns.Clear();
            listView1.Columns.Add("", 30, HorizontalAlignment.Center);
            listView1.Columns.Add("Projector Name", 130, HorizontalAlignment.Left);
            listView1.Columns.Add("Model Name", 100, HorizontalAlignment.Left);
            listView1.Columns.Add("IPAddress", 90, HorizontalAlignment.Left);
            listView1.Columns.Add("Status", 110, HorizontalAlignment.Left);
            listView1.Columns.Add("Lock Status", 110, HorizontalAlignment.Left);
            // Check boxes are what the actions read; List_Check counts them and
            // listView1_ItemCheck blocks checking offline rows.
            listView1.CheckBoxes = true;
            listViewItemSorter = new ListViewItemComparer();
            // One compare mode per column, in the same order as the six columns: the check column
            // by check state, the address column in IP mode, the rest as strings.
            listViewItemSorter.ColumnModes = new ListViewItemComparer.ComparerMode[] {
                ListViewItemComparer.ComparerMode.Check,
                ListViewItemComparer.ComparerMode.String,
                ListViewItemComparer.ComparerMode.String,
                ListViewItemComparer.ComparerMode.IP,
                ListViewItemComparer.ComparerMode.String,
                ListViewItemComparer.ComparerMode.String
            };
            // From here on every row added is placed by this comparer.
            this.listView1.ListViewItemSorter = listViewItemSorter;

            // Removes files left by an earlier run before anything new is written to the temp
            // folder.
            DeleteTemporaryFile();

            // Fills the read folder, write file and target model labels from the registry; it must
            // run after InitializeComponent because it writes to those controls.
            LoadSetting();

            // Must exist before Discovery_Init starts receiving, because ReceiveCallback adds to
            // it and both workers iterate it.
            ProjectorList = new List<ProjectorItem>();

            // Loads the model table into auto_Table.
            DataSettings();

            // Collects the local IPv4 addresses and starts listening for discovery replies; the
            // timer below needs AdapterAddressList filled first.
            Discovery_Init();

            discoverySendPacketTimer = new System.Windows.Forms.Timer();
            // 1 ms makes the first search go out almost immediately; the tick handler sets the 30
            // second period afterwards.
            discoverySendPacketTimer.Interval = 1;  //最初のタイマーは1msで発火

                        discoverySendPacketTimer.Tick += new EventHandler(discoverySendPacketTimer_Tick);
            // Timer ticks run on the UI thread, so sending packets shares the thread with the
            // form.
            discoverySendPacketTimer.Start();

            // Progress reporting is enabled but neither worker reports progress; cancellation is
            // what PollingStop uses together with PingThreadEnd.
            pingWorker = new BackgroundWorker();
            pingWorker.WorkerReportsProgress = true;                    // 進捗報告を有効にする
            pingWorker.WorkerSupportsCancellation = true;               // 中止メッセージを受け取る処理を有効にする
            pingWorker.DoWork += new DoWorkEventHandler(ping_DoWork);   // DoWorkイベントにイベント・ハンドラを設定
            pingWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(ping_RunWorkerCompleted); // 処理中止あるいは処理終了時のイベント (本処理で中止メッセージを受け取っていても発生する点に注意)

            // Starts pinging at once; the loop waits about ten seconds before the first round.
            pingWorker.RunWorkerAsync();

            // Same setup as pingWorker, for the lock state poll.
            statusWorker = new BackgroundWorker();
            statusWorker.WorkerReportsProgress = true;                    // 進捗報告を有効にする
            statusWorker.WorkerSupportsCancellation = true;               // 中止メッセージを受け取る処理を有効にする
            statusWorker.DoWork += new DoWorkEventHandler(status_DoWork);   // DoWorkイベントにイベント・ハンドラを設定
            statusWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(status_RunWorkerCompleted); // 処理中止あるいは処理終了時のイベント (本処理で中止メッセージを受け取っていても発生する点に注意)

            // Both workers run from startup until an operation stops them through PollingStop.
            statusWorker.RunWorkerAsync();
        }

        //---------------------------------------
        // 一時ファイル削除
        //---------------------------------------
        private void DeleteTemporaryFile()
        {
            // PJデータファイルの削除
            string dataPath = DL_File_Path + @"\pj_data.zip";
            // Each temp file is checked before deleting so a missing file is skipped quietly.
            if (File.Exists(dataPath))
            {
                File.Delete(dataPath);
            }

            // クローンデータファイルの削除
            dataPath = DL_File_Path + @"\cloning_temporary.zip";
            if (File.Exists(dataPath))
            {
                File.Delete(dataPath);
            }

            // クローンデータファイルの削除
            dataPath = DL_File_Path + @"\cloning_temporary.xml";
            if (File.Exists(dataPath))
            {
                File.Delete(dataPath);
            }

            // 認証状態ファイルの削除
            dataPath = DL_File_Path + @"\authenticated.txt";
            if (File.Exists(dataPath))
            {
                File.Delete(dataPath);
            }

            // フォルダの削除
            dataPath = DL_File_Path + @"\Cloning_Application";
            // The whole Cloning_Application folder under the temp path is removed with its
            // contents.
            if (Directory.Exists(dataPath))
            {
                DeleteDirectory(dataPath);
            }
        }

        //---------------------------------------
        // 管理者権限チェック
        //---------------------------------------
        [System.Runtime.InteropServices.DllImport("shell32.dll")]
        public static extern bool IsUserAnAdmin();

        //---------------------------------------
        // ディレクトリ削除（再帰）
        //---------------------------------------
        private void DeleteDirectory(string targetDirectoryPath)
        {
            // A missing folder is not an error; recursion also ends here for folders already gone.
            if (!Directory.Exists(targetDirectoryPath))
                return;

            //ファイルが読み取り専用属性だと削除できないため、属性を削除
            string[] filePaths = Directory.GetFiles(targetDirectoryPath);
            // Only files directly in this folder; subfolders are handled by the recursive calls
            // below.
            foreach (string filePath in filePaths)
            {
                // Setting Normal clears the read-only attribute first, because File.Delete throws
                // on a read-only file.
                System.IO.File.SetAttributes(filePath, System.IO.FileAttributes.Normal);
                System.IO.File.Delete(filePath);
            }

            //ディレクトリの中のディレクトリも同様に削除する
            string[] directoryPaths = Directory.GetDirectories(targetDirectoryPath);
            // Each subfolder is emptied and removed before its parent, so the final non-recursive
            // Directory.Delete finds the folder empty.
            foreach (string directoryPath in directoryPaths)
                DeleteDirectory(directoryPath);

            //中のファイル、ディレクトリを削除したら
            //フォルダを削除する（フォルダ削除には再帰ではなくdeleteを使用する）
            Directory.Delete(targetDirectoryPath, false);
        }

        //---------------------------------------
        // セッティング情報読み込み
        //---------------------------------------
        private void LoadSetting()
        {
            // The key stays null if opening fails, and the defaults below are used instead.
            RegistryKey regKey = null;
            try
            {
                // CreateSubKey opens the key or creates it if missing, with write access.
                regKey = Registry.CurrentUser.CreateSubKey("Software\\Norverix\\ProjectorDataCloningApplication");
            }
            catch (ArgumentNullException argNullEx) { }
            catch (System.Security.SecurityException secEx) { }
            catch (ObjectDisposedException ObjDispEx) { }
            catch (UnauthorizedAccessException UnAccEx) { }
            catch (IOException IOEx) { }

            // Without registry access: desktop as read folder and no write file or target model.
            if (regKey == null)
            {
                this.Read_Text.Text = System.Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
                this.Write_Text.Text = "None";
                this.lbModelName.Text = "None";
                return;
            }
            try
            {
                // The read folder defaults to the desktop when the value is missing.
                string readdir = (string)regKey.GetValue("ReadDataFolderPath", System.Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory));
                // A saved folder that no longer exists falls back to the desktop.
                if (Directory.Exists(readdir))
                {
                    this.Read_Text.Text = readdir;
                }
                else
                {
                    this.Read_Text.Text = System.Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
                }

                string path_write;
                // An empty default means "no write file", which File.Exists rejects below.
                path_write = (string)regKey.GetValue("WriteFilePath", "");
                // The saved write file is used only if it still exists and passes model
                // identification; otherwise both labels show "None".
                if (File.Exists(path_write))
                {
                    this.Write_Text.Text = path_write;

                    // Model_Identification_Processing also sets Identification.FileModelName,
                    // which the else branch copies into the target model label.
                    if (!Identification.Model_Identification_Processing(path_write))
                    {
                        MsgBox.Show(this, "Selected file is incorrect.", "Projector Data Cloning Application", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        this.Write_Text.Text = "None";
                        this.lbModelName.Text = "None";
                    }
                    else
                    {
                        this.lbModelName.Text = Identification.FileModelName;
                    }
                }
                else
                {
                    this.Write_Text.Text = "None";
                    this.lbModelName.Text = "None";
                }

                // Only the value "1" shows the Password Reset menu item and the separator before
                // it; a missing value counts as "0".
                string enable = (string)regKey.GetValue("PasswordResetEnable", "0");
                if (enable == "1")
                {
                    this.toolStripSeparator1.Visible = true;  //PasswordResetの前の罫線表示
                    this.passwordResetToolStripMenuItem.Visible = true;
                }
                else
                {
                    this.toolStripSeparator1.Visible = false;  //PasswordResetの前の罫線表示
                    this.passwordResetToolStripMenuItem.Visible = false;
                }
                return;
            }
            catch (System.Security.SecurityException secEx) { return; }
            catch (ObjectDisposedException objDispEx) { return; }
            catch (IOException IOEx) { return; }
            catch (UnauthorizedAccessException unAccEx) { return; }
            finally
            {
                // Reached only after a successful CreateSubKey, since a null key returned above.
                regKey.Close();
            }
        }

        //---------------------------------------
        // セッティング情報書き込み
        //---------------------------------------
        private void SaveSetting()
        {
            string str;
            // Only an existing folder is saved; otherwise an empty string is stored, which
            // LoadSetting turns back into the desktop.
            if (Directory.Exists(this.Read_Text.Text))
            {
                str = this.Read_Text.Text;
            }
            else
            {
                str = "";
            }

            string str_write;
            // Only an existing write file is saved; "None" or a deleted file saves as empty.
            if (File.Exists(this.Write_Text.Text))
            {
                str_write = this.Write_Text.Text;
            }
            else
            {
                str_write = "";
            }
            RegistryKey regKey = null;
            try
            {
                regKey = Registry.CurrentUser.CreateSubKey("Software\\Norverix\\ProjectorDataCloningApplication");
            }
            catch (ArgumentNullException argNullEx) { }
            catch (System.Security.SecurityException secEx) { }
            catch (ObjectDisposedException ObjDispEx) { }
            catch (UnauthorizedAccessException UnAccEx) { }
            catch (IOException IOEx) { }

            // Without registry access nothing is saved and no error is shown.
            if (regKey == null) { return; }
            try
            {
                // These two values are read back by LoadSetting on the next start.
                regKey.SetValue("ReadDataFolderPath", str);
                regKey.SetValue("WriteFilePath", str_write);
                // PasswordResetEnable is removed on every save, so the Password Reset menu item
                // stays hidden after the next start unless the value is set to "1" again; if the
                // value does not exist, DeleteValue throws ArgumentException, caught below, and
                // the two values above are already written.
                regKey.DeleteValue("PasswordResetEnable");
            }
            catch (ArgumentNullException argNullEx) { }
            catch (ArgumentException argEx) { }
            catch (ObjectDisposedException objDispEx) { }
            catch (UnauthorizedAccessException UnAccEx) { }
            catch (System.Security.SecurityException securityEx) { }
            catch (IOException IOEx) { }
            // Closed after the catches, on both the success and the error path.
            regKey.Close();
        }

        //---------------------------------------
        // Model判別テーブルロード
        //---------------------------------------
        private void DataSettings()
        {
            // DL_File_Path comes from the temp path, so the table is created whenever that path is
            // not empty.
            if (DL_File_Path.Equals(string.Empty) == false &&
                                    DL_File_Path.Equals("None") == false)
            {
                // SpecialFolderOption.Create makes the LocalApplicationData folder if it is
                // missing; the table is given a subfolder under it.
                auto_Table = new Model_Auto_Table(Environment.GetFolderPath(
                                                                      Environment.SpecialFolder.LocalApplicationData,
                                                                      Environment.SpecialFolderOption.Create)
                                                                      + "\\Norverix");
                // Init must run before the table is used; Main_FormClosing calls Close on the same
                // instance.
                auto_Table.Init();
            }
        }

        /// <summary>
        /// Status worker loop: every 10 ms it walks ProjectorList, asks each item with LockStatus
        /// -1 for its lock state, and writes changed states into the Lock Status column through
        /// Invoke until StatusThreadEnd or a cancel request ends it.
        /// </summary>
        private void status_DoWork(object sender, DoWorkEventArgs e)
        {
            // Set on the worker thread; PollingStart reads it to decide whether to start the
            // worker again.
            statusRunningFlg = true;
            // PollingStop sets StatusThreadEnd and also calls CancelAsync, so the loop can end by
            // either check.
            while (StatusThreadEnd==false)
            {
                // Count is read on every pass, so items ReceiveCallback adds while the loop runs
                // are seen in the same pass.
                for (int i = 0; i < ProjectorList.Count; i++)
                {
                    // -1 means never asked; new items and btnLockStatusRefresh_Click set it, so
                    // each projector is asked once until reset.
                    if (ProjectorList[i].LockStatus == -1)
                    {
                        // Blocks closing and sorting while the network call below runs; cleared
                        // after each item.
                        StatusCheckState = true;
                        int retval;
                        // GetPassword turns transfer mode on and off and returns 0 Unlock, 1 Lock,
                        // 2 Prohibited, 3 No password, 4 Error, 5 Occupied or -1 on a failed
                        // exchange.
                        retval = GetPassword(ProjectorList[i].IPAddress);
                        if (retval == 0) //Unlock
                        {
                            ProjectorList[i].LockStatus = 0;
                            ProjectorList[i].LockStateChange = true;
                        }
                        else if (retval == 1) //Lock
                        {
                            ProjectorList[i].LockStatus = 1;
                            ProjectorList[i].LockStateChange = true;
                        }
                        else if (retval == 2) //Prohibited
                        {
                            ProjectorList[i].LockStatus = 2;
                            ProjectorList[i].LockStateChange = true;
                        }
                        else if (retval == 3) //No Password
                        {
                            ProjectorList[i].LockStatus = 3;
                            ProjectorList[i].LockStateChange = true;
                        }
                        else if (retval == 4) // Error
                        {
                            ProjectorList[i].LockStatus = 4;
                            ProjectorList[i].LockStateChange = true;
                        }
                        else if (retval == 5) // Occupied(重複状態)
                        {
                            ProjectorList[i].LockStatus = 5;
                            ProjectorList[i].LockStateChange = true;
                        }
                        else
                        {
                            // Any other value, including the -1 of a failed exchange, is stored as
                            // 4, so the row shows "Error" and is not asked again until the next
                            // reset.
                            ProjectorList[i].LockStatus = 4;
                            ProjectorList[i].LockStateChange = true;
                        }
                    }
                    
                    // The changed flag also lets a state set elsewhere be written to the list
                    // once; it is cleared only after the row has been found.
                    if (ProjectorList[i].LockStateChange)
                    {
                        try
                        {
                            // The row count is fetched from the UI thread on each iteration, since
                            // rows may be added meanwhile.
                            for (int x = 0; x < (int)Invoke(new delegate_ListCount(ListCount)); x++)
                            {
                                string str;
                                // Rows are matched by IP text because sorting may have moved them
                                // away from their ProjectorList index.
                                str = (string)Invoke(new delegate_GetSubItemData(GetSubItemData), new object[] { x, (int)Class.ProjectorList_Column.IPAddress });
                                if (ProjectorList[i].IPAddress == str)
                                {
                                    // Each state number becomes the Lock Status text;
                                    // SetSubItemData also copies the row's check column color, so
                                    // offline rows stay gray.
                                    switch (ProjectorList[i].LockStatus)
                                    {
                                        case 0:
                                            Invoke(new delegate_SetSubItemData(SetSubItemData), new object[] { x, (int)Class.ProjectorList_Column.Lock_Status, "Unlock" });
                                            // An unlocked projector is added to listAuthenticated
                                            // once; the scan keeps the list free of duplicates.
                                            bool bExist = false;
                                            for (int j = 0; j < listAuthenticated.Count; j++)
                                            {
                                                if (listAuthenticated[j] == str)
                                                {
                                                    bExist = true;
                                                    break;
                                                }
                                            }
                                            if (bExist == false)
                                            {
                                                listAuthenticated.Add(str);
                                            }
                                            break;
                                        case 1:
                                            Invoke(new delegate_SetSubItemData(SetSubItemData), new object[] { x, (int)Class.ProjectorList_Column.Lock_Status, "Lock" });
                                            break;
                                        case 2:
                                            Invoke(new delegate_SetSubItemData(SetSubItemData), new object[] { x, (int)Class.ProjectorList_Column.Lock_Status, "Prohibited" });
                                            break;
                                        case 3:
                                            Invoke(new delegate_SetSubItemData(SetSubItemData), new object[] { x, (int)Class.ProjectorList_Column.Lock_Status, "No password" });
                                            break;
                                        case 4:
                                            Invoke(new delegate_SetSubItemData(SetSubItemData), new object[] { x, (int)Class.ProjectorList_Column.Lock_Status, "Error" });
                                            break;
                                        case 5:
                                            Invoke(new delegate_SetSubItemData(SetSubItemData), new object[] { x, (int)Class.ProjectorList_Column.Lock_Status, "Occupied" });
                                            break;
                                    }
                                    // Cleared inside the match so an item whose row is not found
                                    // yet is written on a later pass.
                                    ProjectorList[i].LockStateChange = false;
                                    break;
                                }
                            }
                        }
                        catch (Exception Ex)
                        {
                            // An Invoke failure, for example while the form is closing, ends this
                            // pass over ProjectorList; the outer while loop goes on.
                            break;
                        }
                    }
                    // Cleared even for items that needed no query.
                    StatusCheckState = false;

                    // Checked after each item so a stop request does not wait for the whole list.
                    if (statusWorker.CancellationPending == true)
                    {
                        // 中止メッセージが来たので、中止する
                        e.Cancel = true;
                        return;
                    }
                }

                // A Lock Status refresh ends after one complete pass, once every reset item has
                // been asked; the button is enabled again on the UI thread.
                if (bLockStatusRefresh == true)
                {
                    bLockStatusRefresh = false;
                    Invoke(new delegate_LockStatusRefresh(LockStatusRefresh), new object[] { true });
                }
                // 10 ms pause so the loop does not spin when nothing needs asking.
                Thread.Sleep(10);

                if (statusWorker.CancellationPending == true)
                {
                    // 中止メッセージが来たので、中止する
                    e.Cancel = true;
                    return;
                }
            }
            // Reached only when StatusThreadEnd ended the loop without a cancel request.
            e.Result = 0;
        }

        private void status_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // StatusThreadEnd is reset here so that a later RunWorkerAsync in PollingStart loops
            // again instead of exiting at once.
            statusRunningFlg = false;
            StatusThreadEnd = false;
        }

        /// <summary>
        /// Ping worker loop: about every ten seconds it pings every ProjectorList address in
        /// parallel, updates Connection, then colors and unchecks the matching rows on the UI
        /// thread; between rounds it sleeps in 10 ms steps so stop requests are seen quickly.
        /// </summary>
        private void ping_DoWork(object sender, DoWorkEventArgs e)
        {
            // Start of the current wait; the first round runs about ten seconds after the worker
            // starts.
            DateTime oldTime = DateTime.Now;
            pingRunningFlg = true;
            while (PingThreadEnd == false)
            {
                // The seconds part of the elapsed time passes 9 once ten seconds have gone by,
                // because the loop checks every 10 ms.
                if ((DateTime.Now - oldTime).Seconds > 9)
                {
                    // Each index is handled on its own thread-pool thread, so one slow ping does
                    // not delay the others; ProjectorList is read without locking while the round
                    // runs.
                    System.Threading.Tasks.Parallel.For(0, ProjectorList.Count, (i) =>
                    {
                        string ipAddress;
                        ipAddress = ProjectorList[i].IPAddress;
                        // Each iteration makes its own Ping, disposed below, since one Ping object
                        // cannot send two requests at once.
                        Ping p = new Ping();
                        try
                        {
                            // Send blocks until the reply or the default timeout; only Success
                            // counts as online.
                            if (p.Send(ipAddress).Status == IPStatus.Success)
                            {
                                // Connection changes are flagged, so the list is repainted only
                                // for projectors whose state changed.
                                if (ProjectorList[i].Connection != 1)
                                {
                                    ProjectorList[i].Connection = 1;
                                    ProjectorList[i].ConnectionStateChange = true;
                                }
                            }
                            else
                            {
                                // Any non-success reply, such as a timeout, marks the projector
                                // offline.
                                if (ProjectorList[i].Connection != 0)
                                {
                                    ProjectorList[i].Connection = 0;
                                    ProjectorList[i].ConnectionStateChange = true;

                                    // For an offline projector, its row loses its name and its
                                    // model becomes the unknown model name, so a later action must
                                    // see the model again.
                                    for (int j = 0; j < ProjectorList.Count; j++)
                                    {
                                        int Target;
                                        // Row count read through Invoke because this runs on a
                                        // pool thread.
                                        Target = (int)Invoke(new delegate_ListCount(ListCount));

                                        for (int x = 0; x < Target; x++)
                                        {
                                            string str;
                                            str = (string)Invoke(new delegate_GetSubItemData(GetSubItemData), new object[] { x, (int)Class.ProjectorList_Column.IPAddress });
                                            if (ProjectorList[j].IPAddress == str)
                                            {
                                                // The row is left as it is if its projector is
                                                // online again, or if its Status reads the
                                                // write-completed text, for example while a
                                                // projector reboots after a write.
                                                if ((ProjectorList[j].Connection != 0) ||
                                                    Invoke(new delegate_GetSubItemData(GetSubItemData), new object[] { x, (int)Class.ProjectorList_Column.Status }).ToString().Equals(Model_Identification.Model_Enum.Status_Write_Completed))
                                                {
                                                    break;
                                                }

                                                // Clearing the name and model makes Read, Write,
                                                // Lock and Unlock reject the row until discovery or
                                                // manual entry fills it in again.
                                                Invoke(new delegate_SetSubItemData(SetSubItemData), new object[] { x, (int)Class.ProjectorList_Column.Name, "" });
                                                Invoke(new delegate_SetSubItemData(SetSubItemData), new object[] { x, (int)Class.ProjectorList_Column.Model, Model_Identification.Model_Enum.Model_Name_Unknown });
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        catch
                        {
                            // A ping that throws, for example for an invalid address, is counted
                            // as offline, but without clearing the name and model.
                            if (ProjectorList[i].Connection != 0)
                            {
                                ProjectorList[i].Connection = 0;
                                ProjectorList[i].ConnectionStateChange = true;
                            }
                        }
                        // Disposed on every path, including after a caught exception.
                        p.Dispose();

                        // Returning here ends only this parallel iteration; the other iterations
                        // still run, and the check after the coloring loop ends the worker.
                        if (pingWorker.CancellationPending == true)
                        {
                            // 中止メッセージが来たので、中止する
                            e.Cancel = true;
                            return;
                        }
                    });

                    // Runs after all pings finish; it repaints only items whose Connection
                    // changed.
                    for (int i = 0; i < ProjectorList.Count; i++)
                    {
                        if (ProjectorList[i].ConnectionStateChange)
                        {
                            try
                            {
                                int Target;
                                // Row count read once per item, then rows are searched by IP text.
                                Target = (int)Invoke(new delegate_ListCount(ListCount));

                                for (int j = 0; j < Target; j++)
                                {
                                    string str;
                                    str = (string)Invoke(new delegate_GetSubItemData(GetSubItemData), new object[] { j, (int)Class.ProjectorList_Column.IPAddress });
                                    if (ProjectorList[i].IPAddress == str)
                                    {
                                        switch (ProjectorList[i].Connection)
                                        {
                                            case 0:
                                                // Offline rows turn gray and are unchecked;
                                                // listView1_ItemCheck then refuses to check them and
                                                // the select menus skip them, because they test the
                                                // gray color.
                                                Invoke(new delegate_SetItemColor(SetItemColor), new object[] { j, Color.Gray });
                                                Invoke(new delegate_SetItemCheck(SetItemCheck), new object[] { j, false });
                                                break;
                                            case 1:
                                                // Back online: black again, and SetItemColor
                                                // restores blue or red on finished Status texts.
                                                Invoke(new delegate_SetItemColor(SetItemColor), new object[] { j, Color.Black });
                                                break;
                                        }
                                        // Cleared only when the row is found, so a row added later
                                        // is still colored.
                                        ProjectorList[i].ConnectionStateChange = false;
                                        break;
                                    }
                                }
                            }
                            catch (Exception Ex)
                            {
                                // An Invoke failure stops this coloring pass; oldTime is still
                                // reset below, so the next round is ten seconds later.
                                break;
                            }

                            if (pingWorker.CancellationPending == true)
                            {
                                // 中止メッセージが来たので、中止する
                                e.Cancel = true;
                                return;
                            }
                        }
                    }
                    // Start of the next wait, measured from the end of this round.
                    oldTime = DateTime.Now;
                }
                else
                    Thread.Sleep(10);

                // Checked after every round and every 10 ms sleep.
                if (pingWorker.CancellationPending == true)
                {
                    // 中止メッセージが来たので、中止する
                    e.Cancel = true;
                    return;
                }
            }
            e.Result = 0;
        }

        /// <summary>
        /// Clearing both values lets PollingStart start the loop again; without resetting
        /// PingThreadEnd a new run would end at once.
        /// </summary>
        private void ping_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            pingRunningFlg = false;
            PingThreadEnd = false;
        }

        //---------------------------------------
        // ディスカバリ受信用初期化
        //---------------------------------------
        public bool Discovery_Init()
        {
            //※処理に時間かかる
            bool ret = false;

            // Cleared first so a reset does not keep addresses of adapters that are gone.
            AdapterAddressList.Clear();

            // An old listener is closed before a new one binds the same port; its pending receive
            // then ends in ReceiveCallback with an exception and is not started again.
            if (udpClient != null)
            {
                udpClient.Close();
                udpClient = null;
            }

            IPHostEntry host;
            try
            {
                // Only the host's own DNS entry is used; adapters missing from it get no search
                // packet.
                host = Dns.GetHostEntry(Dns.GetHostName());
                if (host.AddressList == null)
                    return ret;

                foreach (IPAddress addr in host.AddressList)
                {
                    // IPv6 addresses are skipped because the search packet carries a four-byte
                    // address.
                    if (addr.AddressFamily == AddressFamily.InterNetwork)
                        AdapterAddressList.Add(addr);
                }
            }
            catch (Exception ex)
            {
                // On a DNS failure no listener is created and the method returns false; the timer
                // then has no addresses to send from.
                return ret;
            }

            // Listens on UDP port 4001 on all local addresses; the port must not already be bound,
            // or the UdpClient constructor throws.
            IPEndPoint ep = new IPEndPoint(IPAddress.Any, 4001);
            udpClient = new UdpClient(ep);
            // The callback starts the next receive itself, so one call here keeps the listener
            // running.
            udpClient.BeginReceive(new AsyncCallback(ReceiveCallback), udpClient);

            // True only when the address list and listener are both set up; the callers ignore the
            // result.
            ret = true;
            return ret;
        }

        //---------------------------------------
        // ディスカバリ送信用タイマー
        //---------------------------------------
        private void discoverySendPacketTimer_Tick(object sender, EventArgs e)
        {
            // Stopped while sending so a slow send cannot overlap another tick; it is started
            // again at the end.
            discoverySendPacketTimer.Stop();

            byte[] sendData = null;
            for (int i = 0; i < AdapterAddressList.Count; i++)
            {
                IPAddress ipAddr = AdapterAddressList[i];
                // 18 bytes: a two-byte header at offsets 0 and 1, the 12 ASCII characters
                // "DeviceSearch" at offsets 2 to 13, and the four bytes of the sending adapter's
                // IPv4 address at offsets 14 to 17.
                sendData = new byte[18];
                sendData[0] = 0x01;
                sendData[1] = 0x00;
                // ASCII encoding gives exactly 12 bytes here, which fit between offset 2 and the
                // address at offset 14.
                byte[] sendDataCommand = Encoding.ASCII.GetBytes("DeviceSearch");
                System.Array.Copy(sendDataCommand, 0, sendData, 2, sendDataCommand.Length);
                // The address from this adapter is placed at offset 14; IPv4 only, since IPv6
                // addresses would not fit.
                System.Array.Copy(ipAddr.GetAddressBytes(), 0, sendData, 14, ipAddr.GetAddressBytes().Length);

                Socket socket = null;
                try
                {
                    // A new socket per adapter, bound to that adapter's address on port 2363, so
                    // the packet leaves through that adapter.
                    socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                    EndPoint endPointWork = new IPEndPoint(ipAddr, 2363);
                    socket.Bind(endPointWork);

                    IPAddress multIp = IPAddress.Parse("224.0.5.128");
                    MulticastOption optionValue = new MulticastOption(multIp, IPAddress.Any);
                    // The socket joins the group before sending.
                    socket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership, optionValue);

                    EndPoint endPoint = new IPEndPoint(multIp, 2363);
                    // One datagram per adapter per tick; replies are handled by ReceiveCallback.
                    socket.SendTo(sendData, endPoint);
                }
                catch
                { }

                // Runs whether the send worked or not; a failure on one adapter does not stop the
                // others.
                if (socket != null)
                {
                    // Shutdown may throw if the socket never got bound, for example when Bind
                    // failed.
                    socket.Shutdown(SocketShutdown.Both);
                    socket.Close();
                    socket = null;
                }
                sendData = null;
            }

            // After the first search, searches repeat every 30 seconds.
            discoverySendPacketTimer.Interval = 30000;
            discoverySendPacketTimer.Start();
        }

        //==========================================================================================

        private void SetItemCheck(int index, bool state)
        {
            // Called through Invoke from the ping worker to uncheck rows whose projector went
            // offline.
            this.listView1.Items[index].Checked = state;
        }

        //---------------------------------------
        // Lock状態の再更新
        //---------------------------------------
        private void LockStatusRefresh(bool flag)
        {
            // Called through Invoke from the status worker at the end of a Lock Status refresh.
            btnLockStatusRefresh.Enabled = flag;
        }

        //---------------------------------------
        // リストビュー追加用delegate
        //---------------------------------------
        private delegate void delegate_ListAdd(string[] item);
        /// <summary>
        /// Adds one row from the six column texts; called through Invoke by ReceiveCallback.
        /// </summary>
        private void ListAdd(string[] item)
        {
            // The comparer's Order is set to None while the row is added and its earlier Order is
            // then restored.
            SortOrder so = listViewItemSorter.Order;
            listViewItemSorter.Order = SortOrder.None;
            this.listView1.Items.Add(new ListViewItem(item));
            listViewItemSorter.Order = so;
        }

        //---------------------------------------
        // リストビュー数取得用delegate
        //---------------------------------------
        private delegate int delegate_ListCount();
        /// <summary>
        /// Read by the worker threads and the receive callback through Invoke, since they must not
        /// touch listView1 directly.
        /// </summary>
        private int ListCount()
        {
            return this.listView1.Items.Count;
        }

        //---------------------------------------
        // リストビューのデータ取得用delegate
        //---------------------------------------
        private delegate string delegate_GetSubItemData(int index, int column);
        /// <summary>
        /// Returns the text of one column of one row; index is a ListView position, so callers look
        /// rows up by IP again each time.
        /// </summary>
        private string GetSubItemData(int index, int column)
        {
            return this.listView1.Items[index].SubItems[column].Text;
        }

        //---------------------------------------
        // リストビューのデータセット用delegate
        //---------------------------------------
        private delegate void delegate_SetSubItemData(int index, int column, string str);
        /// <summary>
        /// Sets one column text; called through Invoke from the workers and the receive callback.
        /// </summary>
        private void SetSubItemData(int index, int column, string str)
        {
            // The Lock Status text takes the color of the check column, which SetItemColor sets to
            // gray or black, so a refreshed lock state keeps the row's online color.
            if (column == (int)Class.ProjectorList_Column.Lock_Status)
            {
                listView1.Items[index].SubItems[column].ForeColor = listView1.Items[index].SubItems[(int)Class.ProjectorList_Column.Checkbox].ForeColor;
            }
            this.listView1.Items[index].SubItems[column].Text = str;
        }

        //---------------------------------------
        // リストビューの文字色変更用delegate
        //---------------------------------------
        private delegate void delegate_SetItemColor(int index, Color color);
        /// <summary>
        /// Paints every column of one row in one color: gray for offline rows, black when back
        /// online.
        /// </summary>
        private void SetItemColor(int index, Color color)
        {
            // Needed for per-column colors; with item style the columns would all follow the
            // item's own color.
            listView1.Items[index].UseItemStyleForSubItems = false;
            // Loops over all List_Data columns, so every row must have List_Data subitems.
            for (int i = 0; i < List_Data; i++)
            {
                listView1.Items[index].SubItems[i].ForeColor = color;
            }

            // Black means the projector answered again; finished Status texts get their blue or
            // red back after the loop painted them black.
            if (color == Color.Black)
            {
                // When a row comes back online, its Status success and error texts get their blue
                // and red colors again.
                string str = listView1.Items[index].SubItems[(int)Class.ProjectorList_Column.Status].Text;
                // Success texts of Read, Write, Unlock, Lock and Password turn blue.
                if (str == "Read:Completed" || str == "Write:Completed" || 
                    str == "Unlock:Success" || str == "Lock:Success" || str == "Password:Success")
                {
                    listView1.Items[index].SubItems[(int)Class.ProjectorList_Column.Status].ForeColor = Color.Blue;
                }

                // Error texts turn red; any other status, such as "Unlock:Cancel", stays black.
                if (str == "Read:Error" || str == "Write:Error" || str == "Unlock:Error" || 
                    str == "Lock:Error" || str == "Password:Error" || str == "Password setting:Error")
                {
                    listView1.Items[index].SubItems[(int)Class.ProjectorList_Column.Status].ForeColor = Color.Red;
                }
            }
        }

        //---------------------------------------
        // ディスカバリ受信用処理
        //---------------------------------------
        private void ReceiveCallback(IAsyncResult ar)
        {
            // Handles one discovery reply on a thread-pool thread: parses the fixed layout, drops
            // unknown models and devices whose flag bit is off, updates or adds the row through
            // Invoke, and starts the next receive.
            UdpClient udp = (UdpClient)ar.AsyncState;
            IPEndPoint ipEndPoint = null;

            byte[] recData;
            try
            {
                // ipEndPoint gets the sender, but the projector's address is taken from the reply
                // bytes below.
                recData = udp.EndReceive(ar, ref ipEndPoint);
            }
            catch (SocketException ex)
            {
                // Socket errors end this callback without a new receive, so listening stops until
                // Discovery_Init creates a new client.
                return;
            }
            catch (ObjectDisposedException ex)
            {
                // Raised when the client was closed by Discovery_Init or on exit; the closed
                // client is not used again.
                return;
            }

            try
            {
                // The layout needs 186 bytes: 2 header, 12 text, 4 address, 6 MAC, 64 name, 2
                // skipped, 32 model, 63 skipped, then one flag byte at offset 185; shorter packets
                // are dropped.
                if (recData.Length < 186)
                {
                    return;
                }

                //byte[]を解析しやすいように加工する
                int pos = 0;
                // Both header bytes must be 0x01; the request sent by the timer has 0x00 as second
                // byte, so a copy of the request is dropped here.
                if (recData[pos] != 0x01 || recData[pos + 1] != 0x01)
                {
                    return;
                }
                pos += 2;
                // The next 12 bytes must read "DeviceAnswer" in ASCII.
                if (Encoding.ASCII.GetString(recData, pos, 12) != "DeviceAnswer")
                {
                    return;
                }
                pos += 12;
                // Four bytes at offsets 14 to 17 give the dotted address that identifies the
                // projector in listView1 and ProjectorList.
                string ip = String.Format("{0}.{1}.{2}.{3}", recData[pos], recData[pos + 1], recData[pos + 2], recData[pos + 3]);
                pos += 4;
                // Six bytes at offsets 18 to 23 as hex pairs joined by hyphens; only stored in the
                // ProjectorItem.
                string mac = String.Format("{0:X2}-{1:X2}-{2:X2}-{3:X2}-{4:X2}-{5:X2}", recData[pos], recData[pos + 1], recData[pos + 2], recData[pos + 3], recData[pos + 4], recData[pos + 5]);
                pos += 6;
                int len = 0;
                // The name field is 64 bytes starting at offset 24; the name ends at the first
                // zero byte or at 64 characters.
                for (int i = 0; i < 64; i++)
                {
                    if (recData[pos + i] == 0x00)
                    {
                        break;
                    }
                    len++;
                }
                string PJName;
                PJName = Encoding.ASCII.GetString(recData, pos, len);
                pos += 64;
                // Two bytes at offsets 88 and 89 are decoded and discarded, only to step past
                // them.
                Encoding.ASCII.GetString(recData, pos, 2);
                pos += 2;
                len = 0;
                // The model field is 32 bytes from offset 90, cut at the first zero byte like the
                // name.
                for (int i = 0; i < 32; i++)
                {
                    if (recData[pos + i] == 0x00)
                    {
                        break;
                    }
                    len++;
                }
                string model;
                model = Encoding.ASCII.GetString(recData, pos, len);
                pos += 32;

                // The model must start with one of ten fixed prefixes; IndexOf must return 0, so a
                // prefix found later in the text does not count.
                if (model.IndexOf("CP-") != 0 && model.IndexOf("TCP-") != 0 && model.IndexOf("HCP-") != 0 &&
                    model.IndexOf("HMP-") != 0 && model.IndexOf("LP-") != 0 && model.IndexOf("LCP-") != 0 &&
                    model.IndexOf("MP-") != 0 && model.IndexOf("MMP-") != 0 && model.IndexOf("MC-") != 0 &&
                    model.IndexOf("MMX-") != 0)
                {
                    return;
                }

                // Skips 63 bytes to offset 185, whose bit 4 must be set; replies with that bit
                // clear are ignored.
                pos += 63;
                // Networkの有効・無効
                if (((recData[pos] & 0x10) >> 4) != 1)   // Network無効なら、処理なし
                {
                    return;
                }

                // Set when a row with this IP already exists, so no second row is added.
                bool bExist = false;
                int Target;
                // Row count read through Invoke because this callback does not run on the UI
                // thread.
                Target = (int)Invoke(new delegate_ListCount(ListCount));

                // Each row's name, model and address are fetched through separate Invoke calls;
                // rows are compared by address text.
                for (int i = 0; i < Target; i++)
                {
                    string listPJName;
                    string listModelName;
                    listPJName = (string)Invoke(new delegate_GetSubItemData(GetSubItemData), new object[] { i, (int)Class.ProjectorList_Column.Name });
                    listModelName = (string)Invoke(new delegate_GetSubItemData(GetSubItemData), new object[] { i, (int)Class.ProjectorList_Column.Model });

                    string listIP;
                    listIP = (string)Invoke(new delegate_GetSubItemData(GetSubItemData), new object[] { i, (int)Class.ProjectorList_Column.IPAddress });
                    // A known projector only gets its name and model refreshed; its status columns
                    // are not touched.
                    if (listIP == ip)
                    {
                        // During a Lock Status refresh no row is changed, and the reply is dropped
                        // entirely.
                        if (bLockStatusRefresh == true) //Lock状態の再取得中はListの更新しない
                        {
                            return;
                        }

                        // ProjectorList is searched separately, because row order and list order
                        // differ after sorting.
                        int ListNo = -1;
                        for (int j = 0; j < ProjectorList.Count; j++)
                        {
                            if (ip == ProjectorList[j].IPAddress)
                            {
                                ListNo = j;
                                break;
                            }
                        }

                        // A renamed projector updates both the row and its ProjectorItem; a row
                        // without a list item keeps only the row change.
                        if (listPJName != PJName)
                        {
                            Invoke(new delegate_SetSubItemData(SetSubItemData), new object[] { i, (int)Class.ProjectorList_Column.Name, PJName });
                            //既存データの名前更新
                            if (ListNo != -1)
                            {
                                ProjectorList[ListNo].ProjectorName = PJName;
                            }
                        }

                        // The model text is also replaced when the ping worker had set the unknown
                        // model name for an offline projector.
                        if (listModelName != model)
                        {
                            Invoke(new delegate_SetSubItemData(SetSubItemData), new object[] { i, (int)Class.ProjectorList_Column.Model, model });
                            //既存データのモデル名更新
                            if (ListNo != -1)
                            {
                                ProjectorList[ListNo].ModelName = model;
                            }
                        }

                        bExist = true;

                        break;
                    }

                }

                // New projectors are not added while an operation or a Lock Status refresh runs,
                // so row indexes stay stable for the loops over rows; the next search every 30
                // seconds finds them again.
                if (!ReadWriteState && bLockStatusRefresh == false)
                {
                    // 新規追加
                    if (bExist == false)
                    {
                        // Column texts by ProjectorList_Row index; the array length List_Data must
                        // match the six columns.
                        string[] item = new string[List_Data];    //リストビューの行生成
                        item[(int)Class.ProjectorList_Row.Checkbox] = "";
                        item[(int)Class.ProjectorList_Row.Name] = PJName;
                        item[(int)Class.ProjectorList_Row.Model] = model;
                        item[(int)Class.ProjectorList_Row.IPAddress] = ip;
                        item[(int)Class.ProjectorList_Row.Status] = "";
                        item[(int)Class.ProjectorList_Row.Lock_Status] = "";

                        // ListAdd runs on the UI thread; the sorter's Order is turned off while
                        // adding.
                        Invoke(new delegate_ListAdd(ListAdd), new object[] { item });

                        //ProjectorList_Row項目追加
                        ProjectorItem projectorItem = new ProjectorItem();
                        projectorItem.IPAddress = ip;
                        projectorItem.MacAddress = mac;
                        projectorItem.ProjectorName = PJName;
                        projectorItem.ModelName = model;
                        projectorItem.Connection = 1;
                        // LockStatus -1 makes the status worker ask this projector for its lock
                        // state on its next pass; Status -1 is not read in this file.
                        projectorItem.LockStatus = -1;
                        projectorItem.Status = -1;
                        // The item is added after the row, so the workers find a row for every new
                        // item.
                        ProjectorList.Add(projectorItem);
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // In finally so replies that were dropped above, or that threw while parsing,
                // still lead to the next receive.
                try
                {
                    // A failure here, for example on a closed client, ends listening silently.
                    udp.BeginReceive(new AsyncCallback(ReceiveCallback), udp);
                }
                catch (Exception Ex)
                {

                }
            }
        }

        //---------------------------------------
        // データベース再取得
        //---------------------------------------
        private void ReLoad()
        {
            // The label shows the number of checked rows, not the number of connected projectors.
            this.Connected_Label_Projectors.Text = List_Check().ToString();
        }

        //---------------------------------------
        // File選択
        //---------------------------------------
        private void Inport_ToolStripMenuItem_Click(
            object sender, EventArgs e)
        {
            // Hidden menu item; the same steps as OpenFile without the initial folder and without
            // a result value.
            OpenFileDialog openFileDialog1 =
                      new OpenFileDialog()
                      {
                          InitialDirectory = @"",
                          Filter = "ZipFile(*.zip;*.ZIP)|*.zip;*.ZIP|AllFile(*.*)|*.*",
                          FilterIndex = 0,
                          Title = "Projector Data Cloning Application",
                          RestoreDirectory = true,
                          CheckFileExists = true,
                          CheckPathExists = true
                      };
            try
            {
                // Nothing changes when the dialog is cancelled.
                if (openFileDialog1.ShowDialog() == DialogResult.OK)
                {
                    string path = openFileDialog1.FileName;
                    string dataPath = DL_File_Path + @"\pj_data.zip";
                    // The file is checked before anything is copied; on failure both labels are
                    // reset to "None".
                    if (!Identification.Model_Identification_Processing(path))
                    {
                        MsgBox.Show(this, "Selected file is incorrect.", "Projector Data Cloning Application", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        this.Write_Text.Text = "None";
                        this.lbModelName.Text = "None";
                        return;
                    }
                    else
                    {
                        this.lbModelName.Text = Identification.FileModelName;
                    }
                    //ファイルの削除
                    File.Delete(dataPath);

                    // File.Copy without overwrite needs the preceding delete; File.Delete does not
                    // throw when the file is missing.
                    File.Copy(path, dataPath);

                    this.Write_Text.Text = path;
                }
            }
            catch
            {
                // Any file error leaves no write file selected.
                this.Write_Text.Text = "None";
                this.lbModelName.Text = "None";
                return;
            }
            finally
            {
                openFileDialog1.Dispose();
            }
        }

        //---------------------------------------
        // File選択画面で開く
        //---------------------------------------
        private bool OpenFile()
        {
            // The dialog opens in the folder of the current write file, or on the desktop when
            // none is set.
            string DLPATH = "";
            if ((Write_Text.Text == "None") || (Write_Text.Text == ""))
            {
                DLPATH = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            }
            else
            {
                // GetDirectoryName of the saved path; Write_Text only holds a path that passed
                // identification or "None".
                DLPATH = System.IO.Path.GetDirectoryName(Write_Text.Text);
            }
            // Two filters, zip files first; FilterIndex 0 is treated as the first filter.
            OpenFileDialog openFileDialog1 =
                      new OpenFileDialog()
                      {
                          InitialDirectory = DLPATH,
                          Filter = "ZipFile(*.zip;*.ZIP)|*.zip;*.ZIP|AllFile(*.*)|*.*",
                          FilterIndex = 0,
                          Title = "Projector Data Cloning Application",
                          RestoreDirectory = true,
                          CheckFileExists = true,
                          CheckPathExists = true
                      };
            try
            {
                if (openFileDialog1.ShowDialog() == DialogResult.OK)
                {
                    //ファイル名の取得、ダウンロード
                    string path = openFileDialog1.FileName;
                    string dataPath = DL_File_Path + @"\pj_data.zip";
                    // Model_Identification_Processing also sets FileModelName used below; a wrong
                    // file clears the current selection as well.
                    if (!Identification.Model_Identification_Processing(path))
                    {
                        MsgBox.Show(this, "Selected file is incorrect.", "Projector Data Cloning Application", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        this.Write_Text.Text = "None";
                        this.lbModelName.Text = "None";
                        return false;
                    }

                    // The chosen file is copied to the temp pj_data.zip, replacing the previous
                    // copy.
                    File.Delete(dataPath);
                    File.Copy(path, dataPath);

                    // The target model label follows the newly checked file;
                    // TargetModelSelectMenuItem_Click compares rows against it.
                    this.Write_Text.Text = path;
                    this.lbModelName.Text = Identification.FileModelName;
                }
                else
                {
                    // A cancelled dialog returns false and keeps the previous selection.
                    return false;
                }
            }
            catch
            {
                // Any exception, such as a failed copy, clears the selection.
                this.Write_Text.Text = "None";
                this.lbModelName.Text = "None";
                return false;
            }
            finally
            {
                openFileDialog1.Dispose();
            }
            // True only when a file was chosen, checked and copied.
            return true;
        }

        //---------------------------------------
        //保存
        //---------------------------------------
        private void Export_ToolStripMenuItem_Click(
            object sender, EventArgs e)
        {
            FileSave("", "");
        }
        /// <summary>
        /// Lets the user save a copy of the last file a Read stored; FileName and IP, when both are
        /// given, form the default name.
        /// </summary>
        private void FileSave(string FileName, string IP)
        {
            string str;
            str = LastReadDataPath;
            string serialdata;
            // LastReadDataPath is only set after a successful Read, so before any Read this shows
            // the error and returns.
            if (File.Exists(str))
            {
                //データのキャッシュ
                serialdata = str;
            }
            else
            {
                //Readで取り込んだファイルが正常に存在していない場合には、エラー表示
                MsgBox.Show(this, "The configuration file can not be found.\nPlease perform the Read function and obtain the setting file.", "Projector Data Cloning Application", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            //SaveFileDialogクラスのインスタンスを作成
            SaveFileDialog sfd = new SaveFileDialog();

            //はじめに表示されるフォルダを指定する
            if ((FileName == "") || (IP == ""))
            {
                // Example: FileName "Hall" with a non-empty IP gives "Hall_<IP>.zip"; if either is
                // empty the default name is "pj_data.zip".
                sfd.FileName = "pj_data.zip";
            }
            else
            {
                sfd.FileName = FileName + "_" + IP + ".zip";
            }
            sfd.InitialDirectory = System.Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            //[ファイルの種類]に表示される選択肢を指定する
            sfd.Filter = "ZipFile(*.zip;*.ZIP)|*.zip;*.ZIP|AllFile(*.*)|*.*";
            sfd.Title = "Projector Data Cloning Application";
            sfd.RestoreDirectory = true;
            try
            {
                //ダイアログを表示する
                if (sfd.ShowDialog() == DialogResult.OK)
                {
                    // Delete then Copy replaces a file of the same name; the dialog asks before
                    // overwriting by default.
                    File.Delete(sfd.FileName);
                    File.Copy(serialdata, sfd.FileName);
                    // The read folder follows the folder just saved to.
                    Read_Text.Text = System.IO.Path.GetDirectoryName(sfd.FileName);
                }
            }
            catch (Exception ex)
            {
                // Copy errors are shown with the system message and leave the labels unchanged.
                MsgBox.Show(this, ex.Message, "Projector Data Cloning Application", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                sfd.Dispose();
            }
        }
        //---------------------------------------
        // 保存場所
        //---------------------------------------
        private void FileSave_Folder()
        {
            // The browser starts in the current read folder, or on the desktop when it no longer
            // exists.
            string str;
            if (Directory.Exists(Read_Text.Text))
            {
                str = Read_Text.Text;
            }
            else
            {
                str = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            }
            FolderBrowserDialog fbd = new FolderBrowserDialog();
            fbd.Description = "Read Data Folder";
            // The browser tree is rooted at the desktop; SelectedPath must be under it to be
            // preselected.
            fbd.RootFolder = Environment.SpecialFolder.Desktop;
            fbd.SelectedPath = str;

            // A cancelled dialog keeps the old folder; the new one is written to the registry only
            // on exit by SaveSetting.
            if (fbd.ShowDialog(this) == DialogResult.OK)
            {
                Read_Text.Text = fbd.SelectedPath;
            }
        }

        //---------------------------------------
        // ファイルの保存場所を選択
        //---------------------------------------
        private void Read_Send_Click(
            object sender, EventArgs e)
        {
            // Same action as the Read Data Folder menu item.
            FileSave_Folder();
        }

        //---------------------------------------
        //LoadFileSelect
        //---------------------------------------
        private void Write_Send_Click(
            object sender, EventArgs e)
        {
            // The result is not needed here; OpenFile updates both labels itself.
            OpenFile();
        }


        //---------------------------------------
        //プログラムを終了
        //---------------------------------------
        private void Close_ToolStripMenuItem_Click(
            object sender, EventArgs e)
        {
            // Close raises FormClosing, which may still cancel the exit.
            Close();
        }

        //---------------------------------------
        //プログラム終了確認
        //---------------------------------------
        private void Main_FormClosing(
            object sender, System.ComponentModel.CancelEventArgs e)
        {       
            // Refuses to close while an action runs or while the status worker is asking a
            // projector, so a projector is not left in transfer mode.
            if (ReadWriteState || StatusCheckState)
            {
                MsgBox.Show(this, "You can not close the form until processing is complete.", "Projector Data Cloning Application", MessageBoxButtons.OK, MessageBoxIcon.Error);
                e.Cancel = true;
                return;
            }

            // Only OK goes on to close; Cancel keeps the form open.
            DialogResult dr =
                     MsgBox.Show(this, "Are you sure you want to exit the application?", "Projector Data Cloning Application",
                                                    MessageBoxButtons.OKCancel,
                                                    MessageBoxIcon.Question);

            // 閉じるボタンがクリックされたとき
            if (dr == System.Windows.Forms.DialogResult.OK)
            {
                //ファイルパスの保存
                SaveSetting();

                //Model判別テーブルクローズ
                auto_Table.Close();

                // The workers are stopped before the unlocks and temporary files are cleared and
                // before the UDP client is closed; they and the receive callback use Invoke on
                // this form.
                PollingStop();

                // 認証状態ファイルの削除
                ClearAuthenticatedFile();

                // Runs after ClearAuthenticatedFile, because DeleteTemporaryFile also deletes the
                // local authenticated.txt.
                DeleteTemporaryFile();

                // Stopped so no new search is sent after the listener closes.
                if (discoverySendPacketTimer.Enabled)
                {
                    discoverySendPacketTimer.Stop();
                }

                // Closing the client ends the pending receive with an exception, which
                // ReceiveCallback catches and returns from.
                if (udpClient != null)
                {
                    udpClient.Close();
                }
            }
            // キャンセルボタンがクリックされたとき
            else if (dr == System.Windows.Forms.DialogResult.Cancel)
            {
                // Cancelling the close keeps the workers and timer running as before.
                e.Cancel = true;
            }
        }

        /// <summary>
        /// For each projector this session unlocked, asks Write to delete its authenticated file;
        /// errors are not reported.
        /// </summary>
        private void ClearAuthenticatedFile()
        {
            for (int i = 0; i < listAuthenticated.Count; i++)
            {
                // A new Write per IP, as in the action handlers.
                Write write = new Write();
                write.Delete_AuthenticatedFile(listAuthenticated[i]);
            }
        }

        /// <summary>
        /// Stops both workers and waits until each has finished; every action calls it before
        /// talking to projectors so no polling traffic runs at the same time.
        /// </summary>
        private void PollingStop()
        {
            //pingWorkerStop
            if (pingWorker.IsBusy == true)
            {
                // バックグラウンド処理 実行中
                PingThreadEnd = true;

                // CancelAsync adds a second way out for the loop besides PingThreadEnd.
                if (pingWorker.IsBusy == true)
                {
                    pingWorker.CancelAsync();
                }

                // The workers call Invoke, which waits for the UI thread; DoEvents keeps that
                // thread processing messages so the worker can finish instead of both waiting on
                // each other.
                while (pingWorker.IsBusy)
                {
                    Application.DoEvents();
                    Thread.Sleep(10);
                }
            }

            //statusWorkerStop
            if (statusWorker.IsBusy == true)
            {
                // バックグラウンド処理 実行中
                StatusThreadEnd = true;
                if (statusWorker.IsBusy == true)
                {
                    statusWorker.CancelAsync();
                }

                // Same wait for the status worker, which can be inside GetPassword and take longer
                // to stop.
                while (statusWorker.IsBusy)
                {
                    Application.DoEvents();
                    Thread.Sleep(10);
                }
            }
        }

        /// <summary>
        /// Restarts each worker that has finished; the flags are cleared in RunWorkerCompleted, and
        /// the waits cover the short time before IsBusy turns false.
        /// </summary>
        private void PollingStart()
        {
            //pingWorkerStart
            if (pingRunningFlg == false)
            {
                // RunWorkerAsync throws on a busy worker, so this waits for IsBusy to turn false.
                while (pingWorker.IsBusy)
                {
                    Application.DoEvents();
                    Thread.Sleep(10);
                }
                // PingThreadEnd was reset in ping_RunWorkerCompleted, so the new run loops until
                // the next stop.
                pingWorker.RunWorkerAsync();
            }

            //statusWorkerStart
            if (statusRunningFlg == false)
            {
                while (statusWorker.IsBusy)
                {
                    Application.DoEvents();
                    Thread.Sleep(10);
                }
                statusWorker.RunWorkerAsync();
            }

        }

        //---------------------------------------
        // ボタンを押せないように設定
        //---------------------------------------
        private void DisableButtons()
        {
            // Gray text is set by hand besides Enabled, and EnableButtons restores black.
            this.Read.Enabled = false;
            this.Read.ForeColor = Color.LightGray;
            this.Write.Enabled = false;
            this.Write.ForeColor = Color.LightGray;
            this.Unlock.Enabled = false;
            this.Unlock.ForeColor = Color.LightGray;
            this.Lock.Enabled = false;
            this.Lock.ForeColor = Color.LightGray;
            this.Password_Set.Enabled = false;
            this.Password_Set.ForeColor = Color.LightGray;
            // Disabling the whole menu bar blocks every menu action, including the manual add and
            // discovery reset, while an action runs.
            this.menuStrip1.Enabled = false;
            btnLockStatusRefresh.ForeColor = Color.LightGray;
            btnLockStatusRefresh.Enabled = false;
            Read_Send.Enabled = false;
            Write_Send.Enabled = false;
            // With CheckState false column clicks are ignored, and ReadWriteState true freezes the
            // check boxes and blocks new rows from discovery.
            CheckState = false;
            ReadWriteState = true;
        }

        //---------------------------------------
        // ボタンを押せるように設定
        //---------------------------------------
        private void EnableButtons()
        {
            // Exact counterpart of DisableButtons; every action path must reach it, or the form
            // stays locked and refuses to close.
            this.Read.Enabled = true;
            this.Read.ForeColor = Color.Black;
            this.Write.Enabled = true;
            this.Write.ForeColor = Color.Black;
            this.Unlock.Enabled = true;
            this.Unlock.ForeColor = Color.Black;
            this.Lock.Enabled = true;
            this.Lock.ForeColor = Color.Black;
            this.Password_Set.Enabled = true;
            this.Password_Set.ForeColor = Color.Black;
            this.menuStrip1.Enabled = true;
            btnLockStatusRefresh.ForeColor = Color.Black;
            btnLockStatusRefresh.Enabled = true;
            Read_Send.Enabled = true;
            Write_Send.Enabled = true;
            // The flags go back together with the buttons.
            CheckState = true;
            ReadWriteState = false;
        }

        //---------------------------------------
        // リストビューのハイライト処理
        //---------------------------------------
        private void List_Highlighting(
            int target, bool flag)
        {
            // Aqua marks the row being processed; White clears it.
            Color color;
            if (flag == true)
            {
                color = System.Drawing.Color.Aqua;
            }
            else
            {
                color = System.Drawing.Color.White;
            }

            // Per-column backgrounds need UseItemStyleForSubItems false.
            listView1.Items[target].UseItemStyleForSubItems = false;
            // Starts at column 1, so the check box column keeps its background.
            for (int i = 1; i < List_Data; i++)
            {
                listView1.Items[target].SubItems[i].BackColor = color;
            }
        }

        //---------------------------------------
        // ステータスの変更
        //---------------------------------------
        private void List_ModelNameUpdate(
            int target, string str)
        {
            // Used to set the unknown model name after a model check fails, so the row is rejected
            // until discovery fills the model in again.
            this.listView1.Items[target].SubItems[(int)Class.ProjectorList_Column.Model].Text = str;
        }

        //---------------------------------------
        // ステータスの変更
        //---------------------------------------
        private void List_StatusUpdate(
            int target, System.Drawing.Color color, string str)
        {
            // Color first, then text; the same pair is repainted by SetItemColor when a gray row
            // comes back online.
            this.listView1.Items[target].SubItems[(int)Class.ProjectorList_Column.Status].ForeColor = color;
            this.listView1.Items[target].SubItems[(int)Class.ProjectorList_Column.Status].Text = str;
        }

        //---------------------------------------
        // 鍵ステータスの変更
        //---------------------------------------
        private void List_LockStatusUpdate(
            int target, Color color, string str)
        {
            // Direct update on the UI thread; the status worker writes the same column through
            // SetSubItemData instead.
            this.listView1.Items[target].SubItems[(int)Class.ProjectorList_Column.Lock_Status].ForeColor = color;
            this.listView1.Items[target].SubItems[(int)Class.ProjectorList_Column.Lock_Status].Text = str;
        }

        //---------------------------------------
        // PJ選択
        //---------------------------------------
        private void Add_projector_ToolStripMenuItem_Click(
            object sender, EventArgs e)
        {
            //マルチキャスト要求用パケットは、定期的にモデルを参照しているので一旦止める
            if (discoverySendPacketTimer.Enabled)
            {
                // Searches and polling are stopped while the dialog is open so they do not touch
                // the list at the same time.
                discoverySendPacketTimer.Stop();
            }

            // Waits for both workers to end before the dialog opens.
            PollingStop();
            // The form passes itself to the dialog, which gets access to this form's public
            // members.
            Add_projector add = new Add_projector(this);
            add.StartPosition = FormStartPosition.CenterParent;
            add.ShowDialog();

            // After the modal dialog closes, a search goes out at once and polling resumes.
            if (discoverySendPacketTimer.Enabled == false)
            {
                discoverySendPacketTimer.Interval = 1;
                discoverySendPacketTimer.Start();
            }
            PollingStart();
        }

        //---------------------------------------
        // ターゲットモデルの選択
        //---------------------------------------
        private void TargetModelSelectMenuItem_Click(object sender, EventArgs e)
        {
            // Checks exactly the rows whose Model text equals the target model label; other rows
            // are unchecked.
            for (int i = 0; i < this.listView1.Items.Count; i++)
            {
                if (this.listView1.Items[i] != null)
                {
                    // Gray rows are offline and keep their state; listView1_ItemCheck would refuse
                    // to check them anyway.
                    if (this.listView1.Items[i].SubItems[(int)Class.ProjectorList_Column.Checkbox].ForeColor == Color.Gray)
                    {
                        continue;
                    }
                    // Exact text match; a row with the unknown model name is never selected, and
                    // with the label at "None" no row matches.
                    if (this.listView1.Items[i].SubItems[(int)Class.ProjectorList_Column.Model].Text.Equals(this.lbModelName.Text))
                    {
                        this.listView1.Items[i].Checked = true;
                    }
                    else
                    {
                        this.listView1.Items[i].Checked = false;
                    }
                }
            }
        }

        //---------------------------------------
        // 全て選択
        //---------------------------------------
        private void SelectToolStripMenuItem_Click(
            object sender, EventArgs e)
        {
            // Checks every online row; gray rows are skipped.
            for (int i = 0; i < this.listView1.Items.Count; i++)
            {
                if (this.listView1.Items[i] != null)
                {
                    // Gray in the check column marks an offline row set by SetItemColor.
                    if (this.listView1.Items[i].SubItems[(int)Class.ProjectorList_Column.Checkbox].ForeColor == Color.Gray)
                    {
                        continue;
                    }
                    this.listView1.Items[i].Checked = true;
                }
            }
        }

        //---------------------------------------
        // 全て未選択
        //---------------------------------------
        private void CancelCToolStripMenuItem_Click(
            object sender, EventArgs e)
        {
            // Unchecks every row except gray ones, which the ping worker unchecked already when
            // they went offline.
            for (int i = 0; i < this.listView1.Items.Count; i++)
            {
                if (this.listView1.Items[i] != null)
                {
                    if (this.listView1.Items[i].SubItems[(int)Class.ProjectorList_Column.Checkbox].ForeColor == Color.Gray)
                    {
                        continue;
                    }
                    this.listView1.Items[i].Checked = false;
                }
            }
        }

        //---------------------------------------
        //ヘルプ
        //---------------------------------------
        private void VersionToolStripMenuItem_Click(
            object sender, System.EventArgs e)
        {
            // Version here is the form class of the same name in this namespace, not
            // System.Version.
            Version ver = new Version();
            ver.StartPosition = FormStartPosition.CenterParent;
            ver.ShowDialog();
            ver.Dispose();
        }

        //---------------------------------------
        // 読み込み
        //---------------------------------------
        private async void Read_ClickAsync(
            object sender, EventArgs e)
        {
            // Read reads the settings of one projector; callers expect the result in the temp
            // pj_data.zip.
            Read read = new Read();

            int target;
            // Exactly one checked row is required; List_Check counts all checked rows.
            target = List_Check();
            if (target >= 2)
            {
                //1つ以上選択されたとき
                MsgBox.Show(this, "Only one projector can be selected.", "Projector Data Cloning Application", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            if (target == 0)
            {
                //選択されていない時
                MsgBox.Show(this, "Please select a projector.", "Projector Data Cloning Application", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // The target folder is checked before anything is stopped, so a missing folder needs
            // no cleanup.
            if (!Directory.Exists(this.Read_Text.Text))
            {
                //保存先フォルダが存在しないとき
                MsgBox.Show(this, "Read Data Folder not found.", "Projector Data Cloning Application", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // From here on every path goes through the finally block below, which restores
            // buttons, timer and polling.
            DisableButtons();

            //マルチキャスト要求用パケットは、定期的にモデルを参照しているので一旦止める
            if (discoverySendPacketTimer.Enabled)
            {
                discoverySendPacketTimer.Stop();
            }

            // Both workers are stopped so polling traffic does not mix with the read.
            PollingStop();

            // The selection is read again after PollingStop, because the ping worker may have
            // unchecked a row that went offline while it was being stopped.
            int Target = List_FirstCheckedIndex();
            // If the ping worker unchecked the row meanwhile, everything is restarted and nothing
            // is read.
            if (Target == -1)
            {
                EnableButtons();
                if (!discoverySendPacketTimer.Enabled)
                {
                    discoverySendPacketTimer.Interval = 1;
                    discoverySendPacketTimer.Start();
                }
                PollingStart();
                return;
            }

            // Highlight and status are set before the long read so the user sees which row is
            // busy.
            List_Highlighting(Target, true);
            List_StatusUpdate(Target, Color.Black, "Reading...");

            // Name, model and IP are read once here; sorting is blocked by CheckState while the
            // read runs.
            string PJName = listView1.Items[Target].SubItems[(int)Class.ProjectorList_Column.Name].Text;
            string ModelName = listView1.Items[Target].SubItems[(int)Class.ProjectorList_Column.Model].Text;
            string IP = listView1.Items[Target].SubItems[(int)Class.ProjectorList_Column.IPAddress].Text;

            try
            {
                bool result = false;

                #region モデル名が存在しない
                // A row without a model, or with the unknown model name set after the projector
                // went offline, is rejected before connecting.
                if (ModelName.Equals(string.Empty) == true ||
                    ModelName.Equals(Model_Identification.Model_Enum.Model_Name_Unknown) == true)
                {
                    MsgBox.Show(this, Model_Identification.Model_Enum.Unknown_model_Message, "Projector Data Cloning Application", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    List_StatusUpdate(Target, Color.Red, "Read:Error");
                    return;
                }
                #endregion

                // Opens a command connection to check the projector directly; on failure the model
                // is marked unknown so later actions reject the row too.
                if (!Cloning_ModelCheck(IP))
                {
                    List_ModelNameUpdate(Target, Model_Identification.Model_Enum.Model_Name_Unknown);
                    List_StatusUpdate(Target, Color.Red, "Read:Error");
                    return;
                }

                // Read_Load runs on the thread pool so the UI keeps responding; the form is locked
                // by DisableButtons meanwhile.
                result = await Task.Run<bool>(() => 
                {
                    return read.Read_Load(IP);
                });

                // Only a successful read leads to saving; a failed one marks the row red.
                if (result == true)
                {
                    List_StatusUpdate(Target, Color.Blue, "Read:Completed");
                    // A read folder of "None" or null asks the user where to save; otherwise the
                    // file is saved automatically.
                    if ((Read_Text.Text == "None") || (Read_Text.Text == null))
                    {
                        FileSave(PJName, IP);
                    }
                    else
                    {
                        //保存用のファイルパスを作成
                        string str_temp = System.DateTime.Now.ToString("yyMMddHHmmss");
                        // Name, IP and a 12-digit timestamp of two-digit year, month, day, hour,
                        // minute and second; for example name "Hall/2" gives
                        // "Hall_2_<IP>_<timestamp>.zip", since ToFileNamePart replaces characters
                        // not allowed in file names.
                        string path = Read_Text.Text + @"\" + ToFileNamePart(PJName) + "_" + IP + "_" + str_temp + ".zip";
                        //ファイルの削除
                        if (File.Exists(path))
                        {
                            // Two reads of the same projector within one second would give the
                            // same name; the old file is deleted first.
                            File.Delete(path);
                        }

                        //ファイルの保存の処理
                        if (!Directory.Exists(Read_Text.Text))
                        {
                            //保存先フォルダが存在しないとき
                            MsgBox.Show(this, "Read Data Folder not found.", "Projector Data Cloning Application", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            // The folder is checked again because it may have been removed while
                            // the read ran.
                            List_StatusUpdate(Target, Color.Red, "Read:Error");
                            return;
                        }
                        else
                        {
                            // The downloaded pj_data.zip must pass identification and its model
                            // name or model ID must equal the row's model, so a file from a
                            // different model is never saved.
                            if (Identification.Model_Identification_Processing(DL_File_Path + @"\pj_data.zip"))
                            {
                                // Either identity is accepted because the row may show a model
                                // name from discovery or a model ID.
                                if (!Identification.FileModelName.Equals(ModelName) && !Identification.FileModel_ID.Equals(ModelName))
                                {
                                    List_StatusUpdate(Target, Color.Red, "Read:Error");
                                    if (File.Exists(path))
                                    {
                                        File.Delete(path);
                                    }
                                    return;
                                }
                            }
                            else
                            {
                                List_StatusUpdate(Target, Color.Red, "Read:Error");
                                if (File.Exists(path))
                                {
                                    File.Delete(path);
                                }
                                return;
                            }
                            // Copy only after all checks pass; LastReadDataPath then points to the
                            // saved file for the Save menu item.
                            File.Copy(DL_File_Path + @"\pj_data.zip", path);
                            LastReadDataPath = path;
                        }
                    }
                }
                else
                {
                    // Read_Load returned false; no file is saved and LastReadDataPath keeps its
                    // old value.
                    List_StatusUpdate(Target, Color.Red, "Read:Error");
                }
            }
            catch (UnauthorizedAccessException UnAccEx)
            {
                // A denied file access also shows the system message, unlike other errors which
                // only mark the row.
                List_StatusUpdate(Target, Color.Red, "Read:Error");
                MsgBox.Show(this, UnAccEx.Message, "Projector Data Cloning Application",
                              MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (Exception Err)
            {
                List_StatusUpdate(Target, Color.Red, "Read:Error");
            }
            finally
            {
                //選択が解除されたとき
                List_Highlighting(Target, false);

                //ボタンを押せるように設定
                EnableButtons();

                //マルチキャスト要求用パケットの送信タイマー起動
                if (!discoverySendPacketTimer.Enabled)
                {
                    // Runs on every path, including the early returns inside the try, so a search
                    // goes out as soon as the read ends.
                    discoverySendPacketTimer.Interval = 1;
                    discoverySendPacketTimer.Start();
                }

                // Polling restarts after the buttons are enabled again.
                PollingStart();
            }
        }

        //---------------------------------------
        // 書き込み
        //---------------------------------------
        private async void Write_ClickAsync(
            object sender, EventArgs e)
        {
            // At least one row must be checked; any number of rows can be written in one run.
            if (List_Check() <= 0)
            {
                MsgBox.Show(this, "Please select a projector.", "Projector Data Cloning Application", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // A write file must be chosen first; "None" is the label text for no selection.
            if ((Write_Text.Text == "None") || (Write_Text.Text == ""))
            {
                MsgBox.Show(this, "Please select a Write Data File.", "Projector Data Cloning Application", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // Checked again at click time since the file may have changed or gone since it was
            // chosen; this also sets FileModelName and FileModel_ID for the check below.
            if (!Identification.Model_Identification_Processing(Write_Text.Text))
            {
                MsgBox.Show(this, "Write file is incorrect.", "Projector Data Cloning Application", MessageBoxButtons.OK, MessageBoxIcon.Error);
                this.Write_Text.Text = "None";
                this.lbModelName.Text = "None";
                return;
            }

            // Every checked row must match the file's model name or model ID; one mismatch stops
            // the whole write before anything is sent.
            for (int i = 0; i < this.listView1.Items.Count; i++)
            {
                if (this.listView1.Items[i].Checked)
                {
                    if ((this.listView1.Items[i].SubItems[(int)Class.ProjectorList_Column.Model].Text != (Identification.FileModelName)) &&
                        (this.listView1.Items[i].SubItems[(int)Class.ProjectorList_Column.Model].Text != (Identification.FileModel_ID)))
                    {
                        //書き込み対象外のプロジェクタが選択されている時
                        MsgBox.Show(this, "A projector that is not the target of writing Write Data File is selected.\n", "Projector Data Cloning Application", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }
                }
            }

            try
            {
                // The chosen file is copied to the temp pj_data.zip, replacing the previous copy.
                if (File.Exists(DL_File_Path + @"\pj_data.zip"))
                {
                    File.Delete(DL_File_Path + @"\pj_data.zip");
                }
                File.Copy(this.Write_Text.Text, DL_File_Path + @"\pj_data.zip");
            }
            catch
            {
                //書き込みファイルが見つからない時
                MsgBox.Show(this, "Write file not found.", "Projector Data Cloning Application", MessageBoxButtons.OK, MessageBoxIcon.Error);
                // Returning before DisableButtons leaves nothing to restore.
                return;
            }

            DisableButtons();

            //マルチキャスト要求用パケットは、定期的にモデルを参照しているので一旦止める
            if (discoverySendPacketTimer.Enabled)
            {
                discoverySendPacketTimer.Stop();
            }

            // Waits until both workers have stopped before writing.
            PollingStop();

            // Rows are handled one after another; each failure marks its row and moves on to the
            // next checked row.
            for (int i = 0; i < this.listView1.Items.Count; i++)
            {
                if (this.listView1.Items[i].Checked)
                {
                    // A fresh Write per row so state from one projector does not carry over to the
                    // next.
                    Write write = new Write();

                    List_Highlighting(i, true);

                    // A row whose model is empty, for example one added by hand without a model,
                    // is not written.
                    if (this.listView1.Items[i].SubItems[(int)Class.ProjectorList_Column.Model].Text.Equals(string.Empty) == true)
                    {
                        //モデル名が未設定の状態
                        List_StatusUpdate(i, Color.Red, "Write:Error");
                        List_Highlighting(i, false);
                        continue;
                    }

                    // A projector that went offline got the unknown model name from the ping
                    // worker and is skipped.
                    if (this.listView1.Items[i].SubItems[(int)Class.ProjectorList_Column.Model].Text.Equals(Model_Identification.Model_Enum.Model_Name_Unknown) == true)
                    {
                        //モデル名が不明な状態
                        List_StatusUpdate(i, Color.Red, "Write:Error");
                        List_Highlighting(i, false);
                        continue;
                    }

                    // Reads the model ID from the projector and compares it with the file's ID; a
                    // mismatch also marks the model unknown.
                    if (CheckModel(this.listView1.Items[i].SubItems[(int)Class.ProjectorList_Column.IPAddress].Text,
                                   this.listView1.Items[i].SubItems[(int)Class.ProjectorList_Column.Model].Text) == false)
                    {
                        //実際に書き込むプロジェクタのモデル名をUnknownにする
                        List_ModelNameUpdate(i, Model_Identification.Model_Enum.Model_Name_Unknown);
                        List_StatusUpdate(i, Color.Red, "Write:Error");
                        List_Highlighting(i, false);
                        continue;
                    }

                    // From here on the projector is in transfer mode on success, and each failure
                    // path below turns transfer mode off again before continue.
                    List_StatusUpdate(i, Color.Black, "Get Password...");

                    string IP = this.listView1.Items[i].SubItems[(int)Class.ProjectorList_Column.IPAddress].Text;

                    // If transfer mode cannot be turned on, nothing needs to be turned off.
                    if (await Task.Run<bool>(() =>
                    {
                        return write.TransferMode_ON(IP);
                    }) == false)
                    {
                        List_StatusUpdate(i, Color.Red, "Write:Error");
                        List_Highlighting(i, false);
                        continue;
                    }

                    // Read_Password fills password and sets authflag; WriteFilePath is set first,
                    // before the password is read.
                    Password password = new Password();
                    bool authflag = false;
                    write.WriteFilePath = Write_Text.Text;
                    await Task.Run<bool>(() =>
                    {
                        return write.Read_Password(IP, ref password, ref authflag);
                    });

                    // An error count of "3" means settings are not permitted on this projector;
                    // the row is marked Prohibited and skipped.
                    if (password.xml_ErrCnt == "3")
                    {
                        MsgBox.Show(this, "Setting of this projector is not permitted.", "Projector Data Cloning Application", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        List_StatusUpdate(i, Color.Red, "Write:Error");
                        List_LockStatusUpdate(i, Color.Black, "Prohibited");
                        List_Highlighting(i, false);
                        await Task.Run<bool>(() =>
                        {
                            return write.TransferMode_OFF(IP);
                        });
                        continue;
                    }

                    // authflag true: the projector already holds an authenticated file, checked
                    // against the local authenticated.txt through ConfirmAuthenticatedFile.
                    if (authflag)
                    {
                        // Without a password the authenticated file is not needed; it is deleted
                        // and the IP leaves listAuthenticated.
                        if (password.xml_Pass_Count == "0")
                        {
                            await Task.Run<bool>(() =>
                            {
                                return write.Delete_AuthenticatedFile(IP);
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
                            // Result 2 means the local file names another host; with a password
                            // set, the projector counts as occupied and is skipped.
                            if (ConfirmAuthenticatedFile() == 2)
                            {
                                // Null is tested first because Int32.Parse throws on null.
                                if ((password.xml_Pass_Count != null) &&
                                    (Int32.Parse(password.xml_Pass_Count) > 0))
                                {
                                    List_StatusUpdate(i, Color.Red, "Write:Error");
                                    List_LockStatusUpdate(i, Color.Black, "Occupied");
                                    List_Highlighting(i, false);
                                    await Task.Run<bool>(() =>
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
                        //未認証
                        for (int j = 0; j < listAuthenticated.Count; j++)
                        {
                            // Not authenticated on the projector: the IP must not stay in
                            // listAuthenticated.
                            if (IP == listAuthenticated[j])
                            {
                                listAuthenticated.RemoveAt(j);
                                break;
                            }
                        }
                    }

                    // No password set: transfer mode is turned off first, the user is asked
                    // whether to set one, and each answer path turns transfer mode on again before
                    // the password is read a second time.
                    if (password.xml_Pass_Count == "0")
                    {
                        // Status cleared and lock column set to "No password" before the question
                        // box shows.
                        List_StatusUpdate(i, Color.Black, String.Empty);
                        List_LockStatusUpdate(i, Color.Black, "No password");
                        for (int j = 0; j < listAuthenticated.Count; j++)
                        {
                            if (listAuthenticated[j] == this.listView1.Items[i].SubItems[(int)Class.ProjectorList_Column.IPAddress].Text)
                            {
                                listAuthenticated.RemoveAt(j);
                                break;
                            }
                        }
                        await Task.Run<bool>(() =>
                        {
                            return write.TransferMode_OFF(IP);
                        });
                        String title = "Password is not set.";
                        String content = "Do you want to set password?";
                        String Name = "Projector Name" + " : " + listView1.Items[i].SubItems[(int)Class.ProjectorList_Column.Name].Text;
                        String Model = "Model Name" + " : " + listView1.Items[i].SubItems[(int)Class.ProjectorList_Column.Model].Text;
                        String Address = "IP Address" + " : " + listView1.Items[i].SubItems[(int)Class.ProjectorList_Column.IPAddress].Text;

                        // Example message: the two question lines, an empty line, then projector
                        // name, model name and IP address lines.
                        String mes = $"{title}\n{content}\n\n{Name}\n{Model}\n{Address}";

                        DialogResult dr = MsgBox.Show(this, mes, "Projector Data Cloning Application", MessageBoxButtons.YesNo, MessageBoxIcon.Question);

                        // Yes opens the password dialog; No goes to the second read of the
                        // password and then to writing.
                        if (dr == System.Windows.Forms.DialogResult.Yes)
                        {
                            //パスワード画面起動
                            PasswordSet pass_set = new PasswordSet();
                            pass_set.ProjectorName = listView1.Items[i].SubItems[(int)Class.ProjectorList_Column.Name].Text;
                            pass_set.ModelName = listView1.Items[i].SubItems[(int)Class.ProjectorList_Column.Model].Text;
                            pass_set.IPAddress = listView1.Items[i].SubItems[(int)Class.ProjectorList_Column.IPAddress].Text;
                            pass_set.Password = password.xml_Pass;
                            pass_set.Hint = password.xml_Hint;
                            // A missing error count is taken as 0.
                            if (password.xml_ErrCnt == null)
                            {
                                pass_set.ErrorCount = 0;
                            }
                            else
                            {
                                pass_set.ErrorCount = Convert.ToInt32(password.xml_ErrCnt);
                            }
                            // Tells the dialog that the projector has no password yet.
                            pass_set.bNoPassword = true;
                            pass_set._main = this;

                            // At two failures one more failed attempt blocks writing, so the user
                            // is warned before the dialog opens.
                            if (pass_set.ErrorCount == 2)
                            {
                                MsgBox.Show(this, "If authentication fails once, it will be impossible to write to this projector.", "Projector Data Cloning Application", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            }

                            // Transfer mode was turned off before the question box, so it is
                            // turned on again before reading the password once more.
                            if (await Task.Run<bool>(() =>
                            {
                                return write.TransferMode_ON(IP);
                            }) == false)
                            {
                                List_StatusUpdate(i, Color.Red, "Write:Error");
                                List_Highlighting(i, false);
                                continue;
                            }
                        
                            // authflag is reset inside the task so Read_Password sets it anew for
                            // this second read.
                            await Task.Run<bool>(() =>
                            {
                                authflag = false;
                                return write.Read_Password(IP, ref password, ref authflag);
                            });

                            // Another host may have authenticated while the question box was open;
                            // result 2 then marks the row occupied.
                            if (authflag)
                            {
                                if (ConfirmAuthenticatedFile() == 2)
                                {
                                    List_StatusUpdate(i, Color.Red, "Write:Error");
                                    List_LockStatusUpdate(i, Color.Black, "Occupied");
                                    List_Highlighting(i, false);
                                    await Task.Run<bool>(() =>
                                    {
                                        return write.TransferMode_OFF(IP);
                                    });
                                    continue;
                                }
                            }
                            else
                            {
                                //未認証
                                for (int j = 0; j < listAuthenticated.Count; j++)
                                {
                                    if (IP == listAuthenticated[j])
                                    {
                                        listAuthenticated.RemoveAt(j);
                                        break;
                                    }
                                }
                            }

                            // If a password exists now, for example set from elsewhere in the
                            // meantime, writing stops with the row marked Lock.
                            if ((password.xml_Pass_Count != null) && (Int32.Parse(password.xml_Pass_Count) > 0))
                            {
                                List_StatusUpdate(i, Color.Red, "Write:Error");
                                List_LockStatusUpdate(i, Color.Black, "Lock");
                                List_Highlighting(i, false);
                                await Task.Run<bool>(() =>
                                {
                                    return write.TransferMode_OFF(IP);
                                });
                                continue;
                            }

                            List_StatusUpdate(i, Color.Black, "Password setting...");
                            // The modal dialog handles the password itself; the row keeps
                            // "Password setting..." until it closes.
                            pass_set.ShowDialog();
                            //パスワード画面
                            if (pass_set.DialogResult == System.Windows.Forms.DialogResult.OK)
                            {
                                // A new password counts as this host's own authentication: the IP
                                // is listed, the local file names this host, and the projector
                                // gets its authenticated file.
                                List_StatusUpdate(i, Color.Blue, "Password:Success");
                                List_LockStatusUpdate(i, Color.Black, "Unlock");
                                listAuthenticated.Add(IP);
                                CreateAuthenticatedFile(true);
                                await Task.Run<bool>(() =>
                                {
                                    return write.Write_AuthenticatedFile(IP);
                                });
                            }
                            else if (pass_set.DialogResult == System.Windows.Forms.DialogResult.Cancel)
                            {
                                //パスワード未設定のまま書き込み処理へ
                            }
                            else if (pass_set.DialogResult == System.Windows.Forms.DialogResult.None)
                            {
                                // None and every other result besides OK and Cancel end this row
                                // with a password error.
                                List_StatusUpdate(i, Color.Red, "Password:Error");
                                List_Highlighting(i, false);
                                continue;
                            }
                            else
                            {
                                List_StatusUpdate(i, Color.Red, "Password:Error");
                                List_Highlighting(i, false);
                                continue;
                            }
                        }
                        else
                        {
                            // No was chosen: transfer mode on again, then the password is read
                            // once more before writing.
                            if (await Task.Run<bool>(() =>
                            {
                                return write.TransferMode_ON(IP);
                            }) == false)
                            {
                                List_StatusUpdate(i, Color.Red, "Write:Error");
                                List_Highlighting(i, false);
                                continue;
                            }

                            // authflag is reset before the second read, as on the Yes path.
                            await Task.Run<bool>(() =>
                            {
                                authflag = false;
                                return write.Read_Password(IP, ref password, ref authflag);
                            });

                            if (authflag)
                            {
                                if (ConfirmAuthenticatedFile() == 2)
                                {
                                    List_StatusUpdate(i, Color.Red, "Write:Error");
                                    List_LockStatusUpdate(i, Color.Black, "Occupied");
                                    List_Highlighting(i, false);
                                    await Task.Run<bool>(() =>
                                    {
                                        return write.TransferMode_OFF(IP);
                                    });
                                    continue;
                                }
                            }
                            else
                            {
                                //未認証
                                for (int j = 0; j < listAuthenticated.Count; j++)
                                {
                                    if (IP == listAuthenticated[j])
                                    {
                                        listAuthenticated.RemoveAt(j);
                                        break;
                                    }
                                }
                            }

                            // No password, or a count of 0 or less, lets writing go on; a password
                            // set meanwhile stops with Lock.
                            if ((password.xml_Pass_Count == null) || (Int32.Parse(password.xml_Pass_Count) <= 0))
                            {
                                //書き込み処理へ
                            }
                            else
                            {
                                List_StatusUpdate(i, Color.Red, "Write:Error");
                                List_LockStatusUpdate(i, Color.Black, "Lock");
                                List_Highlighting(i, false);
                                await Task.Run<bool>(() =>
                                {
                                    return write.TransferMode_OFF(IP);
                                });
                                continue;
                            }
                        }
                    }
                    else if ((password.xml_Pass_Count != null) && (password.xml_Pass_Count != "0"))
                    {
                        // A password is set: if this host already unlocked the projector in this
                        // session, writing goes on without asking.
                        bool exist = false;
                        for (int j = 0; j < listAuthenticated.Count; j++)
                        {
                            if (listAuthenticated[j] == IP)
                            {
                                exist = true;
                                break;
                            }
                        }

                        if (exist == false)
                        {
                            // Shown as locked until the user authenticates in the dialog.
                            List_LockStatusUpdate(i, Color.Black, "Lock");

                            // PasswordAuth gets the projector's name, model, address, stored
                            // password, hint and error count for its check.
                            PasswordAuth pass_auth = new PasswordAuth();
                            pass_auth.ProjectorName = listView1.Items[i].SubItems[(int)Class.ProjectorList_Column.Name].Text;
                            pass_auth.ModelName = listView1.Items[i].SubItems[(int)Class.ProjectorList_Column.Model].Text;
                            pass_auth.IPAddress = listView1.Items[i].SubItems[(int)Class.ProjectorList_Column.IPAddress].Text;
                            pass_auth.Password = password.xml_Pass;
                            pass_auth.Hint = password.xml_Hint;
                            if (password.xml_ErrCnt == null)
                            {
                                pass_auth.ErrorCount = 0;
                            }
                            else
                            {
                                pass_auth.ErrorCount = Convert.ToInt32(password.xml_ErrCnt);
                            }
                            pass_auth._main = this;

                            if (pass_auth.ErrorCount == 2)
                            {
                                MsgBox.Show(this, "If authentication fails once, it will be impossible to write to this projector.", "Projector Data Cloning Application", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            }

                            //パスワード認証画面
                            pass_auth.ShowDialog();

                            // On success the projector is unlocked for this host: listed, the
                            // local file names this host, and the projector gets an authenticated
                            // file.
                            if (pass_auth.DialogResult == DialogResult.OK)
                            {
                                List_StatusUpdate(i, Color.Blue, "Unlock:Success");
                                List_LockStatusUpdate(i, Color.Black, "Unlock");
                                listAuthenticated.Add(IP);
                                CreateAuthenticatedFile(true);
                                await Task.Run<bool>(() =>
                                {
                                    return write.Write_AuthenticatedFile(IP);
                                });
                            }
                            else if (pass_auth.DialogResult == System.Windows.Forms.DialogResult.Cancel)
                            {
                                //Cancelの時
                                List_StatusUpdate(i, Color.Black, "Unlock:Cancel");
                                // Cancel skips this row without an error color; transfer mode is
                                // turned off.
                                List_Highlighting(i, false);
                                await Task.Run<bool>(() =>
                                {
                                    return write.TransferMode_OFF(IP);
                                });
                                continue;
                            }
                            else if (pass_auth.DialogResult == System.Windows.Forms.DialogResult.Abort)
                            {
                                // Abort marks the projector Prohibited.
                                List_StatusUpdate(i, Color.Red, "Unlock:Error");
                                List_LockStatusUpdate(i, Color.Black, "Prohibited");
                                List_Highlighting(i, false);
                                await Task.Run<bool>(() =>
                                {
                                    return write.TransferMode_OFF(IP);
                                });
                                continue;
                            }
                            else if (pass_auth.DialogResult == System.Windows.Forms.DialogResult.None)
                            {
                                List_StatusUpdate(i, Color.Red, "Unlock:Error");
                                List_Highlighting(i, false);
                                await Task.Run<bool>(() =>
                                {
                                    return write.TransferMode_OFF(IP);
                                });
                                continue;
                            }
                            else
                            {
                                List_StatusUpdate(i, Color.Red, "Unlock:Error");
                                List_Highlighting(i, false);
                                await Task.Run<bool>(() =>
                                {
                                    return write.TransferMode_OFF(IP);
                                });
                                continue;
                            }
                        }
                        else
                        {
                            // Already unlocked earlier in this session; only the lock column is
                            // refreshed.
                            List_LockStatusUpdate(i, Color.Black, "Unlock");
                        }
                    }
                    else
                    {
                        // A null password count means the password could not be read; writing is
                        // not tried.
                        List_StatusUpdate(i, Color.Red, "Write:Error");
                        List_Highlighting(i, false);
                        await Task.Run<bool>(() =>
                        {
                            return write.TransferMode_OFF(IP);
                        });
                        continue;
                    }

                    // From here the write itself runs; all password checks have passed.
                    List_StatusUpdate(i, Color.Black, "Writing...");

                    // Write_Load sends the prepared file to the projector on a pool thread.
                    if (await Task.Run<bool>(() =>
                    {
                        return write.Write_Load(IP);
                    }))
                    {
                        // A successful write is followed by a reboot of the projector; the reboot
                        // result does not change the outcome.
                        List_StatusUpdate(i, Color.Black, "Rebooting...");
                        await Task.Run<bool>(() =>
                        {
                            return write.CPUReboot(IP);
                        });
                        // Marked completed after the reboot call; the ping worker leaves the name
                        // and model of a row with this status untouched while the projector is
                        // offline.
                        List_StatusUpdate(i, Color.Blue, "Write:Completed");

                        //認証状態削除
                        for (int j = 0; j < listAuthenticated.Count; j++)
                        {
                            // The unlock is dropped after a successful write, so the row shows
                            // Lock again.
                            if (listAuthenticated[j] == IP)
                            {
                                //Powerを落とす処理をロック中行わないようしたため
                                listAuthenticated.RemoveAt(j);
                                // Only rows this host had unlocked switch to Lock here.
                                List_LockStatusUpdate(i, Color.Black, "Lock");
                                break;
                            }
                        }

                    }
                    else
                    {
                        // A failed write turns transfer mode off itself; a successful one ended
                        // with the reboot.
                        await Task.Run<bool>(() =>
                        {
                            return write.TransferMode_OFF(IP);
                        });

                        List_StatusUpdate(i, Color.Red, "Write:Error");
                    }

                    // Highlight cleared for rows that reach the end of the loop; every continue
                    // above clears it itself.
                    List_Highlighting(i, false);
                }
            }

            // Runs once after all rows; the write flow has no finally, so this is reached only
            // when the loop ends normally.
            EnableButtons();

            //マルチキャスト要求用パケットの送信タイマー起動
            if (!discoverySendPacketTimer.Enabled)
            {
                discoverySendPacketTimer.Interval = 1;
                discoverySendPacketTimer.Start();
            }

            // Polling resumes and picks up the projectors' new states on the next round.
            PollingStart();
        }

        //---------------------------------------
        // パスワード認証解除
        //---------------------------------------
        private async void Unlock_Click(
            object sender, System.EventArgs e)
        {
            // Any number of checked rows can be unlocked in one run.
            if (List_Check() == 0)
            {
                //選択されていない時
                MsgBox.Show(this, "Please select a projector.", "Projector Data Cloning Application", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // Buttons, searches and polling are stopped for the whole run.
            DisableButtons();

            //マルチキャスト要求用パケットは、定期的にモデルを参照しているので一旦止める
            if (discoverySendPacketTimer.Enabled)
            {
                discoverySendPacketTimer.Stop();
            }

            PollingStop();

            // Rows are handled in list order; each ends in its own status.
            for (int i = 0; i < this.listView1.Items.Count; i++)
            {
                if (this.listView1.Items[i].Checked)
                {
                    // A new Write per row.
                    Write write = new Write();

                    List_Highlighting(i, true);
                    List_StatusUpdate(i, Color.Black, "Password checking...");

                    bool result = false;
                    string IP = this.listView1.Items[i].SubItems[(int)Class.ProjectorList_Column.IPAddress].Text;

                    string modelName = this.listView1.Items[i].SubItems[(int)Class.ProjectorList_Column.Model].Text;

                    // Rows without a known model are not contacted.
                    if (modelName.Equals(string.Empty) == true ||
                        modelName.Equals(Model_Identification.Model_Enum.Model_Name_Unknown) == true)
                    {
                        //モデル名が不明な時
                        List_StatusUpdate(i, Color.Red, "Unlock:Error");
                        List_Highlighting(i, false);
                        continue;
                    }

                    // 1 after any exception in the try below; the switch after it then marks the
                    // row and turns transfer mode off.
                    int ErrFlg = 0;  //例外を発生したかの判定
                    try
                    {

                        // continue inside the try skips the switch below, so rows that failed here
                        // do not turn transfer mode off.
                        if (await Task.Run<bool>(() =>
                        {
                            return write.TransferMode_ON(IP);
                        }) == false)
                        {
                            List_StatusUpdate(i, Color.Red, "Unlock:Error");
                            List_Highlighting(i, false);
                            continue;
                        }

                        Password password = new Password();
                        bool authflag = false;

                        // result receives Read_Password's return value, which this method does not
                        // check further.
                        await Task.Run(() =>
                        {
                            result = write.Read_Password(IP, ref password, ref authflag);
                        });

                        // An error count of "3" means the projector accepts no more attempts; it
                        // is shown as Prohibited.
                        if (password.xml_ErrCnt == "3")
                        {
                            MsgBox.Show(this, "Setting of this projector is not permitted.", "Projector Data Cloning Application", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            List_StatusUpdate(i, Color.Red, "Unlock:Error");
                            List_LockStatusUpdate(i, Color.Black, "Prohibited");
                            List_Highlighting(i, false);
                            await Task.Run<bool>(() =>
                            {
                                return write.TransferMode_OFF(IP);
                            });
                            continue;
                        }

                        // Same authentication checks as in Write_ClickAsync: the projector's
                        // authenticated file against the local authenticated.txt.
                        if (authflag)
                        {
                            // No password: the authenticated file is deleted and the IP removed
                            // from the list.
                            if (password.xml_Pass_Count == "0")
                            {
                                await Task.Run<bool>(() =>
                                {
                                    return write.Delete_AuthenticatedFile(IP);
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
                                // Another host holds the authentication and a password is set: the
                                // projector is occupied.
                                if (ConfirmAuthenticatedFile() == 2)
                                {
                                    if ((password.xml_Pass_Count != null) &&
                                        (Int32.Parse(password.xml_Pass_Count) > 0))
                                    {
                                        List_StatusUpdate(i, Color.Red, "Unlock:Error");
                                        List_LockStatusUpdate(i, Color.Black, "Occupied");
                                        List_Highlighting(i, false);
                                        await Task.Run<bool>(() =>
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
                            //未認証
                            for (int j = 0; j < listAuthenticated.Count; j++)
                            {
                                // Not authenticated on the projector: the IP leaves the local
                                // list.
                                if (IP == listAuthenticated[j])
                                {
                                    listAuthenticated.RemoveAt(j);
                                    break;
                                }
                            }
                        }

                        // Null is tested first because Int32.Parse throws on null.
                        if ((password.xml_Pass_Count != null) && (Int32.Parse(password.xml_Pass_Count) > 0))
                        {
                            // Already unlocked in this session: the row reports success without
                            // asking for the password again.
                            bool exist = false;
                            for (int j = 0; j < listAuthenticated.Count; j++)
                            {
                                if (IP == listAuthenticated[j])
                                {
                                    exist = true;
                                    break;
                                }
                            }

                            // The continue after turning transfer mode off skips the switch at the
                            // end.
                            if (exist == true)
                            {
                                List_StatusUpdate(i, Color.Blue, "Unlock:Success");
                                List_LockStatusUpdate(i, Color.Black, "Unlock");
                                List_Highlighting(i, false);
                                await Task.Run<bool>(() =>
                                {
                                    return write.TransferMode_OFF(IP);
                                });
                                continue;
                            }
                            else
                            {
                                // Not yet unlocked: shown as locked until the dialog succeeds.
                                List_LockStatusUpdate(i, Color.Black, "Lock");
                                //未認証
                                PasswordAuth pass_auth = new PasswordAuth();
                                pass_auth.ProjectorName = listView1.Items[i].SubItems[(int)Class.ProjectorList_Column.Name].Text;
                                pass_auth.ModelName = listView1.Items[i].SubItems[(int)Class.ProjectorList_Column.Model].Text;
                                pass_auth.IPAddress = listView1.Items[i].SubItems[(int)Class.ProjectorList_Column.IPAddress].Text;
                                pass_auth.Password = password.xml_Pass;
                                pass_auth.Hint = password.xml_Hint;
                                if (password.xml_ErrCnt == null)
                                {
                                    pass_auth.ErrorCount = 0;
                                }
                                else
                                {
                                    pass_auth.ErrorCount = Convert.ToInt32(password.xml_ErrCnt);
                                }
                                pass_auth._main = this;

                                // At two failures the user is warned that one more failure blocks
                                // writing.
                                if (pass_auth.ErrorCount == 2)
                                {
                                    MsgBox.Show(this, "If authentication fails once, it will be impossible to write to this projector.", "Projector Data Cloning Application", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                }

                                //パスワード認証画面
                                pass_auth.ShowDialog();

                                // On success: listed, local file names this host, and the
                                // projector gets its authenticated file; result keeps the outcome
                                // of that last step.
                                if (pass_auth.DialogResult == DialogResult.OK)
                                {
                                    List_StatusUpdate(i, Color.Blue, "Unlock:Success");
                                    List_LockStatusUpdate(i, Color.Black, "Unlock");
                                    // The IP is added without checking for an existing entry;
                                    // exist was false above, so it is not listed yet.
                                    listAuthenticated.Add(this.listView1.Items[i].SubItems[(int)Class.ProjectorList_Column.IPAddress].Text);
                                    CreateAuthenticatedFile(true);
                                    result = await Task.Run<bool>(() =>
                                    {
                                        return write.Write_AuthenticatedFile(IP);
                                    });
                                }
                                else if (pass_auth.DialogResult == System.Windows.Forms.DialogResult.Cancel)
                                {
                                    //Cancelの時
                                    List_StatusUpdate(i, Color.Black, "Unlock:Cancel");
                                }
                                else if (pass_auth.DialogResult == System.Windows.Forms.DialogResult.Abort)
                                {
                                    // Abort marks the projector Prohibited.
                                    List_StatusUpdate(i, Color.Red, "Unlock:Error");
                                    List_LockStatusUpdate(i, Color.Black, "Prohibited");
                                }
                                else if (pass_auth.DialogResult == System.Windows.Forms.DialogResult.None)
                                {
                                    List_StatusUpdate(i, Color.Red, "Unlock:Error");
                                }
                                else
                                {
                                    List_StatusUpdate(i, Color.Red, "Unlock:Error");
                                }

                                // Every dialog result then falls through to the switch, which
                                // turns transfer mode off.
                                List_Highlighting(i, false);
                            }
                        }
                        else if (password.xml_Pass_Count == "0")
                        {
                            // No password: nothing to unlock; the row shows "No password" and any
                            // stale entry is removed.
                            List_StatusUpdate(i, Color.Black, String.Empty);
                            List_LockStatusUpdate(i, Color.Black, "No password");
                            for (int j = 0; j < listAuthenticated.Count; j++)
                            {
                                if (listAuthenticated[j] == IP)
                                {
                                    listAuthenticated.RemoveAt(j);
                                    break;
                                }
                            }

                            List_Highlighting(i, false);
                            await Task.Run<bool>(() =>
                            {
                                return write.TransferMode_OFF(IP);
                            });
                            continue;
                        }
                        else
                        {
                            // A null count, where the password could not be read, only clears the
                            // status.
                            List_StatusUpdate(i, Color.Black, "");
                            List_Highlighting(i, false);
                            await Task.Run<bool>(() =>
                            {
                                return write.TransferMode_OFF(IP);
                            });
                            continue;
                        }
                    }
                    catch
                    {
                        // An exception anywhere in the try leaves the projector possibly in
                        // transfer mode; the switch turns it off.
                        ErrFlg = 1;
                    }

                    // Reached only by paths that did not continue: the dialog path or an
                    // exception.
                    switch (ErrFlg)
                    {
                        case 1:
                            List_StatusUpdate(i, Color.Red, "Unlock:Error");
                            List_Highlighting(i, false);
                            await Task.Run<bool>(() =>
                            {
                                return write.TransferMode_OFF(IP);
                            });
                            break;
                        // Normal end of the dialog path: transfer mode is turned off.
                        default:
                            await Task.Run<bool>(() =>
                            {
                                return write.TransferMode_OFF(IP);
                            });
                            break;
                    }
                }
            }

            EnableButtons();

            //マルチキャスト要求用パケットの送信タイマー起動
            if (!discoverySendPacketTimer.Enabled)
            {
                discoverySendPacketTimer.Interval = 1;
                discoverySendPacketTimer.Start();
            }

            PollingStart();
        }
        
        //---------------------------------------
        // パスワード鍵掛け
        //---------------------------------------
        private async void Lock_Click(
            object sender, System.EventArgs e)
        {
            // Any number of checked rows can be locked.
            if (List_Check() == 0)
            {
                //選択されていない時
                MsgBox.Show(this, "Please select a projector.", "Projector Data Cloning Application", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // Buttons, searches and polling are stopped for the whole run.
            DisableButtons();

            //マルチキャスト要求用パケットは、定期的にモデルを参照しているので一旦止める
            if (discoverySendPacketTimer.Enabled)
            {
                discoverySendPacketTimer.Stop();
            }

            PollingStop();

            // IPs whose lock worked are collected here and removed from listAuthenticated after
            // the loop, so the list is not changed while it is being iterated.
            List<string> delList = new List<string>();
            delList.Clear();

            // Rows are handled in order; rows this host never unlocked get no request.
            for (int i = 0; i < listView1.Items.Count; i++)
            {
                if (listView1.Items[i].Checked)
                {
                    // The status is cleared first, so rows with nothing to lock end with an empty
                    // status.
                    List_StatusUpdate(i, Color.Black, string.Empty);
                    List_Highlighting(i, true);
                    string IP = this.listView1.Items[i].SubItems[(int)Class.ProjectorList_Column.IPAddress].Text;

                    string modelName = this.listView1.Items[i].SubItems[(int)Class.ProjectorList_Column.Model].Text;
                    // Rows without a known model are marked with a lock error without contacting
                    // the projector.
                    if (modelName.Equals(string.Empty) == true ||
                        modelName.Equals(Model_Identification.Model_Enum.Model_Name_Unknown) == true)
                    {
                        List_Highlighting(i, false);
                        List_StatusUpdate(i, Color.Red, "Lock:Error");
                        continue;
                    }

                    // Only a projector listed in listAuthenticated is contacted; others are only
                    // highlighted and unhighlighted.
                    for (int j = 0; j < listAuthenticated.Count; j++)
                    {
                        if (listAuthenticated[j] == IP)
                        {
                            List_StatusUpdate(i, Color.Black, "Password checking...");
                            Write write = new Write();

                            // Transfer mode is needed to read the password state.
                            if (await Task.Run<bool>(() =>
                            {
                                return write.TransferMode_ON(IP);
                            }) == false)
                            {
                                List_Highlighting(i, false);
                                List_StatusUpdate(i, Color.Red, "Lock:Error");
                                // continue here moves to the next entry of listAuthenticated; the
                                // row keeps "Lock:Error".
                                continue;
                            }

                            Password password = new Password();
                            bool authflag = false;
                            await Task.Run<bool>(() =>
                            {
                                return write.Read_Password(IP, ref password, ref authflag);
                            });

                            // With settings not permitted the row shows Prohibited and nothing is
                            // deleted.
                            if (password.xml_ErrCnt == "3")
                            {
                                List_StatusUpdate(i, Color.Black, "");
                                List_LockStatusUpdate(i, Color.Black, "Prohibited");
                                await Task.Run<bool>(() =>
                                {
                                    return write.TransferMode_OFF(IP);
                                });
                                break;
                            }

                            // With no password there is nothing to lock; the row shows "No
                            // password" and stays in listAuthenticated.
                            if (password.xml_Pass_Count == "0")
                            {
                                List_StatusUpdate(i, Color.Black, "");
                                List_LockStatusUpdate(i, Color.Black, "No password");
                                await Task.Run<bool>(() =>
                                {
                                    return write.TransferMode_OFF(IP);
                                });
                                break;
                            }

                            // Only an authenticated projector can be locked again.
                            if (authflag)
                            {
                                // 1 means the local file names this host, so the authentication is
                                // this host's own.
                                int retval = ConfirmAuthenticatedFile();
                                if (retval == 1)
                                {
                                    // Collected even if the delete below fails.
                                    delList.Add(IP);
                                    // Deleting the projector's authenticated file is what locks
                                    // it; success shows "Lock:Success".
                                    if (await Task.Run<bool>(() =>
                                    {
                                        return write.Delete_AuthenticatedFile(IP);
                                    }))
                                    {
                                        List_StatusUpdate(i, Color.Blue, "Lock:Success");
                                        List_LockStatusUpdate(i, Color.Black, "Lock");
                                    }
                                    else
                                    {
                                        List_StatusUpdate(i, Color.Red, "Lock:Error");
                                    }
                                }
                                else if (retval == 2)
                                {
                                    // The authentication belongs to another host: shown as
                                    // occupied and not touched.
                                    List_StatusUpdate(i, Color.Red, "Lock:Error");
                                    List_LockStatusUpdate(i, Color.Black, "Occupied");
                                }
                                else
                                {
                                    // Result 0, no local record, is an error here.
                                    List_StatusUpdate(i, Color.Red, "Lock:Error");
                                }
                            }
                            else
                            {
                                // The projector is not authenticated, so it is already locked;
                                // only the lock column changes.
                                List_StatusUpdate(i, Color.Black, "");
                                List_LockStatusUpdate(i, Color.Black, "Lock");
                            }

                            // Transfer mode is turned off for every path that turned it on, then
                            // the search over listAuthenticated ends.
                            await Task.Run<bool>(() =>
                            {
                                return write.TransferMode_OFF(IP);
                            });
                            break;
                        }
                    }
                    // Highlight cleared for every checked row, whether or not it was contacted.
                    List_Highlighting(i, false);
                }
            }

            // Entries removed after the loop; each IP in delList removes its first match.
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

            // Restores buttons, then searches and polling as in the other actions.
            EnableButtons();

            //マルチキャスト要求用パケットの送信タイマー起動
            if (!discoverySendPacketTimer.Enabled)
            {
                discoverySendPacketTimer.Interval = 1;
                discoverySendPacketTimer.Start();
            }

            PollingStart();
        }

        //---------------------------------------
        // パスワード設定
        //---------------------------------------
        private async void PasswordSet_Click_Async(
            object sender, EventArgs e)
        {
            // target holds the checked row count; Target below holds the row index.
            int target;
            bool result = false;

            // Exactly one checked row is required.
            target = List_Check();
            if (target >= 2)
            {
                //1つ以上選択されたとき
                MsgBox.Show(this, "Only one projector can be selected.", "Projector Data Cloning Application", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            if (target == 0)
            {
                //選択されていない時
                MsgBox.Show(this, "Please select a projector.", "Projector Data Cloning Application", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // Buttons, searches and polling are stopped; the finally block below restores them.
            DisableButtons();

            //マルチキャスト要求用パケットは、定期的にモデルを参照しているので一旦止める
            if (discoverySendPacketTimer.Enabled)
            {
                discoverySendPacketTimer.Stop();
            }

            PollingStop();

            // The selection is read again after PollingStop; if no row is checked anymore
            // everything is restarted.
            int Target = List_FirstCheckedIndex();
            if (Target == -1)
            {
                EnableButtons();
                if (!discoverySendPacketTimer.Enabled)
                {
                    discoverySendPacketTimer.Interval = 1;
                    discoverySendPacketTimer.Start();
                }
                PollingStart();
                return;
            }

            // Highlight and status set before the first network call.
            List_Highlighting(Target, true);
            List_StatusUpdate(Target, Color.Black, "Password setting...");
            string IPAddr;
            IPAddr = listView1.Items[Target].SubItems[(int)Class.ProjectorList_Column.IPAddress].Text;
            // One Write for the whole dialog; the finally block turns its transfer mode off.
            Write write = new Write();

            try
            {
                // Rows without a known model are rejected; the return still runs the finally
                // block, which also turns transfer mode off.
                string modelName = listView1.Items[Target].SubItems[(int)Class.ProjectorList_Column.Model].Text;
                if (modelName.Equals(string.Empty) == true ||
                    modelName.Equals(Model_Identification.Model_Enum.Model_Name_Unknown) == true)
                {
                    List_StatusUpdate(Target, Color.Red, "Password setting:Error");
                    List_Highlighting(Target, false);
                    MsgBox.Show(this, Model_Identification.Model_Enum.Unknown_model_Message, "Projector Data Cloning Application", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                // Transfer mode must be on before the password can be read.
                result = await Task.Run<bool>(() =>
                {
                    return write.TransferMode_ON(IPAddr);
                });

                if (result == false)
                {
                    List_StatusUpdate(Target, Color.Red, "Password setting:Error");
                    List_Highlighting(Target, false);
                    return;
                }

                Password password = new Password();
                bool authflag = false;

                await Task.Run(() =>
                {
                    result = write.Read_Password(IPAddr, ref password, ref authflag);
                });

                // Same authentication checks as Unlock: the projector's file against the local
                // authenticated.txt.
                if (authflag)
                {
                    if (password.xml_Pass_Count == "0")
                    {
                        result = await Task.Run<bool>(() =>
                        {
                            return write.Delete_AuthenticatedFile(IPAddr);
                        });
                        for (int j = 0; j < listAuthenticated.Count; j++)
                        {
                            if (IPAddr == listAuthenticated[j])
                            {
                                listAuthenticated.RemoveAt(j);
                                break;
                            }
                        }
                    }
                    else
                    {
                        int check = 0;
                        // ConfirmAuthenticatedFile runs on a pool thread because it reads a file
                        // and the host name.
                        await Task.Run(() =>
                        {
                            check = ConfirmAuthenticatedFile();
                        });

                        // Occupied only when another host is named and a password is set; with no
                        // password another host's file does not block.
                        if ((check == 2) &&
                            (password.xml_Pass_Count != null) &&
                            (Int32.Parse(password.xml_Pass_Count) > 0))
                        {
                            List_StatusUpdate(Target, Color.Red, "Password setting:Error");
                            List_LockStatusUpdate(Target, Color.Black, "Occupied");
                            List_Highlighting(Target, false);
                            return;
                        }
                    }
                }
                else
                {
                    //未認証
                    for (int j = 0; j < listAuthenticated.Count; j++)
                    {
                        if (IPAddr == listAuthenticated[j])
                        {
                            listAuthenticated.RemoveAt(j);
                            break;
                        }
                    }
                }

                // String.Compare accepts null, so a missing error count does not throw here.
                if (String.Compare(password.xml_ErrCnt, "3") == 0)
                {
                    //四回失敗して使用できない時
                    MsgBox.Show(this, "Setting of this projector is not permitted.", "Projector Data Cloning Application", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    List_StatusUpdate(Target, Color.Red, "Password setting:Error");
                    List_LockStatusUpdate(Target, Color.Black, "Prohibited");
                    List_Highlighting(Target, false);
                    return;
                }


                // Counts of 0 or more open the dialog: 0 sets a first password, more than 0
                // changes the existing one; a null count shows an error.
                if ((password.xml_Pass_Count != null) && (Int32.Parse(password.xml_Pass_Count) >= 0))
                {
                    PasswordSet pass_set = new PasswordSet();

                    pass_set.ProjectorName = listView1.Items[Target].SubItems[(int)Class.ProjectorList_Column.Name].Text;
                    pass_set.ModelName = listView1.Items[Target].SubItems[(int)Class.ProjectorList_Column.Model].Text;
                    pass_set.IPAddress = listView1.Items[Target].SubItems[(int)Class.ProjectorList_Column.IPAddress].Text;
                    pass_set.Password = password.xml_Pass;
                    pass_set.Hint = password.xml_Hint;
                    if (password.xml_ErrCnt == null)
                    {
                        pass_set.ErrorCount = 0;
                    }
                    else
                    {
                        pass_set.ErrorCount = Convert.ToInt32(password.xml_ErrCnt);
                    }
                    pass_set._main = this;

                    // No password yet: the dialog is told so and the lock column shows "No
                    // password".
                    if (password.xml_Pass_Count == "0")
                    {
                        //ロック状態の変更
                        List_LockStatusUpdate(Target, Color.Black, "No password");
                        pass_set.bNoPassword = true;
                    }
                    else
                    {
                        // With a password set the lock column shows whether this host has unlocked
                        // it in this session.
                        bool exist = false;
                        for (int j = 0; j < listAuthenticated.Count; j++)
                        {
                            if (listAuthenticated[j] == listView1.Items[Target].SubItems[(int)Class.ProjectorList_Column.IPAddress].Text)
                            {
                                exist = true;
                                break;
                            }
                        }

                        if (exist == true)
                        {
                            //ロック状態の変更
                            List_LockStatusUpdate(Target, Color.Black, "Unlock");
                        }
                        else
                        {
                            //ロック状態の変更
                            List_LockStatusUpdate(Target, Color.Black, "Lock");
                        }
                        pass_set.bNoPassword = false;

                        // At two failures one more failure blocks writing, so the user is warned
                        // first.
                        if (pass_set.ErrorCount == 2)
                        {
                            MsgBox.Show(this, "If authentication fails once, it will be impossible to write to this projector.", "Projector Data Cloning Application", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        }
                    }

                    // The modal dialog does the password exchange; its result decides the row
                    // status below.
                    pass_set.ShowDialog();

                    // On success the projector counts as unlocked by this host and gets a fresh
                    // authenticated file.
                    if (pass_set.DialogResult == DialogResult.OK)
                    {
                        //書き込み処理
                        List_StatusUpdate(Target, Color.Blue, "Password:Success");
                        List_LockStatusUpdate(Target, Color.Black, "Unlock");

                        // Added only if not listed yet, so listAuthenticated holds each IP once.
                        bool exist = false;
                        for (int j = 0; j < listAuthenticated.Count; j++)
                        {
                            if (listAuthenticated[j] == listView1.Items[Target].SubItems[(int)Class.ProjectorList_Column.IPAddress].Text)
                            {
                                exist = true;
                                break;
                            }
                        }

                        if (exist == false)
                        {
                            listAuthenticated.Add(listView1.Items[Target].SubItems[(int)Class.ProjectorList_Column.IPAddress].Text);
                        }
                        // The local file names this host so ConfirmAuthenticatedFile returns 1 for
                        // it afterwards.
                        CreateAuthenticatedFile(true);
                        await Task.Run<bool>(() =>
                        {
                            return write.Write_AuthenticatedFile(IPAddr);
                        });
                    }
                    else if (pass_set.DialogResult == DialogResult.Cancel)
                    {
                        //変更なしの時
                        List_StatusUpdate(Target, Color.Black, "Password:Cancel");
                    }
                    else if (pass_set.DialogResult == DialogResult.Abort)
                    {
                        //四回失敗したとき
                        List_StatusUpdate(Target, Color.Red, "Password:Error");
                        List_LockStatusUpdate(Target, Color.Black, "Prohibited");
                    }
                    else if (pass_set.DialogResult == DialogResult.None)
                    {
                        //通信エラー
                        List_StatusUpdate(Target, Color.Red, "Password:Error");
                    }
                    else
                    {
                        //通信エラー
                        List_StatusUpdate(Target, Color.Red, "Password:Error");
                    }
                    // Returning inside the try still runs the finally block, which unhighlights
                    // the row, turns transfer mode off and restores buttons, timer and polling.
                    return;
                }
                else
                {
                    // A null count, meaning the password could not be read, is reported as not
                    // settable.
                    MsgBox.Show(this, "Can not setting this projector.", "Projector Data Cloning Application", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    List_StatusUpdate(Target, Color.Red, "Password setting:Error");
                    List_Highlighting(Target, false);
                }
            }
            catch (Exception Err)
            {
                // Any exception only marks the row; the finally block still turns transfer mode
                // off.
                listView1.Items[Target].SubItems[(int)Class.ProjectorList_Column.Status].ForeColor = System.Drawing.Color.Red;
                listView1.Items[Target].SubItems[(int)Class.ProjectorList_Column.Status].Text = "Password setting:Error";
            }
            finally
            {
                // Runs on every path out of the try, including all early returns.
                List_Highlighting(Target, false);

                // Transfer mode is turned off even on paths where turning it on failed.
                result = await Task.Run<bool>(() =>
                {
                    return write.TransferMode_OFF(IPAddr);
                });

                EnableButtons();

                //マルチキャスト要求用パケットの送信タイマー起動
                if (!discoverySendPacketTimer.Enabled)
                {
                    discoverySendPacketTimer.Interval = 1;
                    discoverySendPacketTimer.Start();
                }

                // Polling resumes last, after the timer.
                PollingStart();
            }
        }

        //---------------------------------------
        // ファイルに認証IPを保存
        //---------------------------------------
        public bool CreateAuthenticatedFile(
            bool flag)
        {
            // Writes the local authenticated.txt; with flag true it names this host after "host=",
            // with flag false it holds "host=" alone, which ConfirmAuthenticatedFile reads as 0.
            bool ret = false;
            // Same temp folder as DL_File_Path; DeleteTemporaryFile removes this file at start and
            // on exit.
            string path = System.IO.Path.GetDirectoryName(Path.GetTempPath()) + "\\authenticated.txt";
            try
            {
                if (flag)
                {
                    // UTF-8 so ConfirmAuthenticatedFile, which reads with UTF-8, gets the host
                    // name back unchanged.
                    File.WriteAllText(path, "host=" + Dns.GetHostName(), Encoding.UTF8);
                }
                else
                {
                    // Written with the default encoding; the "host=" prefix is ASCII and reads
                    // back the same.
                    File.WriteAllText(path, "host=");
                }
                ret = true;
            }
            catch
            {

            }
            // False if the write failed; the callers in this file ignore the result.
            return ret;
        }

        //---------------------------------------
        // ファイルから認証IPを取得
        //---------------------------------------
        public int ConfirmAuthenticatedFile()
        {
            // Returns 0 for no record, 1 when the file names this host and 2 when it names another
            // host.
            int ret = 0;
            string str = "";
            try
            {
                // A missing or unreadable file throws, and the catch below leaves the result at 0.
                string Data = File.ReadAllText(
                    System.IO.Path.GetDirectoryName(Path.GetTempPath()) + "\\authenticated.txt", Encoding.UTF8);

                // Only text starting with "host=" is read; Substring(5) takes everything after
                // those five characters.
                if (Data.IndexOf("host=") == 0)
                {
                    str = Data.Substring(5);
                }

                // Example: the file holds "host=PC-B" and this host is "PC-A", so str is "PC-B",
                // not empty and different, giving 2; "host=" alone gives an empty str and 0.
                if ((str.Length > 0) && (str != Dns.GetHostName()))
                {
                    ret = 2;    //重複アドレス検知
                }
                else if ((str.Length > 0) && (str == Dns.GetHostName()))
                {
                    ret = 1;    //認証済み
                }
                else
                {
                    // Text without the prefix leaves str empty and also gives 0.
                    ret = 0;    //初期状態or認証してない状態
                }
            }
            catch (Exception e)
            {
            }
            // Any exception keeps 0, the same as no record.
            return ret;
        }

        //---------------------------------------
        // パスワードの状態を取得
        //---------------------------------------
        public int GetPassword(string IP)
        {
            // Returns a lock state for the status worker: 0 Unlock, 1 Lock, 2 Prohibited, 3 No
            // password, 4 Error, 5 Occupied, or -1 when the exchange fails; it also adds or
            // removes IP in listAuthenticated.
            int ret = -1;
            Write write = new Write();
            Password password = new Password();
            bool authflag = false;

            // Each call opens and closes transfer mode itself, since it runs from the status
            // worker on its own.
            if (write.TransferMode_ON(IP) == false)
            {
                return ret;
            }

            // A failed read still turns transfer mode off before returning -1.
            if (write.Read_Password(IP, ref password, ref authflag) == false)
            {
                write.TransferMode_OFF(IP);
                return ret;
            }

            // A failure turning transfer mode off is also -1, even though the password was read.
            if (write.TransferMode_OFF(IP) == false)
            {
                return ret;
            }

            // authflag true: the projector holds an authenticated file, and the local file tells
            // whose it is.
            if (authflag)
            {
                // Runs on the status worker thread; it only reads the local file and the host
                // name.
                int retval = ConfirmAuthenticatedFile();
                if (retval == 1)
                {
                    // This host's authentication but no password: the file on the projector is
                    // deleted and the result is 3.
                    if (password.xml_Pass_Count == "0")
                    {
                        //ファイル削除
                        write.Delete_AuthenticatedFile(IP);
                        ret = 3;
                        //認証状態削除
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
                        // This host's authentication with a password: unlocked, and the IP is
                        // added once.
                        ret = 0;
                        bool exist = false;
                        for (int j = 0; j < listAuthenticated.Count; j++)
                        {
                            if (IP == listAuthenticated[j])
                            {
                                exist = true;
                                break;
                            }
                        }
                        if (exist == false)
                        {
                            listAuthenticated.Add(IP);
                        }
                    }
                    return ret;
                }
                else if (retval == 2)
                {
                    // Another host's authentication: without a password the stale file is deleted
                    // (3); with a password the result is 5, occupied.
                    if (password.xml_Pass_Count == "0")
                    {
                        //ファイル削除
                        write.Delete_AuthenticatedFile(IP);
                        ret = 3;
                        //認証状態削除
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
                        // Another host has unlocked it, so this host must not use it.
                        ret = 5;   //Occupied
                    }
                    return ret;
                }
            }
            else
            {
                // The projector holds no authenticated file, so the IP is removed from
                // listAuthenticated.
                for (int j = 0; j < listAuthenticated.Count; j++)
                {
                    if (IP == listAuthenticated[j])
                    {
                        listAuthenticated.RemoveAt(j);
                        break;
                    }
                }
            }

            //条件ごとの処理
            if (String.Compare(password.xml_ErrCnt, "3") == 0)
            {
                // An error count of "3" is Prohibited; this is also reached when authflag is true
                // but the local result is 0.
                ret = 2;
            }
            else if ((password.xml_Pass_Count != null) && (String.Compare(password.xml_Pass_Count, "0") != 0))
            {
                // A password is set: unlocked (0) if this host has the IP in its list, locked (1)
                // otherwise; example: count "2", IP not listed gives 1.
                bool exist = false;
                for (int j = 0; j < listAuthenticated.Count; j++)
                {
                    if (IP == listAuthenticated[j])
                    {
                        ret = 0;
                        exist = true;
                        break;
                    }
                }

                if (exist == false)
                {
                    ret = 1;
                }
            }
            else if (password.xml_Pass_Count == "0")
            {
                // No password: 3.
                ret = 3;
            }
            else
            {
                // A null count, where nothing usable was read, gives 4, shown as "Error".
                ret = 4;
            }

            // Every path ends at one of the states 0 to 5 or returns -1 earlier.
            return ret;
        }

        //---------------------------------------
        // リストボックス項目選択時状態取得
        //---------------------------------------
        private void listView1_ItemCheck(
            object sender, ItemCheckEventArgs e)
        {
            // While an action runs no check box can change, so the loops over checked rows see a
            // fixed selection.
            if (ReadWriteState == true)
            {
                // Setting NewValue back to CurrentValue cancels the change.
                e.NewValue = e.CurrentValue;
                return;
            }

            //選択できない状態の時
            if (this.listView1.Items[e.Index].SubItems[(int)Class.ProjectorList_Column.Checkbox].ForeColor == Color.Gray && e.NewValue == System.Windows.Forms.CheckState.Checked)
            {
                // Gray rows are offline; they can be unchecked but not checked.
                e.NewValue = System.Windows.Forms.CheckState.Unchecked;
            }

        }

        //---------------------------------------
        // リストボックス項目チェック時状態取得
        //---------------------------------------
        private void listView1_ItemChecked(object sender, ItemCheckedEventArgs e)
        {
            //選択数の取得関数
            ReLoad();
        }

        //---------------------------------------
        // ヘッダー状態取得
        //---------------------------------------
        private void listView1_ColumnClick(
            object sender, ColumnClickEventArgs e)
        {
            // Ignored while an action runs, so row indexes stay fixed under the loops over rows.
            if (this.CheckState == false)
            {
                return;
            }
            // Ignored while the status worker is querying, which also uses row positions.
            if (StatusCheckState == true)
            {
                return;
            }

            // The sorter is assigned again in case another place changed ListViewItemSorter.
            this.listView1.ListViewItemSorter = this.listViewItemSorter;

            // The column decides which compare mode from ColumnModes is used.
            this.listViewItemSorter.Column = e.Column;

            // Sort reorders the rows, which is why every lookup elsewhere goes by IP text.
            this.listView1.Sort();
        }

        //---------------------------------------
        // リストボックスカウントする
        //---------------------------------------
        public int List_Check()
        {
            // Counts checked rows by scanning all items; used for the label and for the one-row
            // and empty checks.
            int ret = 0;
            for (int i = 0; i < this.listView1.Items.Count; i++)
            {
                if (this.listView1.Items[i].Checked)
                {
                    ret++;
                }
            }

            return ret;
        }

        //---------------------------------------
        // リストビューのインデックス取得
        //---------------------------------------
        private int List_FirstCheckedIndex()
        {
            // Index of the first checked row in display order, or -1 when none is checked.
            int ret = -1;
            for (int i = 0; i < this.listView1.Items.Count; i++)
            {
                if (this.listView1.Items[i].Checked)
                {
                    ret = i;
                    break;
                }
            }

            return ret;
        }

        //---------------------------------------
        // リストビュー初期化
        //---------------------------------------
        private void List_Set()
        {
            // Empties the list and resets List_Count; ProjectorList is not touched here.
            List_Count = 0;
            this.listView1.Items.Clear();
        }

        //==========================================================================================

        //---------------------------------------
        // 手動検知
        //---------------------------------------
        public void ManualDiscovery_Add(string IPAddress, string ModelName)
        {
            //リストビュー項目数取得
            bool bExist = false;
            // Adds a projector by hand or revives an existing row with the same IP; it changes
            // listView1 directly and so must run on the UI thread.
            for (int i = 0; i < listView1.Items.Count; i++)
            {
                // Rows are matched by IP text, as everywhere else.
                if (listView1.Items[i].SubItems[(int)Class.ProjectorList_Column.IPAddress].Text == IPAddress)
                {
                    // An existing row is never added twice; only its color and model may change.
                    bExist = true;
                    // 選択不可能状態になった項目の色設定
                    if (listView1.Items[i].SubItems[(int)Class.ProjectorList_Column.Checkbox].ForeColor == Color.Gray)
                    {
                        //Textのカラーの表示
                        for (int j = 0; j < List_Data; j++)
                        {
                            // A gray offline row is painted black again over all List_Data
                            // columns, as SetItemColor does for Color.Black.
                            listView1.Items[i].SubItems[j].ForeColor = Color.Black;
                        }

                        string str;
                        str = listView1.Items[i].SubItems[(int)Class.ProjectorList_Column.Status].Text;
                        // Finished Status texts get blue or red back, with the same lists as
                        // SetItemColor.
                        if (str == "Read:Completed" || str == "Write:Completed" || 
                            str == "Unlock:Success" || str == "Lock:Success" || str == "Password:Success")
                        {
                            listView1.Items[i].SubItems[(int)Class.ProjectorList_Column.Status].ForeColor = Color.Blue;
                        }
                        if (str == "Read:Error" || str == "Write:Error" || str == "Unlock:Error" || 
                            str == "Lock:Error" || str == "Password:Error" || str == "Password setting:Error")
                        {
                            listView1.Items[i].SubItems[(int)Class.ProjectorList_Column.Status].ForeColor = Color.Red;
                        }
                    }

                    // The given model replaces only an empty or unknown model; a model from
                    // discovery is kept.
                    if ((listView1.Items[i].SubItems[(int)Class.ProjectorList_Column.Model].Text == "") ||
                        (listView1.Items[i].SubItems[(int)Class.ProjectorList_Column.Model].Text == Model_Identification.Model_Enum.Model_Name_Unknown))
                    {
                        listView1.Items[i].SubItems[(int)Class.ProjectorList_Column.Model].Text = ModelName;
                    }

                    break;
                }
            }

            //新規Projectorの追加
            if (bExist == false)
            {
                //リストビューの行生成
                string[] item = new string[List_Data];    
                // A new row starts with every column empty; the name stays empty until a discovery
                // reply fills it in.
                for (int i = 0; i < List_Data; i++)
                {
                    item[i] = "";
                }

                // Only model and address are filled; Status and Lock Status start empty.
                item[(int)Class.ProjectorList_Row.Model] = ModelName;
                item[(int)Class.ProjectorList_Row.IPAddress] = IPAddress;
                
                // Same sorter Order handling as ListAdd.
                SortOrder so = listViewItemSorter.Order;
                listViewItemSorter.Order = SortOrder.None;
                this.listView1.Items.Add(new ListViewItem(item));
                listViewItemSorter.Order = so;

                //ProjectorList_Row項目追加
                ProjectorItem projectorItem = new ProjectorItem();
                // The new item matches the row by IP; MAC and name stay empty because no discovery
                // reply was read.
                projectorItem.IPAddress = IPAddress;
                projectorItem.MacAddress = "";
                projectorItem.ProjectorName = "";
                projectorItem.ModelName = ModelName;
                projectorItem.Connection = 1;
                projectorItem.LockStatus = -1;
                projectorItem.Status = -1;
                // Both flags start false and LockStatus -1, so the status worker asks for the lock
                // state on its next pass.
                projectorItem.ConnectionStateChange = false;
                projectorItem.LockStateChange = false;
                ProjectorList.Add(projectorItem);
            }
        }

        /*----------------------------------------------------------*/
        //表示されているリストビューのソート/

        public void SortList()
        {
            // Sorting Ascending makes the ListView sort with the current comparer.
            listView1.Sorting = SortOrder.Ascending;
            listView1.Sort();
        }

        //---------------------------------------
        // ディスカバリリセット
        //---------------------------------------
        private void discoveryResetToolStripMenuItem_Click(object sender, EventArgs e)
        {
            //マルチキャスト要求用パケットは、定期的にモデルを参照しているので停止する
            if (discoverySendPacketTimer.Enabled)
            {
                // Stopped before the listener is rebuilt, so no search goes out while it is
                // replaced.
                discoverySendPacketTimer.Stop();
            }

            // Rebuilds the local address list and the UDP listener, for example after a network
            // adapter change.
            Discovery_Init();

            //マルチキャスト要求用パケットの送信タイマー起動
            if (!discoverySendPacketTimer.Enabled)
            {
                // A search is sent right away through the new adapters.
                discoverySendPacketTimer.Interval = 1;
                discoverySendPacketTimer.Start();
            }
        }

        private void readDataFolderToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Same action as the Read folder "..." button.
            Read_Send_Click(sender, e);
        }

        private void writeDataFileToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Same action as the Write file "..." button.
            Write_Send_Click(sender, e);
        }

        /// <summary>
        /// Reports whether the write file has a fixed four-byte sequence 118 bytes before its end.
        /// </summary>
        private bool confirmProjectorZipFormat()
        {
            bool ret = false;

            byte[] data = new byte[4];
            try
            {
                System.IO.FileStream fs = System.IO.File.OpenRead(this.Write_Text.Text);
                // A file shorter than 118 bytes makes Seek move before the start and throw
                // IOException, which returns false.
                fs.Seek(-1 * 118, System.IO.SeekOrigin.End);   //EOFから-118バイトからファイルの頭出し
                fs.Read(data, 0, 4);    //4バイト分読み込み
                fs.Close();
            }
            catch (Exception e)
            {
                // Any exception, such as a missing file, returns false; the stream is then not
                // closed here.
                return ret;
            }

            // All four bytes must match the sequence exactly; anything else returns false.
            if ((data[0] == 0x50) && (data[1] == 0x4B) && (data[2] == 0x05) && (data[3] == 0x06))
            {
                ret = true;     //Projectorで作成したファイルフォーマット
            }

            return ret;
        }

        //---------------------------------------
        // Lock状態の再取得
        //---------------------------------------
        private void btnLockStatusRefresh_Click(object sender, EventArgs e)
        {
            // A refresh already running is not started twice.
            if (bLockStatusRefresh == true)
                return;

            // Disabled until the status worker has finished a full pass; LockStatusRefresh enables
            // it again.
            btnLockStatusRefresh.Enabled = false;
            // The workers are stopped before ProjectorList is rebuilt, since both iterate it.
            PollingStop();
            for (int i = 0; i < listView1.Items.Count; i++)
            {
                // All lock columns are blanked so each one fills in again as the status worker
                // asks its projector.
                List_LockStatusUpdate(i, Color.Black, "");
            }

            // A copy of the current items, used to rebuild the list.
            List<ProjectorItem> projectorList;
            projectorList = new List<ProjectorItem>();
            for (int i = 0; i < ProjectorList.Count; i++)
            {
                ProjectorItem prjItem = ProjectorList[i];
                projectorList.Add(prjItem);
            }

            // ProjectorList is rebuilt in row order, so an item without a matching row is dropped.
            ProjectorList.Clear();
            // Example: rows in order B, A and items in order A, B give a list B, A, each with
            // LockStatus -1.
            for (int i = 0; i < listView1.Items.Count; i++)
            {
                string listIP;
                listIP = listView1.Items[i].SubItems[(int)Class.ProjectorList_Column.IPAddress].Text;

                for (int j = 0; j < projectorList.Count; j++)
                {
                    ProjectorItem prjItem = projectorList[j];
                    if (prjItem.IPAddress == listIP)
                    {
                        // -1 makes the status worker ask this projector again.
                        prjItem.LockStatus = -1;//Lock状態再確認させる
                        ProjectorList.Add(prjItem);
                        break;
                    }
                }
            }

            // Set before polling restarts so the status worker ends the refresh after its first
            // pass and discovery leaves rows untouched meanwhile.
            bLockStatusRefresh = true;

            // Starts both workers; the status worker now asks every projector again.
            PollingStart();
        }

        /// <summary>
        /// Reads PasswordResetEnable each time the Option menu is clicked, so changing the registry
        /// value shows or hides Password Reset without a restart.
        /// </summary>
        private void EditToolStripMenuItem_Click(object sender, EventArgs e)
        {
            RegistryKey regKey = null;
            try
            {
                regKey = Registry.CurrentUser.CreateSubKey("Software\\Norverix\\ProjectorDataCloningApplication");
            }
            catch (ArgumentNullException argNullEx) { }
            catch (System.Security.SecurityException secEx) { }
            catch (ObjectDisposedException ObjDispEx) { }
            catch (UnauthorizedAccessException UnAccEx) { }
            catch (IOException IOEx) { }
            if (regKey == null) { return; }
            try
            {
                string enable = (string)regKey.GetValue("PasswordResetEnable", "0");
                if (enable == "1")
                {
                    this.toolStripSeparator1.Visible = true;  //PasswordResetの前の罫線表示
                    this.passwordResetToolStripMenuItem.Visible = true;
                }
                else
                {
                    this.toolStripSeparator1.Visible = false;  //PasswordResetの前の罫線表示
                    this.passwordResetToolStripMenuItem.Visible = false;
                }
                return;
            }
            catch (System.Security.SecurityException secEx) { return; }
            catch (ObjectDisposedException objDispEx) { return; }
            catch (IOException IOEx) { return; }
            catch (UnauthorizedAccessException unAccEx) { return; }
            finally
            {
                // Only reached with a non-null key, since a null key returned above.
                regKey.Close();
            }
        }

        //---------------------------------------
        // パスワードリセット関数
        //---------------------------------------
        private async void passwordResetToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Same single-row checks as PasswordSet_Click_Async.
            int target;
            bool result = false;

            target = List_Check();
            if (target >= 2)
            {
                //1つ以上選択されたとき
                MsgBox.Show(this, "Only one projector can be selected.", "Projector Data Cloning Application", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            if (target == 0)
            {
                //選択されていない時
                MsgBox.Show(this, "Please select a projector.", "Projector Data Cloning Application", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // Buttons, searches and polling are stopped; the finally block restores them.
            DisableButtons();

            //マルチキャスト要求用パケットは、定期的にモデルを参照しているので一旦止める
            if (discoverySendPacketTimer.Enabled)
            {
                discoverySendPacketTimer.Stop();
            }

            PollingStop();

            // The selection is read again after the workers have stopped; if nothing is checked
            // anymore, everything is restarted.
            int Target = List_FirstCheckedIndex();
            if (Target == -1)
            {
                EnableButtons();
                if (!discoverySendPacketTimer.Enabled)
                {
                    discoverySendPacketTimer.Interval = 1;
                    discoverySendPacketTimer.Start();
                }
                PollingStart();
                return;
            }

            // The row is marked before the first network call.
            List_Highlighting(Target, true);
            List_StatusUpdate(Target, Color.Black, "Password reset");

            string IPAddr;
            IPAddr = listView1.Items[Target].SubItems[(int)Class.ProjectorList_Column.IPAddress].Text;
            Write write = new Write();
            try
            {
                // Transfer mode is needed before the password state can be read.
                result = await Task.Run<bool>(() =>
                {
                    return write.TransferMode_ON(IPAddr);
                });

                if (result == false)
                {
                    List_StatusUpdate(Target, Color.Red, "Password reset:Error");
                    List_Highlighting(Target, false);
                    return;
                }

                Password password = new Password();
                bool authflag = false;
                // Stays 0 when the projector is not authenticated, so the file delete after a
                // reset is skipped.
                int check = 0;

                await Task.Run(() =>
                {
                    result = write.Read_Password(IPAddr, ref password, ref authflag);
                });

                // Another host's authentication with a password set blocks the reset, as in the
                // other actions.
                if (authflag)
                {
                    await Task.Run(() =>
                    {
                        check = ConfirmAuthenticatedFile();
                    });
                    // Null is tested first because Int32.Parse throws on null.
                    if ((check == 2) && (password.xml_Pass_Count != null) && (Int32.Parse(password.xml_Pass_Count) > 0))
                    {
                        List_StatusUpdate(Target, Color.Red, "Password reset:Error");
                        List_LockStatusUpdate(Target, Color.Black, "Occupied");
                        List_Highlighting(Target, false);
                        return;
                    }
                }
                else
                {
                    //未認証
                    for (int j = 0; j < listAuthenticated.Count; j++)
                    {
                        if (IPAddr == listAuthenticated[j])
                        {
                            listAuthenticated.RemoveAt(j);
                            break;
                        }
                    }
                }

                // The reset itself; its result decides the row status.
                result = await Task.Run<bool>(() =>
                {
                    return write.PasswordReset(IPAddr);
                });

                if (result == true)
                {
                    // Only this host's own authenticated file is deleted after a reset.
                    if (check == 1)
                    {
                        await Task.Run<bool>(() =>
                        {
                            return write.Delete_AuthenticatedFile(IPAddr);
                        });
                        for (int j = 0; j < listAuthenticated.Count; j++)
                        {
                            if (IPAddr == listAuthenticated[j])
                            {
                                listAuthenticated.RemoveAt(j);
                                break;
                            }
                        }
                    }

                    List_StatusUpdate(Target, Color.Blue, "Password reset:Success");
                    // The lock column is cleared and filled again by the status worker after
                    // polling restarts.
                    List_LockStatusUpdate(Target, Color.Black, "");

                    //ListViewを再取得する前に情報初期化
                    for (int j = 0; j < ProjectorList.Count; j++)
                    {
                        // The item is found by IP and its LockStatus set to -1 so the status
                        // worker asks again.
                        if (ProjectorList[j].IPAddress == IPAddr)
                        {
                            ProjectorList[j].LockStatus = -1;
                            break;
                        }
                    }
                }
                else
                {
                    List_StatusUpdate(Target, Color.Red, "Password reset:Error");
                    // Returning inside the try still runs the finally block, which turns transfer
                    // mode off and restores the form.
                    return;
                }
            }
            catch (Exception Err)
            {
                // Any exception marks the row; transfer mode is still turned off in finally.
                List_StatusUpdate(Target, Color.Red, "Password reset:Error");
            }
            finally
            {
                List_Highlighting(Target, false);

                // Transfer mode is turned off on every path, including the one where turning it on
                // failed.
                result = await Task.Run<bool>(() =>
                {
                    return write.TransferMode_OFF(IPAddr);
                });

                EnableButtons();

                //マルチキャスト要求用パケットの送信タイマー起動
                if (!discoverySendPacketTimer.Enabled)
                {
                    discoverySendPacketTimer.Interval = 1;
                    discoverySendPacketTimer.Start();
                }

                // Polling resumes and refreshes the projector's lock state.
                PollingStart();
            }
        }
        
        #region ModelNameのチェック
        //---------------------------------------
        // modelチェック
        //---------------------------------------
        private bool CheckModel(string IPAddr, string Model)
        {
            // Reads three model values from the projector, joins them into a model ID and compares
            // it with the write file's ID; false on any failure.
            bool ret = false;
            ushort data = 0;
            string modelid = "";

            try
            {
                // A leftover connection is closed before a new one is opened for this address.
                if (PJCommand != null)
                {
                    PJCommand.Close_Socket();
                    PJCommand = null;
                }
                // Stored in the field, so the finally block below closes it on every path.
                this.PJCommand = new PJCommand(IPAddr);

                // A failed init or a missing socket means the projector cannot be reached.
                if (PJCommand.PJCommand_init() == false)
                {
                    return ret;
                }
                if (PJCommand.GetSocket() == null)
                {
                    return ret;
                }
                // Each value is a 16-bit number read with its own command.
                if (PJCommand.Command_Get((int)Projector.Model_Judge1005, ref data) == false)
                {
                    return ret;
                }
                // Four uppercase hex digits per value; example values 0x0012, 0x00AB and 0x0102
                // give "001200AB0102".
                modelid += data.ToString("X4");
                data = 0;

                if (PJCommand.Command_Get((int)Projector.Model_Judge1006, ref data) == false)
                {
                    return ret;
                }
                modelid += data.ToString("X4");
                data = 0;

                if (PJCommand.Command_Get((int)Projector.Model_Judge1007, ref data) == false)
                {
                    return ret;
                }

                // The third value must pass OEM_ID_Check before it is used.
                if (OEM_ID_Check(data) == false)
                {
                    return ret;
                }
                modelid += data.ToString("X4");
                //固定IDじゃないものはModelのチェック実施。
                //発注して他社も作成できないプロジェクトは、CloningIDがあらかじめ作成されているので大丈夫。
                if (Identification.Model_Identification_Processing(Write_Text.Text) == false)
                {
                    // An invalid write file is deselected and the check fails, because ret stays
                    // false.
                    Write_Text.Text = "None";
                    lbModelName.Text = "None";
                }
                else if (modelid.Equals(Identification.FileModel_ID))
                {
                    // Only an exact match of the 12-character ID with FileModel_ID passes.
                    ret = true;
                }
            }
            catch (Exception Err)
            {
                // Any exception counts as a failed check.
                ret = false;
            }
            finally
            {
                // Runs on every path, so no connection stays open after the check.
                if (PJCommand != null)
                {
                    PJCommand.Close_Socket();
                    PJCommand = null;
                }
            }

            return ret;
        }

        /// <summary>
        /// Checks that the projector answers two commands and that its third model value passes
        /// OEM_ID_Check; Read uses it before reading.
        /// </summary>
        private bool Cloning_ModelCheck(string IPAddr)
        {
            bool ret = false;
            ushort data = 0;

            try
            {
                if (PJCommand != null)
                {
                    PJCommand.Close_Socket();
                    PJCommand = null;
                }
                this.PJCommand = new PJCommand(IPAddr);

                if (PJCommand.PJCommand_init() == false)
                {
                    return ret;
                }
                if (PJCommand.GetSocket() == null)
                {
                    return ret;
                }
                // Only the success of this call counts; data is overwritten by the next command.
                if (PJCommand.Command_Get((int)E3WU_Cloning.Cloning_transfer_mode, ref data) == false)
                {
                    return ret;
                }

                // The value checked is the third model value, the same one CheckModel checks.
                if (PJCommand.Command_Get((int)Projector.Model_Judge1007, ref data) == false)
                {
                    return ret;
                }

                // A value outside the accepted set rejects the projector.
                if (OEM_ID_Check(data) == false)
                {
                    return ret;
                }
                // Reached only when all commands succeeded and the value passed.
                ret = true;
            }
            catch (Exception Err)
            {
                ret = false;
            }
            finally
            {
                if (PJCommand != null)
                {
                    PJCommand.Close_Socket();
                    PJCommand = null;
                }
            }

            return ret;
        }

        /// <summary>
        /// Used by the ping worker to uncheck rows through Invoke.
        /// </summary>
        private delegate void delegate_SetItemCheck(int index, bool state);
        #endregion

        /// <summary>
        /// Used by the status worker to enable the Lock Status button through Invoke.
        /// </summary>
        private delegate void delegate_LockStatusRefresh(bool flag);


        //---------------------------------------
        // パラメータの取得
        //---------------------------------------
        private void Get_Model_ID(int pos, string ipAddr)
        {
            // Fire and forget: the task is not awaited, and the model column is set only if all
            // three reads succeed; each failure is only written to the console.
            System.Console.WriteLine("Get_Model_IDを呼び出します。");

            Task.Run(() =>
            {
                // A separate PJCommand is used, so the shared PJCommand field is not touched.
                PJCommand temp = new PJCommand(ipAddr);
                if (temp.PJCommand_init() == false)
                {
                    System.Console.WriteLine("Get_Model_IDを呼び出します。 -> NG1");
                    return;
                }

                ushort data = 0;
                string modelid = "";
                if (temp.GetModelInfo_1005(ref data) == false)
                {
                    System.Console.WriteLine("Get_Model_IDを呼び出します。 -> NG2");
                    return;
                }
                // Decimal text without padding, unlike the four-digit hex in CheckModel; example
                // values 18 and 171 give "18171" so far.
                modelid += data.ToString();
                data = 0;
                if (temp.GetModelInfo_1006(ref data) == false)
                {
                    System.Console.WriteLine("Get_Model_IDを呼び出します。 -> NG3");
                    return;
                }
                modelid += data.ToString();
                data = 0;
                if (temp.GetModelInfo_1007(ref data) == false)
                {
                    System.Console.WriteLine("Get_Model_IDを呼び出します。 -> NG4");
                    return;
                }
                modelid += data.ToString();

                System.Console.WriteLine("Get_Model_IDを呼び出します。 --> Succed");

                // The result goes to the row at pos through Invoke, because this runs on a pool
                // thread.
                Invoke(new delegate_SetSubItemData(SetSubItemData), new object[] { pos, (int)Class.ProjectorList_Column.Model, modelid });
            });
        }

        //---------------------------------------
        // noprojection(model_name)からモデル名を取得
        //---------------------------------------

        private string Get_Text_Model_Name(string text)
        {
            // Returns the model name part of a "name/ID" text; null or "None" gives an empty
            // string.
            string str = "";
            if ((text == null) || text.Equals("None"))
            {
                return str;
            }
            // Example: "M-1 v2/ID 00AB" splits at '/' into "M-1 v2", then at the space into "M-1".
            str = text.Split('/')[0].Split(' ')[0];
            return str;
        }

        //---------------------------------------
        // noprojection(model_name)からモデルIDを取得
        //---------------------------------------

        private string Get_Text_Model_ID(string text)
        {
            // Returns the part after "/" and the first space; null or "None" gives an empty
            // string.
            string str = "";
            if ((text == null) || text.Equals("None"))
            {
                return str;
            }
            // Example: "M-1 v2/ID 00AB" gives "ID 00AB", then "00AB"; a text without '/' or
            // without a space after it throws IndexOutOfRangeException.
            str = text.Split('/')[1].Split(' ')[1];
            return str;
        }

        //---------------------------------------
        // ファイル名に使えない文字を置き換える
        //---------------------------------------
        private static string ToFileNamePart(string name)
        {
            // Makes a projector name usable in a file name; null becomes an empty string.
            if (name == null)
            {
                return "";
            }
            // The characters the platform does not allow in file names.
            char[] invalid = Path.GetInvalidFileNameChars();
            StringBuilder sb = new StringBuilder(name.Length);
            foreach (char c in name)
            {
                // Each forbidden character becomes an underscore; example "A/B:C" gives "A_B_C"
                // and keeps the length.
                sb.Append(Array.IndexOf(invalid, c) >= 0 ? '_' : c);
            }
            return sb.ToString();
        }

        //---------------------------------------
        // OEM ID 判定
        //---------------------------------------

        public bool OEM_ID_Check(ushort data)
        {
            // GetBytes gives the bytes in machine order; on little-endian Windows index 0 is the
            // low byte, so 0x0312 gives 0x12, which is 18.
            int response = BitConverter.GetBytes(data)[0];

            // Only the values 0, 2, 16 and 18 pass; the high byte is ignored.
            switch (response)
            {
                case 0:
                case 2:
                case 16:
                case 18:
                    return true;
                default:
                    return false;
            }
        }

        //---------------------------------------
        // 設定ファイル名を返す
        //---------------------------------------
        public static string Read_Setting_File(string ipaddress)
        {
            // Reads the settings of one projector and returns the model name from the downloaded
            // file, or the unknown model name on any failure.
            bool result = false;
            // Same temp folder as DL_File_Path.
            string path = System.IO.Path.GetDirectoryName(Path.GetTempPath());

            try
            {
                Read read = new Read();
                // Read_Load is expected to leave pj_data.zip in the temp folder, which is checked
                // next.
                result = read.Read_Load(ipaddress);

                string model_name;
                model_name = Model_Identification.Model_Enum.Model_Name_Unknown;

                // The path joins with '/', which Windows file APIs accept the same as '\\'.
                if (result && Identification.Model_Identification_Processing(path + "/pj_data.zip"))
                { //結果を保存
                    model_name = Identification.FileModelName;
                    return model_name;
                }
                else
                {
                    return model_name;
                }

            }
            catch (Exception e)
            {
                // Any exception gives the unknown model name rather than throwing.
                return Model_Identification.Model_Enum.Model_Name_Unknown;
            }
            finally
            {
                // pj_data.zip is deleted on every path, so the temp copy does not remain after the
                // model name has been taken.
                if (File.Exists(path + "/pj_data.zip"))
                {
                    File.Delete(path + "/pj_data.zip");
                }
            }
        }
    }
}
