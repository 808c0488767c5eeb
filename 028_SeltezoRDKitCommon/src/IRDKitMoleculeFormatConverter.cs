using System;
using Seltezo.Framework.Workers.Isolated;

namespace Seltezo.RDKit.Common
{
    /// <summary>
    /// Convert molecule from one molecular format to another by using RDKIT cartridge
    /// </summary>
    public interface IRDKitMoleculeFormatConverter : ICrossDomainWorker, IDisposable
    {
        /// <summary>
        /// Convert a molecule from mol format to HELM format
        /// </summary>
        /// <param name="moleculeInMolfileFormat"></param>
        /// <returns></returns>
        string FromMolToHelm( string moleculeInMolfileFormat );
    }
}
