/*
 * Checks a typed password against the one read from a projector and writes the updated failure
 * count back to it. The caller fills the public fields before showing the dialog. Each failed
 * entry raises the count, builds and zips a new password file through Password, and sends it to
 * the projector at IPAddress with Write on a background task. The dialog ends with OK on a match
 * and Abort on the third failure. It ends with Cancel when the user cancels, a write fails, the
 * window is closed or the timeout fires.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace Projector_Data_Cloning_Application
{
    // Authentication setting to transition from filing process
    public class PasswordAuth : Form
    {
        // variables
        public string ProjectorName;
        public string ModelName;
        public string IPAddress;
        public string Password;
        public string Hint;
        public bool   bNoPassword;
        /// <summary>
        /// Failure count supplied by the caller; it is incremented here and written back to the
        /// projector, and reaching 3 ends the dialog with Abort.
        /// </summary>
        public int    ErrorCount;
        public Main   _main;
        /// <summary>
        /// bOK is set while an OK click is being handled and bCancel once Cancel is chosen; each
        /// button handler returns early if the other flag is set, and the timer does nothing while
        /// either is set.
        /// </summary>
        private bool  bOK;
        private bool  bCancel;
        private DateTime dt;
        // Authentication setting timeout timer
        private Timer timeoutTimer;

        // controls
        private System.ComponentModel.IContainer components = null;
        private Label label1;
        private Label label2;
        private Label label3;
        private Label label4;
        private Label label5;
        private Label label6;
        private TextBox textProjectorName;
        private TextBox textModelName;
        private TextBox textIPAddress;
        private Label label7;
        private TextBox textPassword;
        private Button btnOK;
        private Button btnCancel;
        private Label labelHint;

        private string TempPath = Path.GetDirectoryName(Path.GetTempPath());

        // constructor
        public PasswordAuth()
        {
            InitializeComponent();
        }
        // Dialog loading processing
        private void PasswordAuth_Load(object sender, EventArgs e)
        {
            textProjectorName.Text = ProjectorName;
            textModelName.Text = ModelName;
            textIPAddress.Text = IPAddress;
            textPassword.Text = "";
            labelHint.Text = "";

            // A count of 2 means the next failure is the last allowed, so the hint is shown at
            // once; e.g. a projector that already recorded two failures opens with the hint
            // visible.
            if (ErrorCount == 2)
            {
                labelHint.Text = "Hint: " + Hint;
            }
            // Start the timer
            dt = DateTime.Now;
            timeoutTimer = new Timer();
            timeoutTimer.Interval = 1000;
            timeoutTimer.Tick += new EventHandler(this.timeoutTimer_Tick);
            timeoutTimer.Start();
        }
        /// <summary>
        /// Runs once a second; TimeSpan.Minutes exceeds 1 once two full minutes have passed since
        /// Load, so at 2:00 elapsed the dialog closes with Cancel.
        /// </summary>
        private void timeoutTimer_Tick(object sender, EventArgs e)
        {
            // Check for elapsed time
            TimeSpan sub = DateTime.Now - dt;

            if( bOK || bCancel )
            {
                return;
            }
            if( sub.Minutes > 1 )
            {
                timeoutTimer.Stop();
                this.DialogResult = DialogResult.Cancel;
                this.Close();
            }
        }
        private void PasswordAuth_FormClosing(object sender, FormClosingEventArgs e)
        {
            // A close that came from neither button, such as the title bar close button, returns
            // Cancel; closes from the handlers keep the result they set.
            if ((bOK == false) && (bCancel == false))    // When closed using the close button at the top right of the dialog in its own right
            {
                this.DialogResult = DialogResult.Cancel; // Specify the return value here
            }
            // The timer created in Load is released on every close path.
            timeoutTimer.Dispose();
        }
        // At the time of authentication OK
        private async void btnOK_Click(object sender, EventArgs e)
        {
            if (bCancel == true)
            {
                return;
            }
            // Set before the awaits below so a Cancel click or timer tick during the projector
            // write is ignored.
            bOK = true;

            // Compare passwords
            if (0 != string.Compare(this.Password, textPassword.Text)) // incorrect
            {
                // Example: starting from 0, the first wrong entry gives 1 and a plain message, the
                // second gives 2 with the last-chance warning, and the third reaches 3 and ends
                // the dialog.
                ErrorCount++;
                if (ErrorCount < 3)
                {
                    if (ErrorCount == 2)
                    {
                        MsgBox.Show(this, "The password is incorrect. Please enter the correct password. If authentication fails once, it will be impossible to write to this projector.", "Projector Data Cloning Application", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    else
                    {
                        MsgBox.Show(this, "The password is incorrect. Please enter the correct password.", "Projector Data Cloning Application", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    // create a password file
                    Password pp = new Password();
                    pp.xml_ErrCnt = ErrorCount.ToString();
                    // CreatePasswordFile writes the XML with the password, hint and this count
                    // into the temp folder, and ZipFileFileCreation must follow because it moves
                    // that XML into the Cloning_Application subfolder and packs it into the zip.
                    if (pp.CreatePasswordFile(this.Password, Hint) == true)
                    {
                        // Zip Create password setting file
                        pp.ZipFileFileCreation();

                        // Write an xml file
                        this.Enabled = false;
                        // The form was disabled just above so no clicks arrive while
                        // Write_Password runs on a thread-pool task; the await resumes on the UI
                        // thread, where the form is enabled again.
                        Write write = new Write();
                        write._main = _main;
                        bool bRes = await System.Threading.Tasks.Task.Run(() => write.Write_Password(this.IPAddress));
                        this.Enabled = true;
                        // A failed write ends the dialog with Cancel instead of letting the user
                        // retry.
                        if (bRes == false)
                        {
                            DialogResult = DialogResult.Cancel;
                            Close();
                            return;
                        }
                    }
                    // After a recorded failure the field is cleared, the hint is shown and bOK is
                    // reset so the next OK click is handled.
                    textPassword.Text = "";
                    labelHint.Text = "Hint: " + Hint;
                    bOK = false;
                }
                else
                {
                    MsgBox.Show(this, "The password is incorrect. Setting of this projector is prohibited.", "Projector Data Cloning Application", MessageBoxButtons.OK, MessageBoxIcon.Error);

                    // create a password file
                    Password pp = new Password();
                    // The stored count is fixed at 3 rather than ErrorCount, so a caller count
                    // above 3 still writes 3.
                    pp.xml_ErrCnt = "3";
                    if (pp.CreatePasswordFile(this.Password, Hint) == true)
                    {
                        // Zip Create password setting file
                        pp.ZipFileFileCreation();

                        // Write an xml file
                        this.Enabled = false;
                        Write write = new Write();
                        write._main = _main;
                        bool bRes = await System.Threading.Tasks.Task.Run(() => write.Write_Password(this.IPAddress));
                        this.Enabled = true;
                        if (bRes == false)
                        {
                            DialogResult = DialogResult.Cancel;
                            Close();
                            return;
                        }
                    }
                    // Abort tells the caller that setting this projector is prohibited, which
                    // differs from a plain Cancel.
                    DialogResult = DialogResult.Abort;
                    Close();
                }
            }
            else // Compare passwords ok
            {
                // A correct entry writes to the projector only when failures were recorded,
                // resetting its count to 0; with no prior failures the dialog just returns OK.
                if (ErrorCount != 0)
                {
                    // create a password file
                    Password pp = new Password();
                    pp.xml_ErrCnt = "0";
                    if (pp.CreatePasswordFile(this.Password, Hint) == true)
                    {
                        //Zip Create password setting file
                        pp.ZipFileFileCreation();

                        // Write an xml file
                        this.Enabled = false;
                        Write write = new Write();
                        write._main = _main;
                        bool bRes = await System.Threading.Tasks.Task.Run(() => write.Write_Password(this.IPAddress));
                        this.Enabled = true;
                        if (bRes == false)
                        {
                            DialogResult = DialogResult.Cancel;
                            Close();
                            return;
                        }
                    }
                }
                DialogResult = DialogResult.OK;
                Close();
            }
        }
        // When authentication is cancelled
        private void btnCancel_Click(object sender, EventArgs e)
        {
            // Ignored while an OK click is in progress, so Cancel cannot interrupt a pending
            // write.
            if (bOK == true)
            {
                return;
            }
            bCancel = true;
            DialogResult = DialogResult.Cancel;
            Close();
        }

        // Clean up any resources being used
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        // Designer layout
        private void InitializeComponent()
        {
            this.label1 = new Label();
            this.label2 = new Label();
            this.label3 = new Label();
            this.label4 = new Label();
            this.label5 = new Label();
            this.label6 = new Label();
            this.textProjectorName = new TextBox();
            this.textModelName = new TextBox();
            this.textIPAddress = new TextBox();
            this.label7 = new Label();
            this.textPassword = new TextBox();
            this.btnOK = new Button();
            this.btnCancel = new Button();
            this.labelHint = new Label();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 12);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(89, 15);
            this.label1.TabIndex = 0;
            this.label1.Text = "Projector Name";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(12, 37);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(75, 15);
            this.label2.TabIndex = 3;
            this.label2.Text = "Model Name";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(12, 62);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(62, 15);
            this.label3.TabIndex = 6;
            this.label3.Text = "IP Address";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(117, 12);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(10, 15);
            this.label4.TabIndex = 1;
            this.label4.Text = ":";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(117, 37);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(10, 15);
            this.label5.TabIndex = 4;
            this.label5.Text = ":";
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(117, 62);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(10, 15);
            this.label6.TabIndex = 7;
            this.label6.Text = ":";
            // 
            // textProjectorName
            // 
            this.textProjectorName.BorderStyle = BorderStyle.None;
            this.textProjectorName.Location = new System.Drawing.Point(132, 12);
            this.textProjectorName.Margin = new Padding(3, 4, 3, 4);
            this.textProjectorName.Name = "textProjectorName";
            this.textProjectorName.ReadOnly = true;
            this.textProjectorName.Size = new System.Drawing.Size(182, 16);
            this.textProjectorName.TabIndex = 2;
            this.textProjectorName.TabStop = false;
            // 
            // textModelName
            // 
            this.textModelName.BorderStyle = BorderStyle.None;
            this.textModelName.Location = new System.Drawing.Point(132, 37);
            this.textModelName.Margin = new Padding(3, 4, 3, 4);
            this.textModelName.Name = "textModelName";
            this.textModelName.ReadOnly = true;
            this.textModelName.Size = new System.Drawing.Size(182, 16);
            this.textModelName.TabIndex = 5;
            this.textModelName.TabStop = false;
            // 
            // textIPAddress
            // 
            this.textIPAddress.BorderStyle = BorderStyle.None;
            this.textIPAddress.Location = new System.Drawing.Point(132, 62);
            this.textIPAddress.Margin = new Padding(3, 4, 3, 4);
            this.textIPAddress.Name = "textIPAddress";
            this.textIPAddress.ReadOnly = true;
            this.textIPAddress.Size = new System.Drawing.Size(182, 16);
            this.textIPAddress.TabIndex = 8;
            this.textIPAddress.TabStop = false;
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(12, 92);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(135, 15);
            this.label7.TabIndex = 9;
            this.label7.Text = "Please enter a password.";
            // 
            // textPassword
            // 
            this.textPassword.Location = new System.Drawing.Point(12, 110);
            this.textPassword.Margin = new Padding(3, 4, 3, 4);
            this.textPassword.MaxLength = 20;
            this.textPassword.Name = "textPassword";
            this.textPassword.Size = new System.Drawing.Size(307, 23);
            this.textPassword.TabIndex = 10;
            // 
            // btnOK
            // 
            this.btnOK.Location = new System.Drawing.Point(68, 172);
            this.btnOK.Margin = new Padding(3, 4, 3, 4);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(87, 29);
            this.btnOK.TabIndex = 12;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(188, 172);
            this.btnCancel.Margin = new Padding(3, 4, 3, 4);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(87, 29);
            this.btnCancel.TabIndex = 13;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new EventHandler(this.btnCancel_Click);
            // 
            // labelHint
            // 
            this.labelHint.AutoSize = true;
            this.labelHint.Location = new System.Drawing.Point(12, 137);
            this.labelHint.Name = "labelHint";
            this.labelHint.Size = new System.Drawing.Size(55, 15);
            this.labelHint.TabIndex = 11;
            this.labelHint.Text = "labelHint";
            // 
            // PasswordAuth
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(331, 221);
            this.Controls.Add(this.labelHint);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.textPassword);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.textIPAddress);
            this.Controls.Add(this.textModelName);
            this.Controls.Add(this.textProjectorName);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Font = new System.Drawing.Font("Yu Gothic UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Margin = new Padding(3, 4, 3, 4);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "PasswordAuth";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Password Authentication";
            this.FormClosing += new FormClosingEventHandler(this.PasswordAuth_FormClosing);
            this.Load += new EventHandler(this.PasswordAuth_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
