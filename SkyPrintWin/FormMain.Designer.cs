namespace SkyPrintWin
{
    partial class FormMain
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
            this.labelPrinter = new System.Windows.Forms.Label();
            this.comboBoxPrinter = new System.Windows.Forms.ComboBox();
            this.checkBoxAutoClose = new System.Windows.Forms.CheckBox();
            this.checkBoxMinimumStart = new System.Windows.Forms.CheckBox();
            this.labelMessage = new System.Windows.Forms.Label();
            this.buttonClose = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // labelPrinter
            // 
            this.labelPrinter.AutoSize = true;
            this.labelPrinter.Location = new System.Drawing.Point(12, 15);
            this.labelPrinter.Name = "labelPrinter";
            this.labelPrinter.Size = new System.Drawing.Size(41, 12);
            this.labelPrinter.TabIndex = 0;
            this.labelPrinter.Text = "プリンタ";
            // 
            // comboBoxPrinter
            // 
            this.comboBoxPrinter.FormattingEnabled = true;
            this.comboBoxPrinter.Location = new System.Drawing.Point(72, 12);
            this.comboBoxPrinter.Name = "comboBoxPrinter";
            this.comboBoxPrinter.Size = new System.Drawing.Size(300, 20);
            this.comboBoxPrinter.TabIndex = 1;
            this.comboBoxPrinter.TextChanged += new System.EventHandler(this.comboBoxPrinter_TextChanged);
            // 
            // checkBoxAutoClose
            // 
            this.checkBoxAutoClose.AutoSize = true;
            this.checkBoxAutoClose.Location = new System.Drawing.Point(14, 44);
            this.checkBoxAutoClose.Name = "checkBoxAutoClose";
            this.checkBoxAutoClose.Size = new System.Drawing.Size(144, 16);
            this.checkBoxAutoClose.TabIndex = 2;
            this.checkBoxAutoClose.Text = "印刷後に自動で閉じる";
            this.checkBoxAutoClose.UseVisualStyleBackColor = true;
            this.checkBoxAutoClose.CheckedChanged += new System.EventHandler(this.checkBoxAutoClose_CheckedChanged);
            // 
            // checkBoxMinimumStart
            // 
            this.checkBoxMinimumStart.AutoSize = true;
            this.checkBoxMinimumStart.Location = new System.Drawing.Point(14, 66);
            this.checkBoxMinimumStart.Name = "checkBoxMinimumStart";
            this.checkBoxMinimumStart.Size = new System.Drawing.Size(120, 16);
            this.checkBoxMinimumStart.TabIndex = 3;
            this.checkBoxMinimumStart.Text = "最小化で起動する";
            this.checkBoxMinimumStart.UseVisualStyleBackColor = true;
            this.checkBoxMinimumStart.CheckedChanged += new System.EventHandler(this.checkBoxMinimumStart_CheckedChanged);
            // 
            // labelMessage
            // 
            this.labelMessage.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.labelMessage.Location = new System.Drawing.Point(12, 92);
            this.labelMessage.Name = "labelMessage";
            this.labelMessage.Size = new System.Drawing.Size(360, 100);
            this.labelMessage.TabIndex = 4;
            // 
            // buttonClose
            // 
            this.buttonClose.Location = new System.Drawing.Point(297, 202);
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.Size = new System.Drawing.Size(75, 23);
            this.buttonClose.TabIndex = 5;
            this.buttonClose.Text = "閉じる";
            this.buttonClose.UseVisualStyleBackColor = true;
            this.buttonClose.Click += new System.EventHandler(this.buttonClose_Click);
            // 
            // FormMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(384, 237);
            this.Controls.Add(this.buttonClose);
            this.Controls.Add(this.labelMessage);
            this.Controls.Add(this.checkBoxMinimumStart);
            this.Controls.Add(this.checkBoxAutoClose);
            this.Controls.Add(this.comboBoxPrinter);
            this.Controls.Add(this.labelPrinter);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "FormMain";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "SkyPrint";
            this.Load += new System.EventHandler(this.FormMain_Load);
            this.Shown += new System.EventHandler(this.FormMain_Shown);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label labelPrinter;
        private System.Windows.Forms.ComboBox comboBoxPrinter;
        private System.Windows.Forms.CheckBox checkBoxAutoClose;
        private System.Windows.Forms.CheckBox checkBoxMinimumStart;
        private System.Windows.Forms.Label labelMessage;
        private System.Windows.Forms.Button buttonClose;
    }
}
