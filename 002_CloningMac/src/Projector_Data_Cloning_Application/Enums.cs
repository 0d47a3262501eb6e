namespace Projector_Data_Cloning_Application
{
    /// <summary>
    /// データの取得　コマンド（１Byte）　コマンド
    /// </summary>
    public enum Projector
    {
        Model_Judge1005 = 0x1005,
        Model_Judge1006 = 0x1006,
        Model_Judge1007 = 0x1007,
    }

    public enum PJ_Main_Command
    {
        /// <summary>
        /// Power
        /// </summary>
        Power = 0x6000,
        /// <summary>
        /// Input_Source
        /// </summary>
        Input_Source = 0x2000,
        /// <summary>
        /// Error Status
        /// </summary>
        Error_Status = 0x6020//１バイト
    }

    /// <summary>
    /// PJ_Cloning（認証）
    /// </summary>
    public enum E3WU_Cloning
    {
        /// <summary>
        /// Cloning Transfer Mode
        /// </summary>
        Cloning_transfer_mode = 0x2e00,
        /// <summary>
        /// FTP ON/OFF
        /// </summary>
        FTP_On_Off = 0x2A00,
        /// <summary>
        /// Cloning Dataファイル読込み
        /// </summary>
        Cloning_Data_Read = 0x2e01,
        /// <summary>
        /// Cloning Dataファイル読込み状態確認
        /// </summary>
        Cloning_Data_Read_State = 0x2e02,
        /// <summary>
        /// Cloning Dataファイル書込み
        /// </summary>
        Cloning_Data_Write = 0x2E03,
        /// <summary>
        /// Cloning Dataファイル書込み状態確認
        /// </summary>
        Cloning_Data_Write_State = 0x2e04,
        /// <summary>
        /// パスワードファイル読込し
        /// </summary>
        Cloning_PassWord_Request = 0x2e05,
        /// <summary>
        /// パスワードリセット
        /// </summary>
        Cloning_PassWord_Reset = 0x2e06,
        /// <summary>
        /// Main CPU を 再起動する
        /// </summary>
        Main_CPU_reboot = 0x2E07,
        /// <summary>
        /// debug mode
        /// </summary>
        Debug_Mode = 0x2E08,
    }

    /// <summary>
    /// プロジェクターの実行結果
    /// </summary>
    public enum Command_Res
    {
        /// <summary>
        /// 命令未実行
        /// </summary>
        未実行,
        /// <summary>
        /// 命令実行中
        /// </summary>
        実行中,
        /// <summary>
        /// 命令正常終了
        /// </summary>
        OK,
        /// <summary>
        /// 命令異常終了
        /// </summary>
        NG,
    }

    /// <summary>
    /// The values are column indexes into the projector list view. Reordering them moves the data
    /// to different columns.
    /// </summary>
    public enum List_Items
    {
        LIST_ITEM_CHECKBOX = 0,
        LIST_ITEM_PJNAME,
        LIST_ITEM_MODELNAME,
        LIST_ITEM_IPADDRESS,
        LIST_ITEM_STATUS,
        LIST_ITEM_LOCKSTATUS,
    }
 
    /// <summary>
    /// PJ_Draviriaの命令定義
    /// </summary>
    public enum PJDraviriaAction{
        None = 0,
        /// <summary>
        /// 設定
        /// </summary>
        Set = 1,
        /// <summary>
        /// 取得
        /// </summary>
        Get = 2,
        /// <summary>
        /// 加算
        /// </summary>
        Inc = 4,
        /// <summary>
        /// 減算
        /// </summary>
        Dec = 5,
        /// <summary>
        /// 実行命令
        /// </summary>
        Exe = 6
    }
}
