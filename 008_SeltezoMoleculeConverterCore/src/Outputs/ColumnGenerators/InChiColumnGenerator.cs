/*
 * Produces an InChI text column: each molecule goes through RDKit's MolToInchi into a string-typed
 * SBDF column exported as "InChi".
 */
using System;
using System.ComponentModel.Composition;
using GraphMolWrap;
using Spotfire.Dxp.Data.Formats.Sbdf;

namespace Seltezo.MoleculeConverter.Core.Outputs.ColumnGenerators
{
    [Export("InChi", typeof(ISbdfMoleculesColumnGenerator))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class InChiColumnGenerator : SbdfMoleculesColumnGeneratorBase
    {
        public InChiColumnGenerator() : base("Structure <InChi>", "chemical/x-inchi", SbdfValueType.String)
        {}

        public override string GetColumnValueForMolecule(ROMol rdKitmolecule)
        {
            // A fresh ExtraInchiReturnValues receives the converter's side outputs, which are not
            // read here.
            return RDKFuncs.MolToInchi(rdKitmolecule, new ExtraInchiReturnValues());
        }

    }
}
