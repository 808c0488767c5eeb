/*
 * Saves an already downloaded attachment to disk while showing an animated spinner. When the form
 * is first shown, it opens a save dialog set to the model's file name, folder and extension. If
 * the user confirms, it writes the model's bytes to the chosen path. It then records the saved
 * path or an error message back into the shared model and closes itself. Separately, a timer
 * repeatedly redraws an SVG spinner at an increasing angle into the picture box.
 */
namespace Seltezo.DataSource.LiveDesign.Images
{
    using System;
    using System.Windows.Forms;
    using System.IO;
    using Spotfire.Dxp.Application;
    using Svg;
    using System.Text;
    using Seltezo.DataSource.LiveDesign.Properties;
    using Spotfire.Dxp.Application.Extension;
    using System.Drawing.Imaging;
    using System.Drawing;
    using System.Drawing.Drawing2D;

    public partial class LiveDesignAttachmentDownloadDialog : Form {
        private readonly LiveDesignAttachmentDownloadModel _model;
        /// <summary>
        /// The spinner SVG is parsed once from the embedded resource, decoded as UTF-8, and every
        /// tick redraws this same document.
        /// </summary>
        private SvgDocument _svgDocument = SvgDocument.FromSvg<SvgDocument>(Encoding.UTF8.GetString(Resources.ConnectorSpinner));
        /// <summary>
        /// Current spinner angle in degrees, kept within 0 to 359 by OnTick.
        /// </summary>
        private float _rotationAngle = 0;

        public LiveDesignAttachmentDownloadDialog(LiveDesignAttachmentDownloadModel model) {
            InitializeComponent();
            _model = model;
            this.lblDownload.Text = "Downloading " + _model.FileName + "...";
            // Sized to 70x70 so it fills the 70x70 bitmap built in RenderRotatedSvg and rotates
            // about its centre (35, 35).
            _svgDocument.Width = new SvgUnit(SvgUnitType.Pixel, 70);
            _svgDocument.Height = new SvgUnit(SvgUnitType.Pixel, 70);

            // The save work runs on Shown rather than here, so the spinner and label are visible
            // before the modal save dialog opens.
            this.Shown += OnShown;
        }

        private void OnShown(object sender, EventArgs e) {


            try {
                SaveFileDialog saveFileDialog = new SaveFileDialog();
                saveFileDialog.FileName = _model.FileName;
                var extension = Path.GetExtension(_model.FileName);
                saveFileDialog.InitialDirectory = _model.FilePath;
                saveFileDialog.Filter = $"Files (*{extension})|*{extension}";
                saveFileDialog.Title = "Select Location to Save Attachment";

                // The save dialog's result becomes this form's result, so the caller sees OK or
                // Cancel.
                DialogResult = saveFileDialog.ShowDialog();
                if (DialogResult == DialogResult.OK) {
                    _model.FileName = Path.GetFileName(saveFileDialog.FileName);
                    _model.FilePath = Path.GetDirectoryName(saveFileDialog.FileName);
                    var fullPath = _model.GetFullPath();
                    // Deleting first matters because OpenWrite does not truncate, so a longer old
                    // file would keep its trailing bytes.
                    if (File.Exists(fullPath)) {
                        File.Delete(fullPath);
                    }
                    using (var f = File.OpenWrite(fullPath)) {
                        f.Write(_model.DownloadedFile, 0, _model.DownloadedFile.Length);
                        _model.SavedFile = fullPath;
                        _model.ErrorMessage = null;
                    }

                } else {
                    _model.SavedFile = null;
                    _model.ErrorMessage = "No file selected. AbortError.";
                }
            } catch (Exception err) {
                // Any failure is kept as full exception text in ErrorMessage instead of being
                // thrown to the caller.
                _model.SavedFile = null;
                _model.ErrorMessage = err.ToString();
            } finally {
                // Closes in every case, so the form lives for exactly one save attempt.
                Close();
            }
        }

        private void OnTick(object sender, EventArgs e) {
            // Adds 5 degrees per tick and wraps around, e.g. 355 becomes 0.
            _rotationAngle = (_rotationAngle + 5) % 360;

            var image = RenderRotatedSvg(_svgDocument, _rotationAngle, 70, 70);

            // The old bitmap is disposed only after the swap, so the picture box never shows a
            // disposed image.
            var oldImage = pbSpinner.Image;
            pbSpinner.Image = image;
            oldImage?.Dispose();
        }
        private Bitmap RenderRotatedSvg(SvgDocument svg, float angleInDegree, int width, int height) {
            // make sure the svg document structure is a svggroup.
            if (svg.Children[0] is SvgGroup group) {
                // Replaces any existing transforms on the first child, and only if that child is a
                // group. Otherwise the spinner is drawn unrotated.
                group.Transforms = new Svg.Transforms.SvgTransformCollection() { new Svg.Transforms.SvgRotate(angleInDegree, width / 2, height / 2) };

            }
            // Returns a new bitmap on each call, and the caller owns and disposes it.
            Bitmap bmp = new Bitmap(width, height);
            using (Graphics g = Graphics.FromImage(bmp)) {
                g.SmoothingMode = SmoothingMode.AntiAlias;
                svg.Draw(g);
            }
            return bmp;
        }
    }
}
