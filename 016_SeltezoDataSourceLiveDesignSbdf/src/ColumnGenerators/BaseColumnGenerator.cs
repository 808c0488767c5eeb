/*
 * Shared base for generators that turn an RDKit molecule into one SBDF column value. The
 * constructor fixes the column's name, content type and value type, CreateColumn builds the column
 * metadata, and each subclass supplies the per-molecule string.
 */
using System;
using System.Drawing.Imaging;
using System.IO;
using Seltezo.DataSource.LiveDesign.Sbdf.Properties;
using GraphMolWrap;
using Spotfire.Dxp.Data.Formats.Sbdf;

namespace Seltezo.DataSource.LiveDesign.Sbdf.ColumnGenerators
{
	public abstract class BaseColumnGenerator : IColumnGeneratorFromRDKit
	{
		public static readonly string ContentTypeColumnPropertyName = "ContentType";
		public static readonly string StructureColumnOriginTypeColumnPropertyName = "StructureColumnOrigin";



		public BaseColumnGenerator(string targetColumnName, string targetColumnContentType = "", SbdfValueType targetColumnType = null)
		{
			this.TargetColumnName = targetColumnName;
			this.TargetColumnContentType = targetColumnContentType;
			// A null value type falls back to Binary, so generators that pass none, such as the
			// molfile and PNG ones, get binary columns.
			TargetColumnType = targetColumnType ?? SbdfValueType.Binary;
		}

		public string TargetColumnName { get; set; }
		public string TargetColumnContentType { get; set; }
		public SbdfValueType TargetColumnType { get; set; }

		/// <summary>
		/// A property of either name is removed before it is added, so the column has at most one
		/// of each. An empty content type leaves no ContentType property, while the origin property
		/// is always set to the concrete generator's full type name.
		/// </summary>
		public virtual SbdfColumnMetadata CreateColumn()
		{
			SbdfColumnMetadata column = new SbdfColumnMetadata(TargetColumnName, TargetColumnType);
			if (column.TryGetProperty(ContentTypeColumnPropertyName, out _))
			{
				column.RemoveProperty(ContentTypeColumnPropertyName);
			}

			if (!string.IsNullOrEmpty(TargetColumnContentType))
			{
				column.AddProperty(ContentTypeColumnPropertyName, TargetColumnContentType);
			}

			if (column.TryGetProperty(StructureColumnOriginTypeColumnPropertyName, out _))
			{
				column.RemoveProperty(StructureColumnOriginTypeColumnPropertyName);
			}

			column.AddProperty(StructureColumnOriginTypeColumnPropertyName, GetType().FullName);

			return column;
		}

		/// <summary>
		/// Re-encodes the bundled Question resource as PNG on every call and returns it base64, as
		/// a placeholder value.
		/// </summary>
		public static string GetDefaultValue()
		{
			using (var memoryStream = new MemoryStream())
			{
				Resources.Question.Save(memoryStream, ImageFormat.Png);
				return Convert.ToBase64String(memoryStream.ToArray());
			}
		}
		public abstract string GetColumnValueForMolecule(ROMol rdKitmolecule);
	}
}
