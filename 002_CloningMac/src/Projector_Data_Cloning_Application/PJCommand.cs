/*
 * Sends get, set and execute commands to a projector over one TCP connection and reads each reply.
 * PJCommand_init opens Send_Com, closing any earlier socket first. Command_Get, Command_Set and
 * Command_Exe each build a 13-byte frame, send it, and wait up to 5 s for a reply that a
 * background task receives. A receive that outlives its 5 s is kept in pendingReceive, and the
 * next command first waits for it, so each command stays paired with its own reply. The named
 * wrappers at the end each bind one fixed command code to one of these three methods. Nothing here
 * locks Send_Com or pendingReceive, so calls on one instance must not overlap.
 */
using System;
using System.Runtime.InteropServices;
using System.Net;
using System.Net.Sockets;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Projector_Data_Cloning_Application {

    class PJCommand {
        /// <summary>
        /// Set by ConnectCallback when a BeginConnect ends, whether it connected or failed.
        /// Open_Socket resets it before each connect and waits on it for at most 1 s.
        /// </summary>
        private ManualResetEvent connTimeout = new ManualResetEvent(false);
        /// <summary>
        /// The socket every command uses. It is null before PJCommand_init and after Close_Socket,
        /// and each command returns false at once while it is null. After a failed Open_Socket it
        /// is closed but still set, so a command then throws in Send, lands in its catch and
        /// returns false.
        /// </summary>
        public Socket Send_Com;
        /// <summary>
        /// Must parse with IPAddress.Parse in Open_Socket. A string that fails to parse ends in the
        /// catch and a false return, and an empty string returns false before any socket is made.
        /// </summary>
        private string destIPAddress;
        // The receive of a command whose reply did not come within 5 s. The next command first
        // waits for it, so that late reply is not read as its own.
        private Task pendingReceive;
        /// <summary>
        /// TCP port that the connect in Open_Socket uses.
        /// </summary>
        private int PJT_PortNo = 9720;

        /// <summary>
        /// Passes buf, its length, the action, the command code and the setting value to
        /// PJCMD_GetCommand, which is to hold the 13-byte frame that the caller then sends.
        /// </summary>
        private static bool HTCPJCMD_GetCommand( PJDraviriaAction Act, int cmdType, int SettingCode, byte[] buffer, int p ) => new Cloning_Mac.PJCMD().PJCMD_GetCommand( (int)Act, cmdType, SettingCode, ref buffer, p );

        /// <summary>
        /// Only stores the address; no socket exists until PJCommand_init runs.
        /// </summary>
        public PJCommand( string ipAddr ) {
            destIPAddress = ipAddr;
        }

        /// <summary>
        /// Returns true only when Open_Socket connected within 1 s. Calling it again on a live
        /// instance closes the old socket first, so the same object can reconnect. A
        /// SocketException is caught and turned into a false return.
        /// </summary>
        public bool PJCommand_init() {
            bool ret = false;

            try {
                if( Send_Com != null ) {
                    Close_Socket();   //同一インスタンスが存在したときは、前のを閉じとく
                }
                if( Open_Socket() ) {
                    string message = $"PJComクラス {destIPAddress} : ソケットを作成しました";
                    ret = true;
                } else {
                    string message = $"PJComクラス {destIPAddress} : ソケット作成に失敗しました";
                    ret = false;
                }
            } catch( SocketException ex ) {
                string message = $"PJComクラス {destIPAddress} : {ex.Message}";
                ret = false;
            }

            return ret;
        }

        //ソケットを返す
        public Socket GetSocket() {
            return Send_Com;
        }

        //接続完了コールバック
        private void ConnectCallback( IAsyncResult ar ) {
            connTimeout.Set();
        }

        //ソケット作成メソッド
        private bool Open_Socket() {
            string debug = $"PJComクラス {destIPAddress} : Open_Socket";
            bool ret = false;
            bool bFtp = true;

            if( destIPAddress.Length == 0 || PJT_PortNo <= 0 ) {
                return ret;
            }

            //ソケットをオープンして接続
            Send_Com = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

            // The event is reset before BeginConnect so that a signal left over from an earlier
            // connect cannot end this wait at once.
            try {
                //非同期でconnectしておいて1秒待つ
                connTimeout.Reset();
                IAsyncResult iar = Send_Com.BeginConnect(IPAddress.Parse(destIPAddress), PJT_PortNo, new AsyncCallback(ConnectCallback), Send_Com);

                //1秒待ってダメならタイムアウトエラーにする
                if( !connTimeout.WaitOne(1000) ) {
                    string message = $"PJComクラス {destIPAddress} : 接続が完了するまでここで待機します。";
                    // A plain exception is thrown only to reach the shared catch below, which
                    // closes the socket that has not connected.
                    throw new Exception();
                }

                //接続を完了させる
                Send_Com.EndConnect(iar);

                //接続状態をチェック
                if( !Send_Com.Connected ) {
                    //接続が切れていたらエラー
                    throw new Exception();
                }
            } catch( Exception ex ) {
                string message = $"PJComクラス {destIPAddress} : {ex.Message}";

                //connect失敗時はそのままCLOSEしてリターン
                Send_Com.Close();
                return ret;
            }

            if( bFtp == false ) {
                // try to login with telnet
                {
                    //Telnetソケットをオープンして接続
                    Send_Com = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

                    try {
                        //非同期でconnectしておいて1秒待つ
                        connTimeout.Reset();
                        IAsyncResult iar = Send_Com.BeginConnect(IPAddress.Parse(destIPAddress), PJT_PortNo, new AsyncCallback(ConnectCallback), Send_Com);

                        //1秒待ってダメならタイムアウトエラーにする
                        if( !connTimeout.WaitOne(1000) ) {
                            throw new Exception();
                        }

                        //接続を完了させる
                        Send_Com.EndConnect(iar);

                        //接続状態をチェック
                        if( !Send_Com.Connected ) {
                            throw new Exception();
                        }
                    } catch {
                        //connect失敗時はそのままCLOSEしてリターン
                        ret = false;
                        Send_Com.Close();
                        return ret;
                    }
                }
                PJT_PortNo = 23;
            }

            ret = true;
            return ret;
        }//Private bool Open_Socket()

        //ソケット解放メソッド
        public bool Close_Socket() {
            bool ret = false;

            try {
                if( Send_Com != null ) {
                    //通信ソケットクローズ
                    Send_Com.Shutdown(SocketShutdown.Both);
                    Send_Com.Close();

                    //ソケットの解放
                    Send_Com = null;
                }
                ret = true;
            } catch( Exception ex ) {
                string message = $"PJComクラス {destIPAddress} : {ex.Message}";
                Send_Com.Close();
                Send_Com = null;
            }

            return ret;
        }//public void Close_Socket()

        // Waits up to 5 s for the receive of a timed-out command to take its late reply; false while
        // it still waits, so no command is sent whose reply that receive would take.
        private bool PendingReplyTaken() {
            if( pendingReceive != null && !pendingReceive.Wait( 5000 ) ) {
                return false;
            }
            // The earlier receive has ended, so any late reply went into that task's own buffer
            // and is dropped.
            pendingReceive = null;
            return true;
        }

        //GET
        public bool Command_Get( int Command, ref ushort Value ) {
            string debug = $"PJComクラス {destIPAddress} : Command_Getメソッド\n受け取ったコマンドは 0x{Command:X4}";
            // Value is left as passed when the socket is null, when an earlier receive is still
            // waiting, when Send reports fewer than 13 bytes, or when this receive times out. Any
            // exception or rejected reply after a full send sets Value to 0xFFFF.
            bool ret = false;

            //メンバ変数のSocketがnullならreturn
            if( Send_Com == null ) {
                return ret;
            }
            if( !PendingReplyTaken() ) {
                return ret;
            }

            // Every frame is 13 bytes, and a send counts only if Send reports all 13.
            byte[] buf = new byte[13];
            string[] s = new string[13];
            HTCPJCMD_GetCommand(PJDraviriaAction.Get, Command, 0, buf, 13);

            try {
                if( Send_Com.Send(buf) == 13 ) {
                    for( int i = 0 ; i < 13 ; i++ ) {
                        s[i] = buf[i].ToString();
                    }

                    //戻りを受信する
                    {
                        // A single Receive call takes up to 32 bytes, and a reply that carries a
                        // value needs at least 3 of them.
                        byte[] rcv = new byte[32];
                        int len = 0;

                        try {
                            // Receive runs in a task waited on for five seconds; on timeout the
                            // method returns false, and the task, still blocking on the socket,
                            // takes the late reply before the next command is sent.
                            var t = Task.Factory.StartNew(() => {
                                try {
                                    // Exceptions inside the task are swallowed and leave len at 0,
                                    // which is handled below as a send/receive error.
                                    len = Send_Com.Receive(rcv);
                                } catch( Exception ) {
                                }
                                return;
                            });
                            if( t.Wait( 5000 ) ) {
                                string debug2 = $"PJComクラス {destIPAddress} : 時間内に完了(Get)";
                                t.Dispose();
                            } else {
                                string debug2 = $"PJComクラス {destIPAddress} : TimeOut(Get)";
                                // Kept so that PendingReplyTaken holds back the next command until
                                // this receive ends.
                                pendingReceive = t;
                                return false;
                            }
                        } catch( SocketException e ) {
                            string debug2 = $"PJComクラス {destIPAddress} : Exception(Get):{e.Message}";
                            return false;
                        }
                        string debug3 = $"PJComクラス {destIPAddress} : 受信:{rcv[2] * 256 + rcv[1]}";

                        if( len > 0 ) {
                            // A first byte of 0x06, 0x15, 0x1C or 0x1F is treated as a failed Get.
                            // Only 0x1D with at least 3 bytes carries a value, read low byte
                            // first. For example, reply 1D 34 12 gives 0x12 * 256 + 0x34 = 0x1234.
                            if( rcv[0] == 0x06 || rcv[0] == 0x15 || rcv[0] == 0x1c || rcv[0] == 0x1f ) {
                                //通信エラーだったら
                                Value = 0xFFFF;
                                ret = false;
                            } else if( len > 2 && rcv[0] == 0x1D ) {
                                //戻り値
                                Value = (ushort)(rcv[2] * 256 + rcv[1]);
                                ret = true;
                            } else {
                                Value = 0xFFFF;
                                ret = false;
                            }
                        } else {
                            //送受信エラー
                            Value = 0xFFFF;
                            ret = false;
                        }
                    }
                }
            } catch( Exception ex ) {
                string message = $"PJComクラス {destIPAddress} : Get:{ex.Message}";
                Value = 0xFFFF;
                ret = false;
            }

            return ret;
        }

        //SET
        public bool Command_Set( int Command, ushort Value ) {
            string debug = $"PJComクラス {destIPAddress} : Command_Setメソッド\n受け取ったコマンドは 0x{Command:X4}";
            // Succeeds only when the first reply byte is 0x06; any reply of at least one byte is
            // accepted for this test.
            bool ret = false;

            //メンバ変数のSocketがnullならreturn
            if( Send_Com == null ) {
                return ret;
            }
            if( !PendingReplyTaken() ) {
                return ret;
            }

            byte[] buf = new byte[13];
            // Value goes into the frame as the setting code; Get and Exe pass 0 in that place.
            HTCPJCMD_GetCommand(PJDraviriaAction.Set, Command, Value, buf, 13);

            try {
                if( Send_Com.Send(buf) == 13 ) {
                    //戻りを受信する
                    {
                        byte[] rcv = new byte[32];
                        int len = 0;

                        try {
                            // Uses the same 5 s receive as Command_Get, and a timed-out task is
                            // likewise kept in pendingReceive.
                            var t = Task.Factory.StartNew(() => {
                                try {
                                    len = Send_Com.Receive(rcv);
                                } catch( Exception ) {
                                }
                                return;
                            });
                            if( t.Wait( 5000 ) ) {
                                string debug2 = $"PJComクラス {destIPAddress} : 時間内に完了(Set)";
                                t.Dispose();
                            } else {
                                string debug2 = $"PJComクラス {destIPAddress} : TimeOut(Set)";
                                pendingReceive = t;
                                return false;
                            }
                        } catch( SocketException e ) {
                            string debug2 = $"PJComクラス {destIPAddress} : Exception(Set):{e.Message}";
                            return false;
                        }

                        if( len > 0 ) {
                            string debug3 = $"PJComクラス {destIPAddress} : 受信:{rcv[0]}";
                            if( rcv[0] == 0x06 ) {
                                //通信正常だったら
                                ret = true;
                            } else {
                                ret = false;
                            }
                        } else {
                            //送受信エラー
                            ret = false;
                        }
                    }
                }
            } catch( Exception ex ) {
                string message = $"PJComクラス {destIPAddress} : Set:{ex.Message}";
                ret = false;
            }

            return ret;
        }

        //EXE
        public bool Command_Exe( int Command ) {
            string debug = $"PJComクラス {destIPAddress} : Command_Exeメソッド\n受け取ったコマンドは 0x{Command:X4}";
            // Sends a command without a value and succeeds only when the reply's first byte is
            // 0x06, the same test that Command_Set uses.
            bool ret = false;

            //メンバ変数のSocketがnullならreturn
            if( Send_Com == null ) {
                return ret;
            }
            if( !PendingReplyTaken() ) {
                return ret;
            }

            byte[] buf = new byte[13];
            HTCPJCMD_GetCommand(PJDraviriaAction.Exe, Command, 0, buf, 13);

            try {
                if( Send_Com.Send(buf) == 13 ) {
                    //戻りを受信する
                    {
                        byte[] rcv = new byte[32];
                        int len = 0;

                        try {
                            var t = Task.Factory.StartNew(() => {
                                try {
                                    len = Send_Com.Receive(rcv);
                                } catch( Exception ) {
                                }
                                return;
                            });
                            if( t.Wait( 5000 ) ) {
                                string debug2 = $"PJComクラス {destIPAddress} : 時間内に完了(Exe)";
                                t.Dispose();
                            } else {
                                string debug2 = $"PJComクラス {destIPAddress} : TimeOut(Exe)";
                                pendingReceive = t;
                                return false;
                            }
                        } catch( SocketException e ) {
                            string debug2 = $"PJComクラス {destIPAddress} : Exception(Exe):{e.Message}";
                            return false;
                        }

                        if( len > 0 ) {
                            if( rcv[0] == 0x06 ) {
                                //通信正常だったら
                                ret = true;
                            } else {
                                ret = false;
                            }
                        } else {
                            //送受信エラー
                            ret = false;
                        }
                    }
                }
            } catch( Exception ex ) {
                string message = $"PJComクラス {destIPAddress} : Exe:{ex.Message}";
                ret = false;
            }

            return ret;
        }

        // for DataCloning
        public bool SetCloningTransferMode( ushort value ) {
            // Each wrapper here passes one fixed command code to Command_Set, Command_Get or
            // Command_Exe and returns that result unchanged, so all the timeout and reply rules
            // above apply to it.
            return Command_Set( (int)E3WU_Cloning.Cloning_transfer_mode, value );
        }
        public bool GetCloningTransferMode( ref ushort value ) {
            return Command_Get( (int)E3WU_Cloning.Cloning_transfer_mode, ref value );
        }
        public bool SetFtpMode( ushort value ) {
            return Command_Set( (int)E3WU_Cloning.FTP_On_Off, value );
        }
        public bool GetFtpMode( ref ushort value ) {
            return Command_Get( (int)E3WU_Cloning.FTP_On_Off, ref value );
        }
        public bool SetCloningDataRead( ushort value ) {
            return Command_Set( (int)E3WU_Cloning.Cloning_Data_Read, value );
        }
        /// <summary>
        /// The read status is fetched with its own code, Cloning_Data_Read_State, not with the code
        /// that SetCloningDataRead sends. The write status does the same.
        /// </summary>
        public bool GetCloningDataReadStatus( ref ushort value ) {
            return Command_Get( (int)E3WU_Cloning.Cloning_Data_Read_State, ref value );
        }
        public bool SetCloningDataWrite( ushort value ) {
            return Command_Set( (int)E3WU_Cloning.Cloning_Data_Write, value );
        }
        public bool GetCloningDataWriteStatus( ref ushort value ) {
            return Command_Get( (int)E3WU_Cloning.Cloning_Data_Write_State, ref value );
        }
        public bool SetCloningPasswordRequest( ushort value ) {
            return Command_Set( (int)E3WU_Cloning.Cloning_PassWord_Request, value );
        }
        public bool ExeCloningPasswordReset() {
            return Command_Exe( (int)E3WU_Cloning.Cloning_PassWord_Reset );
        }
        public bool ExeMainCPUReboot() {
            return Command_Exe( (int)E3WU_Cloning.Main_CPU_reboot );
        }
        public bool SetDebugMode( ushort value ) {
            return Command_Set( (int)E3WU_Cloning.Debug_Mode, value );
        }
        public bool GetDebugMode( ref ushort value ) {
            return Command_Get( (int)E3WU_Cloning.Debug_Mode, ref value );
        }
        //===================================================================
        // for Get ModelInfo
        public bool GetModelInfo_1005( ref ushort value ) {
            // Each model code is a separate Get, a full round trip with its own 5 s limit.
            return Command_Get( (int)Projector.Model_Judge1005, ref value );
        }
        public bool GetModelInfo_1006( ref ushort value ) {
            return Command_Get( (int)Projector.Model_Judge1006, ref value );
        }
        public bool GetModelInfo_1007( ref ushort value ) {
            return Command_Get( (int)Projector.Model_Judge1007, ref value );
        }
        public bool GetPower( ref ushort value ) {
            return Command_Get( (int)PJ_Main_Command.Power, ref value );
        }
    }//class PJCommand
}
