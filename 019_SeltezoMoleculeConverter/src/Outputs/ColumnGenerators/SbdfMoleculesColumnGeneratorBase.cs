namespace Seltezo.MoleculeConverter.Outputs.ColumnGenerators
{
    using System;
    using System.Drawing.Imaging;
    using System.IO;

    using Seltezo.MoleculeConverter.Common.Notifiers;

    using GraphMolWrap;

    using Spotfire.Dxp.Data.Formats.Sbdf;

    using Util.RDKitDotNetUtils;

    /// <summary>
    /// sbdf Column generator
    /// </summary>
    public abstract class SbdfMoleculesColumnGeneratorBase : ISbdfMoleculesColumnGenerator
    {
        /// <summary>
        /// the property name of sbdf column metadata for content type
        /// </summary>
        public static readonly string ContentTypeColumnPropertyName = "ContentType";

        /// <summary>
        /// the property name of sbdf column metadata for origin of the structure column (used for writing part)
        /// </summary>
        public static readonly string StructureColumnOriginTypeColumnPropertyName = "StructureColumnOrigin";

        /// <summary>
        /// Initializes a new instance of the <see cref="SbdfMoleculesColumnGeneratorBase"/> class
        /// </summary>
        /// <param name="targetColumnName">Column name generated in sbdf</param>
        /// <param name="targetColumnContentType">
        /// the content type of the target column.
        /// Must be consistent with the <see cref="ColumnValueContentType"/> type required for referring to sbdf column as a Structure type column.
        /// See https://docs.tibco.com/pub/spotfire_server/11.5.0/doc/html/api/Spotfire.Dxp.Data.Formats.Sbdf.ColumnValueContentType.html
        /// default value is empty
        /// </param>
        /// <param name="targetColumnType">
        /// sbdf column type, default value is binary
        /// </param>
        public SbdfMoleculesColumnGeneratorBase(string targetColumnName, string targetColumnContentType = "", SbdfValueType targetColumnType = null)
        {
            this.TargetColumnName = targetColumnName;
            this.TargetColumnContentType = targetColumnContentType;
            // A null type falls back to Binary.
            this.TargetColumnType = targetColumnType ?? SbdfValueType.Binary;
        }

        /// <summary>
        /// Binary unless the constructor was given a type. For example, the SMILES generator passes
        /// String.
        /// </summary>
        public SbdfValueType TargetColumnType { get; set; }

        /// <summary>
        /// Gets or sets the target column name
        /// </summary>
        public string TargetColumnName { get; set; }

        /// <summary>
        /// Ggt or sets the content type of the target column.
        /// Must be consistent with the <see cref="ColumnValueContentType"/> type required for referring to sbdf column as a Structure type column.
        /// See https://docs.tibco.com/pub/spotfire_server/11.5.0/doc/html/api/Spotfire.Dxp.Data.Formats.Sbdf.ColumnValueContentType.html
        /// </summary>
        public string TargetColumnContentType { get; set; }

        /// <summary>
        /// create the empty target column based on <see cref="TargetColumnName"/>, <see cref="ISbdfMoleculesColumnGenerator.TargetColumnType"/>
        /// and <see cref="TargetColumnContentType"/>
        /// </summary>
        /// <returns>empty target column</returns>
        /// <inheritdoc/>
        public virtual SbdfColumnMetadata CreateColumn()
        {
            var colmetadata = new SbdfColumnMetadata(this.TargetColumnName, this.TargetColumnType);
            // Existing properties are removed before adding, so each name is present once and
            // holds this generator's value.
            if (colmetadata.TryGetProperty(ContentTypeColumnPropertyName, out _))
            {
                colmetadata.RemoveProperty(ContentTypeColumnPropertyName);
            }

            // With an empty content type, no ContentType property is written at all.
            if (!string.IsNullOrEmpty(this.TargetColumnContentType))
            {
                colmetadata.AddProperty(ContentTypeColumnPropertyName, this.TargetColumnContentType);
            }

            if (colmetadata.TryGetProperty(StructureColumnOriginTypeColumnPropertyName, out _))
            {
                colmetadata.RemoveProperty(StructureColumnOriginTypeColumnPropertyName);
            }

            // The full type name of the generator records which generator produced the column.
            colmetadata.AddProperty(StructureColumnOriginTypeColumnPropertyName, this.GetType().FullName);
            return colmetadata;
        }

        /// <summary>
        /// Gets or sets the notifier which will be in charge of notifying to user information related to error
        /// that can occur during operation of the instance
        /// </summary>
        public INotifier Notifier { get; set; }

        /// <summary>
        /// gets a string representing the default image for error in sbdf column
        /// </summary>
        /// <returns>sbfd cell string of question mark image</returns>
        public static string GetDefaultValue()
        {
            // The question-mark resource is re-encoded on every call, so each call returns a fresh
            // string.
            using (var ms = new MemoryStream())
            {
                Properties.Resources.question.Save(ms, ImageFormat.Png);
                return Convert.ToBase64String(ms.ToArray());
            }
        }

        /// <summary>
        /// Gets the column value(s) for the rdkit molecule as a string (can be base64 string in case of binary type).
        /// </summary>
        /// <param name="rdKitmolecule">The rdKitmolecule</param>
        /// <returns>The conversion of the rdKitmolecule</returns>
        public abstract string GetColumnValueForMolecule(ROMol rdKitmolecule);
    }
}
