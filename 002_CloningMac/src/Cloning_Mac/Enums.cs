/*
 * Named numeric codes for command progress, dialog outcomes, projector command codes and actions,
 * model identifiers, and operation statuses.
 */
namespace Cloning_Mac
{
	/// <summary>
	/// Four states numbered 0 to 3, with OK as 2 and NG as 3.
	/// </summary>
	internal enum Command_Res
	{
		未実行 = 0,
		実行中 = 1,
		OK = 2,
		NG = 3,
	}

	/// <summary>
	/// The numbering follows System.Windows.Forms.DialogResult, from None = 0 to No = 7.
	/// </summary>
	public enum DialogResultData
	{
		None = 0,
		OK = 1,
		Cancel = 2,
		Abort = 3,
		Retry = 4,
		Ignore = 5,
		Yes = 6,
		No = 7,
	}

	/// <summary>
	/// Every code has 0x2E in its high byte except FTP_On_Off, which is 0x2A00.
	/// </summary>
	internal enum E3WU_Cloning
	{
		Cloning_transfer_mode = 0x2E00,
		FTP_On_Off = 0x2A00,
		Cloning_Data_Read = 0x2E01,
		Cloning_Data_Read_State = 0x2E02,
		Cloning_Data_Write = 0x2E03,
		Cloning_Data_Write_State = 0x2E04,
		Cloning_PassWord_Request = 0x2E05,
		Cloning_PassWord_Reset = 0x2E06,
		Main_CPU_reboot = 0x2E07,
		Debug_Mode = 0x2E08,
	}

	/// <summary>
	/// There is no value 3: Get is 2 and Inc is 4.
	/// </summary>
	internal enum PJCMD_Action
	{
		None = 0,
		Set = 1,
		Get = 2,
		Inc = 4,
		Dec = 5,
		Exe = 6,
	}

	internal enum PJ_Main_Command
	{
		Power = 0x6000,
		Input_Source = 0x2000,
		Error_Status = 0x6020,
	}

	internal enum Projector
	{
		Model_Judge1005 = 0x1005,
		Model_Judge1006 = 0x1006,
		Model_Judge1007 = 0x1007,
	}

	/// <summary>
	/// Values 0 to 9 come in success/error pairs, each success even and its error the next odd
	/// number. Values 10 to 15 stand alone.
	/// </summary>
	public enum StatusCode
	{
		ReadCompleted = 0,
		ReadError = 1,
		WriteCompleted = 2,
		WriteError = 3,
		UnlockSuccess = 4,
		UnlockError = 5,
		LockSuccess = 6,
		LockError = 7,
		PasswordSuccess = 8,
		PasswordError = 9,
		PasswordSettingError = 10,
		NoPassword = 11,
		Unlock = 12,
		Lock = 13,
		Occupied = 14,
		Prohibited = 15,
	}
}
