using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Seltezo.DataFunctionCore;

namespace Seltezo.DataFunctionForms;

/// <summary>
/// The protocols of the Pipeline Pilot server below the XMLDBRoot preference, to pick the one a
/// data function runs. OK binds the model to the picked protocol and reads its parameters.
/// </summary>
public class PipelinePilotProtocolsView : Form
{
    private readonly DataFunctionModel m_model;
    private readonly TreeView m_protocolTreeView = new TreeView { Dock = DockStyle.Fill, HideSelection = false };

    /// <summary>
    /// Initializes a new instance of the PipelinePilotProtocolsView class.
    /// </summary>
    /// <param name="p_model">The data function to bind.</param>
    public PipelinePilotProtocolsView(DataFunctionModel p_model)
    {
        m_model = p_model;
        Text = "Pipeline Pilot protocols";
        PipelineXmldbItem l_root = p_model.ModelContext.PipelineClient.GetPipelineXmldb(p_model.ModelContext.PreferenceData.XMLDBRoot);
        if (l_root != null)
        {
            AddItems(m_protocolTreeView.Nodes, l_root.Contents);
        }

        var l_ok = new Button { Text = "OK", Dock = DockStyle.Bottom };
        var l_cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Dock = DockStyle.Bottom };
        l_ok.Click += OkClick;
        AcceptButton = l_ok;
        CancelButton = l_cancel;
        Controls.AddRange(new Control[] { m_protocolTreeView, l_cancel, l_ok });
    }

    /// <summary>
    /// Folders become branches; a protocol's node holds its full path in its Tag.
    /// </summary>
    private static void AddItems(TreeNodeCollection p_nodes, IEnumerable<PipelineXmldbItem> p_items)
    {
        foreach (PipelineXmldbItem l_item in p_items)
        {
            TreeNode l_node = p_nodes.Add(l_item.Name);
            if (l_item.IsFolder)
            {
                AddItems(l_node.Nodes, l_item.Contents);
            }
            else
            {
                l_node.Tag = l_item.FullPath;
            }
        }
    }

    private void OkClick(object sender, EventArgs e)
    {
        if (!(m_protocolTreeView.SelectedNode?.Tag is string l_protocolPath))
        {
            return;
        }
        string l_error = m_model.ChangeProtocolPath(l_protocolPath, true, true);
        if (!string.IsNullOrEmpty(l_error))
        {
            MessageBox.Show(this, l_error);
            return;
        }
        DialogResult = DialogResult.OK;
    }
}
