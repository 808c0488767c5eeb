namespace Seltezo.MoleculeConverter.Outputs.ColumnGenerators
{
    using System.ComponentModel.Composition;

    using GraphMolWrap;

    using Spotfire.Dxp.Data.Formats.Sbdf;

    /// <summary>
    /// sbdf Column generator that returns molecular structures as a smiles (chemical/x-daylight-smiles)
    /// </summary>
    [Export("Smiles", typeof(ISbdfMoleculesColumnGenerator))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class SmilesColumnGenerator : SbdfMoleculesColumnGeneratorBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SmilesColumnGenerator"/> class
        /// generating a smiles column (chemical/x-daylight-smiles)
        /// </summary>
        public SmilesColumnGenerator()
            : base("Structure <SMILES>", "chemical/x-daylight-smiles", SbdfValueType.String)
        {
        }

        /// <summary>
        /// Gets the smiles
        /// </summary>
        /// <param name="rdKitmolecule">The molecule</param>
        /// <returns>The smile</returns>
        public override string GetColumnValueForMolecule(ROMol rdKitmolecule)
        {
            // The arguments ask for isomeric SMILES without kekulization.
            var smiles = rdKitmolecule.MolToSmiles(true, false);
            return smiles;
        }
    }
}
