/*
 * Lets the user enter a start IPv4 address and an end value for its last octet, probes each
 * address in that range one at a time, and adds each projector that answers with a known model to
 * the Main form's list. The first three start octets are mirrored into read-only end boxes, so
 * only the last octet varies across the range. Start_ClickAsync checks the input with IP_Check,
 * then runs Add_Discovery for each address on a worker task. Add_Discovery opens a PJCommand
 * connection, and Discovery_Command uses it to fill the shared Model_ID field. Back on the UI
 * thread, Model_ID is resolved to a model name and passed to Main, while the Process and Stopper
 * flags handle closing and cancelling during a scan.
 */
using System;
using System.Windows.Forms;
using Model_Identification;
using System.Threading.Tasks;

namespace Projector_Data_Cloning_Application
{
    public partial class Add_projector : Form
    {
        /// <summary>
        /// Owner form that receives each found projector, sorts its list after a scan, and supplies
        /// the OEM ID check used during discovery.
        /// </summary>
        Main main;
        /// <summary>
        /// SIP and S1 to S4 are written only by IP_Check, and the scan loop builds its addresses
        /// from S1 to S4, so IP_Check must succeed first. Each value is passed through an int, so a
        /// box holding "007" is stored as "7".
        /// </summary>
        String SIP = "";
        String S1 = "";
        String S2 = "";
        String S3 = "";
        String S4 = "";
        /// <summary>
        /// Process is true for the whole scan, and FormClosing refuses to close while it is set.
        /// Stopper is set by Cancel_Click, checked by the scan loop before and after each probe,
        /// and cleared when the scan ends.
        /// </summary>
        bool Process;
        bool Stopper;
        /// <summary>
        /// Command and Model_ID are filled by Discovery_Command on the worker task and read by the
        /// UI thread only after that task has been awaited.
        /// </summary>
        int Command;
        string Model_ID = "";
        /// <summary>
        /// Replaced by a new connection object for every probed address in Add_Discovery.
        /// </summary>
        PJCommand PJCommand;
        public Add_projector(Main _main)
        {
            main = _main;
            InitializeComponent();
        }

        /// <summary>
        /// Setting MaximumSize and MinimumSize to the current size fixes the dialog's size. Cancel
        /// stays disabled until a scan starts.
        /// </summary>
        private void Add_projector_Load(object sender, EventArgs e)
        {
            this.Text = "Manual Discovery";
            this.MaximumSize = this.Size;
            this.MinimumSize = this.Size;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            Cancel.Enabled = false;
            S_IPBox1.MaxLength = 3;
            S_IPBox2.MaxLength = 3;
            S_IPBox3.MaxLength = 3;
            S_IPBox4.MaxLength = 3;
            E_IP1.MaxLength = 3;
            E_IP2.MaxLength = 3;
            E_IP3.MaxLength = 3;
            E_IP.MaxLength = 3;
            Status_Label.Text = "";       
        }

        private void S_IPBox1_KeyPress(object sender, KeyPressEventArgs e)
        {
            if ((e.KeyChar < '0' || e.KeyChar > '9') && e.KeyChar != 0x08)
            {//数値と BackSpace 以外の時は、イベントをキャンセルする
                e.Handled = true;
            }
        }

        private void S_IPBox2_KeyPress(object sender, KeyPressEventArgs e)
        {
            if ((e.KeyChar < '0' || e.KeyChar > '9') && e.KeyChar != 0x08)
            {//数値と BackSpace 以外の時は、イベントをキャンセルする
                e.Handled = true;
            }
        }

        private void S_IPBox3_KeyPress(object sender, KeyPressEventArgs e)
        {
            if ((e.KeyChar < '0' || e.KeyChar > '9') && e.KeyChar != 0x08)
            {//数値と BackSpace 以外の時は、イベントをキャンセルする
                e.Handled = true;
            }
        }

        private void S_IPBox4_KeyPress(object sender, KeyPressEventArgs e)
        {
            if ((e.KeyChar < '0' || e.KeyChar > '9') && e.KeyChar != 0x08)
            {//数値と BackSpace 以外の時は、イベントをキャンセルする
                e.Handled = true;
            }
        }

        private void E_IP_KeyPress(object sender, KeyPressEventArgs e)
        {
            if ((e.KeyChar < '0' || e.KeyChar > '9') && e.KeyChar != 0x08)
            {//数値と BackSpace 以外の時は、イベントをキャンセルする
                e.Handled = true;
            }
        }

        /// <summary>
        /// Arrow keys move focus along the chain S_IPBox1, S_IPBox2, S_IPBox3, S_IPBox4, E_IP,
        /// selecting the target's text so that typing replaces it. Left from the first box goes to
        /// Close, and Right from E_IP goes to Start.
        /// </summary>
        private void S_IPBox1_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
            switch (e.KeyCode)
            {
                case Keys.Left:
                    Close_Form.Focus();
                    break;
                case Keys.Right:
                    S_IPBox2.Focus();
                    S_IPBox2.SelectAll();
                    break;
                default:
                    break;
            }
        }

        private void S_IPBox2_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
            switch (e.KeyCode)
            {
                case Keys.Left:
                    S_IPBox1.Focus();
                    S_IPBox1.SelectAll();
                    break;
                case Keys.Right:
                    S_IPBox3.Focus();
                    S_IPBox3.SelectAll();
                    break;
                default:
                    break;
            }
        }

        private void S_IPBox3_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
            switch (e.KeyCode)
            {
                case Keys.Left:
                    S_IPBox2.Focus();
                    S_IPBox2.SelectAll();
                    break;
                case Keys.Right:
                    S_IPBox4.Focus();
                    S_IPBox4.SelectAll();
                    break;
                default:
                    break;
            }
        }

        private void S_IPBox4_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
            switch (e.KeyCode)
            {
                case Keys.Left:
                    S_IPBox3.Focus();
                    S_IPBox3.SelectAll();
                    break;
                case Keys.Right:
                    E_IP.Focus();
                    E_IP.SelectAll();
                    break;
                default:
                    break;
            }
        }

        private void E_IP_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {

            switch (e.KeyCode)
            {
                case Keys.Left:
                    S_IPBox4.Focus();
                    S_IPBox4.SelectAll();
                    break;
                case Keys.Right:
                    Start.Focus();
                    break;
                default:
                    break;
            }

        }

        /// <summary>
        /// Scans the range one address at a time, awaiting each probe so the form stays responsive.
        /// Any exit, whether cancel, exception or completion, passes through the finally block,
        /// which re-enables Start.
        /// </summary>
        private async void Start_ClickAsync(object sender, EventArgs e)
        {   
            bool ListCheck;
            if (!IP_Check())
            {
                MsgBox.Show(this, "The entered content is invalid.", "Projector Data Cloning Application", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            Start.Enabled = false;
            Process = true;
            Cancel.Enabled = true;
            Status_Label.Text = "Checking...";
            // The range size counts both ends. For example, a start last octet of 10 and an end of
            // 20 gives 20 - 10 + 1 = 11 probes, which is also the progress bar's maximum.
            int search = int.Parse(E_IP.Text) - int.Parse(S_IPBox4.Text);
            search++;
            progressBar1.Minimum = 0;
            progressBar1.Maximum = search;
            progressBar1.Value = 0;
            try
            {
                string Search_Model_Name="";
                ListCheck = false;
                for (int i = 0; i < search; i++)
                {
                    // Cancel is seen only between probes, because a probe already running on the
                    // worker task is left to finish.
                    if (Stopper)
                    {
                        Status_Label.Text = "Canceled";
                        progressBar1.Value = 0;
                        Stopper = false;
                        return;
                    }
                    Int32 searchIP4 = int.Parse(S4) + i;
                    String IPAddr = S1 + "." + S2 + "." + S3 + "." + searchIP4;
                    Status_Label.Text = "Checking... " + IPAddr;
                    // ListCheck is captured by the lambda and set on the worker thread. It is read
                    // only after the await returns.
                    await Task.Run(() =>
                    {
                        if (Add_Discovery(IPAddr))
                        {
                            ListCheck = true;
                        }
                        return;
                    });
                    // Checked again after the await so that a cancel pressed during a slow probe
                    // stops the scan before this address is added.
                    if (Stopper)
                    {
                        Status_Label.Text = "Canceled";
                        progressBar1.Value = 0;
                        Stopper = false;
                        return;
                    }
                    if (ListCheck)
                    {
                        // The name is looked up first from Model_ID in the built-in check, then in
                        // Main.auto_Table. Only if both fail is it read from the device.
                        Search_Model_Name = Model_Check.Model_Check_string(Model_ID);
                        if (Search_Model_Name.Equals(Model_Enum.Model_Name_Unknown))                   //既存テーブルにModel_IDが存在しないかを確認
                        {
                            if (Main.auto_Table.Model_ID_Table_Check_bool(Model_ID))
                            {
                                Search_Model_Name = Main.auto_Table.Model_Table_Check_string(Model_ID);
                            }
                            else
                            {
                                // The device read runs on a worker task, and its result is stored
                                // under this Model_ID. A later probe that finds the same ID then
                                // resolves it from the table without reading the device again.
                                Search_Model_Name = await Task.Run(() =>
                                {
                                    return Main.Read_Setting_File(IPAddr);
                                });
                                Main.auto_Table.Model_Table_Add(Search_Model_Name, Model_ID);
                            }
                        }
                        // An address is added to Main's list only when a model name was found.
                        // Projectors whose name stays unknown are skipped without any message.
                        if (!(Search_Model_Name.Equals(Model_Enum.Model_Name_Unknown)))
                        {
                            main.ManualDiscovery_Add(IPAddr, Search_Model_Name);

                        }
                        // Reset so the next address starts with no result carried over from this
                        // one.
                        ListCheck = false;
                    }
                    // Progress advances even for addresses that did not answer, so the bar ends at
                    // its maximum after the last probe.
                    progressBar1.Value = (i + 1);
                }
            }
            catch (Exception ex)
            {
                // An exception from any probe or lookup ends the whole scan. The finally block
                // still sorts the list and resets the buttons and flags.
                MsgBox.Show(this, ex.Message, "Projector Data Cloning Application", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            finally
            {
                // The list is sorted once, after the loop or its cancel, rather than after each add.
                main.SortList();
                Start.Enabled = true;
                Cancel.Enabled = false;
                Stopper = false;
                Process = false;
            }
            // Reached only when the loop runs to its end, since both the cancel path and the
            // exception path return before this line.
            Status_Label.Text = "Completed";
            return;
        }

        /// <summary>
        /// Returns false as soon as any box is empty or not a number, leaving S1 to S4 partly
        /// updated. On success, S1 to S4 and SIP hold the normalized start address.
        /// </summary>
        private bool IP_Check()
        {
            Int32 Int_c;
            if (!Int32.TryParse(S_IPBox1.Text, out Int_c))
            {
                return false;
            }
            S1 = Int_c.ToString();
            if (!Int32.TryParse(S_IPBox2.Text, out Int_c))
            {
                return false;
            }
            S2 = Int_c.ToString();
            if (!Int32.TryParse(S_IPBox3.Text, out Int_c))
            {
                return false;
            }
            S3 = Int_c.ToString();
            if (!Int32.TryParse(S_IPBox4.Text, out Int_c))
            {
                return false;
            }
            S4 = Int_c.ToString();
            SIP = S1 + "." + S2 + "." + S3 + "." + S4;
            System.Net.IPAddress SIPAddr;
            if (!System.Net.IPAddress.TryParse(SIP, out SIPAddr))
            {
                return false;
            }
            if (!Int32.TryParse(E_IP.Text, out Int_c))
            {
                return false;
            }
            String E4 = Int_c.ToString();
            if (!System.Net.IPAddress.TryParse(SIP, out SIPAddr))
            {
                return false;
            }
            // The end octet must be at least the start's last octet. When they are equal, the scan
            // probes exactly one address.
            if (int.Parse(S4) > int.Parse(E4))
            {
                return false;
            }
            return true;
        }

        private void Close_Form_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Blocks closing while a scan is in progress. Otherwise it disposes the form as it closes.
        /// </summary>
        private void Add_projector_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (Process)
            {
                MsgBox.Show(this, "You can not close the form until processing is complete.", "Projector Data Cloning Application", MessageBoxButtons.OK, MessageBoxIcon.Error);
                e.Cancel = true;
                return;
            }
            Dispose();
        }

        /// <summary>
        /// Only sets the flag and resets the display. The running probe finishes, and the loop
        /// stops at its next check.
        /// </summary>
        private void Cancel_Click(object sender, EventArgs e)
        {
            Stopper = true;
            progressBar1.Value = 0;
            Status_Label.Text = "Canceled";
        }

        /// <summary>
        /// Returns true only when the connection opens and Discovery_Command reads a full model ID.
        /// If opening fails, it returns false without calling Close_Socket.
        /// </summary>
        private bool Add_Discovery(string IPAddr)
        {
            bool result = false;
            PJCommand = new PJCommand(IPAddr);

            if (!PJCommand.PJCommand_init())
            {
                return result;
            }
            if (Discovery_Command())
            {
                result = true;
            }
            PJCommand.Close_Socket();
            return result;
        }


        private void S_IPBox1_TextChanged(object sender, EventArgs e)
        {
            // Mirrors this octet into the read-only end box, so the end address always shares the
            // start's first three octets.
            E_IP1.Text = S_IPBox1.Text;
            if (S_IPBox1.Text.Length > 0)
            {
                // KeyPress allows only digits and backspace, but pasted text is not filtered; text
                // that is no number is left for IP_Check to refuse at Start.
                if (int.TryParse(S_IPBox1.Text, out int octet) && octet > 255)
                {
                    // Assigning Text raises TextChanged again. That nested call sees "255", which
                    // passes the check and has length 3, so focus moves on to the next box.
                    S_IPBox1.Text = "255";
                }
                // A third digit moves focus forward automatically, so a full address can be typed
                // without pressing Tab.
                if (S_IPBox1.Text.Length == 3)
                {
                    S_IPBox2.Focus();
                    S_IPBox2.SelectAll();
                }
            }
        }

        private void S_IPBox2_TextChanged(object sender, EventArgs e)
        {
            E_IP2.Text = S_IPBox2.Text;
            if (S_IPBox2.Text.Length > 0)
            {
                if (int.TryParse(S_IPBox2.Text, out int octet) && octet > 255)
                {
                    S_IPBox2.Text = "255";
                }
                if (S_IPBox2.Text.Length == 3)
                {
                    S_IPBox3.Focus();
                    S_IPBox3.SelectAll();
                }
            }
        }

        private void S_IPBox3_TextChanged(object sender, EventArgs e)
        {
            E_IP3.Text = S_IPBox3.Text;
            if (S_IPBox3.Text.Length > 0)
            {
                if (int.TryParse(S_IPBox3.Text, out int octet) && octet > 255)
                {
                    S_IPBox3.Text = "255";
                }
                if (S_IPBox3.Text.Length == 3)
                {
                    S_IPBox4.Focus();
                    S_IPBox4.SelectAll();
                }
            }
        }

        private void S_IPBox4_TextChanged(object sender, EventArgs e)
        {
            if (S_IPBox4.Text.Length > 0)
            {
                // The last octet and the end value are capped at 254 rather than 255.
                if (int.TryParse(S_IPBox4.Text, out int octet) && octet > 254)
                {
                    S_IPBox4.Text = "254";
                }
                if (S_IPBox4.Text.Length == 3)
                {
                    E_IP.Focus();
                    E_IP.SelectAll();
                }
            }
        }

        private void E_IP_TextChanged(object sender, EventArgs e)
        {
            if (E_IP.Text.Length > 0)
            {
                if (int.TryParse(E_IP.Text, out int octet) && octet > 254)
                {
                    E_IP.Text = "254";
                }
                if (E_IP.Text.Length == 3)
                {
                    // Puts the caret after the third digit, because E_IP is the last box and focus
                    // does not move on.
                    E_IP.SelectionStart = 3;
                }
            }
        }

        /// <summary>
        /// １０２３コマンド
        /// </summary>
        public bool Discovery_Command()
        {
            // Issues the queries in a fixed order and stops at the first failure. Model_ID is
            // built only from the last three replies, and the first reply is not added to it.
            bool Connection = false;
            UInt16 Wdata = 0;                   //Command取得用の変数
            Command = 0;
            Model_ID = "";
            if (PJCommand == null || PJCommand.GetSocket() == null)
            {
                return Connection;
            }

            // This query's reply value is not used. Its success alone is required before the model
            // queries are sent.
            if (!PJCommand.Command_Get((int)E3WU_Cloning.Cloning_transfer_mode, ref Wdata))
            {
                return false;
            }

            if (!PJCommand.Command_Get((int)Projector.Model_Judge1005, ref Wdata))
            {
                return Connection;
            }
            // Each 16-bit reply is added as four uppercase hex digits. For example, 0x1A2B adds
            // "1A2B", so a full Model_ID has 12 characters, while Command holds the plain sum of
            // the three words.
            Model_ID += Wdata.ToString("X4");
            Command += Wdata;
            Wdata = 0;

            if (!PJCommand.Command_Get((int)Projector.Model_Judge1006, ref Wdata))
            {
                return Connection;
            }
            Command += Wdata;
            Model_ID += Wdata.ToString("X4");
            Wdata = 0;

            if (!PJCommand.Command_Get((int)Projector.Model_Judge1007, ref Wdata))
            {
                return Connection;
            }
            // The third word must pass Main's OEM ID check. Otherwise the device counts as not
            // found, even though two model words were already read.
            if (!main.OEM_ID_Check(Wdata))
            {
                return Connection;
            }
            Command += Wdata;
            Model_ID += Wdata.ToString("X4");
            Connection = true;

            return Connection;              //「true」はモデル情報取得が取得できた

        }

        /// <summary>
        /// フラグを判別して、対応機器とBlendingCloningの対応状況を返す。
        /// </summary>
        /// <param name="val">使用しているプロジェクタ</param>
        /// <returns>使用しているプロジェクタ</returns>
        public bool FlagCatch(int val)
        {
            MessageBox.Show("受信：" + val);
            bool response = false;

            //１０のチェックビット
            //0000 0000 0001 0000
            int CL = 0x0010;

            // Tests bit 4 (mask 0x0010). For example, val 0x13 gives 0x10 & 0x13 = 0x10, which is
            // nonzero, so the first message is shown. The binary text is padded to at least 8
            // digits, so larger values show more.
            MessageBox.Show("Int CL=" + Convert.ToString(CL, 2).PadLeft(8, '0') + "\n2進数=" + Convert.ToString(val, 2).PadLeft(8, '0'));
            //ビット演算を行って
            if ((CL & val) != 0)
            {
                MessageBox.Show("このモデルはE3です。");
                return response;
            }

            MessageBox.Show("Cloning非対応機種");
            // response is never changed after its initial false, so both branches return false.
            return response;
        }
    }
} // namespace Projector_Data_Cloning_Application
