/*
 * Writes each molecule's MDL mol block, with stereochemistry requested by the true argument, into
 * a binary SBDF column exported as "MolFile" with the molfile content type.
 */
using System.ComponentModel.Composition;
using GraphMolWrap;

namespace Seltezo.MoleculeConverter.Core.Outputs.ColumnGenerators
{
    [Export("MolFile", typeof(ISbdfMoleculesColumnGenerator))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class MolFileColumnGenerator : SbdfMoleculesColumnGeneratorBase
    {
        public MolFileColumnGenerator() : base("Structure <MOLFILE>", "chemical/x-mdl-molfile", null)
        { }

        public override string GetColumnValueForMolecule(ROMol rdKitmolecule)
        {
            return rdKitmolecule.MolToMolBlock(true);
        }
    }
}
