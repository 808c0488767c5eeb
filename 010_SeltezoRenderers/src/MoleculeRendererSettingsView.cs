/*
 * Edits a MoleculeRendererSettings object through a dialog form. Handlers hooked in the
 * constructor write each checkbox and the colour swatch's BackColor straight into the current
 * Settings object, so edits reach it while the dialog is open, not when OK is pressed. Assigning
 * Settings fills the controls from that object. The colour dialog and the opacity trackbar both
 * rebuild the swatch colour with the trackbar value as alpha, and the swatch's BackColorChanged
 * handler copies it to Settings.DefaultColor. OK and Cancel only set DialogResult and close.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Seltezo.Renderers
{
    public partial class MoleculeRendererSettingsView : Form
    {

        private MoleculeRendererSettings _settings;

        public MoleculeRendererSettingsView()
        {
            InitializeComponent();
            // Settings is assigned before the handlers below are attached, so this first load into
            // the controls writes nothing back.
            Settings = new MoleculeRendererSettings();
            chkBoxShowHighlights.CheckedChanged += (sender, e) => Settings.ShowHighLights = chkBoxShowHighlights.Checked;
            chkTransparentBackground.CheckedChanged += (sender, e) => Settings.TransparentBackground = chkTransparentBackground.Checked;
            pnlDefaultColorShow.BackColorChanged += (sender, e) => Settings.DefaultColor = pnlDefaultColorShow.BackColor;
        }

        /// <summary>
        /// By the time this body runs, this() has already attached the handlers. Loading the given
        /// settings then fires them, and they write back the values that were just read.
        /// </summary>
        public MoleculeRendererSettingsView(MoleculeRendererSettings settings) : this()
        {
            Settings = settings;
        }

        private void LoadSettings()
        {
            chkBoxShowHighlights.Checked = Settings.ShowHighLights;
            chkTransparentBackground.Checked = Settings.TransparentBackground;
            pnlDefaultColorShow.BackColor = Settings.DefaultColor;
            // The trackbar range of 0 to 255 matches the alpha byte. Changing Value fires
            // tbTransparency_ValueChanged, which reapplies the same alpha to the swatch.
            tbTransparency.Value = Settings.DefaultColor.A;
        }

        ///<summary>MoleculeRendererSettings</summary>
        public MoleculeRendererSettings Settings
        {
            get { return _settings; }
            // Each assignment reloads every control, so the form always shows the object it is
            // editing.
            set { _settings = value; LoadSettings(); }
        }

        private void OpenColorDialog(object sender, EventArgs e)
        {
            var result = clrDefaultHightlightDialog.ShowDialog();
            if (result == DialogResult.OK)
            {

                // Keeps the opacity chosen on the trackbar. For example, a trackbar value of 128
                // with pure red picked gives ARGB (128, 255, 0, 0).
                var colorWithTransparency = Color.FromArgb(tbTransparency.Value, clrDefaultHightlightDialog.Color);
                pnlDefaultColorShow.BackColor = colorWithTransparency;
            }
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;
            Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        private void tbTransparency_ValueChanged(object sender, EventArgs e)
        {
            // Only the alpha changes. The RGB values come from the current swatch colour, and the
            // swatch change flows on to Settings.DefaultColor.
            var colorWithTransparency = Color.FromArgb(tbTransparency.Value, pnlDefaultColorShow.BackColor);
            pnlDefaultColorShow.BackColor = colorWithTransparency;
        }
    }
}
