/*
 * Sheet that asks for a projector's password, checks it against the stored Password and reports
 * the outcome through DialogResult before dismissing itself from Presentor. The caller sets the
 * projector fields, Password, Hint and ErrorCount, then calls init, which fills the labels and
 * starts a one-second timer that cancels the sheet after two minutes. Each wrong entry raises
 * ErrorCount and writes it, with password and hint, to the projector through Password and Write;
 * the third ends with Abort. The bOK and bCancel flags keep the OK, Cancel and timeout paths from
 * overlapping.
 */
using System;
using System.Net;
using System.Threading;
using System.Timers;
using AppKit;
using Foundation;

namespace Cloning_Mac
{
	[Register("PasswordAuth")]
	public partial class PasswordAuth : NSViewController
	{
		public PasswordAuth(IntPtr handle) : base(handle)
		{
			_presentor = Presentor;
		}
		public void init()
		{ 
			// Text longer than 20 characters empties the whole field rather than trimming it, so a
			// 21st typed character leaves it blank; the same rule runs when editing ends and on
			// the hint field.
			textPassword.Changed += (object sender, EventArgs e) =>
			{
				if ((textPassword.StringValue.Length > 20))
				{
					textPassword.StringValue = "";
				}
			};
			textPassword.EditingEnded += (object sender, EventArgs e) =>
			{
				if ((textPassword.StringValue.Length > 20))
				{
					textPassword.StringValue = "";
				}
			};
			labelHint.Changed += (object sender, EventArgs e) =>
			{
				if ((labelHint.StringValue.Length > 20))
				{
					labelHint.StringValue = "";
				}
			};
			labelHint.EditingEnded += (object sender, EventArgs e) =>
			{
				if ((labelHint.StringValue.Length > 20))
				{
					labelHint.StringValue = "";
				}
			};

			textProjectorName.StringValue = ProjectorName;		//プロジェクタ名設定
			textModelName.StringValue = ModelName;				//型番設定
			textIPAddress.StringValue = IPAddress;				//IPアドレス設定
			textPassword.StringValue = "";						//ｐａｓｓｗｏｒｄ設定

			labelHint.StringValue = "";
			// The hint shows on opening only when two wrong entries are already recorded.
			if (ErrorCount == 2)
			{
				labelHint.StringValue = "Hint: " + Hint;
			}

			//パスワードのタイムアウト処理
			dt = DateTime.Now;

			// Elapsed fires on a thread-pool thread, so the tick handler must marshal UI work to
			// the main thread.
			this.timeoutTimer = new System.Timers.Timer();
			this.timeoutTimer.AutoReset = true;
			this.timeoutTimer.Interval = 1000;	//1sec
			this.timeoutTimer.Elapsed += new ElapsedEventHandler(this.timeoutTimer_Tick);
			this.timeoutTimer.Start();
		}

		public override void ViewDidDisappear()
		{
			// If neither button finished its work, the result is forced to Cancel.
			if ((!bOK && !bCancel))
			{
				DialogResult = DialogResultData.Cancel;
			}
			// The timer is disposed only while still enabled; PageState then marks the sheet as
			// closed for the owner.
			if (this.timeoutTimer.Enabled) this.timeoutTimer.Dispose();
			PageState = true;
		}

		private void CloseSheet()
		{
			Presentor.DismissViewController(this);
		}

		public DialogResultData DialogResult { get; set; }

		public bool bNoPassword;
		public int ErrorCount;
		private bool bOK;
		private bool bCancel;
		private DateTime dt;

		private System.Timers.Timer timeoutTimer;

		public string ProjectorName
		{
			get;
			set;
		} = "";
		public string ModelName
		{
			get;
			set;
		} = "";
		public string IPAddress
		{
			get;
			set;
		} = "";
		public string Password
		{
			get;
			set;
		} = "";
		public string Hint
		{
			get;
			set;
		} = "";

		public void ViewEnable(bool state)
		{
			if (state == false)
			{
				textPassword.Enabled = false;
				OKState.Enabled = false;
				CancelState.Enabled = false;
			}
			else
			{
				textPassword.Enabled = true;
				OKState.Enabled = true;
				CancelState.Enabled = true;
			}
		}

		private void timeoutTimer_Tick(object sender, EventArgs e)
		{
			// ２分経過したら画面閉じて終了
			TimeSpan sa = DateTime.Now - dt;

			if ((bOK || bCancel))
			{
				return;
			}

			// Minutes is the whole-minute part of the elapsed time, so the sheet closes once two
			// minutes have passed: at 119 s it is 1, at 120 s it is 2.
			if (sa.Minutes > 1)
			{
				this.timeoutTimer.Stop();
				DialogResult = DialogResultData.Cancel;
				this.InvokeOnMainThread(() =>
				{
					CloseSheet();
				});
			}

		}

		partial void btnCancel(Foundation.NSObject sender)
		{
			if (bOK)
			{
				return;
			}
			bCancel = true;

			DialogResult = DialogResultData.Cancel;

			CloseSheet();
		}

		async partial void btnOK(Foundation.NSObject sender)
		{
			if (bCancel)
			{
				return;
			}
			// Setting bOK also blocks Cancel and stops the timeout tick from closing the sheet
			// during the projector write; it is cleared again only after a retryable wrong entry.
			bOK = true;

			if (string.Compare(this.Password, textPassword.StringValue) != 0)
			{
				ErrorCount += 1;
				// First and second wrong entries allow a retry; the new count is saved to the
				// password file, zipped and sent to the projector at IPAddress before the warning.
				if (ErrorCount < 3)
				{
					Password objPassword = new Password();

					objPassword.xml_ErrCnt = ErrorCount.ToString();
					if (objPassword.CreatePasswordFile(this.Password, this.Hint))
					{
						objPassword.ZipFileFileCreation();

						//2020/05/18:送信中画面対応
						ViewEnable(false);
						Write writing = new Write();
						// The write runs off the UI thread while the controls are disabled; a
						// failed send cancels the sheet with no retry.
						bool bResult = await System.Threading.Tasks.Task.Run(() => writing.Write_Password(this.IPAddress));
						ViewEnable(true);

						if (!bResult)
						{
							MainWindowDelegate.ShowModal("","Failed to communicate with the projector.\nPlease wait a while and try again.");

							DialogResult = DialogResultData.Cancel;
							CloseSheet();
							return;
						}
						if (ErrorCount == 2)
						{
							MainWindowDelegate.ShowModal("","The password is incorrect. \nPlease enter the correct password.\nIf authentication fails once, it will be impossible to write to this projector.");										
						}
						else
						{
							MainWindowDelegate.ShowModal("","The password is incorrect. \nPlease enter the correct password.");									
						}
					}
					// Runs even when the password file could not be created, so the retry is still
					// offered.
					textPassword.StringValue = "";
					labelHint.StringValue = "Hint: " + this.Hint;
					bOK = false;
					return;
				}
				//3回目のパスワードエラーは強制的に終了する
				Password objPassword1 = new Password();

				// The third failure records a count of 3 on the projector and ends with Abort
				// unless the send itself fails.
				objPassword1.xml_ErrCnt = "3";
				if (objPassword1.CreatePasswordFile(this.Password, this.Hint))
				{
					objPassword1.ZipFileFileCreation();

					//2020/05/18:送信中画面対応
					ViewEnable(false);
					Write writing = new Write();
					bool bResult = await System.Threading.Tasks.Task.Run(() => writing.Write_Password(this.IPAddress));
					ViewEnable(true);

					if (!bResult)
					{
						MainWindowDelegate.ShowModal("", "Failed to communicate with the projector. \nPlease wait a while and try again.");
						DialogResult = DialogResultData.Cancel;
						CloseSheet();
						return;
					}
					MainWindowDelegate.ShowModal("", "The password is incorrect. \nSetting of this projector is prohibited.");
				}
				DialogResult = DialogResultData.Abort;
				CloseSheet();
				return;
			}
			// A correct entry after earlier failures writes a count of 0 back to reset it; with no
			// prior failures nothing is sent.
			if (ErrorCount != 0)
			{
				Password objPassword = new Password();

				objPassword.xml_ErrCnt = "0";
				if (objPassword.CreatePasswordFile(this.Password, this.Hint))
				{
					objPassword.ZipFileFileCreation();

					//2020/05/18:送信中画面対応
					ViewEnable(false);
					Write writing = new Write();
					bool bResult = await System.Threading.Tasks.Task.Run(() => writing.Write_Password(this.IPAddress));
					ViewEnable(true);

					if (!bResult)
					{
						MainWindowDelegate.ShowModal("", "Failed to communicate with the projector. \nPlease wait a while and try again.");
						DialogResult = DialogResultData.Cancel;
						CloseSheet();
						return;
					}
				}
			}
			DialogResult = DialogResultData.OK;

			CloseSheet();
		}

		private AppKit.NSViewController _presentor;
		public AppKit.NSViewController Presentor
		{
			get
			{ return _presentor; }
			set
			{ _presentor = value; }
		}

		//ページインフォメーション
		public bool PageState { get; set; }

	}
}
