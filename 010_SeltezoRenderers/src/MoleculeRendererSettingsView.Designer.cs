namespace Seltezo.Renderers
{
    partial class MoleculeRendererSettingsView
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MoleculeRendererSettingsView));
            this.pnlMainPanel = new System.Windows.Forms.TableLayoutPanel();
            this.grpHighlightColor = new System.Windows.Forms.GroupBox();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.pnlDefaultColorShow = new System.Windows.Forms.Panel();
            this.btnOpenDefaultHighlightColorDialog = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.tbTransparency = new System.Windows.Forms.TrackBar();
            this.chkBoxShowHighlights = new System.Windows.Forms.CheckBox();
            this.chkTransparentBackground = new System.Windows.Forms.CheckBox();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnOk = new System.Windows.Forms.Button();
            this.clrDefaultHightlightDialog = new System.Windows.Forms.ColorDialog();
            this.pnlMainPanel.SuspendLayout();
            this.grpHighlightColor.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.tbTransparency)).BeginInit();
            this.flowLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlMainPanel
            // 
            this.pnlMainPanel.ColumnCount = 1;
            this.pnlMainPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.pnlMainPanel.Controls.Add(this.grpHighlightColor, 0, 2);
            this.pnlMainPanel.Controls.Add(this.chkBoxShowHighlights, 0, 0);
            this.pnlMainPanel.Controls.Add(this.chkTransparentBackground, 0, 1);
            this.pnlMainPanel.Controls.Add(this.flowLayoutPanel1, 0, 3);
            this.pnlMainPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlMainPanel.Location = new System.Drawing.Point(0, 0);
            this.pnlMainPanel.Name = "pnlMainPanel";
            this.pnlMainPanel.RowCount = 4;
            this.pnlMainPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 25F));
            this.pnlMainPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 25F));
            this.pnlMainPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 86F));
            this.pnlMainPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.pnlMainPanel.Size = new System.Drawing.Size(372, 176);
            this.pnlMainPanel.TabIndex = 0;
            // 
            // grpHighlightColor
            // 
            this.grpHighlightColor.Controls.Add(this.tableLayoutPanel1);
            this.grpHighlightColor.Dock = System.Windows.Forms.DockStyle.Fill;
            this.grpHighlightColor.Location = new System.Drawing.Point(3, 53);
            this.grpHighlightColor.Name = "grpHighlightColor";
            this.grpHighlightColor.Size = new System.Drawing.Size(366, 80);
            this.grpHighlightColor.TabIndex = 1;
            this.grpHighlightColor.TabStop = false;
            this.grpHighlightColor.Text = "Default highlight color settings";
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 2;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 90F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.Controls.Add(this.pnlDefaultColorShow, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.btnOpenDefaultHighlightColorDialog, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.label1, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.tbTransparency, 1, 1);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(3, 16);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 2;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(360, 61);
            this.tableLayoutPanel1.TabIndex = 3;
            // 
            // pnlDefaultColorShow
            // 
            this.pnlDefaultColorShow.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.pnlDefaultColorShow.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlDefaultColorShow.Location = new System.Drawing.Point(3, 3);
            this.pnlDefaultColorShow.Name = "pnlDefaultColorShow";
            this.pnlDefaultColorShow.Size = new System.Drawing.Size(84, 24);
            this.pnlDefaultColorShow.TabIndex = 6;
            // 
            // btnOpenDefaultHighlightColorDialog
            // 
            this.btnOpenDefaultHighlightColorDialog.Dock = System.Windows.Forms.DockStyle.Fill;
            this.btnOpenDefaultHighlightColorDialog.Location = new System.Drawing.Point(93, 3);
            this.btnOpenDefaultHighlightColorDialog.Name = "btnOpenDefaultHighlightColorDialog";
            this.btnOpenDefaultHighlightColorDialog.Size = new System.Drawing.Size(264, 24);
            this.btnOpenDefaultHighlightColorDialog.TabIndex = 2;
            this.btnOpenDefaultHighlightColorDialog.Text = "Select default highlight color";
            this.btnOpenDefaultHighlightColorDialog.UseVisualStyleBackColor = true;
            this.btnOpenDefaultHighlightColorDialog.Click += new System.EventHandler(this.OpenColorDialog);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.label1.Location = new System.Drawing.Point(3, 33);
            this.label1.Margin = new System.Windows.Forms.Padding(3);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(84, 25);
            this.label1.TabIndex = 9;
            this.label1.Text = "Default opacity";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // tbTransparency
            // 
            this.tbTransparency.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tbTransparency.LargeChange = 15;
            this.tbTransparency.Location = new System.Drawing.Point(93, 33);
            this.tbTransparency.Maximum = 255;
            this.tbTransparency.Name = "tbTransparency";
            this.tbTransparency.Size = new System.Drawing.Size(264, 25);
            this.tbTransparency.TabIndex = 3;
            this.tbTransparency.TickFrequency = 15;
            this.tbTransparency.ValueChanged += new System.EventHandler(this.tbTransparency_ValueChanged);
            // 
            // chkBoxShowHighlights
            // 
            this.chkBoxShowHighlights.AutoSize = true;
            this.chkBoxShowHighlights.Dock = System.Windows.Forms.DockStyle.Fill;
            this.chkBoxShowHighlights.Location = new System.Drawing.Point(3, 3);
            this.chkBoxShowHighlights.Name = "chkBoxShowHighlights";
            this.chkBoxShowHighlights.Size = new System.Drawing.Size(366, 19);
            this.chkBoxShowHighlights.TabIndex = 0;
            this.chkBoxShowHighlights.Text = "Show highlighted atoms/bonds";
            this.chkBoxShowHighlights.UseVisualStyleBackColor = true;
            // 
            // chkTransparentBackground
            // 
            this.chkTransparentBackground.AutoSize = true;
            this.chkTransparentBackground.Dock = System.Windows.Forms.DockStyle.Fill;
            this.chkTransparentBackground.Location = new System.Drawing.Point(3, 28);
            this.chkTransparentBackground.Name = "chkTransparentBackground";
            this.chkTransparentBackground.Size = new System.Drawing.Size(366, 19);
            this.chkTransparentBackground.TabIndex = 1;
            this.chkTransparentBackground.Text = "Transparent background";
            this.chkTransparentBackground.UseVisualStyleBackColor = true;
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.Controls.Add(this.btnCancel);
            this.flowLayoutPanel1.Controls.Add(this.btnOk);
            this.flowLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.flowLayoutPanel1.FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft;
            this.flowLayoutPanel1.Location = new System.Drawing.Point(3, 139);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Size = new System.Drawing.Size(366, 42);
            this.flowLayoutPanel1.TabIndex = 3;
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(288, 3);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 31);
            this.btnCancel.TabIndex = 5;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // btnOk
            // 
            this.btnOk.Location = new System.Drawing.Point(207, 3);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(75, 31);
            this.btnOk.TabIndex = 4;
            this.btnOk.Text = "Ok";
            this.btnOk.UseVisualStyleBackColor = true;
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            // 
            // clrDefaultHightlightDialog
            // 
            this.clrDefaultHightlightDialog.AnyColor = true;
            this.clrDefaultHightlightDialog.Color = System.Drawing.Color.Magenta;
            // 
            // MoleculeRendererSettingsView
            // 
            this.AcceptButton = this.btnOk;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(372, 176);
            this.ControlBox = false;
            this.Controls.Add(this.pnlMainPanel);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MoleculeRendererSettingsView";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Seltezo Renderer Settings";
            this.pnlMainPanel.ResumeLayout(false);
            this.pnlMainPanel.PerformLayout();
            this.grpHighlightColor.ResumeLayout(false);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.tbTransparency)).EndInit();
            this.flowLayoutPanel1.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.TableLayoutPanel pnlMainPanel;
        private System.Windows.Forms.ColorDialog clrDefaultHightlightDialog;
        private System.Windows.Forms.CheckBox chkBoxShowHighlights;
        private System.Windows.Forms.CheckBox chkTransparentBackground;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnOk;
        private System.Windows.Forms.GroupBox grpHighlightColor;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.Panel pnlDefaultColorShow;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button btnOpenDefaultHighlightColorDialog;
        private System.Windows.Forms.TrackBar tbTransparency;
    }
}
