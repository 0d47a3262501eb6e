namespace Projector_Data_Cloning_Application {
    partial class PasswordSet {
        /// <summary>
        /// 必要なデザイナー変数です。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 使用中のリソースをすべてクリーンアップします。
        /// </summary>
        protected override void Dispose( bool disposing ) {
            if( disposing && ( components != null ) ) {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        private void InitializeComponent() {
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.textProjectorName = new System.Windows.Forms.TextBox();
            this.textModelName = new System.Windows.Forms.TextBox();
            this.textIPAddress = new System.Windows.Forms.TextBox();
            this.label7 = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.textCurrentPassword = new System.Windows.Forms.TextBox();
            this.textNewPassword = new System.Windows.Forms.TextBox();
            this.buttonOK = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.labelMessage = new System.Windows.Forms.Label();
            this.label10 = new System.Windows.Forms.Label();
            this.textHint = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point( 12, 12 );
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size( 89, 15 );
            this.label1.TabIndex = 0;
            this.label1.Text = "Projector Name";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point( 12, 37 );
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size( 75, 15 );
            this.label2.TabIndex = 3;
            this.label2.Text = "Model Name";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point( 12, 62 );
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size( 62, 15 );
            this.label3.TabIndex = 6;
            this.label3.Text = "IP Address";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point( 117, 12 );
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size( 10, 15 );
            this.label4.TabIndex = 1;
            this.label4.Text = ":";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point( 117, 37 );
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size( 10, 15 );
            this.label5.TabIndex = 4;
            this.label5.Text = ":";
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point( 117, 62 );
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size( 10, 15 );
            this.label6.TabIndex = 7;
            this.label6.Text = ":";
            // 
            // textProjectorName
            // 
            this.textProjectorName.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.textProjectorName.Location = new System.Drawing.Point( 132, 12 );
            this.textProjectorName.Name = "textProjectorName";
            this.textProjectorName.ReadOnly = true;
            this.textProjectorName.Size = new System.Drawing.Size( 182, 16 );
            this.textProjectorName.TabIndex = 2;
            this.textProjectorName.TabStop = false;
            // 
            // textModelName
            // 
            this.textModelName.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.textModelName.Location = new System.Drawing.Point( 132, 37 );
            this.textModelName.Name = "textModelName";
            this.textModelName.ReadOnly = true;
            this.textModelName.Size = new System.Drawing.Size( 182, 16 );
            this.textModelName.TabIndex = 5;
            this.textModelName.TabStop = false;
            // 
            // textIPAddress
            // 
            this.textIPAddress.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.textIPAddress.Location = new System.Drawing.Point( 132, 62 );
            this.textIPAddress.Name = "textIPAddress";
            this.textIPAddress.ReadOnly = true;
            this.textIPAddress.Size = new System.Drawing.Size( 182, 16 );
            this.textIPAddress.TabIndex = 8;
            this.textIPAddress.TabStop = false;
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point( 12, 92 );
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size( 99, 15 );
            this.label7.TabIndex = 9;
            this.label7.Text = "Current Password";
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point( 12, 157 );
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size( 84, 15 );
            this.label8.TabIndex = 12;
            this.label8.Text = "New Password";
            // 
            // textCurrentPassword
            // 
            this.textCurrentPassword.Location = new System.Drawing.Point( 12, 110 );
            this.textCurrentPassword.MaxLength = 20;
            this.textCurrentPassword.Name = "textCurrentPassword";
            this.textCurrentPassword.Size = new System.Drawing.Size( 307, 23 );
            this.textCurrentPassword.TabIndex = 10;
            // 
            // textNewPassword
            // 
            this.textNewPassword.Location = new System.Drawing.Point( 12, 175 );
            this.textNewPassword.MaxLength = 20;
            this.textNewPassword.Name = "textNewPassword";
            this.textNewPassword.Size = new System.Drawing.Size( 307, 23 );
            this.textNewPassword.TabIndex = 13;
            // 
            // buttonOK
            // 
            this.buttonOK.Location = new System.Drawing.Point( 68, 267 );
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size( 75, 23 );
            this.buttonOK.TabIndex = 16;
            this.buttonOK.Text = "OK";
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new System.EventHandler( this.buttonOK_Click );
            // 
            // buttonCancel
            // 
            this.buttonCancel.Location = new System.Drawing.Point( 188, 267 );
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size( 75, 23 );
            this.buttonCancel.TabIndex = 17;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler( this.buttonCancel_Click );
            // 
            // labelMessage
            // 
            this.labelMessage.AutoSize = true;
            this.labelMessage.Location = new System.Drawing.Point( 12, 137 );
            this.labelMessage.Name = "labelMessage";
            this.labelMessage.Size = new System.Drawing.Size( 53, 15 );
            this.labelMessage.TabIndex = 11;
            this.labelMessage.Text = "Message";
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point( 12, 202 );
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size( 30, 15 );
            this.label10.TabIndex = 14;
            this.label10.Text = "Hint";
            // 
            // textHint
            // 
            this.textHint.Location = new System.Drawing.Point( 12, 220 );
            this.textHint.MaxLength = 20;
            this.textHint.Name = "textHint";
            this.textHint.Size = new System.Drawing.Size( 307, 23 );
            this.textHint.TabIndex = 15;
            // 
            // PasswordSet
            // 
            this.AcceptButton = this.buttonOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF( 7F, 15F );
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size( 331, 308 );
            this.Controls.Add( this.textHint );
            this.Controls.Add( this.label10 );
            this.Controls.Add( this.labelMessage );
            this.Controls.Add( this.buttonCancel );
            this.Controls.Add( this.buttonOK );
            this.Controls.Add( this.textNewPassword );
            this.Controls.Add( this.textCurrentPassword );
            this.Controls.Add( this.label8 );
            this.Controls.Add( this.label7 );
            this.Controls.Add( this.textIPAddress );
            this.Controls.Add( this.textModelName );
            this.Controls.Add( this.textProjectorName );
            this.Controls.Add( this.label6 );
            this.Controls.Add( this.label5 );
            this.Controls.Add( this.label4 );
            this.Controls.Add( this.label3 );
            this.Controls.Add( this.label2 );
            this.Controls.Add( this.label1 );
            this.Font = new System.Drawing.Font( "Yu Gothic UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ( (byte)( 128 ) ) );
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Margin = new System.Windows.Forms.Padding( 3, 4, 3, 4 );
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "PasswordSet";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Password Setting";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler( this.PasswordSet_FormClosing );
            this.Load += new System.EventHandler( this.PasswordSet_Load );
            this.ResumeLayout( false );
            this.PerformLayout();
        }

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.TextBox textProjectorName;
        private System.Windows.Forms.TextBox textModelName;
        private System.Windows.Forms.TextBox textIPAddress;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.TextBox textCurrentPassword;
        private System.Windows.Forms.TextBox textNewPassword;
        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.Label labelMessage;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.TextBox textHint;
    }
}
