namespace Seltezo.DataSource.LiveDesign.Diagnostics
{
    partial class LiveDesignDiagnosticsForm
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
            this.components = new System.ComponentModel.Container();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LiveDesignDiagnosticsForm));
            this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
            this.dgvDiagnostics = new System.Windows.Forms.DataGridView();
            this.nameDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.State = new System.Windows.Forms.DataGridViewImageColumn();
            this.messageDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.bsDiagnostics = new System.Windows.Forms.BindingSource(this.components);
            this.pnlSettings = new System.Windows.Forms.Panel();
            this.grpOptionsForAdmin = new System.Windows.Forms.GroupBox();
            this.txtBootstrapFilePassword = new System.Windows.Forms.TextBox();
            this.lblBootStrapPassword = new System.Windows.Forms.Label();
            this.txtBootstrapFile = new System.Windows.Forms.TextBox();
            this.lblBootStrapFile = new System.Windows.Forms.Label();
            this.txtBootstrapConfigToolDirectory = new System.Windows.Forms.TextBox();
            this.lblConfigToolPath = new System.Windows.Forms.Label();
            this.cbAreas = new System.Windows.Forms.ComboBox();
            this.bsSpotfireAreas = new System.Windows.Forms.BindingSource(this.components);
            this.lblArea = new System.Windows.Forms.Label();
            this.mtbVersion = new System.Windows.Forms.TextBox();
            this.lblVersion = new System.Windows.Forms.Label();
            this.panel3 = new System.Windows.Forms.Panel();
            this.btnExport = new System.Windows.Forms.Button();
            this.btnRun = new System.Windows.Forms.Button();
            this.tableLayoutPanel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvDiagnostics)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.bsDiagnostics)).BeginInit();
            this.pnlSettings.SuspendLayout();
            this.grpOptionsForAdmin.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.bsSpotfireAreas)).BeginInit();
            this.panel3.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanel2
            // 
            this.tableLayoutPanel2.ColumnCount = 1;
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel2.Controls.Add(this.dgvDiagnostics, 0, 1);
            this.tableLayoutPanel2.Controls.Add(this.pnlSettings, 0, 0);
            this.tableLayoutPanel2.Controls.Add(this.panel3, 0, 2);
            this.tableLayoutPanel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel2.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            this.tableLayoutPanel2.RowCount = 3;
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 107F));
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 35F));
            this.tableLayoutPanel2.Size = new System.Drawing.Size(813, 689);
            this.tableLayoutPanel2.TabIndex = 0;
            // 
            // dgvDiagnostics
            // 
            this.dgvDiagnostics.AllowUserToAddRows = false;
            this.dgvDiagnostics.AllowUserToDeleteRows = false;
            this.dgvDiagnostics.AutoGenerateColumns = false;
            this.dgvDiagnostics.AutoSizeRowsMode = System.Windows.Forms.DataGridViewAutoSizeRowsMode.AllCells;
            this.dgvDiagnostics.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvDiagnostics.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.nameDataGridViewTextBoxColumn,
            this.State,
            this.messageDataGridViewTextBoxColumn});
            this.dgvDiagnostics.DataSource = this.bsDiagnostics;
            this.dgvDiagnostics.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dgvDiagnostics.Location = new System.Drawing.Point(3, 110);
            this.dgvDiagnostics.Name = "dgvDiagnostics";
            this.dgvDiagnostics.ReadOnly = true;
            this.dgvDiagnostics.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.dgvDiagnostics.Size = new System.Drawing.Size(807, 541);
            this.dgvDiagnostics.TabIndex = 0;
            // 
            // nameDataGridViewTextBoxColumn
            // 
            this.nameDataGridViewTextBoxColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
            this.nameDataGridViewTextBoxColumn.DataPropertyName = "Name";
            this.nameDataGridViewTextBoxColumn.HeaderText = "Name";
            this.nameDataGridViewTextBoxColumn.Name = "nameDataGridViewTextBoxColumn";
            this.nameDataGridViewTextBoxColumn.ReadOnly = true;
            this.nameDataGridViewTextBoxColumn.Width = 60;
            // 
            // State
            // 
            this.State.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
            this.State.HeaderText = "State";
            this.State.Image = global::Seltezo.DataSource.LiveDesign.Properties.Resources.Question;
            this.State.Name = "State";
            this.State.ReadOnly = true;
            this.State.Width = 38;
            // 
            // messageDataGridViewTextBoxColumn
            // 
            this.messageDataGridViewTextBoxColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.messageDataGridViewTextBoxColumn.DataPropertyName = "Message";
            dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.messageDataGridViewTextBoxColumn.DefaultCellStyle = dataGridViewCellStyle1;
            this.messageDataGridViewTextBoxColumn.HeaderText = "Message";
            this.messageDataGridViewTextBoxColumn.Name = "messageDataGridViewTextBoxColumn";
            this.messageDataGridViewTextBoxColumn.ReadOnly = true;
            // 
            // bsDiagnostics
            // 
            this.bsDiagnostics.AllowNew = true;
            this.bsDiagnostics.DataSource = typeof(Seltezo.DataSource.LiveDesign.Diagnostics.DiagnosticWorker);
            // 
            // pnlSettings
            // 
            this.pnlSettings.Controls.Add(this.grpOptionsForAdmin);
            this.pnlSettings.Controls.Add(this.cbAreas);
            this.pnlSettings.Controls.Add(this.lblArea);
            this.pnlSettings.Controls.Add(this.mtbVersion);
            this.pnlSettings.Controls.Add(this.lblVersion);
            this.pnlSettings.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlSettings.Location = new System.Drawing.Point(3, 3);
            this.pnlSettings.Name = "pnlSettings";
            this.pnlSettings.Size = new System.Drawing.Size(807, 101);
            this.pnlSettings.TabIndex = 0;
            // 
            // grpOptionsForAdmin
            // 
            this.grpOptionsForAdmin.Controls.Add(this.txtBootstrapFilePassword);
            this.grpOptionsForAdmin.Controls.Add(this.lblBootStrapPassword);
            this.grpOptionsForAdmin.Controls.Add(this.txtBootstrapFile);
            this.grpOptionsForAdmin.Controls.Add(this.lblBootStrapFile);
            this.grpOptionsForAdmin.Controls.Add(this.txtBootstrapConfigToolDirectory);
            this.grpOptionsForAdmin.Controls.Add(this.lblConfigToolPath);
            this.grpOptionsForAdmin.Location = new System.Drawing.Point(236, 0);
            this.grpOptionsForAdmin.Name = "grpOptionsForAdmin";
            this.grpOptionsForAdmin.Size = new System.Drawing.Size(568, 98);
            this.grpOptionsForAdmin.TabIndex = 4;
            this.grpOptionsForAdmin.TabStop = false;
            this.grpOptionsForAdmin.Text = "Administrator Only";
            // 
            // txtBootstrapFilePassword
            // 
            this.txtBootstrapFilePassword.Location = new System.Drawing.Point(170, 70);
            this.txtBootstrapFilePassword.Name = "txtBootstrapFilePassword";
            this.txtBootstrapFilePassword.Size = new System.Drawing.Size(386, 20);
            this.txtBootstrapFilePassword.TabIndex = 6;
            this.txtBootstrapFilePassword.UseSystemPasswordChar = true;
            // 
            // lblBootStrapPassword
            // 
            this.lblBootStrapPassword.AutoSize = true;
            this.lblBootStrapPassword.Location = new System.Drawing.Point(40, 73);
            this.lblBootStrapPassword.Name = "lblBootStrapPassword";
            this.lblBootStrapPassword.Size = new System.Drawing.Size(124, 13);
            this.lblBootStrapPassword.TabIndex = 5;
            this.lblBootStrapPassword.Text = "BootStrap file password :";
            // 
            // txtBootstrapFile
            // 
            this.txtBootstrapFile.Location = new System.Drawing.Point(170, 41);
            this.txtBootstrapFile.Name = "txtBootstrapFile";
            this.txtBootstrapFile.ReadOnly = true;
            this.txtBootstrapFile.Size = new System.Drawing.Size(386, 20);
            this.txtBootstrapFile.TabIndex = 4;
            // 
            // lblBootStrapFile
            // 
            this.lblBootStrapFile.AutoSize = true;
            this.lblBootStrapFile.Location = new System.Drawing.Point(88, 44);
            this.lblBootStrapFile.Name = "lblBootStrapFile";
            this.lblBootStrapFile.Size = new System.Drawing.Size(76, 13);
            this.lblBootStrapFile.TabIndex = 3;
            this.lblBootStrapFile.Text = "BootStrap file :";
            // 
            // txtBootstrapConfigToolDirectory
            // 
            this.txtBootstrapConfigToolDirectory.Location = new System.Drawing.Point(170, 13);
            this.txtBootstrapConfigToolDirectory.Name = "txtBootstrapConfigToolDirectory";
            this.txtBootstrapConfigToolDirectory.ReadOnly = true;
            this.txtBootstrapConfigToolDirectory.Size = new System.Drawing.Size(386, 20);
            this.txtBootstrapConfigToolDirectory.TabIndex = 2;
            // 
            // lblConfigToolPath
            // 
            this.lblConfigToolPath.AutoSize = true;
            this.lblConfigToolPath.Location = new System.Drawing.Point(26, 16);
            this.lblConfigToolPath.Name = "lblConfigToolPath";
            this.lblConfigToolPath.Size = new System.Drawing.Size(138, 13);
            this.lblConfigToolPath.TabIndex = 1;
            this.lblConfigToolPath.Text = "Configuration tool directory :";
            // 
            // cbAreas
            // 
            this.cbAreas.DataSource = this.bsSpotfireAreas;
            this.cbAreas.DisplayMember = "Name";
            this.cbAreas.FormattingEnabled = true;
            this.cbAreas.Location = new System.Drawing.Point(113, 40);
            this.cbAreas.Name = "cbAreas";
            this.cbAreas.Size = new System.Drawing.Size(113, 21);
            this.cbAreas.TabIndex = 3;
            this.cbAreas.ValueMember = "Name";
            // 
            // bsSpotfireAreas
            // 
            this.bsSpotfireAreas.DataSource = typeof(Seltezo.DataSource.LiveDesign.Diagnostics.SpotfireArea);
            // 
            // lblArea
            // 
            this.lblArea.AutoSize = true;
            this.lblArea.Location = new System.Drawing.Point(13, 44);
            this.lblArea.Name = "lblArea";
            this.lblArea.Size = new System.Drawing.Size(94, 13);
            this.lblArea.TabIndex = 2;
            this.lblArea.Text = "Deployment Area :";
            // 
            // mtbVersion
            // 
            this.mtbVersion.Location = new System.Drawing.Point(113, 13);
            this.mtbVersion.Name = "mtbVersion";
            this.mtbVersion.Size = new System.Drawing.Size(113, 20);
            this.mtbVersion.TabIndex = 1;
            // 
            // lblVersion
            // 
            this.lblVersion.AutoSize = true;
            this.lblVersion.Location = new System.Drawing.Point(10, 16);
            this.lblVersion.Name = "lblVersion";
            this.lblVersion.Size = new System.Drawing.Size(97, 13);
            this.lblVersion.TabIndex = 0;
            this.lblVersion.Text = "Extension Version :";
            // 
            // panel3
            // 
            this.panel3.Controls.Add(this.btnExport);
            this.panel3.Controls.Add(this.btnRun);
            this.panel3.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel3.Location = new System.Drawing.Point(3, 657);
            this.panel3.Name = "panel3";
            this.panel3.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.panel3.Size = new System.Drawing.Size(807, 29);
            this.panel3.TabIndex = 1;
            // 
            // btnExport
            // 
            this.btnExport.Enabled = false;
            this.btnExport.Location = new System.Drawing.Point(648, 3);
            this.btnExport.Name = "btnExport";
            this.btnExport.Size = new System.Drawing.Size(75, 23);
            this.btnExport.TabIndex = 1;
            this.btnExport.Text = "Export";
            this.btnExport.UseVisualStyleBackColor = true;
            this.btnExport.Click += new System.EventHandler(this.btnExport_Click);
            // 
            // btnRun
            // 
            this.btnRun.Location = new System.Drawing.Point(729, 3);
            this.btnRun.Name = "btnRun";
            this.btnRun.Size = new System.Drawing.Size(75, 23);
            this.btnRun.TabIndex = 0;
            this.btnRun.Text = "Run Check";
            this.btnRun.UseVisualStyleBackColor = true;
            this.btnRun.Click += new System.EventHandler(this.btnRun_Click);
            // 
            // LiveDesignDiagnosticsForm
            // 
            this.ClientSize = new System.Drawing.Size(813, 689);
            this.Controls.Add(this.tableLayoutPanel2);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "LiveDesignDiagnosticsForm";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "LiveDesign Connector Diagnostic";
            this.tableLayoutPanel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dgvDiagnostics)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.bsDiagnostics)).EndInit();
            this.pnlSettings.ResumeLayout(false);
            this.pnlSettings.PerformLayout();
            this.grpOptionsForAdmin.ResumeLayout(false);
            this.grpOptionsForAdmin.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.bsSpotfireAreas)).EndInit();
            this.panel3.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel2;
        private System.Windows.Forms.Panel pnlSettings;
        private System.Windows.Forms.BindingSource bsDiagnostics;
        private System.Windows.Forms.Panel panel3;
        private System.Windows.Forms.Button btnRun;
        private System.Windows.Forms.DataGridView dgvDiagnostics;
        private System.Windows.Forms.Label lblArea;
        private System.Windows.Forms.TextBox mtbVersion;
        private System.Windows.Forms.Label lblVersion;
        private System.Windows.Forms.ComboBox cbAreas;
        private System.Windows.Forms.BindingSource bsSpotfireAreas;
        private System.Windows.Forms.DataGridViewTextBoxColumn nameDataGridViewTextBoxColumn;
        private System.Windows.Forms.DataGridViewImageColumn State;
        private System.Windows.Forms.DataGridViewTextBoxColumn messageDataGridViewTextBoxColumn;
        private System.Windows.Forms.GroupBox grpOptionsForAdmin;
        private System.Windows.Forms.Label lblConfigToolPath;
        private System.Windows.Forms.TextBox txtBootstrapConfigToolDirectory;
        private System.Windows.Forms.Label lblBootStrapFile;
        private System.Windows.Forms.TextBox txtBootstrapFilePassword;
        private System.Windows.Forms.Label lblBootStrapPassword;
        private System.Windows.Forms.TextBox txtBootstrapFile;
        private System.Windows.Forms.Button btnExport;
    }
}
