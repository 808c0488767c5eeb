/*
 * Fills a string SBDF column with SMILES. MolToSmiles(true, false) asks for isomeric SMILES, which
 * keeps stereo and isotope information, and for no kekulized aromatic bonds.
 */
using System.ComponentModel.Composition;
using GraphMolWrap;
using Spotfire.Dxp.Data.Formats.Sbdf;

namespace Seltezo.MoleculeConverter.Core.Outputs.ColumnGenerators
{
    [Export("Smiles", typeof(ISbdfMoleculesColumnGenerator))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class SmilesColumnGenerator : SbdfMoleculesColumnGeneratorBase
    {
        public SmilesColumnGenerator() : base("Structure <SMILES>", "chemical/x-daylight-smiles", SbdfValueType.String)
        {}

        public override string GetColumnValueForMolecule(ROMol rdKitmolecule)
        {
            return rdKitmolecule.MolToSmiles(true, false);
        }
    }
}
