/*
 * A Windows Forms control for the data functions panel that shows one anchored label and restyles
 * itself from the document. The public constructor stores the panel model, then subscribes to
 * changes of the document's Styles property and applies the current style at once. Through that
 * subscription, font, background and text colour follow the analysis's visual content style for
 * the control's lifetime. Dispose releases the subscription along with the designer components.
 */
using System.ComponentModel;
using System.Windows.Forms;
using Spotfire.Dxp.Application;
using Spotfire.Dxp.Framework.DocumentModel;
using Spotfire.Dxp.Framework.Services;
using Spotfire.Dxp.Framework.Styles;

namespace Seltezo.DataFunctionPanel
{
    public sealed class DataFunctionsCustomPanelUI : UserControl
    {
        private ExternalEventManager eventManager;
        private DataFunctionsCustomPanel model;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label label;

        public DataFunctionsCustomPanelUI(DataFunctionsCustomPanel model) : this()
        {
            this.model = model;

            eventManager = new ExternalEventManager();
            // GetDocument resolves the Document through the model, so the model must be set before
            // this line runs.
            eventManager.AddEventHandler(OnStyleChanged,
                Trigger.CreatePropertyTrigger(this.GetDocument(), Document.PropertyNames.Styles));
            // Applies the current style right away, because the trigger fires only on later
            // changes.
            OnStyleChanged();
        }

        private DataFunctionsCustomPanelUI()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Method needed to free up memory and avoid memory leaks.
        /// Do not remove.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
                // eventManager is set to null after disposal, so a second Dispose call skips it.
                if (eventManager != null)
                {
                    eventManager.Dispose();
                    eventManager = null;
                }
            }
            base.Dispose(disposing);
        }

        private Document GetDocument()
        {
            return model.GetService<Document>();
        }

        private void OnStyleChanged()
        {
            // Font, background and foreground all come from the same visual content style element,
            // which keeps the panel consistent with the analysis pages.
            var analysisStyle = GetDocument().GetStyle(StyleElement.VisualContent);
            Font = analysisStyle.CreateFont();
            BackColor = analysisStyle.GetEffectiveBackgroundColor();
            ForeColor = analysisStyle.Color.ToColor();
        }

        private void InitializeComponent()
        {
            this.label = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // label
            // 
            this.label.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.label.Location = new System.Drawing.Point(13, 11);
            this.label.Name = "label";
            this.label.Size = new System.Drawing.Size(62, 127);
            this.label.TabIndex = 0;
            this.label.Text = "Sample text";
            // 
            // BasicCustomPanelUI
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.label);
            this.Name = "BasicCustomPanelUI";
            this.Size = new System.Drawing.Size(89, 150);
            this.ResumeLayout(false);
        }
    }
}
