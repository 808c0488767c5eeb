namespace Seltezo.MoleculeConverter.Outputs.ColumnGenerators
{
    using System.ComponentModel.Composition;

    using GraphMolWrap;

    /// <summary>
    /// SDF molecules column generator.
    /// </summary>
    [Export("MolFile", typeof(ISbdfMoleculesColumnGenerator))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class MolFileColumnGenerator : SbdfMoleculesColumnGeneratorBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MolFileColumnGenerator"/> class
        /// generating a mol file column (chemical/x-mdl-molfile)
        /// </summary>
        public MolFileColumnGenerator()
            : base("Structure <MOLFILE>", "chemical/x-mdl-molfile")
        {
        }

        /// <summary>
        /// Gets the molfile
        /// </summary>
        /// <param name="rdKitmolecule">The molecule</param>
        /// <returns>The molfile</returns>
        public override string GetColumnValueForMolecule(ROMol rdKitmolecule)
        {
            // true keeps stereochemistry in the mol block.
            var molBlock = rdKitmolecule.MolToMolBlock(true);
            return molBlock;
        }
    }
}
