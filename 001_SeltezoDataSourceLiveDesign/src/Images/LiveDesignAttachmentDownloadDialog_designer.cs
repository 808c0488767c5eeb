/*
 * Lays out the dialog with the spinner picture box above the status label in a top-down flow
 * panel. It also creates the 16 ms timer, which is enabled from construction, so OnTick starts
 * firing right away.
 */
namespace Seltezo.DataSource.LiveDesign.Images
{
    partial class LiveDesignAttachmentDownloadDialog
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
            // The timer is created inside the components container, so disposing the container
            // stops and frees it together with the form.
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LiveDesignAttachmentDownloadDialog));
            this.flpMainPanel = new System.Windows.Forms.FlowLayoutPanel();
            this.pbSpinner = new System.Windows.Forms.PictureBox();
            this.lblDownload = new System.Windows.Forms.Label();
            this.rotationTimer = new System.Windows.Forms.Timer(this.components);
            this.flpMainPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbSpinner)).BeginInit();
            this.SuspendLayout();
            // 
            // flpMainPanel
            // 
            this.flpMainPanel.Controls.Add(this.pbSpinner);
            this.flpMainPanel.Controls.Add(this.lblDownload);
            this.flpMainPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.flpMainPanel.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.flpMainPanel.Location = new System.Drawing.Point(0, 0);
            this.flpMainPanel.Name = "flpMainPanel";
            this.flpMainPanel.Size = new System.Drawing.Size(307, 192);
            this.flpMainPanel.TabIndex = 0;
            // 
            // pbSpinner
            // 
            this.pbSpinner.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pbSpinner.Location = new System.Drawing.Point(3, 50);
            this.pbSpinner.Margin = new System.Windows.Forms.Padding(3, 50, 3, 3);
            this.pbSpinner.Name = "pbSpinner";
            this.pbSpinner.Size = new System.Drawing.Size(304, 70);
            this.pbSpinner.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.pbSpinner.TabIndex = 0;
            this.pbSpinner.TabStop = false;
            // 
            // lblDownload
            // 
            this.lblDownload.Location = new System.Drawing.Point(3, 123);
            this.lblDownload.Name = "lblDownload";
            this.lblDownload.Size = new System.Drawing.Size(304, 23);
            this.lblDownload.TabIndex = 1;
            this.lblDownload.Text = "Downloading ...";
            this.lblDownload.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // rotationTimer
            // 
            this.rotationTimer.Enabled = true;
            this.rotationTimer.Interval = 16;
            this.rotationTimer.Tick += new System.EventHandler(this.OnTick);
            // 
            // LiveDesignAttachmentDownloadDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(307, 192);
            this.Controls.Add(this.flpMainPanel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "LiveDesignAttachmentDownloadDialog";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Download LiveDesign attachment";
            this.flpMainPanel.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion
        private System.Windows.Forms.Timer rotationTimer;
        private System.Windows.Forms.Label lblDownload;
        private System.Windows.Forms.PictureBox pbSpinner;
        private System.Windows.Forms.FlowLayoutPanel flpMainPanel;
    }
}
