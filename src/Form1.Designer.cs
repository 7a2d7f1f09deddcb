namespace HPUpdateTool
{
    partial class Form1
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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            this.batch_checkBox = new System.Windows.Forms.CheckBox();
            this.image_textBox = new System.Windows.Forms.TextBox();
            this.imageBrowse_button = new System.Windows.Forms.Button();
            this.imageUpdate_button = new System.Windows.Forms.Button();
            this.update_progressBar = new System.Windows.Forms.ProgressBar();
            this.label2 = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.install_checkBox = new System.Windows.Forms.CheckBox();
            this.pngBrowse_button = new System.Windows.Forms.Button();
            this.png_textBox = new System.Windows.Forms.TextBox();
            this.png_checkBox = new System.Windows.Forms.CheckBox();
            this.image_checkBox = new System.Windows.Forms.CheckBox();
            this.update_label = new System.Windows.Forms.Label();
            this.targetLabel = new System.Windows.Forms.Label();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.versionLabel = new System.Windows.Forms.Label();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // batch_checkBox
            // 
            this.batch_checkBox.AutoSize = true;
            this.batch_checkBox.Font = new System.Drawing.Font("Arial Unicode MS", 15.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
            this.batch_checkBox.Location = new System.Drawing.Point(17, 23);
            this.batch_checkBox.Name = "batch_checkBox";
            this.batch_checkBox.Size = new System.Drawing.Size(156, 32);
            this.batch_checkBox.TabIndex = 0;
            this.batch_checkBox.Text = "Batch Mode";
            this.batch_checkBox.UseVisualStyleBackColor = true;
            this.batch_checkBox.CheckedChanged += new System.EventHandler(this.batch_checkbox_CheckedChanged);
            // 
            // image_textBox
            // 
            this.image_textBox.BackColor = System.Drawing.Color.White;
            this.image_textBox.Font = new System.Drawing.Font("PMingLiU", 15.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
            this.image_textBox.Location = new System.Drawing.Point(24, 128);
            this.image_textBox.Name = "image_textBox";
            this.image_textBox.ReadOnly = true;
            this.image_textBox.Size = new System.Drawing.Size(448, 33);
            this.image_textBox.TabIndex = 4;
            // 
            // imageBrowse_button
            // 
            this.imageBrowse_button.Font = new System.Drawing.Font("Arial", 14.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.imageBrowse_button.Location = new System.Drawing.Point(502, 118);
            this.imageBrowse_button.Name = "imageBrowse_button";
            this.imageBrowse_button.Size = new System.Drawing.Size(99, 47);
            this.imageBrowse_button.TabIndex = 3;
            this.imageBrowse_button.Text = "Browse";
            this.imageBrowse_button.UseVisualStyleBackColor = true;
            this.imageBrowse_button.Click += new System.EventHandler(this.imageBrowse_button_Click);
            // 
            // imageUpdate_button
            // 
            this.imageUpdate_button.Font = new System.Drawing.Font("Arial", 14.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.imageUpdate_button.Location = new System.Drawing.Point(502, 325);
            this.imageUpdate_button.Name = "imageUpdate_button";
            this.imageUpdate_button.Size = new System.Drawing.Size(99, 55);
            this.imageUpdate_button.TabIndex = 5;
            this.imageUpdate_button.Text = "Update";
            this.imageUpdate_button.UseVisualStyleBackColor = true;
            this.imageUpdate_button.Click += new System.EventHandler(this.imageUpdate_button_Click);
            // 
            // update_progressBar
            // 
            this.update_progressBar.Location = new System.Drawing.Point(17, 280);
            this.update_progressBar.Name = "update_progressBar";
            this.update_progressBar.Size = new System.Drawing.Size(584, 33);
            this.update_progressBar.TabIndex = 6;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.BackColor = System.Drawing.Color.Transparent;
            this.label2.Font = new System.Drawing.Font("Times New Roman", 26.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label2.Location = new System.Drawing.Point(127, 9);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(465, 40);
            this.label2.TabIndex = 7;
            this.label2.Text = "Hidden Partition Update Tool";
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.Color.Transparent;
            this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.panel1.Controls.Add(this.install_checkBox);
            this.panel1.Controls.Add(this.pngBrowse_button);
            this.panel1.Controls.Add(this.png_textBox);
            this.panel1.Controls.Add(this.png_checkBox);
            this.panel1.Controls.Add(this.image_checkBox);
            this.panel1.Controls.Add(this.update_label);
            this.panel1.Controls.Add(this.targetLabel);
            this.panel1.Controls.Add(this.update_progressBar);
            this.panel1.Controls.Add(this.batch_checkBox);
            this.panel1.Controls.Add(this.imageBrowse_button);
            this.panel1.Controls.Add(this.imageUpdate_button);
            this.panel1.Controls.Add(this.image_textBox);
            this.panel1.Location = new System.Drawing.Point(61, 80);
            this.panel1.Name = "panel1";
            this.panel1.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.panel1.Size = new System.Drawing.Size(625, 393);
            this.panel1.TabIndex = 8;
            // 
            // install_checkBox
            // 
            this.install_checkBox.AutoSize = true;
            this.install_checkBox.Font = new System.Drawing.Font("Arial Unicode MS", 15.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
            this.install_checkBox.Location = new System.Drawing.Point(17, 61);
            this.install_checkBox.Name = "install_checkBox";
            this.install_checkBox.Size = new System.Drawing.Size(392, 32);
            this.install_checkBox.TabIndex = 21;
            this.install_checkBox.Text = "Install hidden partition immediately";
            this.install_checkBox.UseVisualStyleBackColor = true;
            // 
            // pngBrowse_button
            // 
            this.pngBrowse_button.Font = new System.Drawing.Font("Arial", 14.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.pngBrowse_button.Location = new System.Drawing.Point(502, 188);
            this.pngBrowse_button.Name = "pngBrowse_button";
            this.pngBrowse_button.Size = new System.Drawing.Size(99, 47);
            this.pngBrowse_button.TabIndex = 20;
            this.pngBrowse_button.Text = "Browse";
            this.pngBrowse_button.UseVisualStyleBackColor = true;
            this.pngBrowse_button.Click += new System.EventHandler(this.pngBrowse_button_Click);
            // 
            // png_textBox
            // 
            this.png_textBox.BackColor = System.Drawing.Color.White;
            this.png_textBox.Font = new System.Drawing.Font("PMingLiU", 15.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
            this.png_textBox.Location = new System.Drawing.Point(24, 198);
            this.png_textBox.Name = "png_textBox";
            this.png_textBox.ReadOnly = true;
            this.png_textBox.Size = new System.Drawing.Size(448, 33);
            this.png_textBox.TabIndex = 19;
            // 
            // png_checkBox
            // 
            this.png_checkBox.AutoSize = true;
            this.png_checkBox.Font = new System.Drawing.Font("PMingLiU", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
            this.png_checkBox.Location = new System.Drawing.Point(24, 178);
            this.png_checkBox.Name = "png_checkBox";
            this.png_checkBox.Size = new System.Drawing.Size(114, 20);
            this.png_checkBox.TabIndex = 18;
            this.png_checkBox.Text = "Background";
            this.png_checkBox.UseVisualStyleBackColor = true;
            // 
            // image_checkBox
            // 
            this.image_checkBox.AutoSize = true;
            this.image_checkBox.Font = new System.Drawing.Font("PMingLiU", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
            this.image_checkBox.Location = new System.Drawing.Point(24, 108);
            this.image_checkBox.Name = "image_checkBox";
            this.image_checkBox.Size = new System.Drawing.Size(150, 20);
            this.image_checkBox.TabIndex = 17;
            this.image_checkBox.Text = "Hidden packages";
            this.image_checkBox.UseVisualStyleBackColor = true;
            // 
            // update_label
            // 
            this.update_label.AutoSize = true;
            this.update_label.Font = new System.Drawing.Font("Tahoma", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.update_label.Location = new System.Drawing.Point(20, 244);
            this.update_label.Name = "update_label";
            this.update_label.Size = new System.Drawing.Size(71, 23);
            this.update_label.TabIndex = 16;
            this.update_label.Text = "file text";
            // 
            // targetLabel
            // 
            this.targetLabel.Font = new System.Drawing.Font("Tahoma", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.targetLabel.Location = new System.Drawing.Point(413, 25);
            this.targetLabel.Name = "targetLabel";
            this.targetLabel.Size = new System.Drawing.Size(188, 30);
            this.targetLabel.TabIndex = 15;
            this.targetLabel.Text = "Search target...";
            this.targetLabel.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // timer1
            // 
            this.timer1.Enabled = true;
            this.timer1.Interval = 1000;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // versionLabel
            // 
            this.versionLabel.Font = new System.Drawing.Font("Arial Unicode MS", 16F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.versionLabel.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.versionLabel.Location = new System.Drawing.Point(560, 510);
            this.versionLabel.Name = "versionLabel";
            this.versionLabel.Size = new System.Drawing.Size(167, 25);
            this.versionLabel.TabIndex = 13;
            this.versionLabel.Text = "version : 0.0.0.1";
            this.versionLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(749, 560);
            this.Controls.Add(this.versionLabel);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.label2);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MaximumSize = new System.Drawing.Size(757, 594);
            this.MinimumSize = new System.Drawing.Size(757, 594);
            this.Name = "Form1";
            this.Text = "Hidden Partition Update Tool";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form1_FormClosing);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.CheckBox batch_checkBox;
        private System.Windows.Forms.TextBox image_textBox;
        private System.Windows.Forms.Button imageBrowse_button;
        private System.Windows.Forms.Button imageUpdate_button;
        private System.Windows.Forms.ProgressBar update_progressBar;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Label update_label;
        private System.Windows.Forms.Label targetLabel;
        private System.Windows.Forms.Timer timer1;
        private System.Windows.Forms.Label versionLabel;
        private System.Windows.Forms.Button pngBrowse_button;
        private System.Windows.Forms.TextBox png_textBox;
        private System.Windows.Forms.CheckBox png_checkBox;
        private System.Windows.Forms.CheckBox image_checkBox;
        private System.Windows.Forms.CheckBox install_checkBox;
    }
}
