/*
 * Holds no options of its own and gives the renderer a persistable settings type at version 1.0.
 */
using System;
using System.Runtime.Serialization;
using Spotfire.Dxp.Application.Extension;
using Spotfire.Dxp.Framework.Persistence;

namespace Seltezo.DataSource.LiveDesign.ThreedViewer
{
    [Serializable]
    [PersistenceVersion(1, 0)]
    public class MoleculeRendererSettings : CustomValueRendererSettings
    {
        public MoleculeRendererSettings()
        {
        }

        /// <summary>
        /// Deserialization constructor. All state is restored by the base class.
        /// </summary>
        public MoleculeRendererSettings(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
