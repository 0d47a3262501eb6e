using NetFwTypeLib;

namespace Projector_Data_Cloning_Application
{
    /// <summary>
    /// These calls change the Windows Firewall policy through COM. Adding or removing rules
    /// normally requires administrator rights, and failures surface as COM exceptions.
    /// </summary>
    class OpenNetFw
    {
        /// <summary>
        /// Windows ファイアウォールルールのインターフェースへの参照を取得する。
        /// </summary>
        /// <returns>Windows ファイアウォールルールのインターフェースへの参照</returns>
        public INetFwPolicy2 GetFirewallPolicy()
        {
            // COMオブジェクトを取得

            // Windows Vista 用 Firewall 管理
            INetFwPolicy2 policy =
                    (INetFwPolicy2)System.Activator.CreateInstance(
                        System.Type.GetTypeFromProgID(
                            "HNetCfg.FwPolicy2"));

            return policy;
        }

        /// <summary>
        /// ファイアウォールに例外を登録
        /// </summary>
        /// <param name="name">例外ルール名</param>
        /// <param name="appname">exeのフルパス</param>
        public void FWOpen(string name, string appname) {
            // FW IF 新規作成
            NetFwTypeLib.INetFwRule FwRule = (NetFwTypeLib.INetFwRule)System.Activator.CreateInstance(System.Type.GetTypeFromProgID("HNetCfg.FWRule"));

            FwRule.Name = name;                     // ルールの名前
            FwRule.Action = NetFwTypeLib.NET_FW_ACTION_.NET_FW_ACTION_ALLOW; // 許可するか、拒否するか
            FwRule.Description = "";                // 例外の詳細
            FwRule.ApplicationName = appname;       // アプリケーションのフルパス          
            FwRule.Enabled = true;                  // 有効なのか
            FwRule.InterfaceTypes = "All";          // 対象ネットワーク ("All")

            INetFwPolicy2 policy = GetFirewallPolicy();         // INetFwPolicy2 のインターフェースを取得
            // Rules are matched by name, not by a unique id. Adding a rule under an existing name
            // creates a second rule with the same name.
            policy.Rules.Add(FwRule);                           // ルールの追加
        }

        /// <summary>
        ///  ファイアウォールの例外を解除
        /// </summary>
        /// <param name="name">解除したい例外ルール名</param>
        public void FWClose(string name) {
            // GetFirewallPolicy関数でファイアウォールの操作を行えるインターフェースを取得
            INetFwPolicy2 policy = GetFirewallPolicy();

            // アプリケーションの登録を解除
            policy.Rules.Remove(name);
        }
    }
}
