/*
 * Shows a dialog that sets a new projector password after checking the current one, and writes the
 * result to the projector as a password file. The caller fills the public fields and shows the
 * dialog. On OK the input is checked, then the current password is compared with Password. Each
 * miss raises ErrorCount and writes that count back through Write.Write_Password on a background
 * task, and the third miss writes a locked file and closes with Abort. A match, or no existing
 * password, writes the new password with the count reset and closes with OK. An idle timer closes
 * the dialog as Cancel after two minutes.
 */
using System;
using System.Windows.Forms;
using System.Threading.Tasks;

namespace Projector_Data_Cloning_Application {
    public partial class PasswordSet : Form {
        /// <summary>
        /// The caller sets these before showing the dialog. Password must not be null, since Load
        /// reads its length, and an empty Password means no password has been set yet.
        /// </summary>
        public string ProjectorName;
        public string ModelName;
        public string IPAddress;
        public string Password;
        public string Hint;
        /// <summary>
        /// Load sets this to true when Password is empty. The current-password box is then
        /// disabled, and both the blank check and the match check are skipped.
        /// </summary>
        public bool bNoPassword;
        /// <summary>
        /// Failed current-password attempts so far, written back into each password file. A value
        /// of 2 on entry shows the hint at once, and reaching 3 locks the projector.
        /// </summary>
        public int ErrorCount;
        public Main _main;

        /// <summary>
        /// bOK stays true while OK processing runs, including the awaited write, so Cancel is
        /// ignored during it. bCancel makes OK do nothing after Cancel.
        /// </summary>
        private bool bOK;
        private bool bCancel;
        /// <summary>
        /// Start of the idle timeout, set once in Load; typing does not restart it.
        /// </summary>
        private DateTime dt;
        private Timer timeoutTimer;
        private string TempPath = System.IO.Path.GetDirectoryName( System.IO.Path.GetTempPath() );

        public PasswordSet() {
            InitializeComponent();
        }

        private void PasswordSet_Load(object sender, EventArgs e) {
            textProjectorName.Text = ProjectorName;
            textModelName.Text = ModelName;
            textIPAddress.Text = IPAddress;

            textCurrentPassword.Text = "";
            labelMessage.Text = "";
            textNewPassword.Text = "";
            textHint.Text = "";

            if( Password.Length == 0 ) {
                // PasswordFileなし
                textCurrentPassword.Enabled = false;
                bNoPassword = true;
            }

            if( ErrorCount == 2 ) {
                // ErrorCount==2の場合は、ヒントを表示
                labelMessage.Text = "Hint: " + Hint;
            }

            // タイマ生成（タイムアウト処理）
            dt = DateTime.Now;
            timeoutTimer = new Timer();
            timeoutTimer.Interval = 1000; 
            timeoutTimer.Tick += new EventHandler( timeoutTimer_Tick );
            timeoutTimer.Start();
        }

        private void timeoutTimer_Tick( object sender, EventArgs e ) {
            // ダイアログが操作されない場合のタイムアウト処理
            //   OK押下かCancel操作済みなら何もしない
            TimeSpan ts = DateTime.Now - dt;
            if( bOK == true || bCancel == true ) {
                return;
            }
            // ts.Minutes is the whole-minute part. At 1:59 it is 1 and the dialog waits; at 2:00
            // it is 2 and the dialog closes.
            if( ts.Minutes > 1 ) {
                // 2分経過
                timeoutTimer.Stop();
                DialogResult = DialogResult.Cancel;
                this.Close();
            }
        }

        private void PasswordSet_FormClosing( object sender, FormClosingEventArgs e ) {
            // Xボタンで閉じられた場合はキャンセル扱い
            if( bOK == false && bCancel == false ) {
                DialogResult = DialogResult.Cancel;
            }
            timeoutTimer.Dispose();
        }

        private async void buttonOK_Click( object sender, EventArgs e ) {
            if( bCancel == true ) {
                return;
            }
            // bOK is set before the checks and cleared on each early return that leaves the dialog
            // open.
            bOK = true;

            // 入力値チェック
            if( bNoPassword != true && textCurrentPassword.Text.Length == 0 ) {
                MsgBox.Show( this, "Current password is not entered.",
                                        "Projector Data Cloning Application",
                                        MessageBoxButtons.OK, MessageBoxIcon.Hand );
                bOK = false;
                return;
            }
            if( textNewPassword.Text.Length == 0 ) {
                MsgBox.Show( this, "New password is not entered.",
                                        "Projector Data Cloning Application",
                                        MessageBoxButtons.OK, MessageBoxIcon.Hand );
                bOK = false;
                return;
            }
            if( textHint.Text.Length == 0 ) {
                MsgBox.Show( this, "Hint is not entered.",
                                        "Projector Data Cloning Application",
                                        MessageBoxButtons.OK, MessageBoxIcon.Hand );
                bOK = false;
                return;
            }

            // 現行パスワード一致チェック
            if( bNoPassword == false && String.Compare( Password, textCurrentPassword.Text ) != 0 ) {
                // 不一致
                ErrorCount++;

                // On the first and second miss the old password and hint are kept and only the new
                // count is written to the projector, so the count survives the dialog closing. For
                // example, ErrorCount 1 on entry plus a miss gives 2, the lock warning, and a file
                // with count 2.
                if( ErrorCount < 3 ) {
                    // 3回失敗前
                    if( ErrorCount == 2 ) {
                        // 現行パスワード不一致で2回目の失敗時には以降の新規パスワード設定不可になることを警告
                        MsgBox.Show( this, "Current password is incorrect. Please enter the correct current password. If authentication fails once, it will be impossible to write to this projector.",
                                                "Projector Data Cloning Application",
                                                MessageBoxButtons.OK, MessageBoxIcon.Hand );
                        textCurrentPassword.Text = "";  // 再入力
                    } else {
                        MsgBox.Show( this, "Current password is incorrect. Please enter the correct current password.",
                                                "Projector Data Cloning Application",
                                                MessageBoxButtons.OK, MessageBoxIcon.Hand );
                        textCurrentPassword.Text = "";  // 再入力
                    }

                    // カウンタを書き込む
                    Password pw = new Password();
                    pw.xml_ErrCnt = ErrorCount.ToString();
                    // If the file cannot be made, nothing is written, and the dialog stays open
                    // with the hint shown.
                    if( pw.CreatePasswordFile( Password, Hint ) == true ) {
                        pw.ZipFileFileCreation();

                        // コントロールを操作不可にしてからPasswordFileを書き込み
                        this.Enabled = false;

                        // The form is disabled while Write_Password runs on a pool thread. The
                        // await resumes on the UI thread, where Enabled is restored.
                        Write wt = new Write();
                        wt._main = _main;
                        var result = await Task.Run( () => { return wt.Write_Password( IPAddress ); } ); // 時間かかる処理をBackGroundで実施
                        
                        this.Enabled = true;

                        if( result == false ) {
                            // 異常終了
                            DialogResult = DialogResult.Cancel;
                            this.Close();
                            return;
                        }
                    }
                    // The hint is shown after every miss, not only the second.
                    labelMessage.Text = "Hint: " + Hint;

                    bOK = false;    // OKボタン押下状態にしない
                    return;
                }

                // 3回失敗
                MsgBox.Show( this, "Could not set password. Setting of this projector is prohibited.",
                                        "Projector Data Cloning Application",
                                        MessageBoxButtons.OK, MessageBoxIcon.Hand );
                // ロックPasswordFileを書き込み
                Password pw2 = new Password();
                // On the third miss a file with count 3 and the old password is written, and the
                // dialog closes as Abort. If the write fails, it closes as Cancel instead.
                pw2.xml_ErrCnt = "3";
                if( pw2.CreatePasswordFile( Password, Hint ) == true ) {
                    pw2.ZipFileFileCreation();

                    // コントロールを操作不可にしてからPasswordFileを書き込み
                    this.Enabled = false;

                    Write wt = new Write();
                    wt._main = _main;
                    var result = await Task.Run( () => { return wt.Write_Password( IPAddress ); } ); // 時間かかる処理をBackGroundで実施
                    
                    this.Enabled = true;

                    if( result == false ) {
                        // 異常終了
                        DialogResult = DialogResult.Cancel;
                        this.Close();
                        return;
                    }
                }

                DialogResult = DialogResult.Abort;       // だめ
                this.Close();
                return;
            }
            
            // 新規パスワードを書き換え
            Password pw3 = new Password();
            // This point is reached on a match or when no password was set. The new password and
            // hint go into a fresh file whose count is 0.
            pw3.xml_ErrCnt = "0";   // 成功したらカウンタは0
            if( pw3.CreatePasswordFile( textNewPassword.Text, textHint.Text ) == false ) {
                // ファイル作成に失敗
                MsgBox.Show( this, "Could not set password.", "Projector Data Cloning Application",
                                        MessageBoxButtons.OK, MessageBoxIcon.Hand );
                DialogResult = DialogResult.Abort;      // 異常
                this.Close();
                return;
            }
            pw3.ZipFileFileCreation();

            // コントロールを操作不可にしてからPasswordFileを書き込み
            this.Enabled = false; 

            Write write = new Write();
            write._main = _main;
            var result2 = await Task.Run( () => { return write.Write_Password( IPAddress ); } ); // 時間かかる処理をBackGroundで実施

            this.Enabled = true;

            if( result2 == false ) {
                // 異常終了（この場合はnoneにしておくと、PassWorDSetを呼んだ側でfalseになる）
                DialogResult = DialogResult.None;
            } else {
                DialogResult = DialogResult.OK;
            }
            this.Close();
        }

        private void buttonCancel_Click( object sender, EventArgs e ) {
            // Cancel is ignored while OK processing holds bOK.
            if(bOK == true ) {
                return;
            }
            bCancel = true;
            DialogResult = DialogResult.Cancel;
            this.Close();
        }
    }
}
