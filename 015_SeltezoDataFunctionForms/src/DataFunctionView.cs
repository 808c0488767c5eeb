using System;
using System.Linq;
using System.Windows.Forms;
using Seltezo.DataFunctionCore;

namespace Seltezo.DataFunctionForms;

/// <summary>
/// The details of a data function to register or edit: its name, library folder, description,
/// keywords (separated by ';') and caching. OK writes them to the model.
/// </summary>
public class DataFunctionView : Form
{
    private readonly DataFunctionModel m_model;
    private readonly TextBox m_functionName = new TextBox { Dock = DockStyle.Top };
    private readonly TextBox m_libraryPath = new TextBox { Dock = DockStyle.Top };
    private readonly TextBox m_description = new TextBox { Dock = DockStyle.Top };
    private readonly TextBox m_keywords = new TextBox { Dock = DockStyle.Top };
    private readonly CheckBox m_allowCaching = new CheckBox { Dock = DockStyle.Top, Text = "Allow caching" };

    /// <summary>
    /// Initializes a new instance of the DataFunctionView class.
    /// </summary>
    /// <param name="p_model">The data function, bound to its protocol.</param>
    /// <param name="p_edit">True to edit a registered data function, false to register a new one.</param>
    public DataFunctionView(DataFunctionModel p_model, bool p_edit)
    {
        m_model = p_model;
        Text = (p_edit ? "Edit data function " : "Register data function ") + p_model.ProtocolPath;
        m_functionName.Text = p_model.FunctionName;
        m_libraryPath.Text = p_model.LibraryPath;
        m_description.Text = p_model.Description;
        m_keywords.Text = string.Join("; ", p_model.Keywords);
        m_allowCaching.Checked = p_model.AllowCaching;

        var l_ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
        var l_cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Dock = DockStyle.Bottom };
        l_ok.Click += OkClick;
        AcceptButton = l_ok;
        CancelButton = l_cancel;
        Controls.AddRange(new Control[] { m_allowCaching, m_keywords, new Label { Text = "Keywords", Dock = DockStyle.Top },
            m_description, new Label { Text = "Description", Dock = DockStyle.Top }, m_libraryPath, new Label { Text = "Library folder", Dock = DockStyle.Top },
            m_functionName, new Label { Text = "Name", Dock = DockStyle.Top }, l_cancel, l_ok });
    }

    private void OkClick(object sender, EventArgs e)
    {
        m_model.FunctionName = m_functionName.Text.Trim();
        m_model.LibraryPath = m_libraryPath.Text.Trim();
        m_model.Description = m_description.Text;
        m_model.Keywords = m_keywords.Text.Split(';').Select(l_keyword => l_keyword.Trim()).Where(l_keyword => l_keyword.Length > 0).ToList();
        m_model.AllowCaching = m_allowCaching.Checked;
    }
}
