/*
 * Runs a macOS app that talks to projectors over TCP, one connection per PJCommand instance. Main
 * reads an optional start-up switch into CFlag and then hands control to AppKit. PJCommand_init
 * must run first: it creates the PJCMD packet builder and opens the socket that Command_Get,
 * Command_Set and Command_Exe use. Each of these three sends a 13-byte request and waits up to 5 s
 * for one reply. A reply that misses the 5 s is parked in pendingReceive, and the next command
 * waits for it before sending. The named wrappers at the end map each projector setting to its
 * command code and to one of the three calls.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Model_Identification;
using Foundation;
using AppKit;
using static AppKit.NSTabViewItem;
using CoreGraphics;
using ICSharpCode.SharpZipLib.Zip;

namespace Cloning_Mac
{
    static class MainClass
    {
    	/// <summary>
    	/// Set only by Main, before the AppKit loop starts, so any code that runs after start-up
    	/// sees its final value.
    	/// </summary>
    	public static Boolean CFlag {get;set;} = false;

        static void Main(string[] args)
        {
            try
            {
                // With no arguments args[0] throws IndexOutOfRangeException; the empty catch
                // swallows it, so the app still starts, with CFlag left false.
                String argument = args[0];
                if (argument != null)
                {
                    // An exact, case-sensitive match is needed; any other first argument leaves
                    // CFlag false.
                    if (String.Equals(argument.ToString(), "-PasswordResetEnable"))
                    {
                        CFlag = true;
                    }
                } 
            }
            catch (Exception)
            {
                    
            }
            
            // Init has to come before Main, which runs the AppKit event loop for the rest of the
            // program's life.
            NSApplication.Init ();
            NSApplication.Main(args);
        }
        
    }


    /// <summary>
    /// PJLinkの通信メソッドの提供
    /// </summary>
    public class PJCommand
    {
        /// <summary>
        /// コマンドメソッドの提供
        /// </summary>
        PJCMD PJCmd;

        /// <summary>
        /// IPアドレスを保持するフィールド
        /// </summary>
        String destIPAddress;

        /// <summary>
        ///  ソケット生成用のフィールド
        /// </summary>
        public Socket Send_Com;

        // The receive of a command whose reply did not come within 5 s. The next command first
        // waits for it, so that late reply is not read as its own.
        private Task pendingReceive;

        /// <summary>
        /// Timeout用
        /// </summary>
        private ManualResetEvent connTimeout = new ManualResetEvent(false);

        /// <summary>
        /// ポート
        /// </summary>
        private int PJT_PortNo = 9720;


        /// <param name="ipAddr"></param>
        public PJCommand(String ipAddr)
        {
            // The constructor only stores the address; nothing connects until PJCommand_init is
            // called.
            destIPAddress = ipAddr;
        }


        /// <summary>
        /// 初期化メソッド
        /// </summary>
        public bool PJCommand_init()
        {
            // コマンドメソッドを生成
            PJCmd = new PJCMD();
            // A new PJCMD is created on every call, and the Command_* methods build their packets
            // with it, so none of them can be used before this method has run once.
            bool bRet = false;

            try
            {
                // A socket from an earlier call is shut down first, so calling init again replaces
                // the connection with a fresh one.
                if (Send_Com != null) { Close_Socket(); }

                // TCPの有無を確認
                if (Open_Socket() == true)
                {
                    System.Diagnostics.Debug.WriteLine($"PJComクラス {destIPAddress} : ソケットを作成しました");
                    bRet = true;        // ソケット生成が成功したので結果をtrue
                }
                else
                {
                    System.Diagnostics.Debug.WriteLine($"PJComクラス {destIPAddress} : ソケット作成に失敗しました");
                    bRet = false;
                }
            }
            catch (SocketException se)
            {
                System.Diagnostics.Debug.WriteLine($"PJComクラス {destIPAddress} : {se.Message}");
                bRet = false;
            }

            return bRet;
        }


        /// <summary>
        /// Returns the current socket, or null before init has run or after Close_Socket.
        /// </summary>
        public Socket GetSocket()
        {
            return Send_Com;
        }

        /// <summary>
        /// Runs on a pool thread when BeginConnect finishes, whether or not it succeeded; it only
        /// releases the wait in Open_Socket, which learns the outcome from EndConnect.
        /// </summary>
        private void ConnectCallback(IAsyncResult ar)
        {
            connTimeout.Set();
        }

        /// <summary>
        /// ソケット生成(PJLinkとハンドシェイク)
        /// </summary>
        /// <returns>結果(成功:true)</returns>
        private bool Open_Socket()
        {
            System.Diagnostics.Debug.WriteLine($"PJComクラス {destIPAddress} : Open_Socket");
            bool bRet = false;

            // An empty address gives false without creating a socket; a malformed address makes
            // IPAddress.Parse throw FormatException, which the catch below turns into false.
            if ((destIPAddress.Length == 0) || (PJT_PortNo <= 0))
                return bRet;

            Send_Com = new Socket(System.Net.Sockets.AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

            // Tcp経由の通信
            try
            {
                // The event is reset before connecting, so a Set left over from an earlier attempt
                // cannot end this wait early.
                connTimeout.Reset();
                IAsyncResult iar = Send_Com.BeginConnect(System.Net.IPAddress.Parse(destIPAddress), PJT_PortNo, new AsyncCallback(ConnectCallback), Send_Com);
                // The connect gets at most 1 s; on a timeout the thrown exception routes to the
                // catch, which closes the socket.
                bool result = connTimeout.WaitOne(1000);

                if (!result)
                {
                    System.Diagnostics.Debug.WriteLine($"PJComクラス {destIPAddress} : 接続が完了するまでここで待機します。"); ;
                    throw new System.Exception();
                }

                // EndConnect rethrows any error from the connect attempt, such as a refused
                // connection, so it also lands in the catch.
                Send_Com.EndConnect(iar);

                // 接続できているのか確認
                if (Send_Com.Connected == false)
                {
                    throw new System.Exception();
                }

            }
            catch (System.Exception ex)
            {
                // Timeout, bad address, refusal or a socket that reports not connected all end
                // here and return false.
                System.Diagnostics.Debug.WriteLine($"PJComクラス {destIPAddress} : {ex.Message}");

                // ソケットを破棄して接続をやり直す
                Send_Com.Close();

                return bRet;
            }

            // ここまで来たら接続が成功したと考えられる
            bRet = true;

            return bRet;
        }


        /// <summary>
        /// ソケットのクローズ
        /// </summary>
        public bool Close_Socket()
        {
            // True is also returned when there was no socket to close.
            bool bRet = false;

            try
            {
                if (Send_Com != null)
                {
                    // Shutdown throws on a socket that is not connected; the catch then closes it
                    // and the method returns false.
                    Send_Com.Shutdown(SocketShutdown.Both);
                    Send_Com.Close();
                    Send_Com = null;
                }

                bRet = true;
            }
            catch (System.Exception ex)
            {
                System.Diagnostics.Debug.WriteLine($"PJComクラス {destIPAddress} : {ex.Message}");
                Send_Com.Close();
                Send_Com = null;
            }

            return bRet;
        }


        // Waits up to 5 s for the receive of a timed-out command to take its late reply; false while
        // it still waits, so no command is sent whose reply that receive would take.
        private bool PendingReplyTaken()
        {
            if (pendingReceive != null && !pendingReceive.Wait(5000))
                return false;
            pendingReceive = null;
            return true;
        }

        /// <summary>
        /// コマンド取得処理
        /// </summary>
        /// <param name="Command">取得したいコマンド</param>
        /// <param name="Value">コマンドから受け取った値</param>
        /// <returns>結果(成功:True)</returns>
        public bool Command_Get(int Command, ref ushort Value)
        {
            System.Diagnostics.Debug.WriteLine($"PJComクラス {destIPAddress} : Command_Getメソッド\n受け取ったコマンドは 0x{Command:X4}");

            bool bRet = false;

            if (Send_Com == null)
                return bRet;

            if (!PendingReplyTaken())
                return bRet;

            // PJCMD_GetCommand fills the 13-byte request with the Get action, the command code and
            // a zero value; the reply is read into a 32-byte buffer.
            byte[] packet = new byte[13];

            PJCmd.PJCMD_GetCommand((int)PJCMD_Action.Get, Command, 0, ref packet, 13);

            // If Send reports fewer than 13 bytes, nothing is read, and the method returns false
            // with Value left as the caller passed it.
            try
            {
                // コマンドの送信
                if (Send_Com.Send(packet) == 13)
                {
                    //成功したら受信

                    byte[] received = new byte[32];
                    int recv_length = 0;

                    try
                    {
                        // The blocking Receive runs in a task so that the caller can give up after
                        // 5 s. Errors inside it are swallowed, so a failed read shows up below as
                        // recv_length 0. One Receive call takes whatever bytes have arrived, up to
                        // 32.
                        var t = Task.Factory.StartNew(() =>
                        {
                            try
                            {
                                recv_length = Send_Com.Receive(received);
                            }
                            catch (Exception)
                            {
                            }
                        });

                        // 最大5秒間、完了を待つ
                        if (t.Wait(5000))
                        {
                            //終了
                            System.Diagnostics.Debug.WriteLine($"PJComクラス {destIPAddress} : 時間内に完了(Get)");
                            // Once Wait has returned true, the task has finished writing
                            // recv_length and received, so both can be read safely below.
                            t.Dispose();
                        }
                        else
                        {
                            //時間切れ
                            System.Diagnostics.Debug.WriteLine($"PJComクラス {destIPAddress} : TimeOut(Get)");
                            pendingReceive = t;
                            // On a timeout the receive task keeps blocking on the socket; the
                            // next command waits for it to take the late reply.
                            return false;
                        }
                    }
                    catch (System.Net.Sockets.SocketException se)
                    {
                        System.Diagnostics.Debug.WriteLine($"PJComクラス {destIPAddress} : Exception(Get):{se.Message}");
                        return false;
                    }


                    //コマンドの取得の確認
                    System.Diagnostics.Debug.WriteLine($"PJComクラス {destIPAddress} : 受信:{(received[2] * 256 + received[1])}");
                    // The first reply byte selects the outcome; only a data reply (code 29) with
                    // at least 3 bytes yields a value, and every other case sets Value to 0xFFFF
                    // and returns false.
                    if (recv_length > 0)
                    {
                        switch (received[0])    //受信内容
                        {
                            // These codes carry no value; a Get needs a data reply, so even the
                            // plain acknowledgement 6 counts as failure here.
                            case 6:  //D0:成功応答
                            case 21: //D0:機能指定エラー
                            case 28: //D0:ハードウェアエラー
                            case 31: //D0:導通エラー
                                Value = 0xFFFF;     //不正な値
                                bRet = false;
                                break;

                            default: //D0:properties_response
                                // A data reply needs the code byte plus two value bytes, so a
                                // reply of 1 or 2 bytes cannot hold a value.
                                if (recv_length > 2)
                                    if (received[0] == 29)
                                    {
                                        // The value comes low byte first, for example bytes 29,
                                        // 0x34, 0x12 give 0x12 * 256 + 0x34 = 0x1234 (4660).
                                        Value = (ushort)((received[2] * 256) + received[1]);
                                        bRet = true;
                                    }
                                    else
                                    {
                                        Value = 0xFFFF;     //不正な値
                                        bRet = false;
                                    }
                                else
                                {
                                    Value = 0xFFFF;         //不正な値
                                    bRet = false;
                                }
                                break;
                        }
                    }
                    else
                    {
                        Value = 0xFFFF;     //不正な値
                        bRet = false;
                    }
                }//Send_Com.Send
            }
            catch (System.Exception ex)
            {
                System.Diagnostics.Debug.WriteLine($"PJComクラス {destIPAddress} : Get:{ex.Message}");
                // Any other exception, such as Send on a socket that was already closed, also
                // yields 0xFFFF and false.
                Value = 0xFFFF;     //不正な値
                bRet = false;
            }

            return bRet;
        }



        /// <summary>
        /// コマンドのセット
        /// </summary>
        /// <param name="Command">セットする値</param>
        /// <param name="Value">セットする値</param>
        /// <returns>結果(成功:True)</returns>
        public bool Command_Set(int Command, ref ushort Value)
        {
            System.Diagnostics.Debug.WriteLine($"PJComクラス {destIPAddress} : Command_Setメソッド\n受け取ったコマンドは 0x{Command:X4}");

            bool bRet = false;

            if (Send_Com == null)
                return bRet;

            if (!PendingReplyTaken())
                return bRet;

            byte[] packet = new byte[13];

            // The current Value is sent in the request; Command_Set only reads it through the ref
            // and never writes it back.
            PJCmd.PJCMD_GetCommand((int)PJCMD_Action.Set, Command, Value, ref packet, 13);

            try
            {
                // コマンドの送信
                if (Send_Com.Send(packet) == 13)
                {
                    //成功したら受信


                    byte[] received = new byte[32];
                    int recv_length = 0;

                    try
                    {
                        var t = Task.Factory.StartNew(() =>
                        {
                            try
                            {
                                recv_length = Send_Com.Receive(received);

                            }
                            catch (Exception)
                            {
                            }
                        });

                        // 最大5秒間、完了を待つ
                        if (t.Wait(5000))
                        {
                            //終了
                            System.Diagnostics.Debug.WriteLine($"PJComクラス {destIPAddress} : 時間内に完了(Set)");
                            t.Dispose();
                        }
                        else
                        {
                            //時間切れ
                            System.Diagnostics.Debug.WriteLine($"PJComクラス {destIPAddress} : TimeOut(Set)");
                            pendingReceive = t;
                            return false;
                        }
                    }
                    catch (System.Net.Sockets.SocketException se)
                    {
                        System.Diagnostics.Debug.WriteLine($"PJComクラス {destIPAddress} : Exception(Set):{se.Message}");
                        return false;
                    }


                    //値の取得の確認
                    if (recv_length > 0)
                    {
                        System.Diagnostics.Debug.WriteLine($"PJComクラス {destIPAddress} : 受信:{received[0]}");
                        // Only code 6 counts as success; every other code, including the data
                        // reply 29, is a failure.
                        switch (received[0])    //受信内容
                        {
                            case 6:  //D0:成功応答
                                bRet = true;
                                break;

                            default: //D0:失敗応答
                                bRet = false;
                                break;
                        }

                    }
                    else
                    {
                        bRet = false;
                    }
                }//Send_Com.Send
            }
            catch (System.Exception ex)
            {
                System.Diagnostics.Debug.WriteLine($"PJComクラス {destIPAddress} : Set:{ex.Message}");
                bRet = false;
            }

            return bRet;
        }


        /// <summary>
        /// コマンドの実行
        /// </summary>
        /// <param name="Command">実行するコマンド</param>
        /// <returns>結果(成功:True)</returns>
        public bool Command_Exe(int Command)
        {
            System.Diagnostics.Debug.WriteLine($"PJComクラス {destIPAddress} : Command_Exeメソッド\n受け取ったコマンドは 0x{Command:X4}");

            bool bRet = false;

            if (Send_Com == null)
                return bRet;

            if (!PendingReplyTaken())
                return bRet;

            byte[] packet = new byte[13];

            // Exe commands carry no value, so zero is packed; the reply is judged by the same
            // code-6 rule as in Command_Set.
            PJCmd.PJCMD_GetCommand((int)PJCMD_Action.Exe, Command, 0, ref packet, 13);

            try
            {
                // コマンドの送信
                if (Send_Com.Send(packet) == 13)
                {
                    //成功したら受信


                    byte[] received = new byte[32];
                    int recv_length = 0;

                    try
                    {
                        var t = Task.Factory.StartNew(() =>
                        {
                            try
                            {
                                recv_length = Send_Com.Receive(received);

                            }
                            catch (Exception)
                            {
                            }
                        });

                        // 最大5秒間、完了を待つ
                        if (t.Wait(5000))
                        {
                            //終了
                            System.Diagnostics.Debug.WriteLine($"PJComクラス {destIPAddress} : 時間内に完了(Exe)");
                            t.Dispose();
                        }
                        else
                        {
                            //時間切れ
                            System.Diagnostics.Debug.WriteLine($"PJComクラス {destIPAddress} : TimeOut(Exe)");
                            pendingReceive = t;
                            return false;
                        }
                    }
                    catch (System.Net.Sockets.SocketException se)
                    {
                        System.Diagnostics.Debug.WriteLine($"PJComクラス {destIPAddress} : Exception(Exe):{se.Message}");
                        return false;
                    }


                    //値の取得の確認
                    if (recv_length > 0)
                    {
                        switch (received[0])    //受信内容
                        {
                            case 6:  //D0:成功応答
                                bRet = true;
                                break;

                            default: //D0:失敗応答
                                bRet = false;
                                break;
                        }

                    }
                    else
                    {
                        bRet = false;
                    }
                }//Send_Com.Send
            }
            catch (System.Exception ex)
            {
                System.Diagnostics.Debug.WriteLine($"PJComクラス {destIPAddress} : Exe:{ex.Message}");
                bRet = false;
            }

            return bRet;
        }

        /// <summary>
        /// The Set wrappers take their value by copy and pass a ref to that local copy, so the
        /// caller's variable is never changed.
        /// </summary>
        public bool SetCloningTransferMode(ushort value)
        {
            return Command_Set((int)E3WU_Cloning.Cloning_transfer_mode, ref value);
        }

        public bool GetCloningTransferMode(ref ushort value)
        {
            return Command_Get((int)E3WU_Cloning.Cloning_transfer_mode, ref value);
        }

        public bool SetFtpMode(ushort value)
        {
            return Command_Set((int)E3WU_Cloning.FTP_On_Off, ref value);
        }

        public bool GetFtpMode(ref ushort value)
        {
            return Command_Get((int)E3WU_Cloning.FTP_On_Off, ref value);
        }

        public bool SetCloningDataRead(ushort value)
        {
            return Command_Set((int)E3WU_Cloning.Cloning_Data_Read, ref value);
        }

        public bool GetCloningDataReadStatus(ref ushort value)
        {
            // This reads the separate Cloning_Data_Read_State command, not the Cloning_Data_Read
            // command that SetCloningDataRead writes.
            return Command_Get((int)E3WU_Cloning.Cloning_Data_Read_State, ref value);
        }

        public bool SetCloningDataWrite(ushort value)
        {
            return Command_Set((int)E3WU_Cloning.Cloning_Data_Write, ref value);
        }

        public bool GetCloningDataWriteStatus(ref ushort value)
        {
            return Command_Get((int)E3WU_Cloning.Cloning_Data_Write_State, ref value);
        }

        public bool SetCloningPasswordRequest(ushort value)
        {
            return Command_Set((int)E3WU_Cloning.Cloning_PassWord_Request, ref value);
        }

        public bool ExeCloningPasswordReset()
        {
            return Command_Exe((int)E3WU_Cloning.Cloning_PassWord_Reset);
        }

        public bool ExeMainCPUReboot()
        {
            return Command_Exe((int)E3WU_Cloning.Main_CPU_reboot);
        }

        public bool SetDebugMode(ushort value)
        {
            return Command_Set((int)E3WU_Cloning.Debug_Mode, ref value);
        }

        public bool GetDebugMode(ref ushort value)
        {
            return Command_Get((int)E3WU_Cloning.Debug_Mode, ref value);
        }

        /// <summary>
        /// The model-check commands come from the Projector enum, not from E3WU_Cloning, but they
        /// go through the same Get path.
        /// </summary>
        public bool GetModelInfo_1005(ref ushort value)
        {
            return Command_Get((int)Projector.Model_Judge1005, ref value);
        }
        public bool GetModelInfo_1006(ref ushort value)
        {
            return Command_Get((int)Projector.Model_Judge1006, ref value);
        }

        /// <summary>
        /// Power comes from PJ_Main_Command; like every Get, it yields 0xFFFF and false when no
        /// data reply arrives.
        /// </summary>
        public bool GetPower(ref ushort value)
        {
            return Command_Get((int)PJ_Main_Command.Power, ref value);
        }
    }
}
