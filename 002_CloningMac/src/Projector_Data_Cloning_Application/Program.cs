/*
 * Starts the application and opens the Main form, after three checks that can each stop it with a
 * message. The three DLLs must sit beside the executable, and no other instance may hold the named
 * mutex. Passing -PasswordResetEnable as the first argument also records PasswordResetEnable = "1"
 * under the current user's registry key.
 */
using System;
using System.Windows.Forms;
using System.Threading;
using Microsoft.Win32;
using System.Reflection;
using System.IO;

namespace Projector_Data_Cloning_Application {
    static class Program {
        /// <summary>
        /// アプリケーションのメイン エントリ ポイントです。
        /// </summary>
        [STAThread]
        static void Main() {
            // パスを取得
            string MyDirPath = Path.GetDirectoryName( Assembly.GetEntryAssembly().Location );
            // Each check only tests that the file exists beside the entry assembly; it does not
            // load the file.
            if( File.Exists( MyDirPath + @"\Cloning_Send.dll" ) != true ) {
                MessageBox.Show( "Cloning_Send.dll not found.", "Projector Data Cloning Application",
                                        MessageBoxButtons.OK, MessageBoxIcon.Hand );
                return;
            }
            if( File.Exists( MyDirPath + @"\HTCPJCMD.dll" ) != true ) {
                MessageBox.Show( "HTCPJCMD.dll not found.", "Projector Data Cloning Application",
                                        MessageBoxButtons.OK, MessageBoxIcon.Hand );
                return;
            }
            if( File.Exists( MyDirPath + @"\ICSharpCode.SharpZipLib.dll" ) != true ) {
                MessageBox.Show( "ICSharpCode.SharpZipLib.dll not found.", "Projector Data Cloning Application",
                                        MessageBoxButtons.OK, MessageBoxIcon.Hand );
                return;
            }

            string cnMutex = "Cloning_Application";
            bool createdNew;
            // The mutex is created already owned. createdNew is false when another process already
            // made a mutex of this name, and that is taken as a second instance.
            Mutex mutex = new Mutex(true, cnMutex, out createdNew);
            if( createdNew == false ) {
                // 2重起動抑止
                MessageBox.Show("Already exist.", "Projector Data Cloning Application",
                                        MessageBoxButtons.OK, MessageBoxIcon.Hand );
                mutex.Close();
                return;
            }

            // 起動オプションチェック
            string[] args = Environment.GetCommandLineArgs();
            // args[0] is the program path, so only the first real argument is examined.
            if( args.Length > 1 ) {
                if( args[1] == "-PasswordResetEnable" ) {
                    // パスワード再設定許可
                    RegistryKey regKey = null;
                    // A failure to create the key or to set the value is swallowed, and startup
                    // goes on.
                    try {
                        // ソフトウェア\Norverix\ProjectorDataCloningApplication
                        regKey = Registry.CurrentUser.CreateSubKey( @"Software\Norverix\ProjectorDataCloningApplication" );
                    } catch( Exception ) {
                    }
                    if( regKey != null ) {
                        // PasswordResetEnable = 1
                        try {
                            regKey.SetValue( "PasswordResetEnable", "1" );
                        } catch( Exception ) {
                        }

                        regKey.Close();
                    }
                }
            }

            // The finally block releases the mutex even if the form loop throws.
            try {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault( false );
                Application.Run( new Main() );
            } finally {
                // 2重起動抑止解除
                mutex.ReleaseMutex();
                mutex.Close();
            }
        }
    }
}
