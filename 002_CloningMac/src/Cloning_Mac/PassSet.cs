/*
 * Shows a sheet for setting a projector password: the caller fills the str* properties and
 * Presentor, calls init, and reads DialogResult once the sheet closes. On OK, a wrong current
 * password sends the projector a password file with the stored password and a raised error count.
 * A correct one, or no stored password, sends the new password and hint with a zero count. The
 * third wrong attempt removes the projector from the authenticated list and ends with Abort. A
 * one-second timer cancels the sheet after about two idle minutes, and the bOK/bCancel flags keep
 * OK, Cancel and the timeout from overlapping.
 */
using System;
using System.Threading;
using System.Timers;
using AppKit;
using Foundation;
using System.Threading.Tasks;
using Model_Identification;

namespace Cloning_Mac
{
	[Register ("PassSet")]
	public class PassSet : NSViewController
	{
		/// <summary>
		/// Set to true by init when strPassword is empty; btnOKClick then skips both the
		/// current-password entry check and the comparison.
		/// </summary>
		public bool bNoPassword = false;
		
		public DialogResultData DialogResult { get; set; }
		public bool PageState { get; set; }
		
		/// <summary>
		/// Counts wrong current-password attempts. The caller may preset it before init: a value of
		/// 2 shows the hint at once, and reaching 3 in btnOKClick blocks the projector.
		/// </summary>
		public int ErrorCount = 0;
		/// <summary>
		/// bOK is true while an OK press is being processed and bCancel after Cancel. Each handler
		/// returns early when the other flag is set, and the timer tick does nothing while either
		/// is set.
		/// </summary>
		bool bOK=false,bCancel=false;
		/// <summary>
		/// Start time taken in init; timeoutTimer_Tick measures the idle timeout from it.
		/// </summary>
		DateTime dt;
		System.Timers.Timer timeoutTimer;
		
		public string strProjectorName {
			get ; set ;
		} = "";
		public string strModelName {
			get ; set ;
		} = "";
		public string strIPAddress {
			get ; set;
		} = "";
		public string strPassword {
			get ; set;
		} = "";
		public string strHint {
			get ; set;
		} = "";
		
		private NSViewController _presentor;
		public NSViewController Presentor {
			get {
				return this._presentor;
			}
			set {
				this._presentor = value;
			}
		}
		
		[Outlet]
		NSButton CancelState { get; set; }
		
		[Outlet]
		NSTextField CurrentPassword { get; set; }
		
		[Outlet]
		NSTextField Hint { get; set; }
		
		[Outlet]
		NSTextField IPaddress { get; set; }
		
		[Outlet]
		NSTextField labelMessage { get; set; }
		
		[Outlet]
		NSTextField ModelName { get; set; }
		
		[Outlet]
		NSTextField NewPassword { get; set; }
		
		[Outlet]
		NSButton OKState { get; set; }
		
		[Outlet]
		NSTextField ProjectorName { get; set; }
		
		//================================================================================
		#region - Constructors -
		#endregion
		//================================================================================
		#region - Overriden Methods -
		public PassSet (IntPtr handle) : base (handle)
		{
			this._presentor = this.Presentor;
		}
		
		//================================================================================
		#region - Public Methods -
		// フォーム初期化
		public void init()
		{
			// Input over 20 characters clears the whole field rather than cutting it to 20. The
			// same check runs on both Changed and EditingEnded for each of the three fields.
			this.CurrentPassword.Changed += (delegate {
				// バリデーション
				if(this.CurrentPassword.StringValue.Length > 20){
					this.CurrentPassword.StringValue = "";
				}
			});
			this.CurrentPassword.EditingEnded += (delegate {
				// バリデーション
				if(this.CurrentPassword.StringValue.Length > 20){
					this.CurrentPassword.StringValue = "";
				}
			});
			this.NewPassword.Changed += (delegate {
				// バリデーション
				if(this.NewPassword.StringValue.Length > 20){
					this.NewPassword.StringValue = "";
				}
			});
			this.NewPassword.EditingEnded += (delegate {
				// バリデーション
				if(this.NewPassword.StringValue.Length > 20){
					this.NewPassword.StringValue = "";
				}
			});
			this.Hint.Changed += (delegate {
				// バリデーション
				if(this.Hint.StringValue.Length > 20){
					this.Hint.StringValue = "";
				}
			});
			this.Hint.EditingEnded += (delegate {
				// バリデーション
				if(this.Hint.StringValue.Length > 20){
					this.Hint.StringValue = "";
				}
			});
			
			//基本設定
			this.OKState.Enabled=true;
			this.CancelState.Enabled=true;
			this.ProjectorName.StringValue=strProjectorName;
			this.ModelName.StringValue=strModelName;
			this.IPaddress.StringValue=strIPAddress;
			this.CurrentPassword.StringValue="";
			this.labelMessage.StringValue="";
			this.NewPassword.StringValue="";
			this.Hint.StringValue="";
			
			// With no stored password, CurrentPassword is not enabled here and keeps whatever
			// state the designer gave it.
			if(strPassword.Length == 0 || strPassword == ""){
				bNoPassword = true;
				
				//パスワードなし
				this.NewPassword.Enabled = true;
				this.Hint.Enabled = true;
			}else{
				//パスワードあり
				this.CurrentPassword.Enabled = true;
				this.CurrentPassword.BackgroundColor = NSColor.White;
				this.NewPassword.Enabled = true;
				this.Hint.Enabled = true;
			}
			
			//ヒント記述
			if(this.ErrorCount == 2){
				this.labelMessage.StringValue = "Hint: " + strHint;
			}
			
			// System.Timers.Timer raises Elapsed on a thread-pool thread, which is why the tick
			// handler closes the sheet through InvokeOnMainThread.
			dt = DateTime.Now;
			
			//タイムアウトタイマー
			timeoutTimer = new System.Timers.Timer();
			timeoutTimer.AutoReset = true;
			timeoutTimer.Interval = 1000;	// 1秒間隔
			timeoutTimer.Elapsed += timeoutTimer_Tick;
			timeoutTimer.Start();
		}
		
		
		/// <summary>
		/// Runs however the sheet was closed. If neither OK nor Cancel finished, the result becomes
		/// Cancel, and PageState is set to true last.
		/// </summary>
		public override void ViewDidDisappear(){
			//ダイアログを閉じる
			this.CurrentPassword.Enabled = false;
			this.CurrentPassword.BackgroundColor = NSColor.WindowBackground;
			
			if(!bOK && !bCancel){
				DialogResult = DialogResultData.Cancel;
			}
			
			try{
			if(timeoutTimer != null){
				timeoutTimer.Dispose();
			}
			} catch {
				timeoutTimer = null;
			}
			
			this.PageState = true;
		}
		
		//Cancel
		[Action ("btnCancelClick:")]
		void btnCancelClick(NSObject sender){
			if(bOK){
				return;
			}
			
			bCancel = true;
			
			DialogResult = DialogResultData.Cancel;
			
			this.CloseSheet();
		}
		
		//OK
		[Action ("btnOKClick:")]
		async void btnOKClick(NSObject sender){
			
			int i;

			if(bCancel){
				return;
			}
			
			// bOK is set before validation so that Cancel and the timer stay inactive during
			// checks and transfers. Each failed check clears it so the user can press OK again.
			bOK = true;
			
			if(bNoPassword == false && this.CurrentPassword.StringValue.Length == 0){
				MainWindowDelegate.ShowModal("", "Current password is not entered.");
				bOK = false;
				return;
			}
			if(this.NewPassword.StringValue.Length == 0){
				MainWindowDelegate.ShowModal("", "New password is not entered.");
				bOK = false;
				return;
			}
			if(this.Hint.StringValue.Length == 0){
				MainWindowDelegate.ShowModal("", "Hint is not entered.");
				bOK = false;
				return;
			}
			
			
			// string.Compare is case-sensitive here, so "Abc" against "abc" counts as a wrong
			// password.
			if(bNoPassword == false && string.Compare(strPassword, this.CurrentPassword.StringValue) != 0){
				
				//エラーカウント+1
				this.ErrorCount+=1;
				
				//2回目以内
				if(this.ErrorCount < 3){
					
					//2回目はヒント表示
					if(this.ErrorCount==2)
					{
						MainWindowDelegate.ShowModal("", "Current password is incorrect. \nPlease enter the correct current password. \nIf authentication fails once, it will be impossible to write to this projector.");
						
						this.CurrentPassword.StringValue = "";
					}
					else
					{
						MainWindowDelegate.ShowModal("", "Current password is incorrect. \nPlease enter the correct current password.");
						
						this.CurrentPassword.StringValue = "";
					}
					
					//エラーをインクリメントしたパスワードファイルを作って送る
					Password password = new Password();
					// The file keeps the stored password and hint and changes only the error
					// count. For example, the first failure sends "1" and the second sends "2".
					password.xml_ErrCnt = this.ErrorCount.ToString();
					if(password.CreatePasswordFile(this.strPassword, this.strHint)){
						password.ZipFileFileCreation();
						
						//で送る
						
						ViewEnable(false);
						// ViewEnable(false) disables every field and both buttons until
						// Write_Password, run on a background task, returns.
						Write write = new Write();
						bool Ret = 
							await Task.Run(() => write.Write_Password(this.strIPAddress));
						ViewEnable(true);
						
						// When the transfer fails, the sheet closes as Cancel and the increased
						// ErrorCount is not followed by the hint message.
						if(Ret == false){
							MainWindowDelegate.ShowModal("", "Failed to communicate with the projector.\nPlease wait a while and try again.");
							this.DialogResult = DialogResultData.Cancel;
							this.CloseSheet();
							return;
						}
					}
					
					// Shown after the first and second failures, so the next attempt can use the
					// hint.
					this.labelMessage.StringValue = "Hint: " + strHint;
					bOK = false;
				
				}else {
					
					//3回目以降
					MainWindowDelegate.ShowModal("", "Could not set password. \nSetting of this projector is prohibited.");
					//251 リストから削除
					Write write = new Write();
					// Linear search of the shared listAuthenticated for this IP. Only the first
					// match is removed.
					bool bAuthenticateProjectorFindFlg = false;
					int iAuthenticateProjectorFindIndex = -1;
					for (i=0; i < ViewController.listAuthenticated.Count; i++) {
						if (ViewController.listAuthenticated[i] == this.strIPAddress) {
							bAuthenticateProjectorFindFlg = true;
							iAuthenticateProjectorFindIndex = i;
							break;
						}
					}
					if (bAuthenticateProjectorFindFlg) {
						// .Result blocks the main thread until the deletion finishes. The list
						// entry is removed only when the deletion reports true.
						if(write.Delete_AuthenticatedFileAsync(this.strIPAddress).Result==true){
							bAuthenticateProjectorFindFlg = false;
							ViewController.listAuthenticated.RemoveAt(iAuthenticateProjectorFindIndex);
						}
					}
					
					//エラーが3回目になったパスワードファイルを作って送る
					Password password = new Password();
					// The count is fixed at "3" here, even if ErrorCount has gone higher.
					password.xml_ErrCnt = "3";
					if(password.CreatePasswordFile(this.strPassword, this.strHint)){
						password.ZipFileFileCreation();
						
						//で送る
						ViewEnable(false);
						
						bool Ret = 
							await Task.Run(() => write.Write_Password(this.strIPAddress));
						ViewEnable(true);
						
						if(Ret == false){
							MainWindowDelegate.ShowModal("", "Failed to communicate with the projector. \nPlease wait a while and try again.");
							this.DialogResult = DialogResultData.Cancel;
							this.CloseSheet();
							return;
						}
					}
					
					//251 投影禁止
					DialogResult = DialogResultData.Abort;
					this.CloseSheet();
					return;
				}
				
			}else{
				
				//OK
				//NewPasswordPassword,HintをPassword.xmlに記述して送る
				Password password = new Password();
				// The success path stores the new password and hint and resets the error count on
				// the projector to "0".
				password.xml_ErrCnt = "0";
				if(!password.CreatePasswordFile(this.NewPassword.StringValue, this.Hint.StringValue))
				{
					MainWindowDelegate.ShowModal("", "Could not set password.");
					this.DialogResult = DialogResultData.Abort;
					this.CloseSheet();
					return;
				}
				password.ZipFileFileCreation();
				
				//で送り
				ViewEnable(false);
				Write write = new Write();
				bool Ret = 
					await Task.Run(() => write.Write_Password(this.strIPAddress));
				ViewEnable(true);
				
				// None tells the caller that the transfer failed, which is different from a user
				// Cancel.
				if(Ret == false){
					this.DialogResult = DialogResultData.None;
				}else{
					this.DialogResult = DialogResultData.OK;
				}
				this.CloseSheet();
			}
		}
		
		//----------------------------------------------------------------------
		//FormClose
		private void CloseSheet()
		{
			// Presentor must be set before any close path runs, including the timeout.
			this.Presentor.DismissViewController(this); 
		}
		
		/// <summary>
		/// Used to lock the whole form during a transfer and unlock it afterwards.
		/// </summary>
		public void ViewEnable(bool state)
		{
			//キャンセルできないようにする
			this.CurrentPassword.Enabled = state;
			this.NewPassword.Enabled = state;
			this.Hint.Enabled = state;
			this.OKState.Enabled = state;
			this.CancelState.Enabled = state;
		}
		
		private void timeoutTimer_Tick(object sender, EventArgs e)
		{
			TimeSpan ts = DateTime.Now - dt;
			if(bOK || bCancel){
				return;
			}
			
			// ts.Minutes is the minutes component, so this first holds at two full minutes: 1:59
			// gives 1 and keeps the sheet open, while 2:00 gives 2 and closes it. The timer is
			// stopped first so the close runs only once.
			if(ts.Minutes > 1){
				timeoutTimer.Stop();
				this.DialogResult = DialogResultData.Cancel;
				
				InvokeOnMainThread(()=>
				{
					this.CloseSheet();
				});
			}
		}
		
		/// <summary>
		/// Releases each designer outlet and sets it to null so the native views are freed.
		/// </summary>
		void ReleaseDesignerOutlets ()
		{
			if (CancelState != null) {
				CancelState.Dispose ();
				CancelState = null;
			}
			
			if (CurrentPassword != null) {
				CurrentPassword.Dispose ();
				CurrentPassword = null;
			}
			
			if (Hint != null) {
				Hint.Dispose ();
				Hint = null;
			}
			
			if (IPaddress != null) {
				IPaddress.Dispose ();
				IPaddress = null;
			}
			
			if (labelMessage != null) {
				labelMessage.Dispose ();
				labelMessage = null;
			}
			
			if (ModelName != null) {
				ModelName.Dispose ();
				ModelName = null;
			}
			
			if (NewPassword != null) {
				NewPassword.Dispose ();
				NewPassword = null;
			}
			
			if (OKState != null) {
				OKState.Dispose ();
				OKState = null;
			}
			
			if (ProjectorName != null) {
				ProjectorName.Dispose ();
				ProjectorName = null;
			}
		}
	}
	#endregion
}
#endregion
