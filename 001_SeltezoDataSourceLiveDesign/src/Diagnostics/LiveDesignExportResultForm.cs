/*
 * Shows the outcome of a diagnostics export in a modal window. The caller sets the OK or KO image
 * and the message through the setters, shows the form, then reads OpenExportFolder to decide
 * whether to open the folder. Both buttons close the form, but only Open folder sets the flag, so
 * closing by Close, Escape or the title bar leaves it false.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Seltezo.DataSource.LiveDesign.Diagnostics
{
    /// <summary>
    /// Tells whether the diagnostics export worked and offers to open the folder of the file.
    /// </summary>
    public class LiveDesignExportResultForm : Form
    {
        private readonly PictureBox _image = new PictureBox { Dock = DockStyle.Left, Width = 40, SizeMode = PictureBoxSizeMode.CenterImage };
        private readonly Label _label = new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleLeft };

        public LiveDesignExportResultForm()
        {
            Text = "LiveDesign Connector diagnostic export";
            ClientSize = new Size(420, 120);
            StartPosition = FormStartPosition.CenterParent;
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 36 };
            var close = new Button { Text = "Close", DialogResult = DialogResult.Cancel };
            var open = new Button { Text = "Open folder", AutoSize = true };
            // This button has no DialogResult, so Close ends a modal ShowDialog with Cancel;
            // callers must go by OpenExportFolder, not by the dialog result.
            open.Click += (sender, e) =>
            {
                OpenExportFolder = true;
                Close();
            };
            buttons.Controls.Add(close);
            buttons.Controls.Add(open);
            // The Fill label is added first so that the Left image and the Bottom buttons claim
            // their edges before it takes what remains.
            Controls.Add(_label);
            Controls.Add(_image);
            Controls.Add(buttons);
            CancelButton = close;
        }

        /// <summary>
        /// True once the user asked to open the export folder.
        /// </summary>
        public bool OpenExportFolder { get; private set; }

        public void SetImageOk()
        {
            _image.Image = Properties.Resources.OK;
        }

        public void SetImageKo()
        {
            _image.Image = Properties.Resources.KO;
        }

        public void SetLabel(string text)
        {
            _label.Text = text;
        }
    }
}
