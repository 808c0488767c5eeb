/*
 * Parses molfile text into an RDKit molecule and writes that molecule out as a HELM string.
 * Dispose only sets a flag, so an instance holds nothing else to release.
 */
using System;
using GraphMolWrap;
using Seltezo.RDKit.Common;
using Seltezo.Framework.Workers.Isolated;

namespace Seltezo.RDKit.Core
{
    public class RDKitMoleculeFormatConverter : MarshalByRefObject, IRDKitMoleculeFormatConverter
    {
        private bool _disposed;

        public ICustomLogger Logger { get; set; }

        public string FromMolToHelm(string moleculeInMolfileFormat)
        {
            RWMol molecule = RWMol.MolFromMolBlock(moleculeInMolfileFormat);

            return molecule.MolToHELM();
        }

        public void Dispose()
        {
            if (_disposed)
                return;

            _disposed = true;
        }
    }
}
