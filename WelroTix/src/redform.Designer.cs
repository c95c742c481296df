namespace WelroTix {
    partial class Redform {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Redform));
            this.automate = new System.Windows.Forms.Button();
            this.button1 = new System.Windows.Forms.Button();
            this.Tstrip = new System.Windows.Forms.ToolStrip();
            this.ListBars = new System.Windows.Forms.ToolStripButton();
            this.Open = new System.Windows.Forms.ToolStripButton();
            this.openone = new System.Windows.Forms.ToolStripButton();
            this.SimpleOpen = new System.Windows.Forms.ToolStripButton();
            this.combine = new System.Windows.Forms.ToolStripButton();
            this.settings = new System.Windows.Forms.ToolStripButton();
            this.OrignalMode = new System.Windows.Forms.ToolStripButton();
            this.RedMode = new System.Windows.Forms.ToolStripButton();
            this.onelabel = new System.Windows.Forms.ToolStripButton();
            this.Select = new System.Windows.Forms.ToolStripButton();
            this.addit = new System.Windows.Forms.ToolStripButton();
            this.Bandoffset = new System.Windows.Forms.ToolStripButton();
            this.button3 = new System.Windows.Forms.Button();
            this.Wrxml = new System.Windows.Forms.Button();
            this.button4 = new System.Windows.Forms.Button();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.toolStripStatusLabel1 = new System.Windows.Forms.ToolStripStatusLabel();
            this.stlab = new System.Windows.Forms.ToolStripStatusLabel();
            this.sContainer = new System.Windows.Forms.SplitContainer();
            this.tecfiles = new System.Windows.Forms.ListBox();
            this.svgWn = new System.Windows.Forms.PictureBox();
            this.button5 = new System.Windows.Forms.Button();
            this.button6 = new System.Windows.Forms.Button();
            this.button7 = new System.Windows.Forms.Button();
            this.button8 = new System.Windows.Forms.Button();
            this.openfolder = new System.Windows.Forms.Button();
            this.robotpic = new System.Windows.Forms.PictureBox();
            this.pictop = new System.Windows.Forms.PictureBox();
            this.picbott = new System.Windows.Forms.PictureBox();
            this.Tstrip.SuspendLayout();
            this.statusStrip1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.sContainer)).BeginInit();
            this.sContainer.Panel1.SuspendLayout();
            this.sContainer.Panel2.SuspendLayout();
            this.sContainer.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.svgWn)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.robotpic)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictop)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picbott)).BeginInit();
            this.SuspendLayout();
            // 
            // automate
            // 
            this.automate.Location = new System.Drawing.Point(501, 573);
            this.automate.Name = "automate";
            this.automate.Size = new System.Drawing.Size(72, 24);
            this.automate.TabIndex = 5;
            this.automate.Text = "f:\\tec";
            this.automate.UseVisualStyleBackColor = true;
            this.automate.Visible = false;
            this.automate.Click += new System.EventHandler(this.automate_Click);
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(780, 586);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(77, 24);
            this.button1.TabIndex = 18;
            this.button1.Text = "Tester_11";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Visible = false;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // Tstrip
            // 
            this.Tstrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.Tstrip.ImageScalingSize = new System.Drawing.Size(36, 36);
            this.Tstrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.ListBars,
            this.Open,
            this.SimpleOpen,
            this.openone,
            this.combine,
            this.settings,
            this.OrignalMode,
            this.RedMode,
            this.onelabel,
            this.Select,
            this.addit,
            this.Bandoffset});
            this.Tstrip.Location = new System.Drawing.Point(0, 0);
            this.Tstrip.Name = "Tstrip";
            this.Tstrip.Size = new System.Drawing.Size(984, 43);
            this.Tstrip.TabIndex = 20;
            this.Tstrip.Text = "toolStrip1";
            // 
            // ListBars
            // 
            this.ListBars.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.ListBars.Image = ((System.Drawing.Image)(resources.GetObject("ListBars.Image")));
            this.ListBars.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.ListBars.Margin = new System.Windows.Forms.Padding(10, 1, 0, 2);
            this.ListBars.Name = "ListBars";
            this.ListBars.Size = new System.Drawing.Size(40, 40);
            this.ListBars.Text = "Interfacetest";
            this.ListBars.ToolTipText = "List bands and bars";
            this.ListBars.Click += new System.EventHandler(this.ListBands_Click);
            // 
            // Open
            // 
            this.Open.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.Open.Image = ((System.Drawing.Image)(resources.GetObject("Open.Image")));
            this.Open.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.Open.Margin = new System.Windows.Forms.Padding(10, 1, 0, 2);
            this.Open.Name = "Open";
            this.Open.Size = new System.Drawing.Size(40, 40);
            this.Open.Text = "Open tec folder and convert to pxml";
            this.Open.ToolTipText = "Open tec folder and convert to pxml";
            this.Open.Click += new System.EventHandler(this.Open_Click);
            // 
            // openone
            // 
            this.openone.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.openone.Image = ((System.Drawing.Image)(resources.GetObject("openone.Image")));
            this.openone.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.openone.Margin = new System.Windows.Forms.Padding(10, 1, 0, 2);
            this.openone.Name = "openone";
            this.openone.Size = new System.Drawing.Size(40, 40);
            this.openone.Text = "Open single file";
            this.openone.Click += new System.EventHandler(this.openone_Click);
            // 
            // SimpleOpen
            // 
            this.SimpleOpen.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.SimpleOpen.Image = ((System.Drawing.Image)(resources.GetObject("SimpleOpen.Image")));
            this.SimpleOpen.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.SimpleOpen.Margin = new System.Windows.Forms.Padding(10, 1, 0, 2);
            this.SimpleOpen.Name = "SimpleOpen";
            this.SimpleOpen.Size = new System.Drawing.Size(40, 40);
            this.SimpleOpen.Text = "Open folder but no conversion";
            this.SimpleOpen.Click += new System.EventHandler(this.SimpleOpen_Click);
            // 
            // combine
            // 
            this.combine.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.combine.Image = ((System.Drawing.Image)(resources.GetObject("combine.Image")));
            this.combine.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.combine.Name = "combine";
            this.combine.Size = new System.Drawing.Size(40, 40);
            this.combine.Text = "Elemente kombinieren";
            this.combine.ToolTipText = "Teppiche kombinieren";
            this.combine.Visible = false;
            this.combine.Click += new System.EventHandler(this.combine_Click);
            // 
            // settings
            // 
            this.settings.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.settings.Image = ((System.Drawing.Image)(resources.GetObject("settings.Image")));
            this.settings.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.settings.Margin = new System.Windows.Forms.Padding(10, 1, 0, 2);
            this.settings.Name = "settings";
            this.settings.Size = new System.Drawing.Size(40, 40);
            this.settings.Text = "Einstellungen";
            this.settings.Visible = false;
            this.settings.Click += new System.EventHandler(this.settings_Click);
            // 
            // OrignalMode
            // 
            this.OrignalMode.Checked = true;
            this.OrignalMode.CheckState = System.Windows.Forms.CheckState.Checked;
            this.OrignalMode.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.OrignalMode.Image = ((System.Drawing.Image)(resources.GetObject("OrignalMode.Image")));
            this.OrignalMode.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.OrignalMode.Margin = new System.Windows.Forms.Padding(20, 1, 0, 2);
            this.OrignalMode.Name = "OrignalMode";
            this.OrignalMode.Size = new System.Drawing.Size(40, 40);
            this.OrignalMode.Text = "Originalzustand";
            this.OrignalMode.Visible = false;
            this.OrignalMode.Click += new System.EventHandler(this.OrignalMode_Click);
            // 
            // RedMode
            // 
            this.RedMode.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.RedMode.Image = ((System.Drawing.Image)(resources.GetObject("RedMode.Image")));
            this.RedMode.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.RedMode.Margin = new System.Windows.Forms.Padding(5, 1, 0, 2);
            this.RedMode.Name = "RedMode";
            this.RedMode.Size = new System.Drawing.Size(40, 40);
            this.RedMode.Text = "Kombiniert";
            this.RedMode.Visible = false;
            this.RedMode.Click += new System.EventHandler(this.RedMode_Click);
            // 
            // onelabel
            // 
            this.onelabel.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.onelabel.Image = ((System.Drawing.Image)(resources.GetObject("onelabel.Image")));
            this.onelabel.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.onelabel.Margin = new System.Windows.Forms.Padding(20, 1, 0, 2);
            this.onelabel.Name = "onelabel";
            this.onelabel.Size = new System.Drawing.Size(40, 40);
            this.onelabel.Text = "Etikett für den ausgewälten Teppich erstellen";
            this.onelabel.Visible = false;
            this.onelabel.Click += new System.EventHandler(this.onelabel_Click);
            // 
            // Select
            // 
            this.Select.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.Select.Image = ((System.Drawing.Image)(resources.GetObject("Select.Image")));
            this.Select.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.Select.Name = "Select";
            this.Select.Size = new System.Drawing.Size(40, 40);
            this.Select.Text = "Select inner carpet";
            this.Select.ToolTipText = "Select inner carpet";
            this.Select.Visible = false;
            this.Select.Click += new System.EventHandler(this.Select_Click);
            // 
            // addit
            // 
            this.addit.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.addit.Image = ((System.Drawing.Image)(resources.GetObject("addit.Image")));
            this.addit.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.addit.Name = "addit";
            this.addit.Size = new System.Drawing.Size(40, 40);
            this.addit.Text = "Combine selected with inner carpet";
            this.addit.ToolTipText = "Combine selected with inner carpet";
            this.addit.Visible = false;
            this.addit.Click += new System.EventHandler(this.addit_Click);
            // 
            // Bandoffset
            // 
            this.Bandoffset.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.Bandoffset.Image = global::PxmlGen.Properties.Resources.bandinactive;
            this.Bandoffset.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.Bandoffset.Margin = new System.Windows.Forms.Padding(40, 1, 0, 2);
            this.Bandoffset.Name = "Bandoffset";
            this.Bandoffset.Size = new System.Drawing.Size(40, 40);
            this.Bandoffset.Tag = "0";
            this.Bandoffset.Text = "Bandlagen sperren";
            this.Bandoffset.Visible = false;
            this.Bandoffset.Click += new System.EventHandler(this.Bandoffset_Click);
            // 
            // button3
            // 
            this.button3.Location = new System.Drawing.Point(664, 573);
            this.button3.Name = "button3";
            this.button3.Size = new System.Drawing.Size(49, 24);
            this.button3.TabIndex = 22;
            this.button3.Text = "pxml";
            this.button3.UseVisualStyleBackColor = true;
            this.button3.Visible = false;
            this.button3.Click += new System.EventHandler(this.button3_Click);
            // 
            // Wrxml
            // 
            this.Wrxml.Location = new System.Drawing.Point(719, 570);
            this.Wrxml.Name = "Wrxml";
            this.Wrxml.Size = new System.Drawing.Size(86, 24);
            this.Wrxml.TabIndex = 23;
            this.Wrxml.Text = "Write xml";
            this.Wrxml.UseVisualStyleBackColor = true;
            this.Wrxml.Visible = false;
            this.Wrxml.Click += new System.EventHandler(this.Wrxml_Click);
            // 
            // button4
            // 
            this.button4.Location = new System.Drawing.Point(218, 573);
            this.button4.Name = "button4";
            this.button4.Size = new System.Drawing.Size(56, 24);
            this.button4.TabIndex = 24;
            this.button4.Text = "Sorted";
            this.button4.UseVisualStyleBackColor = true;
            this.button4.Visible = false;
            this.button4.Click += new System.EventHandler(this.button4_Click);
            // 
            // statusStrip1
            // 
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripStatusLabel1,
            this.stlab});
            this.statusStrip1.Location = new System.Drawing.Point(0, 600);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new System.Drawing.Size(984, 22);
            this.statusStrip1.TabIndex = 25;
            this.statusStrip1.Text = "statusStrip1";
            // 
            // toolStripStatusLabel1
            // 
            this.toolStripStatusLabel1.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.toolStripStatusLabel1.Name = "toolStripStatusLabel1";
            this.toolStripStatusLabel1.Size = new System.Drawing.Size(48, 17);
            this.toolStripStatusLabel1.Text = "Ready...";
            // 
            // stlab
            // 
            this.stlab.Name = "stlab";
            this.stlab.Size = new System.Drawing.Size(13, 17);
            this.stlab.Text = "..";
            // 
            // sContainer
            // 
            this.sContainer.Location = new System.Drawing.Point(10, 42);
            this.sContainer.Name = "sContainer";
            // 
            // sContainer.Panel1
            // 
            this.sContainer.Panel1.Controls.Add(this.tecfiles);
            // 
            // sContainer.Panel2
            // 
            this.sContainer.Panel2.Controls.Add(this.svgWn);
            this.sContainer.Size = new System.Drawing.Size(795, 532);
            this.sContainer.SplitterDistance = 262;
            this.sContainer.TabIndex = 26;
            this.sContainer.SplitterMoved += new System.Windows.Forms.SplitterEventHandler(this.splitContainer1_SplitterMoved);
            // 
            // tecfiles
            // 
            this.tecfiles.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tecfiles.FormattingEnabled = true;
            this.tecfiles.ItemHeight = 16;
            this.tecfiles.Location = new System.Drawing.Point(0, 0);
            this.tecfiles.Name = "tecfiles";
            this.tecfiles.Size = new System.Drawing.Size(262, 532);
            this.tecfiles.TabIndex = 0;
            this.tecfiles.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.tecfiles_DrawItem);
            this.tecfiles.SelectedIndexChanged += new System.EventHandler(this.tecfiles_SelectedIndexChanged);
            this.tecfiles.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.tecfiles_KeyPress);
            // 
            // svgWn
            // 
            this.svgWn.Dock = System.Windows.Forms.DockStyle.Fill;
            this.svgWn.Location = new System.Drawing.Point(0, 0);
            this.svgWn.Name = "svgWn";
            this.svgWn.Size = new System.Drawing.Size(529, 532);
            this.svgWn.TabIndex = 0;
            this.svgWn.TabStop = false;
            this.svgWn.Click += new System.EventHandler(this.swgWn_Click);
            this.svgWn.Paint += new System.Windows.Forms.PaintEventHandler(this.swgWn_Paint);
            this.svgWn.DoubleClick += new System.EventHandler(this.swgWn_DoubleClick);
            this.svgWn.MouseDown += new System.Windows.Forms.MouseEventHandler(this.swgWn_MouseDown);
            this.svgWn.MouseEnter += new System.EventHandler(this.swgWn_MouseEnter);
            this.svgWn.MouseMove += new System.Windows.Forms.MouseEventHandler(this.swgWn_MouseMove);
            this.svgWn.MouseUp += new System.Windows.Forms.MouseEventHandler(this.swgWn_MouseUp);
            // 
            // button5
            // 
            this.button5.Location = new System.Drawing.Point(65, 570);
            this.button5.Name = "button5";
            this.button5.Size = new System.Drawing.Size(52, 24);
            this.button5.TabIndex = 27;
            this.button5.Text = "Comb";
            this.button5.UseVisualStyleBackColor = true;
            this.button5.Visible = false;
            this.button5.Click += new System.EventHandler(this.button5_Click);
            // 
            // button6
            // 
            this.button6.Location = new System.Drawing.Point(579, 573);
            this.button6.Name = "button6";
            this.button6.Size = new System.Drawing.Size(79, 24);
            this.button6.TabIndex = 28;
            this.button6.Text = "f:\\tec\\conv";
            this.button6.UseVisualStyleBackColor = true;
            this.button6.Visible = false;
            this.button6.Click += new System.EventHandler(this.button6_Click);
            // 
            // button7
            // 
            this.button7.Location = new System.Drawing.Point(123, 570);
            this.button7.Name = "button7";
            this.button7.Size = new System.Drawing.Size(89, 24);
            this.button7.TabIndex = 32;
            this.button7.Text = "Comb\\\\Red";
            this.button7.UseVisualStyleBackColor = true;
            this.button7.Visible = false;
            this.button7.Click += new System.EventHandler(this.button7_Click);
            // 
            // button8
            // 
            this.button8.Location = new System.Drawing.Point(411, 573);
            this.button8.Name = "button8";
            this.button8.Size = new System.Drawing.Size(70, 24);
            this.button8.TabIndex = 33;
            this.button8.Text = "vizsgal";
            this.button8.UseVisualStyleBackColor = true;
            this.button8.Visible = false;
            this.button8.Click += new System.EventHandler(this.button8_Click);
            // 
            // openfolder
            // 
            this.openfolder.Location = new System.Drawing.Point(10, 573);
            this.openfolder.Name = "openfolder";
            this.openfolder.Size = new System.Drawing.Size(91, 24);
            this.openfolder.TabIndex = 34;
            this.openfolder.Text = "Open folder";
            this.openfolder.UseVisualStyleBackColor = true;
            this.openfolder.Visible = false;
            this.openfolder.Click += new System.EventHandler(this.openfolder_Click);
            // 
            // robotpic
            // 
            this.robotpic.ErrorImage = ((System.Drawing.Image)(resources.GetObject("robotpic.ErrorImage")));
            this.robotpic.Image = ((System.Drawing.Image)(resources.GetObject("robotpic.Image")));
            this.robotpic.Location = new System.Drawing.Point(811, 433);
            this.robotpic.Name = "robotpic";
            this.robotpic.Size = new System.Drawing.Size(160, 141);
            robotpic.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.robotpic.TabIndex = 35;
            this.robotpic.TabStop = false;
            // 
            // pictop
            // 
            this.pictop.Image = ((System.Drawing.Image)(resources.GetObject("pictop.Image")));
            this.pictop.Location = new System.Drawing.Point(811, 42);
            this.pictop.Name = "pictop";
            this.pictop.Size = new System.Drawing.Size(60, 200);
            this.pictop.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.pictop.TabIndex = 30;
            this.pictop.TabStop = false;
            // 
            // picbott
            // 
            this.picbott.Image = ((System.Drawing.Image)(resources.GetObject("picbott.Image")));
            this.picbott.Location = new System.Drawing.Point(811, 273);
            this.picbott.Name = "picbott";
            this.picbott.Size = new System.Drawing.Size(60, 154);
            picbott.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.picbott.TabIndex = 29;
            this.picbott.TabStop = false;
            // 
            // Redform
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(984, 622);
            this.Controls.Add(robotpic);
            this.Controls.Add(this.openfolder);
            this.Controls.Add(this.button8);
            this.Controls.Add(this.button7);
            this.Controls.Add(this.pictop);
            this.Controls.Add(this.picbott);
            this.Controls.Add(this.button6);
            this.Controls.Add(this.button5);
            this.Controls.Add(this.sContainer);
            this.Controls.Add(this.statusStrip1);
            this.Controls.Add(this.button4);
            this.Controls.Add(this.Wrxml);
            this.Controls.Add(this.button3);
            this.Controls.Add(this.Tstrip);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.automate);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(4);
            this.Name = "Redform";
            this.Text = "Pxml Viewer and Generator";
            this.Load += new System.EventHandler(this.Redform_Load);
            this.ResizeEnd += new System.EventHandler(this.RedForm_ResizeEnd);
            this.Resize += new System.EventHandler(this.Redform_Resize);
            this.Tstrip.ResumeLayout(false);
            this.Tstrip.PerformLayout();
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.sContainer.Panel1.ResumeLayout(false);
            this.sContainer.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.sContainer)).EndInit();
            this.sContainer.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.svgWn)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.robotpic)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictop)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picbott)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
        private System.Windows.Forms.Button automate;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.ToolStrip Tstrip;
        private System.Windows.Forms.ToolStripButton Open;
        private System.Windows.Forms.ToolStripButton onelabel;
        private System.Windows.Forms.ToolStripButton combine;
        private System.Windows.Forms.ToolStripButton settings;
        private System.Windows.Forms.Button button3;
        private System.Windows.Forms.Button Wrxml;
        private System.Windows.Forms.Button button4;
        private System.Windows.Forms.StatusStrip statusStrip1;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel1;
        private System.Windows.Forms.SplitContainer sContainer;
        private System.Windows.Forms.ListBox tecfiles;
        private System.Windows.Forms.PictureBox svgWn;
        private System.Windows.Forms.Button button5;
        private System.Windows.Forms.Button button6;
        private System.Windows.Forms.PictureBox picbott;
        private System.Windows.Forms.ToolStripStatusLabel stlab;
        private System.Windows.Forms.ToolStripButton Select;
        private System.Windows.Forms.ToolStripButton OrignalMode;
        private System.Windows.Forms.ToolStripButton RedMode;
        private System.Windows.Forms.ToolStripButton addit;
        private System.Windows.Forms.PictureBox pictop;
        private System.Windows.Forms.Button button7;
        private System.Windows.Forms.Button button8;
        public System.Windows.Forms.ToolStripButton ListBars;
        public System.Windows.Forms.ToolStripButton Bandoffset;
        private System.Windows.Forms.Button openfolder;
        private System.Windows.Forms.PictureBox robotpic;
        private System.Windows.Forms.ToolStripButton openone;
        private System.Windows.Forms.ToolStripButton SimpleOpen;
    }
}
