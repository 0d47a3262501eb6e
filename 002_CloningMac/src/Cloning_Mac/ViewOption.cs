/*
 * Options sheet whose buttons do no work themselves: each action raises a public EventHandler
 * (Reset, Manual, Select, Cancel, PassReset) that the owner subscribes to, and Close dismisses the
 * sheet from Presentor. The owner sets Presentor before showing it and can switch the buttons on
 * or off together with ButtonEnable.
 */
using System;
using AppKit;
using Foundation;
using System.IO.Compression;
using System.Xml.Serialization;

namespace Cloning_Mac
{
	[Register ("ViewOption")]
	public partial class ViewOption : AppKit.NSViewController
	{
		private AppKit.NSViewController _presentor;
		public AppKit.NSViewController Presentor
		{
			get
			{ return _presentor; }
			set
			{ _presentor = value; }
		}

		/// <summary>
		/// プロジェクタ検出結果ステータスラベル
		/// </summary>
		public string ResetText
		{
			// Reads and writes the status label directly, so it works only once the view's outlets
			// are loaded.
			get { return ResetStatus.StringValue; }
			set { ResetStatus.StringValue = value; }
		}
		public ViewOption (IntPtr handle) : base (handle)
		{
			_presentor = Presentor;
		}

		/// <summary>
		/// Each appearance clears the status label; the password-reset button is made visible only
		/// when MainClass.CFlag is set and is never hidden again here.
		/// </summary>
		public override void ViewWillAppear()
		{
			base.ViewWillAppear();

			//初期化
			ResetStatus.StringValue = "";
			//通産省運用時のみ表示
			if (MainClass.CFlag)
			{
				(PasswordReset as NSView).Hidden = false;
			}

		}

		public void CloseSheet()
		{
			// Presentor must be set before this is called.
			_presentor.DismissViewController(this);
		}

		/// <summary>
		/// PasswordReset is not among the controls toggled here.
		/// </summary>
		public void ButtonEnable(bool status)
		{
			(Close as NSControl).Enabled = status;
			(btnResetStatus as NSControl).Enabled = status;
			(ResetStatus as NSControl).Enabled = status;
			(btnMDiscovery as NSControl).Enabled = status;
			(btnPSelectAll as NSControl).Enabled = status;
			(btnPCancelAll as NSControl).Enabled = status;
		}
		partial void btnClose(Foundation.NSObject sender)
		{
			CloseSheet();
		}
		
		partial void btnDiscoveryReset(Foundation.NSObject sender)
		{
			DiscoveryReset();
		}

		//手動ピンポン
		partial void ManualDiscovery(Foundation.NSObject sender)
		{
			Manualdiscovery();
		}
		partial void PasswordResetClick(Foundation.NSObject sender)
		{
			passwordReset();
		}
		partial void ProjectorCancelAll(Foundation.NSObject sender)
		{
			CallCancelAll();
		}
		partial void ProjectorSelectAll(Foundation.NSObject sender)
		{
			CallSelectAll();
		}

		/// <summary>
		/// Each handler is invoked only if something has subscribed; with no subscriber the button
		/// does nothing.
		/// </summary>
		public EventHandler Reset;
		internal void DiscoveryReset()
		{
			Reset?.Invoke(this, EventArgs.Empty);
		}

		public EventHandler Manual;
		internal void Manualdiscovery()
		{
			Manual?.Invoke(this, EventArgs.Empty);
		}

		public EventHandler Select;
		internal void CallSelectAll()
		{
			Select?.Invoke(this, EventArgs.Empty);
		}
		public EventHandler Cancel;
		internal void CallCancelAll()
		{
			Cancel?.Invoke(this, EventArgs.Empty);
		}
		public EventHandler PassReset;
		internal void passwordReset()
		{
			PassReset?.Invoke(this, EventArgs.Empty);
		}
	}

}
