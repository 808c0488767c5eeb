/*
 * Supplies the SBDF column titled "Structure <InChi>" with content type chemical/x-inchi, and
 * fills each row with the InChI string RDKit computes for that molecule; a fresh
 * ExtraInchiReturnValues receives the extra outputs, which are not read.
 */
using GraphMolWrap;
using Spotfire.Dxp.Data.Formats.Sbdf;
using System.ComponentModel.Composition;

namespace Seltezo.MoleculeConverter.Outputs.ColumnGenerators
{
    [Export("InChi", typeof(ISbdfMoleculesColumnGenerator))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class InChiColumnGenerator: SbdfMoleculesColumnGeneratorBase
    {
        public InChiColumnGenerator():base("Structure <InChi>", "chemical/x-inchi", SbdfValueType.String)
        {}
        public override string GetColumnValueForMolecule(ROMol rdKitmolecule)
        {
            return RDKFuncs.MolToInchi(rdKitmolecule, new ExtraInchiReturnValues());
        }
    }
}
