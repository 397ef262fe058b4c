namespace Sci.Utility
{
    partial class MainForm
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

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle3 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle4 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle5 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle6 = new System.Windows.Forms.DataGridViewCellStyle();
            this.pictureQuaroro = new System.Windows.Forms.PictureBox();
            this.groupBoxCommand = new System.Windows.Forms.GroupBox();
            this.toolbarCommand = new System.Windows.Forms.ToolStrip();
            this.toolStripState = new System.Windows.Forms.ToolStripLabel();
            this.toolStripSeparator8 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripReset = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripExit = new System.Windows.Forms.ToolStripButton();
            this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            this.folderBrowserDialog1 = new System.Windows.Forms.FolderBrowserDialog();
            this.panelMain = new System.Windows.Forms.Panel();
            this.tabUtil = new System.Windows.Forms.TabControl();
            this.tabPageCleaning = new System.Windows.Forms.TabPage();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.linkLabel1 = new System.Windows.Forms.LinkLabel();
            this.textBoxStepDescription = new System.Windows.Forms.TextBox();
            this.labelTick6 = new System.Windows.Forms.Label();
            this.labelTick5 = new System.Windows.Forms.Label();
            this.labelTick4 = new System.Windows.Forms.Label();
            this.labelTick3 = new System.Windows.Forms.Label();
            this.labelTick2 = new System.Windows.Forms.Label();
            this.labelTick1 = new System.Windows.Forms.Label();
            this.buttonStepNext = new System.Windows.Forms.Button();
            this.buttonStepRecord = new System.Windows.Forms.Button();
            this.buttonStepAction = new System.Windows.Forms.Button();
            this.labelStep6 = new System.Windows.Forms.Label();
            this.labelStep5 = new System.Windows.Forms.Label();
            this.labelStep4 = new System.Windows.Forms.Label();
            this.labelStep3 = new System.Windows.Forms.Label();
            this.labelStep2 = new System.Windows.Forms.Label();
            this.labelStep1 = new System.Windows.Forms.Label();
            this.labelStepHighlight = new System.Windows.Forms.Label();
            this.textBoxStepDescriptionW = new System.Windows.Forms.TextBox();
            this.textBoxHighlight = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.radioButtonCleanAll = new System.Windows.Forms.RadioButton();
            this.radioButtonCleanTrack = new System.Windows.Forms.RadioButton();
            this.labelSelectType = new System.Windows.Forms.Label();
            this.tabPage2 = new System.Windows.Forms.TabPage();
            this.dataGridViewSteps = new System.Windows.Forms.DataGridView();
            this.col1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.col2 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.col3 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.col4 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.col5 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.col6 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.tabPageLicense = new System.Windows.Forms.TabPage();
            this.textBoxLicenseDisplay = new System.Windows.Forms.TextBox();
            this.buttonUpdateLicense = new System.Windows.Forms.Button();
            this.buttonShowLicence = new System.Windows.Forms.Button();
            this.textBoxLicenseXml = new System.Windows.Forms.TextBox();
            this.groupBoxLoadLicense = new System.Windows.Forms.GroupBox();
            this.buttonBrowseXml = new System.Windows.Forms.Button();
            this.textBoxLicenseFile = new System.Windows.Forms.TextBox();
            this.panelQuaroroLogo = new System.Windows.Forms.Panel();
            this.toolStripMenuItem4 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem5 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem2 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem3 = new System.Windows.Forms.ToolStripMenuItem();
            this.timerStart = new System.Windows.Forms.Timer(this.components);
            this.timerResponse = new System.Windows.Forms.Timer(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.pictureQuaroro)).BeginInit();
            this.groupBoxCommand.SuspendLayout();
            this.toolbarCommand.SuspendLayout();
            this.panelMain.SuspendLayout();
            this.tabUtil.SuspendLayout();
            this.tabPageCleaning.SuspendLayout();
            this.tabControl1.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.tabPage2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewSteps)).BeginInit();
            this.tabPageLicense.SuspendLayout();
            this.groupBoxLoadLicense.SuspendLayout();
            this.panelQuaroroLogo.SuspendLayout();
            this.SuspendLayout();
            // 
            // pictureQuaroro
            // 
            this.pictureQuaroro.BackColor = System.Drawing.SystemColors.Window;
            this.pictureQuaroro.Image = ((System.Drawing.Image)(resources.GetObject("pictureQuaroro.Image")));
            this.pictureQuaroro.Location = new System.Drawing.Point(8, 6);
            this.pictureQuaroro.Name = "pictureQuaroro";
            this.pictureQuaroro.Size = new System.Drawing.Size(153, 73);
            this.pictureQuaroro.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pictureQuaroro.TabIndex = 1;
            this.pictureQuaroro.TabStop = false;
            // 
            // groupBoxCommand
            // 
            this.groupBoxCommand.Controls.Add(this.toolbarCommand);
            this.groupBoxCommand.Location = new System.Drawing.Point(184, 28);
            this.groupBoxCommand.Name = "groupBoxCommand";
            this.groupBoxCommand.Size = new System.Drawing.Size(230, 53);
            this.groupBoxCommand.TabIndex = 4;
            this.groupBoxCommand.TabStop = false;
            // 
            // toolbarCommand
            // 
            this.toolbarCommand.BackColor = System.Drawing.SystemColors.Window;
            this.toolbarCommand.Dock = System.Windows.Forms.DockStyle.None;
            this.toolbarCommand.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolbarCommand.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.toolbarCommand.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripState,
            this.toolStripSeparator8,
            this.toolStripReset,
            this.toolStripSeparator1,
            this.toolStripExit});
            this.toolbarCommand.LayoutStyle = System.Windows.Forms.ToolStripLayoutStyle.HorizontalStackWithOverflow;
            this.toolbarCommand.Location = new System.Drawing.Point(6, 16);
            this.toolbarCommand.Name = "toolbarCommand";
            this.toolbarCommand.RenderMode = System.Windows.Forms.ToolStripRenderMode.Professional;
            this.toolbarCommand.Size = new System.Drawing.Size(210, 27);
            this.toolbarCommand.TabIndex = 0;
            this.toolbarCommand.Text = "toolStrip1";
            // 
            // toolStripState
            // 
            this.toolStripState.AutoSize = false;
            this.toolStripState.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.toolStripState.Name = "toolStripState";
            this.toolStripState.Size = new System.Drawing.Size(55, 22);
            this.toolStripState.Text = "Offline";
            // 
            // toolStripSeparator8
            // 
            this.toolStripSeparator8.Name = "toolStripSeparator8";
            this.toolStripSeparator8.Size = new System.Drawing.Size(6, 27);
            // 
            // toolStripReset
            // 
            this.toolStripReset.Enabled = false;
            this.toolStripReset.Image = ((System.Drawing.Image)(resources.GetObject("toolStripReset.Image")));
            this.toolStripReset.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripReset.Name = "toolStripReset";
            this.toolStripReset.Size = new System.Drawing.Size(74, 24);
            this.toolStripReset.Text = "RESET";
            this.toolStripReset.Click += new System.EventHandler(this.ToolStripReset_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 27);
            // 
            // toolStripExit
            // 
            this.toolStripExit.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
            this.toolStripExit.Image = ((System.Drawing.Image)(resources.GetObject("toolStripExit.Image")));
            this.toolStripExit.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripExit.Name = "toolStripExit";
            this.toolStripExit.Size = new System.Drawing.Size(66, 24);
            this.toolStripExit.Text = "EXIT";
            this.toolStripExit.ToolTipText = "EXIT Sample ";
            this.toolStripExit.Click += new System.EventHandler(this.ToolStripExit_Click);
            // 
            // openFileDialog1
            // 
            this.openFileDialog1.FileName = "openFileDialog1";
            // 
            // panelMain
            // 
            this.panelMain.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panelMain.Controls.Add(this.tabUtil);
            this.panelMain.Controls.Add(this.panelQuaroroLogo);
            this.panelMain.Controls.Add(this.groupBoxCommand);
            this.panelMain.Font = new System.Drawing.Font("Segoe UI", 7.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.panelMain.Location = new System.Drawing.Point(8, 8);
            this.panelMain.Name = "panelMain";
            this.panelMain.Size = new System.Drawing.Size(824, 590);
            this.panelMain.TabIndex = 16;
            // 
            // tabUtil
            // 
            this.tabUtil.Controls.Add(this.tabPageCleaning);
            this.tabUtil.Controls.Add(this.tabPageLicense);
            this.tabUtil.Enabled = false;
            this.tabUtil.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.tabUtil.Location = new System.Drawing.Point(6, 106);
            this.tabUtil.Name = "tabUtil";
            this.tabUtil.SelectedIndex = 0;
            this.tabUtil.Size = new System.Drawing.Size(812, 478);
            this.tabUtil.TabIndex = 41;
            // 
            // tabPageCleaning
            // 
            this.tabPageCleaning.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.tabPageCleaning.Controls.Add(this.tabControl1);
            this.tabPageCleaning.Location = new System.Drawing.Point(4, 29);
            this.tabPageCleaning.Margin = new System.Windows.Forms.Padding(2);
            this.tabPageCleaning.Name = "tabPageCleaning";
            this.tabPageCleaning.Size = new System.Drawing.Size(804, 445);
            this.tabPageCleaning.TabIndex = 1;
            this.tabPageCleaning.Text = "Scanner Care";
            this.tabPageCleaning.UseVisualStyleBackColor = true;
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tabPage1);
            this.tabControl1.Controls.Add(this.tabPage2);
            this.tabControl1.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.tabControl1.Location = new System.Drawing.Point(16, 12);
            this.tabControl1.Margin = new System.Windows.Forms.Padding(2);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(771, 421);
            this.tabControl1.TabIndex = 26;
            this.tabControl1.Selected += new System.Windows.Forms.TabControlEventHandler(this.tabControl1_Selected);
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this.linkLabel1);
            this.tabPage1.Controls.Add(this.textBoxStepDescription);
            this.tabPage1.Controls.Add(this.labelTick6);
            this.tabPage1.Controls.Add(this.labelTick5);
            this.tabPage1.Controls.Add(this.labelTick4);
            this.tabPage1.Controls.Add(this.labelTick3);
            this.tabPage1.Controls.Add(this.labelTick2);
            this.tabPage1.Controls.Add(this.labelTick1);
            this.tabPage1.Controls.Add(this.buttonStepNext);
            this.tabPage1.Controls.Add(this.buttonStepRecord);
            this.tabPage1.Controls.Add(this.buttonStepAction);
            this.tabPage1.Controls.Add(this.labelStep6);
            this.tabPage1.Controls.Add(this.labelStep5);
            this.tabPage1.Controls.Add(this.labelStep4);
            this.tabPage1.Controls.Add(this.labelStep3);
            this.tabPage1.Controls.Add(this.labelStep2);
            this.tabPage1.Controls.Add(this.labelStep1);
            this.tabPage1.Controls.Add(this.labelStepHighlight);
            this.tabPage1.Controls.Add(this.textBoxStepDescriptionW);
            this.tabPage1.Controls.Add(this.textBoxHighlight);
            this.tabPage1.Controls.Add(this.label1);
            this.tabPage1.Controls.Add(this.radioButtonCleanAll);
            this.tabPage1.Controls.Add(this.radioButtonCleanTrack);
            this.tabPage1.Controls.Add(this.labelSelectType);
            this.tabPage1.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.tabPage1.Location = new System.Drawing.Point(4, 29);
            this.tabPage1.Margin = new System.Windows.Forms.Padding(2);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Padding = new System.Windows.Forms.Padding(2);
            this.tabPage1.Size = new System.Drawing.Size(763, 388);
            this.tabPage1.TabIndex = 0;
            this.tabPage1.Text = "Clean scanner";
            this.tabPage1.UseVisualStyleBackColor = true;
            // 
            // linkLabel1
            // 
            this.linkLabel1.Font = new System.Drawing.Font("Segoe UI", 7.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.linkLabel1.LinkArea = new System.Windows.Forms.LinkArea(146, 169);
            this.linkLabel1.LinkBehavior = System.Windows.Forms.LinkBehavior.HoverUnderline;
            this.linkLabel1.Location = new System.Drawing.Point(339, 266);
            this.linkLabel1.Name = "linkLabel1";
            this.linkLabel1.Size = new System.Drawing.Size(356, 51);
            this.linkLabel1.TabIndex = 44;
            this.linkLabel1.TabStop = true;
            this.linkLabel1.Text = "For additional instructions, refer to the cleaning product packaging or the Scanner Cleaning section of the scanner’s user guide available at  www.scannervendor.example/support.";
            this.linkLabel1.UseCompatibleTextRendering = true;
            this.linkLabel1.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel1_LinkClicked);
            // 
            // textBoxStepDescription
            // 
            this.textBoxStepDescription.BackColor = System.Drawing.SystemColors.Window;
            this.textBoxStepDescription.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.textBoxStepDescription.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.textBoxStepDescription.Location = new System.Drawing.Point(343, 150);
            this.textBoxStepDescription.Margin = new System.Windows.Forms.Padding(2);
            this.textBoxStepDescription.Multiline = true;
            this.textBoxStepDescription.Name = "textBoxStepDescription";
            this.textBoxStepDescription.ReadOnly = true;
            this.textBoxStepDescription.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.textBoxStepDescription.Size = new System.Drawing.Size(377, 130);
            this.textBoxStepDescription.TabIndex = 54;
            this.textBoxStepDescription.TabStop = false;
            // 
            // labelTick6
            // 
            this.labelTick6.AutoEllipsis = true;
            this.labelTick6.AutoSize = true;
            this.labelTick6.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelTick6.Location = new System.Drawing.Point(30, 297);
            this.labelTick6.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.labelTick6.Name = "labelTick6";
            this.labelTick6.Size = new System.Drawing.Size(0, 20);
            this.labelTick6.TabIndex = 53;
            // 
            // labelTick5
            // 
            this.labelTick5.AutoEllipsis = true;
            this.labelTick5.AutoSize = true;
            this.labelTick5.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelTick5.Location = new System.Drawing.Point(30, 269);
            this.labelTick5.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.labelTick5.Name = "labelTick5";
            this.labelTick5.Size = new System.Drawing.Size(0, 20);
            this.labelTick5.TabIndex = 52;
            // 
            // labelTick4
            // 
            this.labelTick4.AutoEllipsis = true;
            this.labelTick4.AutoSize = true;
            this.labelTick4.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelTick4.Location = new System.Drawing.Point(30, 241);
            this.labelTick4.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.labelTick4.Name = "labelTick4";
            this.labelTick4.Size = new System.Drawing.Size(0, 20);
            this.labelTick4.TabIndex = 51;
            // 
            // labelTick3
            // 
            this.labelTick3.AutoEllipsis = true;
            this.labelTick3.AutoSize = true;
            this.labelTick3.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelTick3.Location = new System.Drawing.Point(30, 212);
            this.labelTick3.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.labelTick3.Name = "labelTick3";
            this.labelTick3.Size = new System.Drawing.Size(0, 20);
            this.labelTick3.TabIndex = 50;
            // 
            // labelTick2
            // 
            this.labelTick2.AutoEllipsis = true;
            this.labelTick2.AutoSize = true;
            this.labelTick2.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelTick2.Location = new System.Drawing.Point(30, 185);
            this.labelTick2.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.labelTick2.Name = "labelTick2";
            this.labelTick2.Size = new System.Drawing.Size(0, 20);
            this.labelTick2.TabIndex = 49;
            // 
            // labelTick1
            // 
            this.labelTick1.AutoEllipsis = true;
            this.labelTick1.AutoSize = true;
            this.labelTick1.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelTick1.Location = new System.Drawing.Point(30, 142);
            this.labelTick1.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.labelTick1.Name = "labelTick1";
            this.labelTick1.Size = new System.Drawing.Size(0, 20);
            this.labelTick1.TabIndex = 48;
            // 
            // buttonStepNext
            // 
            this.buttonStepNext.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonStepNext.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.buttonStepNext.Location = new System.Drawing.Point(651, 346);
            this.buttonStepNext.Name = "buttonStepNext";
            this.buttonStepNext.Size = new System.Drawing.Size(85, 32);
            this.buttonStepNext.TabIndex = 47;
            this.buttonStepNext.Text = "Next step";
            this.buttonStepNext.UseVisualStyleBackColor = true;
            this.buttonStepNext.Click += new System.EventHandler(this.buttonStepNext_Click);
            // 
            // buttonStepRecord
            // 
            this.buttonStepRecord.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonStepRecord.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.buttonStepRecord.Location = new System.Drawing.Point(421, 346);
            this.buttonStepRecord.Name = "buttonStepRecord";
            this.buttonStepRecord.Size = new System.Drawing.Size(149, 32);
            this.buttonStepRecord.TabIndex = 46;
            this.buttonStepRecord.Text = "Mark step as complete";
            this.buttonStepRecord.UseVisualStyleBackColor = true;
            this.buttonStepRecord.Click += new System.EventHandler(this.buttonStepRecord_Click);
            // 
            // buttonStepAction
            // 
            this.buttonStepAction.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonStepAction.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.buttonStepAction.Location = new System.Drawing.Point(328, 346);
            this.buttonStepAction.Name = "buttonStepAction";
            this.buttonStepAction.Size = new System.Drawing.Size(85, 32);
            this.buttonStepAction.TabIndex = 45;
            this.buttonStepAction.Text = "Run step";
            this.buttonStepAction.UseVisualStyleBackColor = true;
            this.buttonStepAction.Click += new System.EventHandler(this.buttonStepAction_Click);
            // 
            // labelStep6
            // 
            this.labelStep6.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelStep6.Location = new System.Drawing.Point(56, 282);
            this.labelStep6.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.labelStep6.Name = "labelStep6";
            this.labelStep6.Size = new System.Drawing.Size(271, 20);
            this.labelStep6.TabIndex = 44;
            this.labelStep6.Text = "Step 6";
            this.labelStep6.Visible = false;
            this.labelStep6.Click += new System.EventHandler(this.labelStep6_Click);
            // 
            // labelStep5
            // 
            this.labelStep5.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelStep5.Location = new System.Drawing.Point(56, 254);
            this.labelStep5.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.labelStep5.Name = "labelStep5";
            this.labelStep5.Size = new System.Drawing.Size(271, 20);
            this.labelStep5.TabIndex = 43;
            this.labelStep5.Text = "Step 5";
            this.labelStep5.Visible = false;
            this.labelStep5.Click += new System.EventHandler(this.labelStep5_Click);
            // 
            // labelStep4
            // 
            this.labelStep4.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelStep4.Location = new System.Drawing.Point(56, 226);
            this.labelStep4.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.labelStep4.Name = "labelStep4";
            this.labelStep4.Size = new System.Drawing.Size(271, 20);
            this.labelStep4.TabIndex = 42;
            this.labelStep4.Text = "Step 4";
            this.labelStep4.Visible = false;
            this.labelStep4.Click += new System.EventHandler(this.labelStep4_Click);
            // 
            // labelStep3
            // 
            this.labelStep3.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelStep3.Location = new System.Drawing.Point(56, 198);
            this.labelStep3.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.labelStep3.Name = "labelStep3";
            this.labelStep3.Size = new System.Drawing.Size(271, 20);
            this.labelStep3.TabIndex = 41;
            this.labelStep3.Text = "Step 3";
            this.labelStep3.Visible = false;
            this.labelStep3.Click += new System.EventHandler(this.labelStep3_Click);
            // 
            // labelStep2
            // 
            this.labelStep2.BackColor = System.Drawing.Color.Transparent;
            this.labelStep2.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelStep2.ForeColor = System.Drawing.SystemColors.ControlText;
            this.labelStep2.Location = new System.Drawing.Point(56, 169);
            this.labelStep2.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.labelStep2.Name = "labelStep2";
            this.labelStep2.Size = new System.Drawing.Size(271, 20);
            this.labelStep2.TabIndex = 40;
            this.labelStep2.Text = "Step 2";
            this.labelStep2.Visible = false;
            this.labelStep2.Click += new System.EventHandler(this.labelStep2_Click);
            // 
            // labelStep1
            // 
            this.labelStep1.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelStep1.Location = new System.Drawing.Point(56, 142);
            this.labelStep1.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.labelStep1.Name = "labelStep1";
            this.labelStep1.Size = new System.Drawing.Size(273, 20);
            this.labelStep1.TabIndex = 39;
            this.labelStep1.Text = "Step 1";
            this.labelStep1.Click += new System.EventHandler(this.labelStep1_Click);
            // 
            // labelStepHighlight
            // 
            this.labelStepHighlight.BackColor = System.Drawing.Color.CornflowerBlue;
            this.labelStepHighlight.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelStepHighlight.ForeColor = System.Drawing.SystemColors.ControlText;
            this.labelStepHighlight.Location = new System.Drawing.Point(54, 139);
            this.labelStepHighlight.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.labelStepHighlight.Name = "labelStepHighlight";
            this.labelStepHighlight.Size = new System.Drawing.Size(273, 25);
            this.labelStepHighlight.TabIndex = 38;
            // 
            // textBoxStepDescriptionW
            // 
            this.textBoxStepDescriptionW.BackColor = System.Drawing.SystemColors.Window;
            this.textBoxStepDescriptionW.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.textBoxStepDescriptionW.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.textBoxStepDescriptionW.Location = new System.Drawing.Point(329, 142);
            this.textBoxStepDescriptionW.Margin = new System.Windows.Forms.Padding(2);
            this.textBoxStepDescriptionW.Multiline = true;
            this.textBoxStepDescriptionW.Name = "textBoxStepDescriptionW";
            this.textBoxStepDescriptionW.ReadOnly = true;
            this.textBoxStepDescriptionW.Size = new System.Drawing.Size(405, 194);
            this.textBoxStepDescriptionW.TabIndex = 36;
            this.textBoxStepDescriptionW.TabStop = false;
            // 
            // textBoxHighlight
            // 
            this.textBoxHighlight.BackColor = System.Drawing.SystemColors.MenuHighlight;
            this.textBoxHighlight.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.textBoxHighlight.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.textBoxHighlight.Location = new System.Drawing.Point(327, 139);
            this.textBoxHighlight.Margin = new System.Windows.Forms.Padding(2);
            this.textBoxHighlight.Multiline = true;
            this.textBoxHighlight.Name = "textBoxHighlight";
            this.textBoxHighlight.Size = new System.Drawing.Size(409, 199);
            this.textBoxHighlight.TabIndex = 35;
            this.textBoxHighlight.TabStop = false;
            // 
            // label1
            // 
            this.label1.BackColor = System.Drawing.Color.LightGoldenrodYellow;
            this.label1.Font = new System.Drawing.Font("Segoe UI Semibold", 7.8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(54, 98);
            this.label1.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(684, 20);
            this.label1.TabIndex = 29;
            this.label1.Text = "Perform each cleaning step. Click 'Run step' if needed. When finished with a step, click 'Mark step as complete'.";
            // 
            // radioButtonCleanAll
            // 
            this.radioButtonCleanAll.AutoSize = true;
            this.radioButtonCleanAll.Location = new System.Drawing.Point(56, 62);
            this.radioButtonCleanAll.Margin = new System.Windows.Forms.Padding(2);
            this.radioButtonCleanAll.Name = "radioButtonCleanAll";
            this.radioButtonCleanAll.Size = new System.Drawing.Size(177, 24);
            this.radioButtonCleanAll.TabIndex = 28;
            this.radioButtonCleanAll.Text = "Run full cleaning cycle";
            this.radioButtonCleanAll.UseVisualStyleBackColor = true;
            this.radioButtonCleanAll.CheckedChanged += new System.EventHandler(this.radioButtonCleanAll_CheckedChanged);
            // 
            // radioButtonCleanTrack
            // 
            this.radioButtonCleanTrack.AutoSize = true;
            this.radioButtonCleanTrack.Checked = true;
            this.radioButtonCleanTrack.Location = new System.Drawing.Point(56, 38);
            this.radioButtonCleanTrack.Margin = new System.Windows.Forms.Padding(2);
            this.radioButtonCleanTrack.Name = "radioButtonCleanTrack";
            this.radioButtonCleanTrack.Size = new System.Drawing.Size(180, 24);
            this.radioButtonCleanTrack.TabIndex = 27;
            this.radioButtonCleanTrack.TabStop = true;
            this.radioButtonCleanTrack.Text = "Run cleaning card only";
            this.radioButtonCleanTrack.UseVisualStyleBackColor = true;
            this.radioButtonCleanTrack.CheckedChanged += new System.EventHandler(this.radioButtonCleanTrack_CheckedChanged);
            // 
            // labelSelectType
            // 
            this.labelSelectType.AutoSize = true;
            this.labelSelectType.Location = new System.Drawing.Point(31, 14);
            this.labelSelectType.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.labelSelectType.Name = "labelSelectType";
            this.labelSelectType.Size = new System.Drawing.Size(334, 20);
            this.labelSelectType.TabIndex = 26;
            this.labelSelectType.Text = "Select type of cleaning cycle you wish to perform";
            // 
            // tabPage2
            // 
            this.tabPage2.Controls.Add(this.dataGridViewSteps);
            this.tabPage2.Location = new System.Drawing.Point(4, 29);
            this.tabPage2.Margin = new System.Windows.Forms.Padding(2);
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.Padding = new System.Windows.Forms.Padding(2);
            this.tabPage2.Size = new System.Drawing.Size(763, 388);
            this.tabPage2.TabIndex = 1;
            this.tabPage2.Text = "View cleaning summary";
            this.tabPage2.UseVisualStyleBackColor = true;
            // 
            // dataGridViewSteps
            // 
            this.dataGridViewSteps.AllowUserToAddRows = false;
            this.dataGridViewSteps.AllowUserToDeleteRows = false;
            this.dataGridViewSteps.AllowUserToResizeRows = false;
            this.dataGridViewSteps.BackgroundColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            dataGridViewCellStyle1.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle1.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle1.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.dataGridViewSteps.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
            this.dataGridViewSteps.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridViewSteps.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.col1,
            this.col2,
            this.col3,
            this.col4,
            this.col5,
            this.col6});
            this.dataGridViewSteps.GridColor = System.Drawing.SystemColors.ControlDarkDark;
            this.dataGridViewSteps.Location = new System.Drawing.Point(9, 13);
            this.dataGridViewSteps.Margin = new System.Windows.Forms.Padding(2);
            this.dataGridViewSteps.MultiSelect = false;
            this.dataGridViewSteps.Name = "dataGridViewSteps";
            this.dataGridViewSteps.ReadOnly = true;
            this.dataGridViewSteps.RowHeadersVisible = false;
            this.dataGridViewSteps.RowTemplate.Height = 24;
            this.dataGridViewSteps.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dataGridViewSteps.Size = new System.Drawing.Size(744, 361);
            this.dataGridViewSteps.TabIndex = 25;
            // 
            // col1
            // 
            this.col1.HeaderText = "Cleaning step";
            this.col1.Name = "col1";
            this.col1.ReadOnly = true;
            this.col1.Width = 165;
            // 
            // col2
            // 
            dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            this.col2.DefaultCellStyle = dataGridViewCellStyle2;
            this.col2.HeaderText = "Date last cleaned";
            this.col2.Name = "col2";
            this.col2.ReadOnly = true;
            this.col2.Width = 141;
            // 
            // col3
            // 
            dataGridViewCellStyle3.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleRight;
            this.col3.DefaultCellStyle = dataGridViewCellStyle3;
            this.col3.HeaderText = "Days since last cleaning";
            this.col3.Name = "col3";
            this.col3.ReadOnly = true;
            this.col3.Width = 141;
            // 
            // col4
            // 
            dataGridViewCellStyle4.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleRight;
            this.col4.DefaultCellStyle = dataGridViewCellStyle4;
            this.col4.HeaderText = "Uses since last cleaning";
            this.col4.Name = "col4";
            this.col4.ReadOnly = true;
            this.col4.Width = 142;
            // 
            // col5
            // 
            dataGridViewCellStyle5.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleRight;
            this.col5.DefaultCellStyle = dataGridViewCellStyle5;
            this.col5.HeaderText = "Total number of uses";
            this.col5.Name = "col5";
            this.col5.ReadOnly = true;
            this.col5.Width = 141;
            // 
            // col6
            // 
            dataGridViewCellStyle6.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleRight;
            this.col6.DefaultCellStyle = dataGridViewCellStyle6;
            this.col6.HeaderText = "Total number of cleanings";
            this.col6.Name = "col6";
            this.col6.ReadOnly = true;
            this.col6.Width = 141;
            // 
            // tabPageLicense
            // 
            this.tabPageLicense.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.tabPageLicense.Controls.Add(this.textBoxLicenseDisplay);
            this.tabPageLicense.Controls.Add(this.buttonUpdateLicense);
            this.tabPageLicense.Controls.Add(this.buttonShowLicence);
            this.tabPageLicense.Controls.Add(this.textBoxLicenseXml);
            this.tabPageLicense.Controls.Add(this.groupBoxLoadLicense);
            this.tabPageLicense.Location = new System.Drawing.Point(4, 29);
            this.tabPageLicense.Name = "tabPageLicense";
            this.tabPageLicense.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageLicense.Size = new System.Drawing.Size(804, 445);
            this.tabPageLicense.TabIndex = 0;
            this.tabPageLicense.Text = "Licensing";
            this.tabPageLicense.UseVisualStyleBackColor = true;
            // 
            // textBoxLicenseDisplay
            // 
            this.textBoxLicenseDisplay.Location = new System.Drawing.Point(146, 386);
            this.textBoxLicenseDisplay.Margin = new System.Windows.Forms.Padding(2);
            this.textBoxLicenseDisplay.Multiline = true;
            this.textBoxLicenseDisplay.Name = "textBoxLicenseDisplay";
            this.textBoxLicenseDisplay.Size = new System.Drawing.Size(650, 32);
            this.textBoxLicenseDisplay.TabIndex = 20;
            // 
            // buttonUpdateLicense
            // 
            this.buttonUpdateLicense.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.buttonUpdateLicense.Location = new System.Drawing.Point(9, 408);
            this.buttonUpdateLicense.Name = "buttonUpdateLicense";
            this.buttonUpdateLicense.Size = new System.Drawing.Size(126, 32);
            this.buttonUpdateLicense.TabIndex = 19;
            this.buttonUpdateLicense.Text = "Update License";
            this.buttonUpdateLicense.UseVisualStyleBackColor = true;
            this.buttonUpdateLicense.Click += new System.EventHandler(this.ButtonUpdateLicense_Click);
            // 
            // buttonShowLicence
            // 
            this.buttonShowLicence.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.buttonShowLicence.Location = new System.Drawing.Point(9, 369);
            this.buttonShowLicence.Name = "buttonShowLicence";
            this.buttonShowLicence.Size = new System.Drawing.Size(126, 32);
            this.buttonShowLicence.TabIndex = 18;
            this.buttonShowLicence.Text = "Show License";
            this.buttonShowLicence.UseVisualStyleBackColor = true;
            this.buttonShowLicence.Click += new System.EventHandler(this.ButtonShowLicence_Click);
            // 
            // textBoxLicenseXml
            // 
            this.textBoxLicenseXml.Location = new System.Drawing.Point(9, 66);
            this.textBoxLicenseXml.Margin = new System.Windows.Forms.Padding(2);
            this.textBoxLicenseXml.Multiline = true;
            this.textBoxLicenseXml.Name = "textBoxLicenseXml";
            this.textBoxLicenseXml.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.textBoxLicenseXml.Size = new System.Drawing.Size(788, 295);
            this.textBoxLicenseXml.TabIndex = 17;
            // 
            // groupBoxLoadLicense
            // 
            this.groupBoxLoadLicense.Controls.Add(this.buttonBrowseXml);
            this.groupBoxLoadLicense.Controls.Add(this.textBoxLicenseFile);
            this.groupBoxLoadLicense.Location = new System.Drawing.Point(9, 9);
            this.groupBoxLoadLicense.Margin = new System.Windows.Forms.Padding(2);
            this.groupBoxLoadLicense.Name = "groupBoxLoadLicense";
            this.groupBoxLoadLicense.Padding = new System.Windows.Forms.Padding(2);
            this.groupBoxLoadLicense.Size = new System.Drawing.Size(787, 50);
            this.groupBoxLoadLicense.TabIndex = 17;
            this.groupBoxLoadLicense.TabStop = false;
            this.groupBoxLoadLicense.Text = "Load License File";
            // 
            // buttonBrowseXml
            // 
            this.buttonBrowseXml.Image = ((System.Drawing.Image)(resources.GetObject("buttonBrowseXml.Image")));
            this.buttonBrowseXml.Location = new System.Drawing.Point(740, 18);
            this.buttonBrowseXml.Name = "buttonBrowseXml";
            this.buttonBrowseXml.Size = new System.Drawing.Size(43, 24);
            this.buttonBrowseXml.TabIndex = 19;
            this.buttonBrowseXml.Click += new System.EventHandler(this.ButtonBrowseXml_Click);
            // 
            // textBoxLicenseFile
            // 
            this.textBoxLicenseFile.Location = new System.Drawing.Point(7, 20);
            this.textBoxLicenseFile.Name = "textBoxLicenseFile";
            this.textBoxLicenseFile.Size = new System.Drawing.Size(727, 27);
            this.textBoxLicenseFile.TabIndex = 18;
            // 
            // panelQuaroroLogo
            // 
            this.panelQuaroroLogo.BackColor = System.Drawing.SystemColors.Window;
            this.panelQuaroroLogo.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panelQuaroroLogo.Controls.Add(this.pictureQuaroro);
            this.panelQuaroroLogo.Location = new System.Drawing.Point(6, 10);
            this.panelQuaroroLogo.Name = "panelQuaroroLogo";
            this.panelQuaroroLogo.Size = new System.Drawing.Size(171, 89);
            this.panelQuaroroLogo.TabIndex = 17;
            // 
            // toolStripMenuItem4
            // 
            this.toolStripMenuItem4.Name = "toolStripMenuItem4";
            this.toolStripMenuItem4.Size = new System.Drawing.Size(152, 22);
            this.toolStripMenuItem4.Text = "Scanning";
            // 
            // toolStripMenuItem5
            // 
            this.toolStripMenuItem5.Name = "toolStripMenuItem5";
            this.toolStripMenuItem5.Size = new System.Drawing.Size(152, 22);
            this.toolStripMenuItem5.Text = "Purge";
            // 
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            this.toolStripMenuItem1.Size = new System.Drawing.Size(181, 22);
            this.toolStripMenuItem1.Text = "Scan SINGLE Item";
            // 
            // toolStripMenuItem2
            // 
            this.toolStripMenuItem2.Name = "toolStripMenuItem2";
            this.toolStripMenuItem2.Size = new System.Drawing.Size(181, 22);
            this.toolStripMenuItem2.Text = "Scan DECISION Item";
            // 
            // toolStripMenuItem3
            // 
            this.toolStripMenuItem3.Name = "toolStripMenuItem3";
            this.toolStripMenuItem3.Size = new System.Drawing.Size(181, 22);
            this.toolStripMenuItem3.Text = "Scan BATCH Items";
            // 
            // timerStart
            // 
            this.timerStart.Tick += new System.EventHandler(this.TimerStart_Tick);
            // 
            // timerResponse
            // 
            this.timerResponse.Interval = 50;
            this.timerResponse.Tick += new System.EventHandler(this.timerResponse_Tick);
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(839, 607);
            this.Controls.Add(this.panelMain);
            this.Font = new System.Drawing.Font("Segoe UI", 7.2F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "MainForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "ScannerCare Utility";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
            ((System.ComponentModel.ISupportInitialize)(this.pictureQuaroro)).EndInit();
            this.groupBoxCommand.ResumeLayout(false);
            this.groupBoxCommand.PerformLayout();
            this.toolbarCommand.ResumeLayout(false);
            this.toolbarCommand.PerformLayout();
            this.panelMain.ResumeLayout(false);
            this.tabUtil.ResumeLayout(false);
            this.tabPageCleaning.ResumeLayout(false);
            this.tabControl1.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.tabPage1.PerformLayout();
            this.tabPage2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewSteps)).EndInit();
            this.tabPageLicense.ResumeLayout(false);
            this.tabPageLicense.PerformLayout();
            this.groupBoxLoadLicense.ResumeLayout(false);
            this.groupBoxLoadLicense.PerformLayout();
            this.panelQuaroroLogo.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.PictureBox pictureQuaroro;
        private System.Windows.Forms.GroupBox groupBoxCommand;
        private System.Windows.Forms.ToolStrip toolbarCommand;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.OpenFileDialog openFileDialog1;
        private System.Windows.Forms.FolderBrowserDialog folderBrowserDialog1;
        private System.Windows.Forms.Panel panelMain;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem4;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem5;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem2;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem3;
        private System.Windows.Forms.Timer timerStart;
        private System.Windows.Forms.Panel panelQuaroroLogo;
        private System.Windows.Forms.ToolStripButton toolStripExit;
        private System.Windows.Forms.ToolStripLabel toolStripState;
        private System.Windows.Forms.ToolStripButton toolStripReset;
        private System.Windows.Forms.TabControl tabUtil;
        private System.Windows.Forms.TabPage tabPageLicense;
        private System.Windows.Forms.TextBox textBoxLicenseXml;
        private System.Windows.Forms.GroupBox groupBoxLoadLicense;
        private System.Windows.Forms.Button buttonBrowseXml;
        private System.Windows.Forms.TextBox textBoxLicenseFile;
        private System.Windows.Forms.TextBox textBoxLicenseDisplay;
        private System.Windows.Forms.Button buttonUpdateLicense;
        private System.Windows.Forms.Button buttonShowLicence;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator8;
        private System.Windows.Forms.TabPage tabPageCleaning;
        private System.Windows.Forms.RadioButton radioButtonCleanTrack;
        private System.Windows.Forms.Label labelSelectType;
        private System.Windows.Forms.RadioButton radioButtonCleanAll;
        private System.Windows.Forms.DataGridView dataGridViewSteps;
        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage tabPage1;
        private System.Windows.Forms.Button buttonStepRecord;
        private System.Windows.Forms.Button buttonStepAction;
        private System.Windows.Forms.Label labelStep6;
        private System.Windows.Forms.Label labelStep5;
        private System.Windows.Forms.Label labelStep4;
        private System.Windows.Forms.Label labelStep3;
        private System.Windows.Forms.Label labelStep2;
        private System.Windows.Forms.Label labelStep1;
        private System.Windows.Forms.Label labelStepHighlight;
        private System.Windows.Forms.TextBox textBoxStepDescriptionW;
        private System.Windows.Forms.TextBox textBoxHighlight;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TabPage tabPage2;
        private System.Windows.Forms.Button buttonStepNext;
        private System.Windows.Forms.Label labelTick1;
        private System.Windows.Forms.Label labelTick6;
        private System.Windows.Forms.Label labelTick5;
        private System.Windows.Forms.Label labelTick4;
        private System.Windows.Forms.Label labelTick3;
        private System.Windows.Forms.Label labelTick2;
        private System.Windows.Forms.DataGridViewTextBoxColumn col1;
        private System.Windows.Forms.DataGridViewTextBoxColumn col2;
        private System.Windows.Forms.DataGridViewTextBoxColumn col3;
        private System.Windows.Forms.DataGridViewTextBoxColumn col4;
        private System.Windows.Forms.DataGridViewTextBoxColumn col5;
        private System.Windows.Forms.DataGridViewTextBoxColumn col6;
        private System.Windows.Forms.TextBox textBoxStepDescription;
        private System.Windows.Forms.Timer timerResponse;
        private System.Windows.Forms.LinkLabel linkLabel1;
    }
}
