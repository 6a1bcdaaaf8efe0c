namespace PrineZo
{
    partial class Form1
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));

            // instantiate controls
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.panel1 = new System.Windows.Forms.Panel();
            this.buttonNext1 = new System.Windows.Forms.Button();
            this.buttonPrev1 = new System.Windows.Forms.Button();
            this.buttonStop1 = new System.Windows.Forms.Button();
            this.checkBoxPlay = new System.Windows.Forms.CheckBox();
            this.labelVolume = new System.Windows.Forms.Label();
            this.buttonClose1 = new System.Windows.Forms.Button();
            this.checkBoxPlaylistMode1 = new System.Windows.Forms.CheckBox();
            this.checkBoxLoop1 = new System.Windows.Forms.CheckBox();
            this.trackBarTime1 = new System.Windows.Forms.TrackBar();
            this.labelTime1 = new System.Windows.Forms.Label();
            this.trackBarVolume1 = new System.Windows.Forms.TrackBar();
            this.comboBox1 = new System.Windows.Forms.ComboBox();
            this.checkBoxLive1 = new System.Windows.Forms.CheckBox();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.buttonSave = new System.Windows.Forms.Button();
            this.comboBoxLoad = new System.Windows.Forms.ComboBox();
            this.labelLoad = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.flowLayoutPanel1.SuspendLayout();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarTime1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarVolume1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();

            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.AllowDrop = true;
            this.flowLayoutPanel1.AutoScroll = true;
            this.flowLayoutPanel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.flowLayoutPanel1.BackColor = System.Drawing.SystemColors.ControlLight;
            this.flowLayoutPanel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.flowLayoutPanel1.Controls.Add(this.panel1);
            this.flowLayoutPanel1.Location = new System.Drawing.Point(12, 46);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Size = new System.Drawing.Size(776, 354);
            this.flowLayoutPanel1.TabIndex = 0;

            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.Color.FromArgb(230, 240, 240);
            this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel1.Controls.Add(this.buttonNext1);
            this.panel1.Controls.Add(this.buttonPrev1);
            this.panel1.Controls.Add(this.buttonStop1);
            this.panel1.Controls.Add(this.checkBoxPlay);
            this.panel1.Controls.Add(this.labelVolume);
            this.panel1.Controls.Add(this.buttonClose1);
            this.panel1.Controls.Add(this.checkBoxPlaylistMode1);
            this.panel1.Controls.Add(this.checkBoxLoop1);
            this.panel1.Controls.Add(this.trackBarTime1);
            this.panel1.Controls.Add(this.labelTime1);
            this.panel1.Controls.Add(this.trackBarVolume1);
            this.panel1.Controls.Add(this.comboBox1);
            this.panel1.Controls.Add(this.checkBoxLive1);
            this.panel1.Controls.Add(this.pictureBox1);
            this.panel1.Location = new System.Drawing.Point(3, 3);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(240, 120);
            this.panel1.TabIndex = 0;

            // 
            // buttonNext1
            // 
            this.buttonNext1.FlatAppearance.BorderSize = 0;
            this.buttonNext1.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Transparent;
            this.buttonNext1.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Transparent;
            this.buttonNext1.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.buttonNext1.Image = global::PrineZo.Properties.Resources.Next;
            this.buttonNext1.Location = new System.Drawing.Point(116, 75);
            this.buttonNext1.Name = "buttonNext1";
            this.buttonNext1.Size = new System.Drawing.Size(17, 17);
            this.buttonNext1.TabIndex = 14;
            this.buttonNext1.UseVisualStyleBackColor = true;
            
            // 
            // buttonPrev1
            // 
            this.buttonPrev1.FlatAppearance.BorderSize = 0;
            this.buttonPrev1.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Transparent;
            this.buttonPrev1.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Transparent;
            this.buttonPrev1.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.buttonPrev1.Image = global::PrineZo.Properties.Resources.Prev;
            this.buttonPrev1.Location = new System.Drawing.Point(93, 75);
            this.buttonPrev1.Name = "buttonPrev1";
            this.buttonPrev1.Size = new System.Drawing.Size(17, 17);
            this.buttonPrev1.TabIndex = 13;
            this.buttonPrev1.UseVisualStyleBackColor = true;
            
            // 
            // buttonStop1
            // 
            this.buttonStop1.FlatAppearance.BorderSize = 0;
            this.buttonStop1.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Transparent;
            this.buttonStop1.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Transparent;
            this.buttonStop1.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.buttonStop1.Image = global::PrineZo.Properties.Resources.Stop;
            this.buttonStop1.Location = new System.Drawing.Point(70, 75);
            this.buttonStop1.Name = "buttonStop1";
            this.buttonStop1.Size = new System.Drawing.Size(17, 17);
            this.buttonStop1.TabIndex = 12;
            this.buttonStop1.UseVisualStyleBackColor = true;
            
            // 
            // checkBoxPlay
            // 
            this.checkBoxPlay.Appearance = System.Windows.Forms.Appearance.Button;
            this.checkBoxPlay.BackColor = System.Drawing.Color.Transparent;
            this.checkBoxPlay.FlatAppearance.BorderSize = 0;
            this.checkBoxPlay.FlatAppearance.CheckedBackColor = System.Drawing.Color.Transparent;
            this.checkBoxPlay.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.checkBoxPlay.Image = global::PrineZo.Properties.Resources.Play;
            this.checkBoxPlay.Location = new System.Drawing.Point(47, 75);
            this.checkBoxPlay.Name = "checkBoxPlay";
            this.checkBoxPlay.Size = new System.Drawing.Size(17, 17);
            this.checkBoxPlay.TabIndex = 11;
            this.checkBoxPlay.UseVisualStyleBackColor = false;
            
            // 
            // labelVolume
            // 
            this.labelVolume.BackColor = System.Drawing.Color.Transparent;
            this.labelVolume.Location = new System.Drawing.Point(155, 4);
            this.labelVolume.Name = "labelVolume";
            this.labelVolume.Size = new System.Drawing.Size(32, 13);
            this.labelVolume.TabIndex = 10;
            this.labelVolume.Text = "1000";
            this.labelVolume.TextAlign = System.Drawing.ContentAlignment.MiddleRight;

            // 
            // buttonClose1
            // 
            this.buttonClose1.FlatAppearance.BorderSize = 0;
            this.buttonClose1.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Transparent;
            this.buttonClose1.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Transparent;
            this.buttonClose1.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.buttonClose1.Image = global::PrineZo.Properties.Resources.Close;
            this.buttonClose1.Location = new System.Drawing.Point(216, 3);
            this.buttonClose1.Name = "buttonClose1";
            this.buttonClose1.Size = new System.Drawing.Size(19, 19);
            this.buttonClose1.TabIndex = 9;
            this.buttonClose1.UseVisualStyleBackColor = true;

            // 
            // checkBoxPlaylistMode1
            // 
            this.checkBoxPlaylistMode1.AutoSize = true;
            this.checkBoxPlaylistMode1.BackColor = System.Drawing.Color.Transparent;
            this.checkBoxPlaylistMode1.Location = new System.Drawing.Point(60, 98);
            this.checkBoxPlaylistMode1.Name = "checkBoxPlaylistMode1";
            this.checkBoxPlaylistMode1.Size = new System.Drawing.Size(88, 17);
            this.checkBoxPlaylistMode1.TabIndex = 8;
            this.checkBoxPlaylistMode1.Text = "Playlist Mode";
            this.checkBoxPlaylistMode1.UseVisualStyleBackColor = false;

            // 
            // checkBoxLoop1
            // 
            this.checkBoxLoop1.AutoSize = true;
            this.checkBoxLoop1.BackColor = System.Drawing.Color.Transparent;
            this.checkBoxLoop1.Location = new System.Drawing.Point(4, 98);
            this.checkBoxLoop1.Name = "checkBoxLoop1";
            this.checkBoxLoop1.Size = new System.Drawing.Size(50, 17);
            this.checkBoxLoop1.TabIndex = 7;
            this.checkBoxLoop1.Text = "Loop";
            this.checkBoxLoop1.UseVisualStyleBackColor = false;

            // 
            // trackBarTime1
            // 
            this.trackBarTime1.AutoSize = false;
            this.trackBarTime1.Location = new System.Drawing.Point(44, 47);
            this.trackBarTime1.Name = "trackBarTime1";
            this.trackBarTime1.Size = new System.Drawing.Size(143, 24);
            this.trackBarTime1.TabIndex = 6;
            this.trackBarTime1.TickStyle = System.Windows.Forms.TickStyle.None;
            // 
            // labelTime1
            // 
            this.labelTime1.BackColor = System.Drawing.Color.Transparent;
            this.labelTime1.Location = new System.Drawing.Point(44, 4);
            this.labelTime1.Name = "labelTime1";
            this.labelTime1.Size = new System.Drawing.Size(85, 13);
            this.labelTime1.TabIndex = 5;
            this.labelTime1.Text = "0:00.00";
            
            // 
            // trackBarVolume1
            // 
            this.trackBarVolume1.AutoSize = false;
            this.trackBarVolume1.LargeChange = 1;
            this.trackBarVolume1.Location = new System.Drawing.Point(192, 47);
            this.trackBarVolume1.Name = "trackBarVolume1";
            this.trackBarVolume1.Orientation = System.Windows.Forms.Orientation.Vertical;
            this.trackBarVolume1.Size = new System.Drawing.Size(23, 68);
            this.trackBarVolume1.TabIndex = 4;
            this.trackBarVolume1.TickFrequency = 0;
            this.trackBarVolume1.TickStyle = System.Windows.Forms.TickStyle.None;

            // 
            // comboBox1
            // 
            this.comboBox1.FormattingEnabled = true;
            this.comboBox1.Location = new System.Drawing.Point(44, 20);
            this.comboBox1.Name = "comboBox1";
            this.comboBox1.Size = new System.Drawing.Size(143, 21);
            this.comboBox1.TabIndex = 2;

            // 
            // checkBoxLive1
            // 
            this.checkBoxLive1.AutoSize = true;
            this.checkBoxLive1.BackColor = System.Drawing.Color.Transparent;
            this.checkBoxLive1.Checked = true;
            this.checkBoxLive1.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxLive1.Location = new System.Drawing.Point(4, 4);
            this.checkBoxLive1.Name = "checkBoxLive1";
            this.checkBoxLive1.Size = new System.Drawing.Size(15, 14);
            this.checkBoxLive1.TabIndex = 1;
            this.checkBoxLive1.UseVisualStyleBackColor = false;

            // 
            // pictureBox1
            // 
            this.pictureBox1.BackColor = System.Drawing.Color.Transparent;
            this.pictureBox1.Image = global::PrineZo.Properties.Resources.GripIcon;
            this.pictureBox1.Location = new System.Drawing.Point(3, 44);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(16, 30);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pictureBox1.TabIndex = 0;
            this.pictureBox1.TabStop = false;
            
            // 
            // buttonSave
            // 
            this.buttonSave.BackColor = System.Drawing.SystemColors.Control;
            this.buttonSave.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.buttonSave.ForeColor = System.Drawing.SystemColors.ControlText;
            this.buttonSave.Location = new System.Drawing.Point(12, 12);
            this.buttonSave.Name = "buttonSave";
            this.buttonSave.Size = new System.Drawing.Size(45, 23);
            this.buttonSave.TabIndex = 1;
            this.buttonSave.Text = "Save";
            this.buttonSave.UseVisualStyleBackColor = false;
            this.buttonSave.Click += new System.EventHandler(this.buttonSave_Click);
            
            // 
            // comboBoxLoad
            // 
            this.comboBoxLoad.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.comboBoxLoad.FormattingEnabled = true;
            this.comboBoxLoad.Location = new System.Drawing.Point(100, 14);
            this.comboBoxLoad.Name = "comboBoxLoad";
            this.comboBoxLoad.Size = new System.Drawing.Size(121, 21);
            this.comboBoxLoad.TabIndex = 2;
            // 
            // labelLoad
            // 
            this.labelLoad.AutoSize = true;
            this.labelLoad.BackColor = System.Drawing.Color.Transparent;
            this.labelLoad.Location = new System.Drawing.Point(66, 17);
            this.labelLoad.Name = "labelLoad";
            this.labelLoad.Size = new System.Drawing.Size(31, 13);
            this.labelLoad.TabIndex = 3;
            this.labelLoad.Text = "Load";
            // 
            // label1
            // 
            this.label1.BackColor = System.Drawing.Color.Transparent;
            this.label1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.label1.ForeColor = System.Drawing.Color.SlateGray;
            this.label1.Location = new System.Drawing.Point(0, 403);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(800, 47);
            this.label1.TabIndex = 4;
            this.label1.Text = "© 2025 Jordan Miller";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(800, 450);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.labelLoad);
            this.Controls.Add(this.comboBoxLoad);
            this.Controls.Add(this.buttonSave);
            this.Controls.Add(this.flowLayoutPanel1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MinimumSize = new System.Drawing.Size(305, 265);
            this.Name = "Form1";
            this.Text = "PrineZo";
            this.Load += new System.EventHandler(this.Form1_Load);
            this.flowLayoutPanel1.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarTime1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarVolume1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
        
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
        
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.ComboBox comboBox1;
        private System.Windows.Forms.CheckBox checkBoxLive1;
        private System.Windows.Forms.TrackBar trackBarVolume1;
        private System.Windows.Forms.Label labelTime1;
        private System.Windows.Forms.TrackBar trackBarTime1;
        private System.Windows.Forms.CheckBox checkBoxLoop1;
        private System.Windows.Forms.CheckBox checkBoxPlaylistMode1;
        private System.Windows.Forms.Button buttonClose1;
        
        private System.Windows.Forms.Button buttonSave;
        private System.Windows.Forms.ComboBox comboBoxLoad;
        private System.Windows.Forms.Label labelLoad;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label labelVolume;

        private System.Windows.Forms.CheckBox checkBoxPlay;
        private System.Windows.Forms.Button buttonStop1;
        private System.Windows.Forms.Button buttonNext1;
        private System.Windows.Forms.Button buttonPrev1;
    }
}
