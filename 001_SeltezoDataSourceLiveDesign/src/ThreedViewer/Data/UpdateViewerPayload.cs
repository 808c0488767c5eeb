/*
 * Wraps the list of molecules that the 3D view serializes to JSON and queues as a viewer update
 * action.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Seltezo.DataSource.LiveDesign.ThreedViewer.Data
{
    public class UpdateViewerPayload
    {
        public List<MolWithId> Mols { get; set; }
        public UpdateViewerPayload()
        {
        }

        public UpdateViewerPayload(List<MolWithId> mols)
        {
            Mols = mols;
        }
    }
}
