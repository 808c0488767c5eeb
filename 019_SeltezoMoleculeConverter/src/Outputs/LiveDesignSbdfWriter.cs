/*
 * Writes molecules as SBDF like its base SbdfWriter, but reads its arguments as
 * LiveDesignSbdfWriterOutputArg. When GenerateLiveDesignImage is set, it adds a LiveDesign image
 * column initialized with the server address, version, credentials and session id from those
 * arguments. GetOutputArgs and GetColumnsGenerator work as a pair: GetColumnsGenerator tests for
 * the derived argument type that GetOutputArgs produces.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using Seltezo.LiveDesign.Client;
using Seltezo.MoleculeConverter.Outputs.ColumnGenerators;
using GraphMolWrap;
using Newtonsoft.Json;

namespace Seltezo.MoleculeConverter.Outputs
{
    /// <summary>
    /// Writer of molecule to SBDF file format and convert them to LiveDesign object
    /// </summary>
    /// <seealso cref="Seltezo.MoleculeConverter.Outputs.IMoleculesWriter" />
    [Export(typeof(IMoleculesWriter)), Export("LiveDesign", typeof(IMoleculesWriter)), PartCreationPolicy(CreationPolicy.NonShared)]
    public class LiveDesignSbdfWriter : SbdfWriter
    {
        /// <summary>
        /// The generated file holds the argument defaults: WriterType "LiveDesign", image
        /// generation off, empty server and credential strings, and version "0.0".
        /// </summary>
        public override void CreateArgFile()
        {
            if (File.Exists(MoleculesWriter.DefaultArgFile))
            {
                File.Delete(MoleculesWriter.DefaultArgFile);
            }
            File.WriteAllText(MoleculesWriter.DefaultArgFile, JsonConvert.SerializeObject(new LiveDesignSbdfWriterOutputArg()
            {                
            }, Formatting.Indented));
        }

        /// <summary>
        /// Gets the column in charge of the generation of the output molecule column
        /// </summary>
        /// <param name="outputOutputArgs">The millecule output informations</param>
        /// <returns>List of columns</returns>
        protected override List<ISbdfMoleculesColumnGenerator> GetColumnsGenerator(SbdfWriterOutputArg outputOutputArgs)
        {
            // Base columns come first, and any LiveDesign column is appended after them.
            var columns = base.GetColumnsGenerator(outputOutputArgs);

            // Any other argument type gets only the base columns.
            if (outputOutputArgs is LiveDesignSbdfWriterOutputArg ldArgs)
            {
                // The as-cast with ?. skips Initialize when the generator returned is null or is
                // not a LiveDesignImageColumnGenerator.
                if (ldArgs.GenerateLiveDesignImage)
                {
                    (AddColumnGenerator("LiveDesignImage", columns) as LiveDesignImageColumnGenerator)?.Initialize(
                        ldArgs.LiveDesignServerUrl, ldArgs.LiveDesignVersion, ldArgs.LiveDesignLogin,
                        ldArgs.LiveDesignPassword,
                        ldArgs.LiveDesignSessionId);
                }
            }

            return columns;
        }

        protected override SbdfWriterOutputArg GetOutputArgs(string argumentsJsonStringified)
        {
            // Properties absent from the JSON keep the constructor defaults.
            return JsonConvert.DeserializeObject<LiveDesignSbdfWriterOutputArg>(argumentsJsonStringified);
        }
    }
}
