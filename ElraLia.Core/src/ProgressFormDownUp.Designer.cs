namespace ElraLia.Core
{
    partial class ProgressFormDownUp
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.TableLayoutPanel tlpMain;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.Label labelTitle;
        private System.Windows.Forms.Label labelOverall;
        private System.Windows.Forms.Label labelDownload1;
        private System.Windows.Forms.Label labelDownload2;
        private System.Windows.Forms.Label labelDownload3;
        private System.Windows.Forms.ProgressBar progressBarOverall;
        private System.Windows.Forms.ProgressBar progressBarDownload1;
        private System.Windows.Forms.ProgressBar progressBarDownload2;
        private System.Windows.Forms.ProgressBar progressBarDownload3;
        private System.Windows.Forms.Label labelDownload4;
        private System.Windows.Forms.ProgressBar progressBarDownload4;
        private System.Windows.Forms.TextBox textBoxDetail;
        private System.Windows.Forms.Label labelDownload1Remaining;
        private System.Windows.Forms.Label labelDownload2Remaining;
        private System.Windows.Forms.Label labelDownload3Remaining;
        private System.Windows.Forms.Label labelDownload4Remaining;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">
        /// True if managed resources should be disposed; otherwise, false.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            tlpMain = new System.Windows.Forms.TableLayoutPanel();
            labelTitle = new System.Windows.Forms.Label();
            labelOverall = new System.Windows.Forms.Label();
            progressBarOverall = new System.Windows.Forms.ProgressBar();
            progressBarDownload3 = new System.Windows.Forms.ProgressBar();
            labelDownload3 = new System.Windows.Forms.Label();
            progressBarDownload1 = new System.Windows.Forms.ProgressBar();
            labelDownload1 = new System.Windows.Forms.Label();
            labelDownload2 = new System.Windows.Forms.Label();
            progressBarDownload2 = new System.Windows.Forms.ProgressBar();
            labelDownload4 = new System.Windows.Forms.Label();
            progressBarDownload4 = new System.Windows.Forms.ProgressBar();
            textBoxDetail = new System.Windows.Forms.TextBox();
            buttonCancel = new System.Windows.Forms.Button();
            labelDownload1Remaining = new System.Windows.Forms.Label();
            labelDownload2Remaining = new System.Windows.Forms.Label();
            labelDownload3Remaining = new System.Windows.Forms.Label();
            labelDownload4Remaining = new System.Windows.Forms.Label();
            tlpMain.SuspendLayout();
            SuspendLayout();
            // 
            // tlpMain
            // 
            tlpMain.AutoSize = true;
            tlpMain.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            tlpMain.ColumnCount = 3;
            tlpMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 64F));
            tlpMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            tlpMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            tlpMain.Controls.Add(labelTitle, 0, 0);
            tlpMain.Controls.Add(labelOverall, 0, 2);
            tlpMain.Controls.Add(progressBarOverall, 0, 3);
            tlpMain.Controls.Add(progressBarDownload3, 1, 12);
            tlpMain.Controls.Add(labelDownload3, 0, 11);
            tlpMain.Controls.Add(progressBarDownload1, 1, 6);
            tlpMain.Controls.Add(labelDownload1, 0, 5);
            tlpMain.Controls.Add(labelDownload2, 0, 8);
            tlpMain.Controls.Add(progressBarDownload2, 1, 9);
            tlpMain.Controls.Add(labelDownload4, 0, 14);
            tlpMain.Controls.Add(progressBarDownload4, 1, 15);
            tlpMain.Controls.Add(textBoxDetail, 0, 17);
            tlpMain.Controls.Add(buttonCancel, 2, 19);
            tlpMain.Controls.Add(labelDownload1Remaining, 0, 6);
            tlpMain.Controls.Add(labelDownload2Remaining, 0, 9);
            tlpMain.Controls.Add(labelDownload3Remaining, 0, 12);
            tlpMain.Controls.Add(labelDownload4Remaining, 0, 15);
            tlpMain.Dock = System.Windows.Forms.DockStyle.Fill;
            tlpMain.Location = new System.Drawing.Point(0, 0);
            tlpMain.Name = "tlpMain";
            tlpMain.Padding = new System.Windows.Forms.Padding(16, 32, 16, 16);
            tlpMain.RowCount = 20;
            tlpMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            tlpMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 16F));
            tlpMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            tlpMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            tlpMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 16F));
            tlpMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            tlpMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            tlpMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 16F));
            tlpMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            tlpMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            tlpMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 16F));
            tlpMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            tlpMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            tlpMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 16F));
            tlpMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            tlpMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            tlpMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 16F));
            tlpMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 56F));
            tlpMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            tlpMain.RowStyles.Add(new System.Windows.Forms.RowStyle());
            tlpMain.Size = new System.Drawing.Size(444, 438);
            tlpMain.TabIndex = 0;
            // 
            // labelTitle
            // 
            labelTitle.AutoSize = true;
            tlpMain.SetColumnSpan(labelTitle, 3);
            labelTitle.Dock = System.Windows.Forms.DockStyle.Fill;
            labelTitle.Location = new System.Drawing.Point(19, 32);
            labelTitle.Name = "labelTitle";
            labelTitle.Size = new System.Drawing.Size(406, 13);
            labelTitle.TabIndex = 4;
            labelTitle.Text = "Progress…";
            // 
            // labelOverall
            // 
            labelOverall.AutoSize = true;
            tlpMain.SetColumnSpan(labelOverall, 3);
            labelOverall.Dock = System.Windows.Forms.DockStyle.Fill;
            labelOverall.Location = new System.Drawing.Point(19, 61);
            labelOverall.Name = "labelOverall";
            labelOverall.Size = new System.Drawing.Size(406, 13);
            labelOverall.TabIndex = 5;
            labelOverall.Text = "    ";
            // 
            // progressBarOverall
            // 
            tlpMain.SetColumnSpan(progressBarOverall, 3);
            progressBarOverall.Dock = System.Windows.Forms.DockStyle.Fill;
            progressBarOverall.Enabled = false;
            progressBarOverall.Location = new System.Drawing.Point(19, 77);
            progressBarOverall.Name = "progressBarOverall";
            progressBarOverall.Size = new System.Drawing.Size(406, 18);
            progressBarOverall.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
            progressBarOverall.TabIndex = 6;
            // 
            // progressBarDownload3
            // 
            tlpMain.SetColumnSpan(progressBarDownload3, 2);
            progressBarDownload3.Dock = System.Windows.Forms.DockStyle.Fill;
            progressBarDownload3.Enabled = false;
            progressBarDownload3.Location = new System.Drawing.Point(83, 236);
            progressBarDownload3.Name = "progressBarDownload3";
            progressBarDownload3.Size = new System.Drawing.Size(342, 18);
            progressBarDownload3.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
            progressBarDownload3.TabIndex = 6;
            // 
            // labelDownload3
            // 
            labelDownload3.AutoSize = true;
            tlpMain.SetColumnSpan(labelDownload3, 3);
            labelDownload3.Dock = System.Windows.Forms.DockStyle.Fill;
            labelDownload3.Location = new System.Drawing.Point(19, 220);
            labelDownload3.Name = "labelDownload3";
            labelDownload3.Size = new System.Drawing.Size(406, 13);
            labelDownload3.TabIndex = 5;
            labelDownload3.Text = "    ";
            // 
            // progressBarDownload1
            // 
            tlpMain.SetColumnSpan(progressBarDownload1, 2);
            progressBarDownload1.Dock = System.Windows.Forms.DockStyle.Fill;
            progressBarDownload1.Enabled = false;
            progressBarDownload1.Location = new System.Drawing.Point(83, 130);
            progressBarDownload1.Name = "progressBarDownload1";
            progressBarDownload1.Size = new System.Drawing.Size(342, 18);
            progressBarDownload1.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
            progressBarDownload1.TabIndex = 6;
            // 
            // labelDownload1
            // 
            labelDownload1.AutoSize = true;
            tlpMain.SetColumnSpan(labelDownload1, 3);
            labelDownload1.Dock = System.Windows.Forms.DockStyle.Fill;
            labelDownload1.Location = new System.Drawing.Point(19, 114);
            labelDownload1.Name = "labelDownload1";
            labelDownload1.Size = new System.Drawing.Size(406, 13);
            labelDownload1.TabIndex = 5;
            labelDownload1.Text = "    ";
            // 
            // labelDownload2
            // 
            labelDownload2.AutoSize = true;
            tlpMain.SetColumnSpan(labelDownload2, 3);
            labelDownload2.Dock = System.Windows.Forms.DockStyle.Fill;
            labelDownload2.Location = new System.Drawing.Point(19, 167);
            labelDownload2.Name = "labelDownload2";
            labelDownload2.Size = new System.Drawing.Size(406, 13);
            labelDownload2.TabIndex = 5;
            labelDownload2.Text = "    ";
            // 
            // progressBarDownload2
            // 
            tlpMain.SetColumnSpan(progressBarDownload2, 2);
            progressBarDownload2.Dock = System.Windows.Forms.DockStyle.Fill;
            progressBarDownload2.Enabled = false;
            progressBarDownload2.Location = new System.Drawing.Point(83, 183);
            progressBarDownload2.Name = "progressBarDownload2";
            progressBarDownload2.Size = new System.Drawing.Size(342, 18);
            progressBarDownload2.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
            progressBarDownload2.TabIndex = 6;
            // 
            // labelDownload4
            // 
            labelDownload4.AutoSize = true;
            tlpMain.SetColumnSpan(labelDownload4, 3);
            labelDownload4.Dock = System.Windows.Forms.DockStyle.Fill;
            labelDownload4.Location = new System.Drawing.Point(19, 273);
            labelDownload4.Name = "labelDownload4";
            labelDownload4.Size = new System.Drawing.Size(406, 13);
            labelDownload4.TabIndex = 5;
            labelDownload4.Text = "    ";
            // 
            // progressBarDownload4
            // 
            tlpMain.SetColumnSpan(progressBarDownload4, 2);
            progressBarDownload4.Dock = System.Windows.Forms.DockStyle.Fill;
            progressBarDownload4.Enabled = false;
            progressBarDownload4.Location = new System.Drawing.Point(83, 289);
            progressBarDownload4.Name = "progressBarDownload4";
            progressBarDownload4.Size = new System.Drawing.Size(342, 18);
            progressBarDownload4.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
            progressBarDownload4.TabIndex = 6;
            // 
            // textBoxDetail
            // 
            textBoxDetail.BackColor = System.Drawing.SystemColors.Control;
            textBoxDetail.BorderStyle = System.Windows.Forms.BorderStyle.None;
            tlpMain.SetColumnSpan(textBoxDetail, 3);
            textBoxDetail.Dock = System.Windows.Forms.DockStyle.Fill;
            textBoxDetail.Enabled = false;
            textBoxDetail.Location = new System.Drawing.Point(19, 329);
            textBoxDetail.Multiline = true;
            textBoxDetail.Name = "textBoxDetail";
            textBoxDetail.Size = new System.Drawing.Size(406, 50);
            textBoxDetail.TabIndex = 7;
            textBoxDetail.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // buttonCancel
            // 
            buttonCancel.Location = new System.Drawing.Point(297, 396);
            buttonCancel.Name = "buttonCancel";
            buttonCancel.Size = new System.Drawing.Size(128, 23);
            buttonCancel.TabIndex = 0;
            buttonCancel.Text = "Cancel";
            buttonCancel.UseVisualStyleBackColor = true;
            // 
            // labelDownload1Remaining
            // 
            labelDownload1Remaining.AutoSize = true;
            labelDownload1Remaining.Dock = System.Windows.Forms.DockStyle.Fill;
            labelDownload1Remaining.Location = new System.Drawing.Point(19, 127);
            labelDownload1Remaining.Name = "labelDownload1Remaining";
            labelDownload1Remaining.Size = new System.Drawing.Size(58, 24);
            labelDownload1Remaining.TabIndex = 8;
            labelDownload1Remaining.Text = "00:00:00";
            labelDownload1Remaining.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // labelDownload2Remaining
            // 
            labelDownload2Remaining.AutoSize = true;
            labelDownload2Remaining.Dock = System.Windows.Forms.DockStyle.Fill;
            labelDownload2Remaining.Location = new System.Drawing.Point(19, 180);
            labelDownload2Remaining.Name = "labelDownload2Remaining";
            labelDownload2Remaining.Size = new System.Drawing.Size(58, 24);
            labelDownload2Remaining.TabIndex = 8;
            labelDownload2Remaining.Text = "00:00:00";
            labelDownload2Remaining.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // labelDownload3Remaining
            // 
            labelDownload3Remaining.AutoSize = true;
            labelDownload3Remaining.Dock = System.Windows.Forms.DockStyle.Fill;
            labelDownload3Remaining.Location = new System.Drawing.Point(19, 233);
            labelDownload3Remaining.Name = "labelDownload3Remaining";
            labelDownload3Remaining.Size = new System.Drawing.Size(58, 24);
            labelDownload3Remaining.TabIndex = 8;
            labelDownload3Remaining.Text = "00:00:00";
            labelDownload3Remaining.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // labelDownload4Remaining
            // 
            labelDownload4Remaining.AutoSize = true;
            labelDownload4Remaining.Dock = System.Windows.Forms.DockStyle.Fill;
            labelDownload4Remaining.Location = new System.Drawing.Point(19, 286);
            labelDownload4Remaining.Name = "labelDownload4Remaining";
            labelDownload4Remaining.Size = new System.Drawing.Size(58, 24);
            labelDownload4Remaining.TabIndex = 8;
            labelDownload4Remaining.Text = "00:00:00";
            labelDownload4Remaining.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // ProgressFormDownUp
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(444, 438);
            ControlBox = false;
            Controls.Add(tlpMain);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "ProgressFormDownUp";
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            tlpMain.ResumeLayout(false);
            tlpMain.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion
    }
}
