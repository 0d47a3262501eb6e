/*
 * Lets the user scan a range of IPv4 addresses for supported projectors. Four start-octet fields
 * and an end-octet field are checked as they are typed. IP_Check turns them into the octet strings
 * S1–S4 and an end value, and StartClick walks that range one address at a time. For each address,
 * Add_Discovery opens a PJCommand socket on a worker thread, and Discovery_Command reads three
 * model words into Model_ID. StartClick resolves a model name from Model_ID and raises Start with
 * IPAddr and ModelName set. CancelClick sets Stopper, which the loop checks before and after each
 * probe.
 */
using System;
using System.Threading.Tasks;
using Foundation;
using AppKit;
using Model_Identification;

namespace Cloning_Mac
{
    //*----------------------------------------------------------------------
    //*
    //* Class Name:
    //*	Manual Discovery
    //*
    //* Description:
    //*	Discovery function class
    //*
    //*----------------------------------------------------------------------
    public partial class ManualDiscovery : NSViewController
    {
        /// <summary>
        /// Filled by IP_Check with normalized octet text; StartClick builds every probed address
        /// from S1–S4, so IP_Check must succeed first.
        /// </summary>
        private String SIP, S1, S2, S3, S4;
        /// <summary>
        /// Upper bound for any typed octet; larger values are cleared as they are entered.
        /// </summary>
        private const int Max_Octet = 254;
        /// <summary>
        /// Set by CancelClick and polled by StartClick's loop; cleared whenever the scan stops or
        /// finishes.
        /// </summary>
        private bool Stopper = false;
        /// <summary>
        /// Connection for the address currently probed; created by Add_Discovery and read by
        /// Discovery_Command.
        /// </summary>
        private PJCommand PJCommand;
        public string IPAddr { get; set; } = "";
        public string ModelName { get; set; } = "";
        /// <summary>
        /// Sum of the three model words read by Discovery_Command.
        /// </summary>
        private int Command;
        /// <summary>
        /// Hex identifier built by Discovery_Command from four digits per word, e.g. words 0x12AB,
        /// 0x0003, 0x0040 give "12AB00030040".
        /// </summary>
        private string Model_ID = "";

        public bool PageState { get; set; }

        private NSViewController _presentor;
        /// <summary>
        /// Must be set by the code that presents this sheet before CloseSheet is called.
        /// </summary>
        public NSViewController Presentor
        {
            get { return _presentor; }
            set { _presentor = value; }
        }

        public ManualDiscovery(IntPtr handle) : base(handle)
        {
            _presentor = Presentor;
        }


        //---------------------------------
        // Functions when screen is displayed
        //---------------------------------        
        public override void ViewWillAppear()
        {
            base.ViewWillAppear();
            //Cancel cannot be pressed during Search process
            CancelButton.Enabled = false;

            //Specifies the maximum number of lines for the entry field
            S_IPBox1.MaximumNumberOfLines = 3;
            S_IPBox2.MaximumNumberOfLines = 3;
            S_IPBox3.MaximumNumberOfLines = 3;
            S_IPBox4.MaximumNumberOfLines = 3;
            E_IP1.MaximumNumberOfLines = 3;
            E_IP2.MaximumNumberOfLines = 3;
            E_IP3.MaximumNumberOfLines = 3;
            E_IP.MaximumNumberOfLines = 3;

            //Initial status of discover display
            Status_Label.StringValue = "";

            //Process for keypress
            S_IPBox1.Changed += (sender, e) =>
            {
                // Every edit disables Start until editing ends. An empty or non-numeric entry
                // makes int.Parse throw, so the field is cleared. A value of 100 or more, which
                // needs three digits, moves focus to the next octet field.
                StartButton.Enabled = false;
                try
                {
                    int num = int.Parse(S_IPBox1.StringValue);
                    if (num < 0 | num > Max_Octet) { S_IPBox1.StringValue = ""; }
                    else if (num >= 100)
                    {
                        S_IPBox2.BecomeFirstResponder();
                    }
                }
                catch { S_IPBox1.StringValue = ""; }
            };
            // CancelButton is enabled only while a scan runs, so edits ending during a scan change
            // nothing. Otherwise Start is re-enabled and a valid octet is copied into E_IP1, the
            // end address's first-octet field, since the end address always shares the start's
            // first three octets.
            S_IPBox1.EditingEnded += (sender, e) =>
            {
                //Cancelダメ
                if (CancelButton.Enabled) { return; }
                StartButton.Enabled = true;
                try
                {
                    int num = int.Parse(S_IPBox1.StringValue);
                    if (num < 0 | num > Max_Octet) { S_IPBox1.StringValue = ""; }
                    else { E_IP1.StringValue = S_IPBox1.StringValue; }
                }
                catch { S_IPBox1.StringValue = ""; }
            };

            S_IPBox2.Changed += (sender, e) =>
            {
                StartButton.Enabled = false;
                try
                {
                    int num = int.Parse(S_IPBox2.StringValue);
                    if (num < 0 | num > Max_Octet) { S_IPBox2.StringValue = ""; }
                    else if (num >= 100)
                    {
                        S_IPBox3.BecomeFirstResponder();
                    }
                }
                catch { S_IPBox2.StringValue = ""; }
            };
            S_IPBox2.EditingEnded += (sender, e) =>
            {
                //Cancelダメ
                if (CancelButton.Enabled) { return; }
                StartButton.Enabled = true;
                try
                {
                    int num = int.Parse(S_IPBox2.StringValue);
                    if (num < 0 | num > Max_Octet) { S_IPBox2.StringValue = ""; }
                    else { E_IP2.StringValue = S_IPBox2.StringValue; }
                }
                catch { S_IPBox2.StringValue = ""; }
            };

            S_IPBox3.Changed += (sender, e) =>
            {
                StartButton.Enabled = false;
                try
                {
                    int num = int.Parse(S_IPBox3.StringValue);
                    if (num < 0 | num > Max_Octet) { S_IPBox3.StringValue = ""; }
                    else if (num >= 100)
                    {
                        S_IPBox4.BecomeFirstResponder();
                    }
                }
                catch { S_IPBox3.StringValue = ""; }
            };
            S_IPBox3.EditingEnded += (sender, e) =>
            {
                //Cancelダメ
                if (CancelButton.Enabled) { return; }
                StartButton.Enabled = true;
                try
                {
                    int num = int.Parse(S_IPBox3.StringValue);
                    if (num < 0 | num > Max_Octet) { S_IPBox3.StringValue = ""; }
                    else { E_IP3.StringValue = S_IPBox3.StringValue; }
                }
                catch { S_IPBox3.StringValue = ""; }
            };

            S_IPBox4.Changed += (sender, e) =>
            {
                StartButton.Enabled = false;
                try
                {
                    int num = int.Parse(S_IPBox4.StringValue);
                    if (num < 0 | num > Max_Octet) { S_IPBox4.StringValue = ""; }
                    else if (num >= 100)
                    {
                        // The fourth start octet hands focus to the end-octet field rather than to
                        // another start field.
                        E_IP.BecomeFirstResponder();
                    }
                }
                catch { S_IPBox4.StringValue = ""; }
            };
            S_IPBox4.EditingEnded += (sender, e) =>
            {
                //Cancelダメ
                if (CancelButton.Enabled) { return; }
                StartButton.Enabled = true;
                try
                {
                    int num = int.Parse(S_IPBox4.StringValue);
                    // The last start octet is not copied anywhere, because the end address takes
                    // its last octet from E_IP.
                    if (num < 0 | num > Max_Octet) { S_IPBox4.StringValue = ""; }
                }
                catch { S_IPBox4.StringValue = ""; }
            };

            E_IP.Changed += (sender, e) =>
            {
                StartButton.Enabled = false;
                try
                {
                    int num = int.Parse(E_IP.StringValue);
                    if (num < 0 | num > Max_Octet) { E_IP.StringValue = ""; }
                    else if (num >= 100)
                    {
                        // A three-digit end octet wraps focus back to the first start field.
                        S_IPBox1.BecomeFirstResponder();
                    }
                }
                catch { E_IP.StringValue = ""; }
            };
            E_IP.EditingEnded += (sender, e) =>
            {
                //Cancelダメ
                if (CancelButton.Enabled) { return; }
                StartButton.Enabled = true;
                try
                {
                    int num = int.Parse(E_IP.StringValue);
                    if (num < 0 | num > Max_Octet) { E_IP.StringValue = ""; }
                }
                catch { E_IP.StringValue = ""; }
            };
        }


        //---------------------------------
        // Functions when screen closes
        //---------------------------------        
        public override void ViewDidDisappear()
        {
            // PageState becomes true once the sheet has left the screen; nothing in this class
            // sets it back.
            PageState = true;
        }


        //---------------------------------
        // Display screen close process
        //---------------------------------       
        public void CloseSheet()
        {
            Presentor.DismissViewController(this);
        }


        //---------------------------------
        // Function to determine overflow of keypress
        //---------------------------------
        public void textFieldShouldReturn(NSTextField textField)
        {
            textField.ResignFirstResponder();
        }


        //---------------------------------
        // IP Address Decimal Check Process
        //---------------------------------
        private bool IP_Check()
        {
            // TryParse followed by ToString normalizes each octet, e.g. "010" becomes "10"; any
            // non-numeric field fails the check.
            if (!int.TryParse(S_IPBox1.StringValue, out int num)) { return false; };
            S1 = num.ToString();
            if (!int.TryParse(S_IPBox2.StringValue, out num)) { return false; };
            S2 = num.ToString();
            if (!int.TryParse(S_IPBox3.StringValue, out num)) { return false; };
            S3 = num.ToString();
            if (!int.TryParse(S_IPBox4.StringValue, out num)) { return false; };
            S4 = num.ToString();

            SIP = S1 + "." + S2 + "." + S3 + "." + S4;
            if (!System.Net.IPAddress.TryParse(SIP, out System.Net.IPAddress ip)) { return false; };

            if (!int.TryParse(E_IP.StringValue, out num)) { return false; };
            string end = num.ToString();

            // The end address reuses the start's first three octets, so a scan only ever varies
            // the last octet.
            string eip = S1 + "." + S2 + "." + S3 + "." + end;
            if (!System.Net.IPAddress.TryParse(eip, out System.Net.IPAddress ip2)) { return false; };
            if (int.Parse(S4) > int.Parse(end)) { return false; };
            return true;
        }


        //---------------------------------
        // Search processing
        //--------------------------------- 
        private bool Add_Discovery(string IPAddr)
        {
            //Judgment flag
            bool Ret = false;

            //Create connection instance
            PJCommand = new PJCommand(IPAddr);

            //Socket creation
            if (PJCommand.PJCommand_init() == false) { return Ret; }

            //Model information acquisition
            if (Discovery_Command()) { Ret = true; };
            // The socket is closed whether or not discovery succeeded; when PJCommand_init fails
            // the method has already returned.
            PJCommand.Close_Socket();
            return Ret;
        }

        public bool Discovery_Command()
        {
            //Judgment flag
            bool Ret = false;

            //Acquired data storage variable
            ushort data = 0x0000;

            Command = 0;
            Model_ID = "";

            // Refuses to query when no connection or socket exists, as when called before
            // Add_Discovery.
            if (PJCommand == null || PJCommand.GetSocket() == null) { return Ret; }

            // This first get only has to succeed; its value is not added to Command or Model_ID.
            if (!PJCommand.Command_Get((int)E3WU_Cloning.Cloning_transfer_mode, ref data)) { return Ret; }
            if (!PJCommand.Command_Get((int)Projector.Model_Judge1005, ref data)) { return Ret; }
            Command = Command + data;
            // X4 writes each word as four uppercase hex digits, e.g. 0x12AB gives "12AB", so
            // Model_ID is twelve characters once all three words succeed.
            Model_ID = Model_ID + data.ToString("X4");
            data = 0;

            if (!PJCommand.Command_Get((int)Projector.Model_Judge1006, ref data)) { return Ret; }
            Command = Command + data;
            Model_ID = Model_ID + data.ToString("X4");
            data = 0;

            if (!PJCommand.Command_Get((int)Projector.Model_Judge1007, ref data)) { return Ret; }
            // The third word must also pass ViewController.OEM_ID_Check, or the device is rejected
            // even though it answered.
            if (!ViewController.OEM_ID_Check(data)) { return Ret; }
            Command = Command + data;
            Model_ID = Model_ID + data.ToString("X4");

            Ret = true;
            return Ret;
        }

        //---------------------------------
        // Screen Ui processing during search processing
        //---------------------------------
        public void UIStatus(bool status)
        {
            // Only the five input fields are toggled; the copied fields E_IP1–E_IP3 are left as
            // they are.
            S_IPBox1.Editable = status;
            S_IPBox2.Editable = status;
            S_IPBox3.Editable = status;
            S_IPBox4.Editable = status;
            E_IP.Editable = status;
        }

        //---------------------------------
        // Bit judgment processing
        //---------------------------------
        public bool FlagCatch(int val)
        {
            bool Ret = false;
            int CL = 0x00000010;

            if ((CL & val) != 0) { }

            return Ret;
        }


        //---------------------------------
        // Delegate event processing
        //---------------------------------
        public EventHandler Start;
        //Search processing is started
        internal void IStartClick()
        {
            // Subscribers read IPAddr and ModelName after this call, so both must be set before it
            // is raised.
            Start?.Invoke(this, EventArgs.Empty);
        }


        //---------------------------------
        // Cancel button operation
        //--------------------------------- 
        partial void CancelClick(NSButton sender)
        {
            // The scan stops at its next Stopper check, so a probe already under way finishes
            // first.
            Stopper = true;
            progressBar1.NIntValue = 0;
            Status_Label.StringValue = "Canceled";
        }


        //---------------------------------
        // Setting completion button operation
        //---------------------------------
        partial void CloseClick(NSObject sender)
        {
            CloseSheet();
        }


        //---------------------------------
        // Search button operation
        //--------------------------------- 
        async partial void StartClick(NSObject sender)
        {
            // Validation also fills S1–S4, which the loop below depends on.
            if (!IP_Check())
            {
                MainWindowDelegate.ShowModal("", "The entered content is invalid.");
                return;
            }

            StartButton.Enabled = false;
            CancelButton.Enabled = true;
            CloseButton.Enabled = false;

            UIStatus(false);
            Status_Label.StringValue = "Checking...";

            // Inclusive count of addresses to probe: last octets 10 to 20 give 11, and the
            // progress bar's maximum is set to match.
            int search = int.Parse(E_IP.StringValue) - int.Parse(S_IPBox4.StringValue) + 1;
            progressBar1.MinValue = 0;
            progressBar1.MaxValue = search;
            progressBar1.NIntValue = 0;
            try
            {

                ModelName = "";
                bool ListCheck = false;

                for (int i = 0; i < search; i = i + 1)
                {

                    // Cancel seen before a probe leaves progress at the current position and
                    // returns; the finally block still restores the controls.
                    if (Stopper)
                    {
                        Status_Label.StringValue = "Canceled";
                        progressBar1.NIntValue = i + 1;
                        Stopper = false;
                        return;
                    }
                    int Num_S4 = int.Parse(S4) + i;
                    // IPAddr is the public property; it is set before the worker runs because
                    // Add_Discovery reads it there and Start subscribers read it afterward.
                    IPAddr = S1 + "." + S2 + "." + S3 + "." + Num_S4.ToString();
                    Status_Label.StringValue = "Checking... " + IPAddr;

                    //Parallel processing
                    await Task.Run(() =>
                    {
                        // Add_Discovery blocks on network I/O, so it runs on a worker thread while
                        // the UI thread awaits it.
                        if (Add_Discovery(IPAddr)) { ListCheck = true; }
                    });

                    // Cancel seen after a probe resets progress to 0 and discards that probe's
                    // result.
                    if (Stopper)
                    {
                        Status_Label.StringValue = "Canceled";
                        progressBar1.NIntValue = 0;
                        Stopper = false;
                        return;
                    }

                    //Registration if the target projector is successful
                    if (ListCheck)
                    {
                        // Name lookup falls back in order: built-in Model_Check, then the
                        // auto_Table cache, then the projector's settings file, whose answer is
                        // added to auto_Table for later matches.
                        ModelName = Model_Check.Model_Check_string(Model_ID);
                        if (ModelName.Equals(Model_Enum.Model_Name_Unknown))
                        {
                            if (ViewController.auto_Table.Model_ID_Table_Check_bool(Model_ID))
                            {
                                ModelName = ViewController.auto_Table.Model_Table_Check_string(Model_ID);
                            }
                            else
                            {
                                //Text file model name parallel acquisition
                                ModelName = await Task.Run(() =>
                                {
                                    return ViewController.Read_Setting_File(IPAddr);
                                });
                                ViewController.auto_Table.Model_Table_Add(ModelName, Model_ID);
                            }
                        }

                        //Discovery processing
                        IStartClick();
                        // Reset so the next address is judged only by its own probe.
                        ListCheck = false;
                    }
                    progressBar1.NIntValue = i + 1;
                }
            }
            catch (Exception ex)
            {
                // An exception ends the scan after showing its message; controls are restored, but
                // the status is not set to Completed.
                MainWindowDelegate.ShowModal("", ex.Message);
                return;
            }
            finally
            {
                // Runs on every exit, including the cancel returns, to restore the idle controls
                // and clear Stopper.
                StartButton.Enabled = true;
                CancelButton.Enabled = false;
                CloseButton.Enabled = true;
                Stopper = false;
                UIStatus(true);
            }

            // Reached only when every address in the range has been probed without cancel or
            // error.
            Status_Label.StringValue = "Completed";
        }
    }
}
