/*
 * Shared base for column generators that turn each RDKit molecule into one string cell of an SBDF
 * output column. The constructor fixes the column name, content type and value type, with the type
 * defaulting to Binary. CreateColumn turns these settings into column metadata and tags it with
 * the generator's runtime type. Subclasses supply the synchronous conversion, and the async entry
 * point wraps it unless an IO-bound subclass overrides it.
 */
using System;
using System.Drawing.Imaging;
using System.IO;
using System.Threading.Tasks;
using Seltezo.MoleculeConverter.Common;
using Seltezo.MoleculeConverter.Common.Notifiers;
using Seltezo.MoleculeConverter.Core.Properties;
using GraphMolWrap;
using Spotfire.Dxp.Data.Formats.Sbdf;

namespace Seltezo.MoleculeConverter.Core.Outputs.ColumnGenerators
{
    public abstract class SbdfMoleculesColumnGeneratorBase : ISbdfMoleculesColumnGenerator
    {
        public static readonly string ContentTypeColumnPropertyName = "ContentType";
        public static readonly string StructureColumnOriginTypeColumnPropertyName = "StructureColumnOrigin";

        /// <summary>
        /// Passing null for the type gives a Binary column; text generators such as SMILES and
        /// InChI pass String explicitly.
        /// </summary>
        public SbdfMoleculesColumnGeneratorBase(string targetColumnName, string targetColumnContentType = "", SbdfValueType targetColumnType = null)
        {
            TargetColumnName = targetColumnName;
            TargetColumnContentType = targetColumnContentType;
            TargetColumnType = targetColumnType ?? SbdfValueType.Binary;
        }

        public string TargetColumnName { get; set; }
        public string TargetColumnContentType { get; set; }
        public SbdfValueType TargetColumnType { get; set; }
        public virtual bool IsIOBound => false;

        public virtual SbdfColumnMetadata CreateColumn()
        {
            var output = new SbdfColumnMetadata(TargetColumnName, TargetColumnType);
            // Any existing ContentType entry is removed before the add. An empty content type
            // leaves the property absent altogether.
            if (output.TryGetProperty(ContentTypeColumnPropertyName, out SbdfMetadataProperty metadataProperty))
            {
                output.RemoveProperty(ContentTypeColumnPropertyName);
            }
            if (!string.IsNullOrEmpty(TargetColumnContentType))
            {
                output.AddProperty(ContentTypeColumnPropertyName, TargetColumnContentType);
            }
            if (output.TryGetProperty(StructureColumnOriginTypeColumnPropertyName, out SbdfMetadataProperty originProperty))
            {
                output.RemoveProperty(StructureColumnOriginTypeColumnPropertyName);
            }
            // The origin property records the concrete generator's full type name, for example the
            // PNG generator's class.
            output.AddProperty(StructureColumnOriginTypeColumnPropertyName, this.GetType().FullName);

            return output;
        }
        public abstract string GetColumnValueForMolecule(ROMol rdKitmolecule);

        public virtual Task<string> GetColumnValueForMoleculeAsync(ROMol rdKitmolecule)
        {
            return Task.FromResult(GetColumnValueForMolecule(rdKitmolecule));
        }
        public INotifier Notifier { get; set; }

        /// <summary>
        /// Renders the question-mark resource image to PNG and base64-encodes it, building a new
        /// string on each call.
        /// </summary>
        public static string GetDefaultValue()
        {
            using (MemoryStream ms = new MemoryStream())
            {
                Resources.question.Save(ms, ImageFormat.Png);
                return Convert.ToBase64String(ms.ToArray());
            }
        }
    }
}
