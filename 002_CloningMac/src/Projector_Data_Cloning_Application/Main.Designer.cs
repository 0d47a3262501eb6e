namespace Projector_Data_Cloning_Application
{
    partial class Main
    {
        /// <summary>
        /// 必要なデザイナー変数です。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 使用中のリソースをすべてクリーンアップします。
        /// </summary>
        /// <param name="disposing">マネージド リソースを破棄する場合は true を指定し、その他の場合は false を指定します。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows フォーム デザイナーで生成されたコード

        /// <summary>
        /// デザイナー サポートに必要なメソッドです。このメソッドの内容を
        /// コード エディターで変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
            System.Windows.Forms.ListViewItem listViewItem1 = new System.Windows.Forms.ListViewItem("");
            System.Windows.Forms.ListViewItem listViewItem2 = new System.Windows.Forms.ListViewItem("");
            System.Windows.Forms.ListViewItem listViewItem3 = new System.Windows.Forms.ListViewItem("");
            System.Windows.Forms.ListViewItem listViewItem4 = new System.Windows.Forms.ListViewItem("");
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Main));
            this.Read = new System.Windows.Forms.Button();
            this.Write = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.lbModelName = new System.Windows.Forms.Label();
            this.lbText = new System.Windows.Forms.Label();
            this.Write_Send = new System.Windows.Forms.Button();
            this.Write_Text = new System.Windows.Forms.TextBox();
            this.Read_Text = new System.Windows.Forms.TextBox();
            this.File_Path = new System.Windows.Forms.Label();
            this.Read_Send = new System.Windows.Forms.Button();
            this.Read_File = new System.Windows.Forms.Label();
            this.Password_Set = new System.Windows.Forms.Button();
            this.Connected_Label_Projectors = new System.Windows.Forms.Label();
            this.listView1 = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader4 = new System.Windows.Forms.ColumnHeader();
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.ファイルFToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.readDataFolderToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.writeDataFileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.Inport_ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.Export_ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.Close_ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.EditToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.discoveryResetToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.Add_projector_ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.Projector_Select_ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.TargetModelSelectMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.SelectToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.CancelToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.passwordResetToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.オプションOToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.VersionToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.selectionToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.cancellationToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.panel1 = new System.Windows.Forms.Panel();
            this.btnLockStatusRefresh = new System.Windows.Forms.Button();
            this.Lock = new System.Windows.Forms.Button();
            this.Unlock = new System.Windows.Forms.Button();
            this.label3 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.groupBox1.SuspendLayout();
            this.menuStrip1.SuspendLayout();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // Read
            // 
            this.Read.BackColor = System.Drawing.SystemColors.ButtonFace;
            this.Read.Font = new System.Drawing.Font("Yu Gothic UI", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.Read.Location = new System.Drawing.Point(32, 450);
            this.Read.Name = "Read";
            this.Read.Size = new System.Drawing.Size(105, 38);
            this.Read.TabIndex = 1;
            this.Read.Text = "Read";
            this.Read.UseVisualStyleBackColor = false;
            this.Read.Click += new System.EventHandler(this.Read_ClickAsync);
            // 
            // Write
            // 
            this.Write.BackColor = System.Drawing.SystemColors.ButtonFace;
            this.Write.Font = new System.Drawing.Font("Yu Gothic UI", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.Write.Location = new System.Drawing.Point(147, 450);
            this.Write.Name = "Write";
            this.Write.Size = new System.Drawing.Size(105, 38);
            this.Write.TabIndex = 2;
            this.Write.Text = "Write";
            this.Write.UseVisualStyleBackColor = false;
            this.Write.Click += new System.EventHandler(this.Write_ClickAsync);
            // 
            // groupBox1
            // 
            this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.groupBox1.BackColor = System.Drawing.SystemColors.Window;
            this.groupBox1.Controls.Add(this.lbModelName);
            this.groupBox1.Controls.Add(this.lbText);
            this.groupBox1.Controls.Add(this.Write_Send);
            this.groupBox1.Controls.Add(this.Write_Text);
            this.groupBox1.Controls.Add(this.Read_Text);
            this.groupBox1.Controls.Add(this.File_Path);
            this.groupBox1.Controls.Add(this.Read_Send);
            this.groupBox1.Controls.Add(this.Read_File);
            this.groupBox1.Font = new System.Drawing.Font("Yu Gothic UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.groupBox1.Location = new System.Drawing.Point(32, 39);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(567, 122);
            this.groupBox1.TabIndex = 5;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Settings";
            // 
            // lbModelName
            // 
            this.lbModelName.AutoSize = true;
            this.lbModelName.Location = new System.Drawing.Point(246, 70);
            this.lbModelName.Name = "lbModelName";
            this.lbModelName.Size = new System.Drawing.Size(0, 15);
            this.lbModelName.TabIndex = 11;
            // 
            // lbText
            // 
            this.lbText.AutoSize = true;
            this.lbText.Location = new System.Drawing.Point(128, 70);
            this.lbText.Name = "lbText";
            this.lbText.Size = new System.Drawing.Size(119, 15);
            this.lbText.TabIndex = 10;
            this.lbText.Text = "Target Model Name : ";
            // 
            // Write_Send
            // 
            this.Write_Send.Location = new System.Drawing.Point(520, 85);
            this.Write_Send.Name = "Write_Send";
            this.Write_Send.Size = new System.Drawing.Size(28, 23);
            this.Write_Send.TabIndex = 9;
            this.Write_Send.Text = "...";
            this.Write_Send.UseVisualStyleBackColor = true;
            this.Write_Send.Click += new System.EventHandler(this.Write_Send_Click);
            // 
            // Write_Text
            // 
            this.Write_Text.Location = new System.Drawing.Point(17, 85);
            this.Write_Text.Name = "Write_Text";
            this.Write_Text.ReadOnly = true;
            this.Write_Text.Size = new System.Drawing.Size(497, 23);
            this.Write_Text.TabIndex = 8;
            this.Write_Text.TabStop = false;
            // 
            // Read_Text
            // 
            this.Read_Text.Location = new System.Drawing.Point(17, 32);
            this.Read_Text.Name = "Read_Text";
            this.Read_Text.ReadOnly = true;
            this.Read_Text.Size = new System.Drawing.Size(497, 23);
            this.Read_Text.TabIndex = 6;
            this.Read_Text.TabStop = false;
            // 
            // File_Path
            // 
            this.File_Path.AutoSize = true;
            this.File_Path.ForeColor = System.Drawing.Color.Black;
            this.File_Path.Location = new System.Drawing.Point(15, 70);
            this.File_Path.Name = "File_Path";
            this.File_Path.Size = new System.Drawing.Size(83, 15);
            this.File_Path.TabIndex = 4;
            this.File_Path.Text = "Write Data File";
            // 
            // Read_Send
            // 
            this.Read_Send.Location = new System.Drawing.Point(520, 32);
            this.Read_Send.Name = "Read_Send";
            this.Read_Send.Size = new System.Drawing.Size(28, 23);
            this.Read_Send.TabIndex = 7;
            this.Read_Send.Text = "...";
            this.Read_Send.UseVisualStyleBackColor = true;
            this.Read_Send.Click += new System.EventHandler(this.Read_Send_Click);
            // 
            // Read_File
            // 
            this.Read_File.AutoSize = true;
            this.Read_File.ForeColor = System.Drawing.Color.Black;
            this.Read_File.Location = new System.Drawing.Point(15, 17);
            this.Read_File.Name = "Read_File";
            this.Read_File.Size = new System.Drawing.Size(96, 15);
            this.Read_File.TabIndex = 4;
            this.Read_File.Text = "Read Data Folder";
            // 
            // Password_Set
            // 
            this.Password_Set.BackColor = System.Drawing.SystemColors.ButtonFace;
            this.Password_Set.Font = new System.Drawing.Font("Yu Gothic UI", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.Password_Set.Location = new System.Drawing.Point(492, 450);
            this.Password_Set.Name = "Password_Set";
            this.Password_Set.Size = new System.Drawing.Size(105, 38);
            this.Password_Set.TabIndex = 5;
            this.Password_Set.Text = "Password";
            this.Password_Set.UseVisualStyleBackColor = false;
            this.Password_Set.Click += new System.EventHandler(this.PasswordSet_Click_Async);
            // 
            // Connected_Label_Projectors
            // 
            this.Connected_Label_Projectors.AutoSize = true;
            this.Connected_Label_Projectors.Font = new System.Drawing.Font("Yu Gothic UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.Connected_Label_Projectors.ForeColor = System.Drawing.Color.Black;
            this.Connected_Label_Projectors.Location = new System.Drawing.Point(160, 163);
            this.Connected_Label_Projectors.Name = "Connected_Label_Projectors";
            this.Connected_Label_Projectors.Size = new System.Drawing.Size(64, 15);
            this.Connected_Label_Projectors.TabIndex = 5;
            this.Connected_Label_Projectors.Text = "Connected";
            // 
            // listView1
            // 
            this.listView1.BackColor = System.Drawing.SystemColors.Window;
            this.listView1.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2,
            this.columnHeader3,
            this.columnHeader4});
            this.listView1.Font = new System.Drawing.Font("Yu Gothic UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.listView1.FullRowSelect = true;
            listViewItem1.StateImageIndex = 0;
            listViewItem2.StateImageIndex = 0;
            listViewItem3.StateImageIndex = 0;
            listViewItem4.StateImageIndex = 0;
            this.listView1.Items.AddRange(new System.Windows.Forms.ListViewItem[] {
            listViewItem1,
            listViewItem2,
            listViewItem3,
            listViewItem4});
            this.listView1.Location = new System.Drawing.Point(32, 180);
            this.listView1.Name = "listView1";
            this.listView1.Size = new System.Drawing.Size(567, 260);
            this.listView1.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this.listView1.TabIndex = 0;
            this.listView1.UseCompatibleStateImageBehavior = false;
            this.listView1.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.listView1_ColumnClick);
            this.listView1.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.listView1_ItemCheck);
            this.listView1.ItemChecked += new System.Windows.Forms.ItemCheckedEventHandler(this.listView1_ItemChecked);
            // 
            // menuStrip1
            // 
            this.menuStrip1.BackColor = System.Drawing.SystemColors.GradientActiveCaption;
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.ファイルFToolStripMenuItem,
            this.EditToolStripMenuItem,
            this.オプションOToolStripMenuItem});
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new System.Drawing.Size(634, 24);
            this.menuStrip1.TabIndex = 7;
            this.menuStrip1.Text = "menuStrip1";
            // 
            // ファイルFToolStripMenuItem
            // 
            this.ファイルFToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.readDataFolderToolStripMenuItem,
            this.writeDataFileToolStripMenuItem,
            this.Inport_ToolStripMenuItem,
            this.Export_ToolStripMenuItem,
            this.Close_ToolStripMenuItem});
            this.ファイルFToolStripMenuItem.Name = "ファイルFToolStripMenuItem";
            this.ファイルFToolStripMenuItem.Size = new System.Drawing.Size(37, 20);
            this.ファイルFToolStripMenuItem.Text = "&File";
            // 
            // readDataFolderToolStripMenuItem
            // 
            this.readDataFolderToolStripMenuItem.Name = "readDataFolderToolStripMenuItem";
            this.readDataFolderToolStripMenuItem.Size = new System.Drawing.Size(171, 22);
            this.readDataFolderToolStripMenuItem.Text = "&Read Data Folder...";
            this.readDataFolderToolStripMenuItem.Click += new System.EventHandler(this.readDataFolderToolStripMenuItem_Click);
            // 
            // writeDataFileToolStripMenuItem
            // 
            this.writeDataFileToolStripMenuItem.Name = "writeDataFileToolStripMenuItem";
            this.writeDataFileToolStripMenuItem.Size = new System.Drawing.Size(171, 22);
            this.writeDataFileToolStripMenuItem.Text = "&Write Data File...";
            this.writeDataFileToolStripMenuItem.Click += new System.EventHandler(this.writeDataFileToolStripMenuItem_Click);
            // 
            // Inport_ToolStripMenuItem
            // 
            this.Inport_ToolStripMenuItem.Name = "Inport_ToolStripMenuItem";
            this.Inport_ToolStripMenuItem.Size = new System.Drawing.Size(171, 22);
            this.Inport_ToolStripMenuItem.Text = "&Open...";
            this.Inport_ToolStripMenuItem.Visible = false;
            this.Inport_ToolStripMenuItem.Click += new System.EventHandler(this.Inport_ToolStripMenuItem_Click);
            // 
            // Export_ToolStripMenuItem
            // 
            this.Export_ToolStripMenuItem.Name = "Export_ToolStripMenuItem";
            this.Export_ToolStripMenuItem.Size = new System.Drawing.Size(171, 22);
            this.Export_ToolStripMenuItem.Text = "&Save...";
            this.Export_ToolStripMenuItem.Visible = false;
            this.Export_ToolStripMenuItem.Click += new System.EventHandler(this.Export_ToolStripMenuItem_Click);
            // 
            // Close_ToolStripMenuItem
            // 
            this.Close_ToolStripMenuItem.Name = "Close_ToolStripMenuItem";
            this.Close_ToolStripMenuItem.Size = new System.Drawing.Size(171, 22);
            this.Close_ToolStripMenuItem.Text = "E&xit";
            this.Close_ToolStripMenuItem.Click += new System.EventHandler(this.Close_ToolStripMenuItem_Click);
            // 
            // EditToolStripMenuItem
            // 
            this.EditToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.discoveryResetToolStripMenuItem,
            this.Add_projector_ToolStripMenuItem,
            this.Projector_Select_ToolStripMenuItem,
            this.toolStripSeparator1,
            this.passwordResetToolStripMenuItem});
            this.EditToolStripMenuItem.Name = "EditToolStripMenuItem";
            this.EditToolStripMenuItem.Size = new System.Drawing.Size(56, 20);
            this.EditToolStripMenuItem.Text = "&Option";
            this.EditToolStripMenuItem.Click += new System.EventHandler(this.EditToolStripMenuItem_Click);
            // 
            // discoveryResetToolStripMenuItem
            // 
            this.discoveryResetToolStripMenuItem.Name = "discoveryResetToolStripMenuItem";
            this.discoveryResetToolStripMenuItem.Size = new System.Drawing.Size(175, 22);
            this.discoveryResetToolStripMenuItem.Text = "&Discovery Reset";
            this.discoveryResetToolStripMenuItem.Click += new System.EventHandler(this.discoveryResetToolStripMenuItem_Click);
            // 
            // Add_projector_ToolStripMenuItem
            // 
            this.Add_projector_ToolStripMenuItem.Name = "Add_projector_ToolStripMenuItem";
            this.Add_projector_ToolStripMenuItem.Size = new System.Drawing.Size(175, 22);
            this.Add_projector_ToolStripMenuItem.Text = "&Manual discovery...";
            this.Add_projector_ToolStripMenuItem.Click += new System.EventHandler(this.Add_projector_ToolStripMenuItem_Click);
            // 
            // Projector_Select_ToolStripMenuItem
            // 
            this.Projector_Select_ToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.TargetModelSelectMenuItem,
            this.SelectToolStripMenuItem,
            this.CancelToolStripMenuItem});
            this.Projector_Select_ToolStripMenuItem.Name = "Projector_Select_ToolStripMenuItem";
            this.Projector_Select_ToolStripMenuItem.Size = new System.Drawing.Size(175, 22);
            this.Projector_Select_ToolStripMenuItem.Text = "&Projector Select";
            // 
            // TargetModelSelectMenuItem
            // 
            this.TargetModelSelectMenuItem.Name = "TargetModelSelectMenuItem";
            this.TargetModelSelectMenuItem.Size = new System.Drawing.Size(176, 22);
            this.TargetModelSelectMenuItem.Text = "&Target Model select";
            this.TargetModelSelectMenuItem.Click += new System.EventHandler(this.TargetModelSelectMenuItem_Click);
            // 
            // SelectToolStripMenuItem
            // 
            this.SelectToolStripMenuItem.Name = "SelectToolStripMenuItem";
            this.SelectToolStripMenuItem.Size = new System.Drawing.Size(176, 22);
            this.SelectToolStripMenuItem.Text = "&Select all";
            this.SelectToolStripMenuItem.Click += new System.EventHandler(this.SelectToolStripMenuItem_Click);
            // 
            // CancelToolStripMenuItem
            // 
            this.CancelToolStripMenuItem.Name = "CancelToolStripMenuItem";
            this.CancelToolStripMenuItem.Size = new System.Drawing.Size(176, 22);
            this.CancelToolStripMenuItem.Text = "&Cancel all";
            this.CancelToolStripMenuItem.Click += new System.EventHandler(this.CancelCToolStripMenuItem_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(172, 6);
            this.toolStripSeparator1.Visible = false;
            // 
            // passwordResetToolStripMenuItem
            // 
            this.passwordResetToolStripMenuItem.Name = "passwordResetToolStripMenuItem";
            this.passwordResetToolStripMenuItem.Size = new System.Drawing.Size(175, 22);
            this.passwordResetToolStripMenuItem.Text = "Password &Reset";
            this.passwordResetToolStripMenuItem.Visible = false;
            this.passwordResetToolStripMenuItem.Click += new System.EventHandler(this.passwordResetToolStripMenuItem_Click);
            // 
            // オプションOToolStripMenuItem
            // 
            this.オプションOToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.VersionToolStripMenuItem});
            this.オプションOToolStripMenuItem.Name = "オプションOToolStripMenuItem";
            this.オプションOToolStripMenuItem.Size = new System.Drawing.Size(44, 20);
            this.オプションOToolStripMenuItem.Text = "&Help";
            // 
            // VersionToolStripMenuItem
            // 
            this.VersionToolStripMenuItem.Name = "VersionToolStripMenuItem";
            this.VersionToolStripMenuItem.Size = new System.Drawing.Size(112, 22);
            this.VersionToolStripMenuItem.Text = "&Version";
            this.VersionToolStripMenuItem.Click += new System.EventHandler(this.VersionToolStripMenuItem_Click);
            // 
            // selectionToolStripMenuItem
            // 
            this.selectionToolStripMenuItem.Name = "selectionToolStripMenuItem";
            this.selectionToolStripMenuItem.Size = new System.Drawing.Size(32, 19);
            // 
            // cancellationToolStripMenuItem
            // 
            this.cancellationToolStripMenuItem.Name = "cancellationToolStripMenuItem";
            this.cancellationToolStripMenuItem.Size = new System.Drawing.Size(32, 19);
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.SystemColors.Control;
            this.panel1.Controls.Add(this.btnLockStatusRefresh);
            this.panel1.Controls.Add(this.Lock);
            this.panel1.Controls.Add(this.Unlock);
            this.panel1.Controls.Add(this.Password_Set);
            this.panel1.Controls.Add(this.Connected_Label_Projectors);
            this.panel1.Controls.Add(this.Write);
            this.panel1.Controls.Add(this.Read);
            this.panel1.Controls.Add(this.label3);
            this.panel1.Controls.Add(this.label1);
            this.panel1.Controls.Add(this.listView1);
            this.panel1.Location = new System.Drawing.Point(0, 12);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(644, 522);
            this.panel1.TabIndex = 8;
            // 
            // btnLockStatusRefresh
            // 
            this.btnLockStatusRefresh.Font = new System.Drawing.Font("Yu Gothic UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.btnLockStatusRefresh.Image = ((System.Drawing.Image)(resources.GetObject("btnLockStatusRefresh.Image")));
            this.btnLockStatusRefresh.Location = new System.Drawing.Point(499, 155);
            this.btnLockStatusRefresh.Name = "btnLockStatusRefresh";
            this.btnLockStatusRefresh.Size = new System.Drawing.Size(100, 23);
            this.btnLockStatusRefresh.TabIndex = 8;
            this.btnLockStatusRefresh.Text = "Lock Status";
            this.btnLockStatusRefresh.TextImageRelation = System.Windows.Forms.TextImageRelation.TextBeforeImage;
            this.btnLockStatusRefresh.UseVisualStyleBackColor = true;
            this.btnLockStatusRefresh.Click += new System.EventHandler(this.btnLockStatusRefresh_Click);
            // 
            // Lock
            // 
            this.Lock.BackColor = System.Drawing.SystemColors.ButtonFace;
            this.Lock.Font = new System.Drawing.Font("Yu Gothic UI", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.Lock.Location = new System.Drawing.Point(377, 450);
            this.Lock.Name = "Lock";
            this.Lock.Size = new System.Drawing.Size(105, 38);
            this.Lock.TabIndex = 4;
            this.Lock.Text = "Lock";
            this.Lock.UseVisualStyleBackColor = false;
            this.Lock.Click += new System.EventHandler(this.Lock_Click);
            // 
            // Unlock
            // 
            this.Unlock.BackColor = System.Drawing.SystemColors.ButtonFace;
            this.Unlock.Font = new System.Drawing.Font("Yu Gothic UI", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.Unlock.Location = new System.Drawing.Point(262, 450);
            this.Unlock.Name = "Unlock";
            this.Unlock.Size = new System.Drawing.Size(105, 38);
            this.Unlock.TabIndex = 3;
            this.Unlock.Text = "Unlock";
            this.Unlock.UseVisualStyleBackColor = false;
            this.Unlock.Click += new System.EventHandler(this.Unlock_Click);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Font = new System.Drawing.Font("Yu Gothic UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.label3.Location = new System.Drawing.Point(135, 163);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(25, 15);
            this.label3.TabIndex = 7;
            this.label3.Text = " ： ";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Yu Gothic UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.label1.Location = new System.Drawing.Point(30, 163);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(102, 15);
            this.label1.TabIndex = 6;
            this.label1.Text = "Selected Projector";
            // 
            // Main
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.ClientSize = new System.Drawing.Size(634, 521);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.menuStrip1);
            this.Controls.Add(this.panel1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "Main";
            this.Text = "Projector Data Cloning Application";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Main_FormClosing);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Button Read;
        private System.Windows.Forms.Button Write;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Label Connected_Label_Projectors;
        private System.Windows.Forms.MenuStrip menuStrip1;
        private System.Windows.Forms.ToolStripMenuItem ファイルFToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem Inport_ToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem Export_ToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem Close_ToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem オプションOToolStripMenuItem;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private System.Windows.Forms.ColumnHeader columnHeader2;
        private System.Windows.Forms.ColumnHeader columnHeader3;
        private System.Windows.Forms.ColumnHeader columnHeader4;
        private System.Windows.Forms.ToolStripMenuItem EditToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem Add_projector_ToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem VersionToolStripMenuItem;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Label Read_File;
        private System.Windows.Forms.Label File_Path;
        public System.Windows.Forms.ListView listView1;
        private System.Windows.Forms.ToolStripMenuItem selectionToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem cancellationToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem Projector_Select_ToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem SelectToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem CancelToolStripMenuItem;
        private System.Windows.Forms.Button Password_Set;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Button Write_Send;
        private System.Windows.Forms.Button Read_Send;
        private System.Windows.Forms.TextBox Write_Text;
        private System.Windows.Forms.TextBox Read_Text;
        private System.Windows.Forms.Button Lock;
        private System.Windows.Forms.Button Unlock;
        private System.Windows.Forms.ToolStripMenuItem discoveryResetToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem readDataFolderToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem writeDataFileToolStripMenuItem;
        private System.Windows.Forms.Button btnLockStatusRefresh;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripMenuItem passwordResetToolStripMenuItem;
        private System.Windows.Forms.Label lbModelName;
        private System.Windows.Forms.Label lbText;
        private System.Windows.Forms.ToolStripMenuItem TargetModelSelectMenuItem;
    }
}
