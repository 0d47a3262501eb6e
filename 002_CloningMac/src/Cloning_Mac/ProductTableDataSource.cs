/*
 * Feeds and draws the projector table: TableSetup holds one row, ProductTableDataSource owns the
 * row list and sorts it, and ProductTableDelegate builds and colours the cells. Sorting reorders
 * Products, copies each row's Select onto the controller's checkbox buttons by index, and asks the
 * controller to reload. Reloading makes AppKit call GetViewForItem for each visible cell. That
 * method reuses or creates a cell per column title and fills it from Products[row]. Its Tag is set
 * to the row, so the click and edit handlers later find the right entry. Checkbox clicks change
 * Select only while the controller's CheckState is true and the row is connected. ProjectorItem is
 * a separate holder for per-projector state values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Foundation;
using AppKit;
using CoreGraphics;
using static System.String;

namespace Cloning_Mac
{
    /// <summary>
    /// One table row: the check mark, the display strings for each text column, and whether the
    /// projector is reachable.
    /// </summary>
    public class TableSetup
    {
        public Boolean Select{get;set;} = false;
        public String PJName{get;set;} = "";
        public String ModelName{get;set;} = "";
        public String IPAddress{get;set;} = "";
        public String Status{get;set;} = "";
        public String LockStatus{get;set;} = "";
        /// <summary>
        /// Not set by the constructor, so every row starts connected. When false, the row's text is
        /// drawn light grey and its checkbox click is refused.
        /// </summary>
        public Boolean Connected{get;set;} = true;

        // DataSourceへ代入する値
        public TableSetup(Boolean sel, String PJName, String MName, String IPAddr, String status, String Lstatus)
        {
            Select = sel;
            this.PJName = PJName;
            this.ModelName = MName;
            this.IPAddress = IPAddr;
            this.Status = status;
            this.LockStatus = Lstatus;
        }
    }

    /// <summary>
    /// テーブルに入っている情報を保持するデータソース
    /// </summary>
    public class ProductTableDataSource : NSTableViewDataSource
    {
        /// <summary>
        /// ViewControllerのプロパティ
        /// </summary>
        private ViewController View;

        /// <summary>
        /// 取得する情報
        /// </summary>
        public List<TableSetup> Products {get;set;} = new List<TableSetup>();

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="view">ViewController</param>
        public ProductTableDataSource(ViewController view)
        {
            // The controller is kept because Sort reads its CheckBox list and calls ReloadTable on
            // it.
            View = view;
        }
        
        /// <summary>
        /// ソートのロジック
        /// </summary>
        /// <param name="key">キー</param>
        /// <param name="ascending">昇順　もしくは 降順</param>
        public void Sort(String key, bool ascending)
        {
            // A null key skips the reordering, but the checkboxes are still synced and the table
            // reloaded.
            if (key != null)
            {
                switch (key)
                {
                    // Booleans are compared as the strings "False" and "True", and "F" sorts
                    // before "T" in ordinal order, so ascending puts unchecked rows first.
                    case "CheckBox":
                        if (ascending)
                        {
                            Products.Sort((x, y) =>
                                 string.Compare(x.Select.ToString(), y.Select.ToString(), StringComparison.Ordinal)
                                     );
                        }
                        else
                        {
                            // Descending negates the comparer. List.Sort is not stable, so rows
                            // with equal keys may swap places between sorts.
                            Products.Sort((x, y) =>
                                 -1 * string.Compare(x.Select.ToString(), y.Select.ToString(), StringComparison.Ordinal)
                                     );
                        }
                        break;

                    case "PJName":
                        if (ascending)
                        {
                            // Ordinal comparison orders by UTF-16 code unit, so upper case comes
                            // before lower case: "Zeta" (Z = 0x5A) sorts before "alpha" (a =
                            // 0x61).
                            Products.Sort((x, y) =>
                                    string.Compare(x.PJName, y.PJName, StringComparison.Ordinal)
                                        );
                        }
                        else
                        {
                            Products.Sort((x, y) =>
                                  -1 * string.Compare(x.PJName, y.PJName, StringComparison.Ordinal)
                                      );
                        }
                        break;

                    case "ModelName":
                        if (ascending)
                        {
                            Products.Sort((x, y) =>
                                    string.Compare(x.ModelName, y.ModelName, StringComparison.Ordinal)
                                        );
                        }
                        else
                        {
                            Products.Sort((x, y) =>
                                  -1 * string.Compare(x.ModelName, y.ModelName, StringComparison.Ordinal)
                                      );
                        }
                        break;

                    case "IPAddress":
                        if (ascending)
                        {
                            // The ipToNum results are compared as numbers, so 9.x.x.x sorts
                            // before 10.x.x.x.
                            Products.Sort((x, y) =>
                                    ipToNum(x.IPAddress).CompareTo(ipToNum(y.IPAddress))
                                        );
                        }
                        else
                        {
                            Products.Sort((x, y) =>
                                  -1 * ipToNum(x.IPAddress).CompareTo(ipToNum(y.IPAddress))
                                      );
                        }
                        break;

                    case "Status":
                        if (ascending)
                        {
                            Products.Sort((x, y) =>
                                    string.Compare(x.Status, y.Status, StringComparison.Ordinal)
                                        );
                        }
                        else
                        {
                            Products.Sort((x, y) =>
                                  -1 * string.Compare(x.Status, y.Status, StringComparison.Ordinal)
                                      );
                        }
                        break;

                    // The key for the lock-status column is "LStatus", not the column title "Lock
                    // Status".
                    case "LStatus":
                        if (ascending)
                        {
                            Products.Sort((x, y) =>
                                    string.Compare(x.LockStatus, y.LockStatus, StringComparison.Ordinal)
                                        );
                        }
                        else
                        {
                            Products.Sort((x, y) =>
                                  -1 * string.Compare(x.LockStatus, y.LockStatus, StringComparison.Ordinal)
                                      );
                        }
                        break;
                }
            }

            // 先にCheckBoxにチェックして、投影している場合は、
            // チェックした状態からソートしているからおかしなことが起こる
            // それを防ぐ
            try
            {
                // Sorting moves the rows but not the buttons, so Select of row i is pushed onto
                // CheckBox[i]. If there are more buttons than rows, Products[i] throws, and the
                // empty catch ends the loop there.
                for (int i = 0; i < View.CheckBox.Count; i++)
                {
                    if (Products[i].Select)     {   View.CheckBox[i].State = NSCellStateValue.On;   }
                    else                        {   View.CheckBox[i].State = NSCellStateValue.Off;  }
                }
            }
            catch (Exception)
            {
                
            }
            
            // Reloading makes GetViewForItem refill every visible cell from the new order.
            View.ReloadTable();
        }

        /// <summary>
        /// パソコンのIPアドレスの文字列を
        /// ひたすら文字列を結合するのを防ぐ
        /// </summary>
        /// <param name="ip">clickのIPアドレス</param>
        /// <returns>得られた情報</returns>
        private static Int64 ipToNum(String ip)
        {
            String[] IPSplit = ip.Split('.');
            // Each octet is at most 255, which is below 1000, so no field spills into the next one
            // and numeric order matches address order.
            return multi(IPSplit[0], 1000000000) +
                    multi(IPSplit[1], 1000000) +
                    multi(IPSplit[2], 1000) +
                    multi(IPSplit[3], 1);
        }

        /// <summary>
        /// 文字列のIPアドレスを計算しやすいInt64に変換メソッド
        /// </summary>
        /// <param name="xStr">IPアドレスの文字列</param>
        /// <param name="y">大きさ</param>
        /// <returns>変換後の数値</returns>
        private static Int64 multi(String xStr, Int64 y)
        {
            // Int64.Parse throws FormatException on a non-numeric octet, and an address with fewer
            // than four parts throws IndexOutOfRangeException in ipToNum; either escapes from the
            // sort.
            return Int64.Parse(xStr) * y;
        }

        /// <summary>
        /// 項目が押されたときに呼び出されるメソッド
        /// </summary>
        /// <param name="tableView">テーブルビュー</param>
        /// <param name="oldDescriptors">前回の昇順 もしくは 以下</param>
        public override void SortDescriptorsChanged(NSTableView tableView, NSSortDescriptor[] oldDescriptors)
        {
            // While CheckState is false, a header click changes the sort indicator but leaves the
            // row order alone.
            if (ViewController.CheckState == false)
                return;

            NSSortDescriptor[] tableDescriptors = tableView.SortDescriptors;
            
            // Sorts by the current descriptor, the one the header click just set.
            if (oldDescriptors.Length != 0)
                Sort(tableDescriptors[0].Key, tableDescriptors[0].Ascending);
            else
            {
                Sort(tableDescriptors[0].Key, tableDescriptors[0].Ascending);
            }
                
            
        }

        /// <summary>
        /// テーブルに入っている行を数えるメソッド
        /// </summary>
        /// <param name="tableView">テーブルビュー</param>
        public override nint GetRowCount(NSTableView tableView)
        {
            // The row count is the length of Products, so rows added or removed there appear only
            // after the table reloads.
            return Products.Count;
        }
    }

    /// <summary>
    /// キャラバンから取得した値を保持するクラス
    /// </summary>
    public class ProjectorItem
    {
        /// <summary>
        /// 0:OFFLINE
        /// 1:ONLINE
        /// -1:反応なし
        /// </summary>
        public int Connection { get; set; } = -1;


        /// <summary>
        /// 0: unlocking;
        /// 1: locked and transitioning to lock;
        /// 2: unlocked and transitioning to unlock;
        /// 3: locked
        /// -1:反応なし
        /// </summary>
        public int LockStatus { get; set; } = -1;


        /// <summary>
        /// Starts at -1, like Connection and LockStatus, until a value is stored.
        /// </summary>
        public int Status { get; set; } = -1;

        /// <summary>
        /// PJのIPアドレス
        /// </summary>
        public String IPAddress { get; set; }

        /// <summary>
        /// PJのMacアドレス
        /// </summary>
        public String MacAddress { get; set; }

        /// <summary>
        /// プロジェクタ名
        /// </summary>
        public String ProjectorName { get; set; }

        /// <summary>
        /// モデル名
        /// </summary>
        public String ModelName { get; set; }

        /// <summary>
        /// 接続できなくなったら変化する
        /// </summary>
        public Boolean ConnectionStateChange { get; set; }

        /// <summary>
        /// LockStateの状態が変化したとき
        /// </summary>
        public Boolean LockStateChange { get; set; }
    }


    /// <summary>
    /// テーブルの中身の動き、色の変化、チェックボックスの動きを定義する
    /// </summary>
    public class ProductTableDelegate : NSTableViewDelegate
    {
        /// <summary>
        /// DataSourceのデータを持ってくる
        /// </summary>
        private ProductTableDataSource DataSource;
        
        /// <summary>
        /// ViewControllerのプロパティ
        /// </summary>
        private ViewController Controller;
        
        /// <summary>
        /// テーブルに置かれているセル
        /// </summary>
        private const String CellIdentifier = "ProdCell";

        /// <summary>
        /// Delegate最初に初期化される
        /// </summary>
        /// <param name="controller">ViewController</param>
        /// <param name="datasource">DataSource</param>
        public ProductTableDelegate(ViewController controller, ProductTableDataSource datasource)
        {
            // The delegate shares the data source's Products list and the controller's CheckBox
            // list, rather than keeping copies of them.
            Controller = controller;
            DataSource = datasource;
        }

        /// <summary>
        /// テキストフィールドの設定
        /// </summary>
        /// <param name="view">Cellのビュー</param>
        /// <param name="row">何行目に置かれているのか</param>
        private void ConfigureTextField(NSTableCellView view, nint row)
        {
            // The text fields are read-only, have no border and a clear background; the height
            // follows the cell.
            view.TextField.AutoresizingMask = NSViewResizingMask.HeightSizable;
            view.AddSubview(view.TextField);
            view.TextField.BackgroundColor = NSColor.Clear;
            view.TextField.Bordered = false;
            view.TextField.Selectable = false;
            view.TextField.Editable = false;

			// The row is looked up through Tag when the edit ends, not captured now, so after cell
			// reuse the edit goes to the row the cell currently shows.
			view.TextField.EditingEnded += (sender, e) =>
				{
				    switch (view.Identifier)
				    {   // キーがないので、case ""を入れる
				        case "":
				            DataSource.Products[(int)view.TextField.Tag].Select = false;
				            break;

				        case "Projector Name":
				            // ユーザが変えたら、それを反映させる
				            DataSource.Products[(int)view.TextField.Tag].PJName = view.TextField.StringValue;
				            break;

				        case "Model Name":
				            DataSource.Products[(int)view.TextField.Tag].ModelName = view.TextField.StringValue;
				            break;

				        case "IP Address":
				            DataSource.Products[(int)view.TextField.Tag].IPAddress = view.TextField.StringValue;
				            break;

				        case "Status":
				            DataSource.Products[(int)view.TextField.Tag].Status = view.TextField.StringValue;
				            break;

				        case "Lock Status":
				            DataSource.Products[(int)view.TextField.Tag].LockStatus = view.TextField.StringValue;
				            break;
				    }
				};//Editingend

            // The Tag set here is refreshed by GetViewForItem every time the cell is shown for
            // another row.
            view.TextField.Tag = row;
        }

        /// <summary>
        /// テーブルにCellを表示させるメソッド
        /// </summary>
        /// <param name="tableView">tableView</param>
        /// <param name="tableColumn">tableColumn</param>
        /// <param name="row">何行目に置く予定なのか</param>
        /// <returns>View</returns>
        public override NSView GetViewForItem(NSTableView tableView, NSTableColumn tableColumn, nint row)
        {
            // まず、テーブルは空になる
            NSTableCellView view = (NSTableCellView)tableView.MakeView(tableColumn.Title, this);

            // MakeView returns a cell to reuse when one with this column title as identifier is
            // free; when none is, a new cell is built and given that identifier, so later calls
            // can reuse it.
            if (view == null)
            {
                // canMakeViewWithIdentifierがNOだったら
                // 新しいviewを作る

                view = new NSTableCellView();
                view.Identifier = tableColumn.Title;

                switch (tableColumn.Title)
                {   // キーがないので、case ""を入れる
                    case "":

                        // チェックボックスをつくる
                        // 場所 横:10, 縦:0, 大きさ 横:81, 縦:16
                        NSButton button = new NSButton(new CGRect(10, 0, 81, 16));
                        button.SetButtonType(NSButtonType.Switch);

                        // タイトルはなしに設定
                        button.Title = "";
                        // The click handler reads Tag at click time, which GetViewForItem keeps
                        // equal to the row currently shown.
                        button.Tag = row;

                        // オブジェクト化した情報を格納するリストに格納する
                        Controller.CheckBox.Add(button);

                        // 今入っているのは、リストの中の一番後ろになる
                        int last = Controller.CheckBox.Count - 1;

                        // CheckBoxがクリックされたときの動きを追加
                        Controller.CheckBox[last].Activated += (sender, e) =>
                        {
                            // SenderとしてButton情報を取得する
                            NSButton thisButton = (sender as NSButton);

                            // 押されたボタンの情報をUnpackする
                            TableSetup item = DataSource.Products[(int)thisButton.Tag];

                            // 投影チェック状態と実際の接続状況が同じでないなら
                            if (item.Connected == false)
                            {
                                // ３行は重複している
                                item.Select = false;
                                thisButton.State = NSCellStateValue.Off;
                                Controller.SetProjectorCount(Controller.ListCheckCount());
                                return;
                            }

                            // ロックしている
                            if (ViewController.CheckState == false)
                            {
                                // By the time Activated fires, the switch has already flipped its
                                // state; flipping it back undoes the click while CheckState is
                                // false, and Select stays unchanged.
                                if (thisButton.State == NSCellStateValue.On)
                                {
                                    thisButton.State = NSCellStateValue.Off;
                                }
                                else if (thisButton.State == NSCellStateValue.Off)
                                {
                                    thisButton.State = NSCellStateValue.On;
                                }
                                return;
                            }
                            // スイッチを押したら、Selectと状態に反映する

                            if (thisButton.State == NSCellStateValue.On)
                            {
                                // Only here does a click reach the row's Select, and afterwards
                                // the projector count shown by the controller is recomputed.
                                item.Select = true;
                            }
                            else if (thisButton.State == NSCellStateValue.Off)
                            {
                                item.Select = false;
                            }
                            Controller.SetProjectorCount(Controller.ListCheckCount());
                        }; // "Activated += 

                        // Viewに加える
                        view.AddSubview(Controller.CheckBox[last]);
                        // The button is added to the controller's CheckBox list only when a new
                        // cell is created, so the list grows in creation order, not row order.
                        break;
                    
                    // All five text columns get the same read-only 200 x 16 field, inset 4 px from
                    // the left.
                    case "Projector Name":
                        // NSTextField（テキストが入っていたり、入力できる箱）を作成
                        // 左から4ピクセルあけ、横200ピクセルの箱
                        view.TextField = new NSTextField(new CGRect(4, 0, 200, 16));
                        ConfigureTextField(view, row);
                        break;

                    case "Model Name":
                        view.TextField = new NSTextField(new CGRect(4, 0, 200, 16));
                        ConfigureTextField(view, row);
                        break;

                    case "IP Address":
                        view.TextField = new NSTextField(new CGRect(4, 0, 200, 16));
                        ConfigureTextField(view, row);
                        break;

                    case "Status":
                        view.TextField = new NSTextField(new CGRect(4, 0, 200, 16));
                        ConfigureTextField(view, row);
                        break;

                    case "Lock Status":
                        view.TextField = new NSTextField(new CGRect(4, 0, 200, 16));
                        ConfigureTextField(view, row);
                        break;

                }//switchth
            }//if(view)

            // 結果表示？
            
            switch (tableColumn.Title)
            {   // キーがないので、case ""を入れる
                // A reused checkbox cell may have shown another row, so its button state and Tag
                // are both reset from this row.
                case "":
                    // ViewのSubviewsにはチェックボックスが入っている
                    NSView[] sub = view.Subviews; 
                    var count = sub.Length;
                    for (int i = 0; i < count; i++)    
                    {
                        if (sub[i] is NSButton)
                        {
                            // 直前に選択されていたか
                            if (DataSource.Products[(int)row].Select)
                            {
                                //// 選択されているなら、ボタンをONにしておく
                                (sub[i] as NSButton).State = NSCellStateValue.On;
                            }
                            else
                            {
                                //// 選択されていないなら、ボタンをOFFにしておく
                                (sub[i] as NSButton).State = NSCellStateValue.Off;
                            }
                            (sub[i] as NSButton).Tag = row;
                        }//if is
                    }//For
                    break;

                // Colour rule shared by all text columns: black when connected, light grey when
                // not, and the controller's highlight colour when ColorPos equals this row, which
                // overrides both.
                case "Projector Name":
                    // ProjectorNameを表示させる
                    view.TextField.StringValue = DataSource.Products[(int)row].PJName;
                    if (DataSource.Products[(int)row].Connected)
                        view.TextField.TextColor = NSColor.Black;
                    else
                        view.TextField.TextColor = NSColor.LightGray;

                    //行が選択されたら
                    if (ViewController.ColorPos == (int)row)
                    {
                        view.TextField.TextColor = ViewController.SetBackColor;
                    }

                    // Tagは行数によって分けている
                    view.TextField.Tag = row;
                    break;


                case "Model Name":
                    //　ModelNameを表示させる
                    view.TextField.StringValue = DataSource.Products[(int)row].ModelName;
                    if (DataSource.Products[(int)row].Connected)
                        view.TextField.TextColor = NSColor.Black;
                    else
                        view.TextField.TextColor = NSColor.LightGray;
                    //行が選択されたら
                    if (ViewController.ColorPos == (int)row)
                    {
                        view.TextField.TextColor = ViewController.SetBackColor;
                    }

                    view.TextField.Tag = row;
                    break;


                case "IP Address":
                    // IPAddressを表示させる
                    view.TextField.StringValue = DataSource.Products[(int)row].IPAddress;
                    if (DataSource.Products[(int)row].Connected)
                        view.TextField.TextColor = NSColor.Black;
                    else
                        view.TextField.TextColor = NSColor.LightGray;
                    //行が選択されたら
                    if (ViewController.ColorPos == (int)row)
                    {
                        view.TextField.TextColor = ViewController.SetBackColor;
                    }

                    view.TextField.Tag = row;
                    break;


                case "Status":
                    // Statusを表示させる
                    view.TextField.StringValue = DataSource.Products[(int)row].Status;
                    // Status text is coloured only for connected rows; a disconnected row stays
                    // light grey whatever its text says.
                    if (DataSource.Products[(int)row].Connected)
                    {
                        switch (view.TextField.StringValue)
                        {
                            // The match is exact and case-sensitive; any string not listed here is
                            // drawn black.
                            case "Read:Completed":
                            case "Write:Completed":
							case "Unlock:Success":
							case "Lock:Success":
							case "Password:Success":
							case "Password reset:Success":
                            	view.TextField.TextColor = NSColor.Blue;
                            	break;

                            case "Read:Error":
                            case "Write:Error":
							case "Unlock:Error":
							case "Lock:Error":
							case "Password:Error":
							case "Password setting:Error":
							case "Password reset:Error":
                            	view.TextField.TextColor = NSColor.Red;
                            	break;

                            default:
                                view.TextField.TextColor = NSColor.Black;
                                break;
                        }
                    }
                    else
                        view.TextField.TextColor = NSColor.LightGray;

					//行が選択されたら
                    if(ViewController.ColorPos == (int)row)
                    {
                        view.TextField.TextColor = ViewController.SetBackColor;
                    }

                    view.TextField.Tag = row;
                    break;


				case "Lock Status":
					// Lock Statusを表示させる
					view.TextField.StringValue = DataSource.Products[(int)row].LockStatus;
					if (DataSource.Products[(int)row].Connected)
					{
						switch (view.TextField.StringValue)
						{
							// Only the exact text "Error" is drawn red; every other lock state is
							// black.
							case "Error":
								view.TextField.TextColor = NSColor.Red;
								break;

							default:
								view.TextField.TextColor = NSColor.Black;
								break;
						}
					}
					else
						view.TextField.TextColor = NSColor.LightGray;

                    //行が選択されたら
                    if (ViewController.ColorPos == (int)row)
                    {
                        view.TextField.TextColor = ViewController.SetBackColor;
                    }

                    view.TextField.Tag = row;
					break;

            }
            // When the column title matches none of the cases, the cell is returned empty.
            return view;
        }//Method

        /// <summary>
        /// 行を選択するメソッド
        /// </summary>
        /// <param name="tableView">テーブルビュー</param>
        /// <param name="row">選択した行</param>
        public override bool ShouldSelectRow(NSTableView tableView, nint row)
        {
  	        // Every row can be selected, whatever its connection or lock state.
  	        return true;
        }
    }//Class
}
