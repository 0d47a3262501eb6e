namespace Projector_Data_Cloning_Application
{
    partial class Add_projector
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.panel1 = new System.Windows.Forms.Panel();
            this.E_IP3 = new System.Windows.Forms.TextBox();
            this.E_IP2 = new System.Windows.Forms.TextBox();
            this.E_IP1 = new System.Windows.Forms.TextBox();
            this.Status_Label = new System.Windows.Forms.Label();
            this.Cancel = new System.Windows.Forms.Button();
            this.Close_Form = new System.Windows.Forms.Button();
            this.Start = new System.Windows.Forms.Button();
            this.E_IP = new System.Windows.Forms.TextBox();
            this.S_IPBox4 = new System.Windows.Forms.TextBox();
            this.S_IPBox3 = new System.Windows.Forms.TextBox();
            this.S_IPBox2 = new System.Windows.Forms.TextBox();
            this.S_IPBox1 = new System.Windows.Forms.TextBox();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.End_IP = new System.Windows.Forms.Label();
            this.Start_IP = new System.Windows.Forms.Label();
            this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.E_IP3);
            this.panel1.Controls.Add(this.E_IP2);
            this.panel1.Controls.Add(this.E_IP1);
            this.panel1.Controls.Add(this.Status_Label);
            this.panel1.Controls.Add(this.Cancel);
            this.panel1.Controls.Add(this.Close_Form);
            this.panel1.Controls.Add(this.Start);
            this.panel1.Controls.Add(this.E_IP);
            this.panel1.Controls.Add(this.S_IPBox4);
            this.panel1.Controls.Add(this.S_IPBox3);
            this.panel1.Controls.Add(this.S_IPBox2);
            this.panel1.Controls.Add(this.S_IPBox1);
            this.panel1.Controls.Add(this.progressBar1);
            this.panel1.Controls.Add(this.End_IP);
            this.panel1.Controls.Add(this.Start_IP);
            this.panel1.Location = new System.Drawing.Point(12, 12);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(285, 115);
            this.panel1.TabIndex = 0;
            // 
            // E_IP3
            // 
            this.E_IP3.Location = new System.Drawing.Point(130, 30);
            this.E_IP3.MaxLength = 3;
            this.E_IP3.Name = "E_IP3";
            this.E_IP3.ReadOnly = true;
            this.E_IP3.Size = new System.Drawing.Size(27, 19);
            this.E_IP3.TabIndex = 7;
            this.E_IP3.TabStop = false;
            // 
            // E_IP2
            // 
            this.E_IP2.Location = new System.Drawing.Point(95, 30);
            this.E_IP2.MaxLength = 3;
            this.E_IP2.Name = "E_IP2";
            this.E_IP2.ReadOnly = true;
            this.E_IP2.Size = new System.Drawing.Size(27, 19);
            this.E_IP2.TabIndex = 6;
            this.E_IP2.TabStop = false;
            // 
            // E_IP1
            // 
            this.E_IP1.Location = new System.Drawing.Point(60, 30);
            this.E_IP1.MaxLength = 3;
            this.E_IP1.Name = "E_IP1";
            this.E_IP1.ReadOnly = true;
            this.E_IP1.Size = new System.Drawing.Size(27, 19);
            this.E_IP1.TabIndex = 5;
            this.E_IP1.TabStop = false;
            // 
            // Status_Label
            // 
            this.Status_Label.AutoSize = true;
            this.Status_Label.Location = new System.Drawing.Point(3, 90);
            this.Status_Label.Name = "Status_Label";
            this.Status_Label.Size = new System.Drawing.Size(38, 12);
            this.Status_Label.TabIndex = 9;
            this.Status_Label.Text = "Status";
            // 
            // Cancel
            // 
            this.Cancel.Location = new System.Drawing.Point(207, 27);
            this.Cancel.Name = "Cancel";
            this.Cancel.Size = new System.Drawing.Size(75, 23);
            this.Cancel.TabIndex = 10;
            this.Cancel.Text = "Cancel";
            this.Cancel.UseVisualStyleBackColor = true;
            this.Cancel.Click += new System.EventHandler(this.Cancel_Click);
            // 
            // Close_Form
            // 
            this.Close_Form.Location = new System.Drawing.Point(207, 91);
            this.Close_Form.Name = "Close_Form";
            this.Close_Form.Size = new System.Drawing.Size(75, 23);
            this.Close_Form.TabIndex = 12;
            this.Close_Form.Text = "Close";
            this.Close_Form.UseVisualStyleBackColor = true;
            this.Close_Form.Click += new System.EventHandler(this.Close_Form_Click);
            // 
            // Start
            // 
            this.Start.Location = new System.Drawing.Point(207, 0);
            this.Start.Name = "Start";
            this.Start.Size = new System.Drawing.Size(75, 23);
            this.Start.TabIndex = 9;
            this.Start.Text = "Start";
            this.Start.UseVisualStyleBackColor = true;
            this.Start.Click += new System.EventHandler(this.Start_ClickAsync);
            // 
            // E_IP
            // 
            this.E_IP.Location = new System.Drawing.Point(165, 30);
            this.E_IP.MaxLength = 3;
            this.E_IP.Name = "E_IP";
            this.E_IP.Size = new System.Drawing.Size(27, 19);
            this.E_IP.TabIndex = 8;
            this.E_IP.TextChanged += new System.EventHandler(this.E_IP_TextChanged);
            this.E_IP.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.E_IP_KeyPress);
            this.E_IP.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.E_IP_PreviewKeyDown);
            // 
            // S_IPBox4
            // 
            this.S_IPBox4.Location = new System.Drawing.Point(165, 0);
            this.S_IPBox4.MaxLength = 3;
            this.S_IPBox4.Name = "S_IPBox4";
            this.S_IPBox4.Size = new System.Drawing.Size(27, 19);
            this.S_IPBox4.TabIndex = 4;
            this.S_IPBox4.TextChanged += new System.EventHandler(this.S_IPBox4_TextChanged);
            this.S_IPBox4.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.S_IPBox4_KeyPress);
            this.S_IPBox4.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.S_IPBox4_PreviewKeyDown);
            // 
            // S_IPBox3
            // 
            this.S_IPBox3.Location = new System.Drawing.Point(130, 0);
            this.S_IPBox3.MaxLength = 3;
            this.S_IPBox3.Name = "S_IPBox3";
            this.S_IPBox3.Size = new System.Drawing.Size(27, 19);
            this.S_IPBox3.TabIndex = 3;
            this.S_IPBox3.TextChanged += new System.EventHandler(this.S_IPBox3_TextChanged);
            this.S_IPBox3.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.S_IPBox3_KeyPress);
            this.S_IPBox3.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.S_IPBox3_PreviewKeyDown);
            // 
            // S_IPBox2
            // 
            this.S_IPBox2.Location = new System.Drawing.Point(95, 0);
            this.S_IPBox2.MaxLength = 3;
            this.S_IPBox2.Name = "S_IPBox2";
            this.S_IPBox2.Size = new System.Drawing.Size(27, 19);
            this.S_IPBox2.TabIndex = 2;
            this.S_IPBox2.TextChanged += new System.EventHandler(this.S_IPBox2_TextChanged);
            this.S_IPBox2.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.S_IPBox2_KeyPress);
            this.S_IPBox2.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.S_IPBox2_PreviewKeyDown);
            // 
            // S_IPBox1
            // 
            this.S_IPBox1.Location = new System.Drawing.Point(60, 0);
            this.S_IPBox1.MaxLength = 3;
            this.S_IPBox1.Name = "S_IPBox1";
            this.S_IPBox1.Size = new System.Drawing.Size(27, 19);
            this.S_IPBox1.TabIndex = 1;
            this.S_IPBox1.TextChanged += new System.EventHandler(this.S_IPBox1_TextChanged);
            this.S_IPBox1.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.S_IPBox1_KeyPress);
            this.S_IPBox1.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.S_IPBox1_PreviewKeyDown);
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new System.Drawing.Point(3, 60);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(189, 23);
            this.progressBar1.TabIndex = 11;
            // 
            // End_IP
            // 
            this.End_IP.AutoSize = true;
            this.End_IP.Location = new System.Drawing.Point(3, 34);
            this.End_IP.Name = "End_IP";
            this.End_IP.Size = new System.Drawing.Size(38, 12);
            this.End_IP.TabIndex = 0;
            this.End_IP.Text = "End IP";
            // 
            // Start_IP
            // 
            this.Start_IP.AutoSize = true;
            this.Start_IP.Location = new System.Drawing.Point(3, 3);
            this.Start_IP.Name = "Start_IP";
            this.Start_IP.Size = new System.Drawing.Size(44, 12);
            this.Start_IP.TabIndex = 0;
            this.Start_IP.Text = "Start IP";
            // 
            // Add_projector
            // 
            this.AcceptButton = this.Close_Form;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(309, 139);
            this.Controls.Add(this.panel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Add_projector";
            this.Text = "Add_projector";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Add_projector_FormClosing);
            this.Load += new System.EventHandler(this.Add_projector_Load);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);

        }

        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.ProgressBar progressBar1;
        private System.Windows.Forms.Label Start_IP;
        private System.Windows.Forms.SaveFileDialog saveFileDialog1;
        private System.Windows.Forms.Button Close_Form;
        private System.Windows.Forms.Button Start;
        private System.Windows.Forms.TextBox S_IPBox4;
        private System.Windows.Forms.TextBox S_IPBox3;
        private System.Windows.Forms.TextBox S_IPBox2;
        private System.Windows.Forms.TextBox S_IPBox1;
        private System.Windows.Forms.Label End_IP;
        private System.Windows.Forms.TextBox E_IP;
        private System.Windows.Forms.Button Cancel;
        private System.Windows.Forms.Label Status_Label;
        private System.Windows.Forms.TextBox E_IP3;
        private System.Windows.Forms.TextBox E_IP2;
        private System.Windows.Forms.TextBox E_IP1;
    }
}
