/*
 * Provides a modal prompt form that edits a LiveDesignDataSourceModel. The constructor builds a
 * two-column table of labelled rows, then copies the model's values into the controls. OnOk copies
 * them back and closes with OK only when the model validates. Cancel and Escape close without
 * writing anything, but a rejected OK has already written the edits into the model.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Seltezo.DataSource.LiveDesign.Models;

namespace Seltezo.DataSource.LiveDesign
{
    /// <summary>
    /// The prompt of the LiveDesign data source: the server and credentials, the LiveReport, and the
    /// structure and image columns to import. OK writes the fields into the model, which must then
    /// validate.
    /// </summary>
    public class LiveDesignDataSourceDialog : Form
    {
        private readonly LiveDesignDataSourceModel _model;
        private readonly TextBox _serverUrl = new TextBox();
        private readonly TextBox _login = new TextBox();
        private readonly TextBox _password = new TextBox { UseSystemPasswordChar = true };
        private readonly TextBox _apiToken = new TextBox { UseSystemPasswordChar = true };
        private readonly TextBox _reportId = new TextBox();
        private readonly CheckBox _molFile = new CheckBox { Text = "Mol file", AutoSize = true };
        private readonly CheckBox _png = new CheckBox { Text = "PNG", AutoSize = true };
        private readonly CheckBox _smiles = new CheckBox { Text = "SMILES", AutoSize = true };
        private readonly CheckBox _inChi = new CheckBox { Text = "InChI", AutoSize = true };
        private readonly CheckBox _liveReportImage = new CheckBox { Text = "LiveReport image", AutoSize = true };
        private readonly CheckBox _freeformToTags = new CheckBox { Text = "Freeform columns as tags", AutoSize = true };
        private readonly CheckBox _allColumns = new CheckBox { Text = "All columns", AutoSize = true };
        private readonly CheckBox _allRows = new CheckBox { Text = "All rows", AutoSize = true };

        public LiveDesignDataSourceDialog(LiveDesignDataSourceModel model)
        {
            _model = model;
            Text = "LiveDesign Data Source";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(520, 330);

            // Column 0 has a fixed 130-pixel width for the labels and column 1 takes the rest;
            // AddRow adds the rows in call order.
            var layout = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, Padding = new Padding(8) };
            layout.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 130));
            layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            AddRow(layout, "LiveDesign server", _serverUrl);
            AddRow(layout, "Login", _login);
            AddRow(layout, "Password", _password);
            AddRow(layout, "API token", _apiToken);
            AddRow(layout, "LiveReport id", _reportId);
            AddRow(layout, "Structures", Flow(_molFile, _png, _smiles, _inChi));
            AddRow(layout, "Images", _liveReportImage);
            AddRow(layout, "Options", Flow(_freeformToTags, _allColumns, _allRows));
            // This last, percentage row takes the height left over after the fixed 30-pixel rows,
            // so the rows above stay packed at the top.
            layout.RowStyles.Add(new RowStyle(SizeType.Percent, 100));

            // OK has no DialogResult, so it does not close the form by itself; OnOk sets the
            // result only after validation.
            var ok = new Button { Text = "OK" };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            ok.Click += OnOk;
            // With right-to-left flow the first control sits at the right, so Cancel is rightmost
            // and OK is to its left.
            var buttons = Flow(cancel, ok);
            buttons.FlowDirection = FlowDirection.RightToLeft;
            buttons.Dock = DockStyle.Bottom;
            buttons.Height = 40;
            // The Fill layout is added before the Bottom buttons, so the buttons claim the bottom
            // edge first.
            Controls.Add(layout);
            Controls.Add(buttons);
            AcceptButton = ok;
            CancelButton = cancel;

            // The controls are filled only after the layout is built; a null string from the model
            // shows as an empty box.
            _serverUrl.Text = model.LiveDesignServerUrl;
            _login.Text = model.Login;
            _password.Text = model.Password;
            _apiToken.Text = model.ApiToken;
            _reportId.Text = model.ReportId;
            _molFile.Checked = model.GenerateMolFile;
            _png.Checked = model.GeneratePNG;
            _smiles.Checked = model.GenerateSmiles;
            _inChi.Checked = model.GenerateInChi;
            _liveReportImage.Checked = model.GenerateLiveReportImage;
            _freeformToTags.Checked = model.ConvertFreeformToTags;
            _allColumns.Checked = model.ExportAllColumns;
            _allRows.Checked = model.ExportAllRows;
        }

        /// <summary>
        /// Each call appends a 30-pixel row style and uses the style count minus one as the row
        /// index, so the third call puts its label and control in row 2. The control is docked to
        /// fill its cell.
        /// </summary>
        private static void AddRow(TableLayoutPanel layout, string label, Control control)
        {
            control.Dock = DockStyle.Fill;
            layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 30));
            layout.Controls.Add(new Label { Text = label, AutoSize = true, Margin = new Padding(3, 6, 3, 0) }, 0, layout.RowStyles.Count - 1);
            layout.Controls.Add(control, 1, layout.RowStyles.Count - 1);
        }

        /// <summary>
        /// Lays the controls out in the order given on a single line without wrapping; 28 pixels is
        /// enough height for one row of check boxes or buttons.
        /// </summary>
        private static FlowLayoutPanel Flow(params Control[] controls)
        {
            var panel = new FlowLayoutPanel { Height = 28, WrapContents = false };
            panel.Controls.AddRange(controls);
            return panel;
        }

        private void OnOk(object sender, EventArgs e)
        {
            // Every text field is trimmed except the password, whose leading and trailing spaces
            // are kept as typed.
            _model.LiveDesignServerUrl = _serverUrl.Text.Trim();
            _model.Login = _login.Text.Trim();
            _model.Password = _password.Text;
            _model.ApiToken = _apiToken.Text.Trim();
            _model.ReportId = _reportId.Text.Trim();
            _model.GenerateMolFile = _molFile.Checked;
            _model.GeneratePNG = _png.Checked;
            _model.GenerateSmiles = _smiles.Checked;
            _model.GenerateInChi = _inChi.Checked;
            _model.GenerateLiveReportImage = _liveReportImage.Checked;
            _model.ConvertFreeformToTags = _freeformToTags.Checked;
            _model.ExportAllColumns = _allColumns.Checked;
            _model.ExportAllRows = _allRows.Checked;
            // The model is written before validation, so on failure it keeps the edits while the
            // dialog stays open for correction.
            if (!_model.Validate())
            {
                MessageBox.Show(this, "A LiveDesign server, credentials (login and password, or an API token) and a LiveReport id are needed.", Text);
                return;
            }
            DialogResult = DialogResult.OK;
        }
    }
}
