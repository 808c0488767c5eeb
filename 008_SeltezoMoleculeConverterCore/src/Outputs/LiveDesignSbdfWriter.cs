/*
 * Turns molecules into an SBDF table whose column types and cell values come from a LiveDesign
 * live report's metadata. GetMoleculesColumns fetches the report metadata, the column descriptors
 * and the entity ID column, and keeps them in fields. It then builds typed column metadata and
 * tags each column with its LiveDesign column id. GetValueForColumn later reads those fields and
 * tags to turn raw cell strings into image, scaffold or attachment URLs, sanitized R-group SMILES
 * or entity-prefixed 3D values, so it relies on GetMoleculesColumns having run first. If the
 * report cannot be read, column typing falls back to the base writer's guessing from values.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Seltezo.LiveDesign.Client;
using Seltezo.LiveDesign.Client.Directory;
using Seltezo.LiveDesign.Client.LiveDesignColumns;
using Seltezo.LiveDesign.Client.LiveDesignColumns.Freeform;
using Seltezo.MoleculeConverter.Common.Utils;
using Seltezo.MoleculeConverter.Contracts;
using Seltezo.MoleculeConverter.Core.Outputs.ColumnGenerators;
using GraphMolWrap;
using Newtonsoft.Json;
using Spotfire.Dxp.Data.Formats.Sbdf;
using log4net;

namespace Seltezo.MoleculeConverter.Core.Outputs
{
	/// <summary>
	/// Writer for transforming Mols into Sbdf file. (http://stn.spotfire.com/stn/TechnicalResources/FileFormats.aspx).
	/// </summary>
	[Export(typeof(IMoleculesWriter))]
	[Export("LiveDesign", typeof(IMoleculesWriter))]
	[PartCreationPolicy(CreationPolicy.NonShared)]
	public class LiveDesignSbdfWriter : SbdfWriter, IDisposable
	{
		/// <summary>
		/// Joins the entity ID and the 3D value in GetValueForColumn, so "42" and "7" become
		/// "42|7".
		/// </summary>
		public static readonly string SeparatorForThreedIdAndEntityId = "|";
		private readonly LiveDesignModel _model = new LiveDesignModel("");
		private static readonly ILog Logger = LogManager.GetLogger(typeof(LiveDesignSbdfWriter));
		private static readonly string LiveDesignColumnIdPropertyName = "LiveDesignColumnId";
		private static readonly string LiveDesignEntityColumnPropertyName = "LiveDesignEntityColumn";

		/// <summary>
		/// A report column is dropped from export only when both its name and its column type match
		/// an entry here; a column named "Entity ID" whose type is not ENTITY_ID is still exported.
		/// </summary>
		private static readonly Dictionary<string, AddableColumnType> ExcludedColumnsByDefault =
			new Dictionary<string, AddableColumnType>()
			{
				{"Compound Structure", AddableColumnType.INTERNAL_ID},
				{"Entity ID", AddableColumnType.ENTITY_ID},
				{"Entity Type", AddableColumnType.ENTITY_ID}
			};

		/// <summary>
		/// Set by GetMoleculesColumns and read by GetValueForColumn, where it must be non-null for
		/// any column carrying the LiveDesign column id property.
		/// </summary>
		private LiveReport _metadata;
		private List<LiveDesignColumnDescriptor> _liveReportColumnsDescriptors;
		/// <summary>
		/// The key is the entity ID column's id, compared as a string against descriptor
		/// AddableColumnId values; the value is that column's metadata.
		/// </summary>
		private KeyValuePair<int, LiveDesignColumnMetaData> _entityIdColumn;
		/// <summary>
		/// Matches values ending in one or more plus signs, such as "10++", which keeps numeric
		/// columns as strings in GetSbdfType.
		/// </summary>
		private static readonly Regex ThresholdAssayColumnEndRegex = new Regex(@"[+]+$", RegexOptions.Compiled);

		/// <summary>
		/// create a metadata file with already customized parameters.
		/// </summary>
		public override void CreateArgFile()
		{
			// The default argument object is written as indented JSON, so the file lists every
			// LiveDesign option with its default value.
			if (File.Exists(DefaultArgFile))
			{
				File.Delete(DefaultArgFile);
			}

			File.WriteAllText(DefaultArgFile, JsonConvert.SerializeObject(new LiveDesignSbdfWriterOutputArg(), Formatting.Indented));
		}

		/// <summary>
		/// Overrides GetMoleculesColumns to attempt to retrieve columns data types from the TIBCO Spotfire LiveDesign Report
		/// and falls back to the base method if it fails.
		/// </summary>
		/// <param name="outputArgs">output arguments</param>
		/// <param name="molecules">list of molecules</param>
		/// <param name="columns">list of columns</param>
		/// <returns>returns a dictionary of columns with their types</returns>
		protected override Dictionary<string, SbdfColumnMetadata> GetMoleculesColumns(SbdfWriterOutputArg outputArgs, List<ROMol> molecules, Dictionary<string, SbdfColumnMetadata> columns)
		{
			// Works on a copy, so the caller's dictionary is not changed; entries for report
			// columns are added to or overwrite the base entries under the same display name.
			var toReturn = new Dictionary<string, SbdfColumnMetadata>(columns);

			bool usedMetadata = false;
			// For arguments that are not LiveDesign arguments, the copy is returned unchanged and
			// the base method is not called.
			if (outputArgs is LiveDesignSbdfWriterOutputArg liveDesignOutputArgs)
			{
				try
				{
					Logger.Debug("Extracting metadata from LiveDesign Report");
					_metadata = _model.GetLiveReportMetadataSync(liveDesignOutputArgs.LiveReportId,
						liveDesignOutputArgs.LiveDesignServerUrl,
						liveDesignOutputArgs.LiveDesignLogin, liveDesignOutputArgs.LiveDesignPassword,
						liveDesignOutputArgs.LiveDesignSessionId, liveDesignOutputArgs.LiveDesignApiToken, 360000);

					var liveReportColumnsDescriptorsTask = _model.GetLiveReportColumnDescriptors(liveDesignOutputArgs.LiveReportId,
						liveDesignOutputArgs.LiveDesignServerUrl,
						liveDesignOutputArgs.LiveDesignLogin, liveDesignOutputArgs.LiveDesignPassword,
						liveDesignOutputArgs.LiveDesignSessionId, liveDesignOutputArgs.LiveDesignApiToken, 360000);

					var entityIdColumnTask = _model.GetIdColumnForLiveReport(liveDesignOutputArgs.LiveReportId,
						liveDesignOutputArgs.LiveDesignServerUrl,
						liveDesignOutputArgs.LiveDesignLogin, liveDesignOutputArgs.LiveDesignPassword,
						liveDesignOutputArgs.LiveDesignSessionId, liveDesignOutputArgs.LiveDesignApiToken, 360000);

					// Both requests run at the same time and are awaited synchronously; a failure
					// in either one reaches the catch block below.
					Task.WhenAll(liveReportColumnsDescriptorsTask, entityIdColumnTask).GetAwaiter().GetResult();
					_liveReportColumnsDescriptors = liveReportColumnsDescriptorsTask.Result;
					_entityIdColumn = entityIdColumnTask.Result;

					// The array is sized for every metadata column and filled from the front, so
					// slots left empty by filtered columns stay null until they are removed
					// further down.
					var columnsArray = new LiveDesignColumnMetaData[_metadata.Metadata.Columns.Count];
					int index = 0;
					// Columns are taken in report order, which sets the order of the entries added
					// to the result.
					foreach (var metadataColumn in _metadata.Metadata.GetOrderedColumns()
						.Where(c => !ExcludedColumnsByDefault.TryGetValue(c.Name, out AddableColumnType type) || c.ColumnType != type))
					{
						var columnDescriptor =
							_liveReportColumnsDescriptors.FirstOrDefault(d => d.ColumnId == metadataColumn.Id.ToString());

						_model.GetExportedColumnName(metadataColumn,
							_liveReportColumnsDescriptors.FirstOrDefault(l =>
								l.AddableColumnId == metadataColumn.Id.ToString()));
						// Hidden columns are kept only when ExportAllColumns is set, when the
						// report has no descriptor for the column, or when it is the entity ID column.
						if (liveDesignOutputArgs.ExportAllColumns || columnDescriptor == null || !columnDescriptor.Hidden
						    || metadataColumn.Id.ToString() == _entityIdColumn.Key.ToString())
						{
							columnsArray[index] = metadataColumn;
							index++;
						}
					}

					// Drops the unused trailing null slots, leaving only the kept columns in
					// report order.
					columnsArray = columnsArray.Where(m => m != null).ToArray();
					foreach (LiveDesignColumnMetaData liveDesignColumnMetadata in columnsArray)
					{
						// ColumnsExcluded holds the freeform tag column names added by
						// FillColumnsExcluded, so the exclusion only covers names added before
						// this runs.
						if (liveDesignOutputArgs.ExcludeFreeformTags && liveDesignOutputArgs.ColumnsExcluded.Contains(liveDesignColumnMetadata.Name))
						{
							continue;
						}

						// Columns without an id cannot be matched to a descriptor and are never
						// typed from metadata here.
						if (!liveDesignColumnMetadata.Id.HasValue)
						{
							continue;
						}

						var liveDesignColumnDescriptor = _liveReportColumnsDescriptors.FirstOrDefault(
							c => c.AddableColumnId == liveDesignColumnMetadata.Id.ToString());
						if (liveDesignColumnDescriptor == null)
							continue;

						// Hidden columns are dropped a second time here, by descriptor, unless
						// ExportAllColumns is set or the column is the entity ID column.
						if (liveDesignColumnDescriptor.AddableColumnId != _entityIdColumn.Key.ToString() &&
						    !liveDesignOutputArgs.ExportAllColumns && liveDesignColumnDescriptor.Hidden)
							continue;

						string displayName =
							_model.GetExportedColumnName(liveDesignColumnMetadata, liveDesignColumnDescriptor);
						// The sanitized name is used only to look up molecule properties for type
						// detection; the column key stays the unsanitized display name.
						var sanitizedName = outputArgs.FromSdf
							? Common.Utils.SdfFile.SanitizeFieldName(displayName, outputArgs.ExtraCharactersToEscape)
							: displayName;
						var sbdfType =
							GetSbdfType(liveDesignColumnMetadata, liveDesignColumnDescriptor, molecules, sanitizedName);

						toReturn[displayName] = new SbdfColumnMetadata(displayName, sbdfType);
						// The stored id is how GetValueForColumn later finds this column's
						// metadata and descriptor again.
						toReturn[displayName].AddProperty(LiveDesignColumnIdPropertyName,
							liveDesignColumnMetadata.Id.ToString());
						// Marks the entity column so that 3D values can be prefixed with each
						// row's entity ID.
						if (liveDesignColumnDescriptor.AddableColumnId == _entityIdColumn.Key.ToString())
						{
							toReturn[displayName].AddProperty(LiveDesignEntityColumnPropertyName, "true");
						}

						// The branches are tested in order, so a column gets at most one
						// ContentType, with image taking priority over 3D, attachment and R-group.
						if (IsImageColumn(liveDesignColumnMetadata))
						{
							toReturn[displayName].AddProperty("ContentType", "image/seltezo-livedesign-url");
						}
						else if (IsThreedColumn(liveDesignColumnMetadata))
						{
							toReturn[displayName].AddProperty("ContentType", "image/seltezo-livedesign-threed");
						}
						else if (IsFreeformOrModelAttachmentColumn(liveDesignColumnMetadata))
						{
							toReturn[displayName].AddProperty("ContentType", "file/seltezo-livedesign-attachment");
						}
						else if (IsRGroupColumn(liveDesignColumnMetadata))
						{
							toReturn[displayName].AddProperty("ContentType", "chemical/x-daylight-smiles");
						}
					}

					usedMetadata = true;
				}
				catch (Exception e)
				{
					// Any failure, even after some columns were added, leads to the base method
					// below, which replaces the partly built result.
					Logger.Warn(
						"An exception occured when getting metadata from LiveDesign Report. Fallback to base method and guessing types from the values", e);
				}

				if (!usedMetadata)
				{
					toReturn = base.GetMoleculesColumns(outputArgs, molecules, columns);
				}
			}

			return toReturn;
		}

		/// <summary>
		/// True only for R_GROUP columns whose values are images or inline molecules; these are
		/// tagged as SMILES and may be sanitized in GetValueForColumn.
		/// </summary>
		private bool IsRGroupColumn(LiveDesignColumnMetaData liveDesignColumnMetadata)
		{
			return liveDesignColumnMetadata.ColumnType == AddableColumnType.R_GROUP &&
			       (liveDesignColumnMetadata.ValueType == LiveDesignValueType.XML_IMAGE_SPOTFIRE_TYPE ||
			        liveDesignColumnMetadata.ValueType == LiveDesignValueType.INLINE_MOLECULE);
		}

		private static bool IsFreeformOrModelAttachmentColumn(LiveDesignColumnMetaData liveDesignColumnMetadata)
		{
			return liveDesignColumnMetadata.ValueType == LiveDesignValueType.STRING &&
			       (liveDesignColumnMetadata.ColumnType == AddableColumnType.FREEFORM ||
			        liveDesignColumnMetadata.ColumnType == AddableColumnType.MODEL_ATTACHMENT);
		}

		/// <summary>
		/// Because &amp;&amp; binds tighter than ||, this is true in three cases: uploaded-image or
		/// text-to-image columns with either image value type, basic or diff renderings with the
		/// Spotfire image type, and any column whose value type is XML_IMAGE, whatever its column
		/// type.
		/// </summary>
		private static bool IsImageColumn(LiveDesignColumnMetaData liveDesignColumnMetadata)
		{
			return (liveDesignColumnMetadata.ColumnType == AddableColumnType.COMPOUND_PRODUCT_UPLOADED_IMAGE
			        || liveDesignColumnMetadata.ColumnType == AddableColumnType.TEXT_TO_IMAGE_RENDERING)
			       && (liveDesignColumnMetadata.ValueType == LiveDesignValueType.XML_IMAGE_SPOTFIRE_TYPE
			           || liveDesignColumnMetadata.ValueType == LiveDesignValueType.XML_IMAGE)

			       || (liveDesignColumnMetadata.ColumnType == AddableColumnType.BASIC_STRUCTURE_RENDERING
			           || liveDesignColumnMetadata.ColumnType == AddableColumnType.MOLECULE_DIFF_RENDERING)
			       && (liveDesignColumnMetadata.ValueType == LiveDesignValueType.XML_IMAGE_SPOTFIRE_TYPE)
			       || (liveDesignColumnMetadata.ValueType == LiveDesignValueType.XML_IMAGE);
		}

		/// <summary>
		/// 3D columns are FIXED columns whose value type is the Spotfire 3D type.
		/// </summary>
		private static bool IsThreedColumn(LiveDesignColumnMetaData liveDesignColumnMetadata)
		{
			return liveDesignColumnMetadata.ColumnType == AddableColumnType.FIXED &&
			       liveDesignColumnMetadata.ValueType == LiveDesignValueType.THREED_SPOTFIRE_TYPE;
		}

		public static SbdfValueType GetSbdfType(LiveDesignColumnMetaData liveDesignColumnMetaData,
			LiveDesignColumnDescriptor liveDesignColumnDescriptor, List<ROMol> molecules, string displayName)
		{
			SbdfValueType sbdfType;
			// Value types not listed, and STRING or INLINE_MOLECULE, map to String.
			switch (liveDesignColumnMetaData.ValueType)
			{
				case LiveDesignValueType.DOUBLE:
					sbdfType = SbdfValueType.Double;
					break;
				case LiveDesignValueType.INTEGER:
					sbdfType = SbdfValueType.Int;
					break;
				case LiveDesignValueType.LOCALDATETIME:
					sbdfType = SbdfValueType.Date;
					break;
				case LiveDesignValueType.DATETIME:
					sbdfType = SbdfValueType.DateTime;
					break;
				case LiveDesignValueType.BOOLEAN:
					sbdfType = SbdfValueType.Bool;
					break;
				default:
				case LiveDesignValueType.STRING:
				case LiveDesignValueType.INLINE_MOLECULE:
					sbdfType = SbdfValueType.String;
					break;
			}

			// A numeric type is downgraded to String when any molecule holds a value the number
			// type cannot take; for example a DOUBLE column holding "<5", ">100", "10++" or a
			// multi-line value becomes String, while blank or missing values are skipped.
			if (Equals(sbdfType, SbdfValueType.Double) || Equals(sbdfType, SbdfValueType.Int))
			{
				foreach (var mol in molecules)
				{
					if (!mol.hasProp(displayName)) continue;
					string property = mol.getProp(displayName);

					if (string.IsNullOrWhiteSpace(property)) continue;
					property = property.Trim();

					if (property.IsMultiline())
					{
						return SbdfValueType.String;
					}

					if (string.IsNullOrWhiteSpace(property)) continue;
					if (property.StartsWith("<") || property.StartsWith(">") ||
					    ThresholdAssayColumnEndRegex.IsMatch(property)) return SbdfValueType.String;
				}
			}

			// A FIXED, FLEXIBLE, COMBO or FORMULA_DOUBLE column with an IntraCellRowKey can hold
			// several values per cell, so it becomes String even when every value is numeric.
			if (liveDesignColumnMetaData.ColumnType == AddableColumnType.FIXED
			    || liveDesignColumnMetaData.ColumnType == AddableColumnType.FLEXIBLE
			    || liveDesignColumnMetaData.ColumnType == AddableColumnType.COMBO
			    || liveDesignColumnMetaData.ColumnType == AddableColumnType.FORMULA_DOUBLE
			)
			{
				if (!string.IsNullOrWhiteSpace(liveDesignColumnMetaData.IntraCellRowKey))
				{
					// if it's a multi-valued column, force to character column
					return SbdfValueType.String;
				}
			}

			return sbdfType;
		}

		protected override List<ISbdfMoleculesColumnGenerator> GetColumnsGenerator(SbdfWriterOutputArg outputOutputArgs)
		{
			var toReturn = base.GetColumnsGenerator(outputOutputArgs);
			// The image column generator is added only when GenerateLiveDesignImage is set, and it
			// gets the server URL and credentials only if the added generator is a
			// LiveDesignImageColumnGenerator.
			if (outputOutputArgs is LiveDesignSbdfWriterOutputArg liveDesignOutputArgs && liveDesignOutputArgs.GenerateLiveDesignImage)
			{
				if (AddColumnGenerator("LiveDesignImage", toReturn) is LiveDesignImageColumnGenerator liveDesignImageGenerator)
				{
					liveDesignImageGenerator.Initialize(liveDesignOutputArgs.LiveDesignServerUrl, liveDesignOutputArgs.LiveDesignLogin,
						liveDesignOutputArgs.LiveDesignPassword, liveDesignOutputArgs.LiveDesignSessionId, liveDesignOutputArgs.LiveDesignApiToken);
				}
			}

			return toReturn;
		}

		/// <summary>
		/// Retrieve outputs arguments by deserializing them
		/// </summary>
		/// <param name="argumentsJsonStringified">The serialized output arguments</param>
		/// <returns>the deserialized output arguments</returns>
		protected override SbdfWriterOutputArg GetOutputArgs(string argumentsJsonStringified)
		{
			// Deserializes into the LiveDesign argument type, so the type checks elsewhere in this
			// class pass for arguments read this way.
			return JsonConvert.DeserializeObject<LiveDesignSbdfWriterOutputArg>(argumentsJsonStringified);
		}

		protected override async Task FillColumnsExcluded(SbdfWriterOutputArg outputArgs)
		{
			// Only with ExcludeFreeformTags set are the names of the report's freeform tag columns
			// added to ColumnsExcluded; GetMoleculesColumns then skips them under the same flag.
			if (outputArgs is LiveDesignSbdfWriterOutputArg liveDesignArg && liveDesignArg.ExcludeFreeformTags)
			{
				var columns = await _model.GetFreeformColumnsForLiveReport(liveDesignArg.ProjectId,
					liveDesignArg.LiveReportId, liveDesignArg.LiveDesignServerUrl, liveDesignArg.LiveDesignLogin,
					liveDesignArg.LiveDesignPassword, liveDesignArg.LiveDesignSessionId,
					liveDesignArg.LiveDesignApiToken, 360000);
				foreach (FreeformColumn column in columns)
				{
					if (column.IsFreeformTagsColumn())
					{
						outputArgs.ColumnsExcluded.Add(column.Name);
					}
				}
			}
		}

		protected override object GetValueForColumn(SbdfColumnMetadata colMetadata, string colValue,
			SbdfWriterOutputArg argument, int rowIndex, List<string> rowErrorsNotification,
			Dictionary<string, string> row, Dictionary<string, SbdfColumnMetadata> columns)
		{
			// Only columns tagged by GetMoleculesColumns enter this branch; all other columns go
			// straight to the base conversion at the end.
			if (colMetadata.TryGetProperty<string>(LiveDesignColumnIdPropertyName, out string columnMetadataId))
			{
				var columnMetadata =
					_metadata.Metadata.GetOrderedColumns().FirstOrDefault(c => c.Id.ToString().Trim() == columnMetadataId.Trim());
				var columnDescriptor =
					_liveReportColumnsDescriptors.FirstOrDefault(d => d.AddableColumnId == columnMetadataId);

				// R-group values go through LiveDesignRGroupSanitizer when SanitizeRGroupSmiles is
				// set, then through the normal base conversion.
				if (columnMetadata != null && IsRGroupColumn(columnMetadata) && !string.IsNullOrWhiteSpace(colValue) && argument is LiveDesignSbdfWriterOutputArg liveDesignWriterOutputArg)
				{
					string result = liveDesignWriterOutputArg.SanitizeRGroupSmiles
						? LiveDesignRGroupSanitizer.Sanitize(colValue)
						: colValue;
					return base.GetValueForColumn(colMetadata, result, argument, rowIndex, rowErrorsNotification, row,
						columns);
				}

				// URL rewriting needs a non-blank value, LiveDesign arguments, a column id that
				// parses as an int and matching metadata.
				if (!string.IsNullOrWhiteSpace(colValue) && !string.IsNullOrWhiteSpace(columnMetadataId) && argument is LiveDesignSbdfWriterOutputArg liveDesignArg && int.TryParse(columnMetadataId, out var columndMetadataIdInt) && columnMetadata != null)
				{
					if (IsImageColumn(columnMetadata) || IsFreeformOrModelAttachmentColumn(columnMetadata))
					{
						if (columnMetadata.ValueType == LiveDesignValueType.XML_IMAGE_SPOTFIRE_TYPE)
						{
							// Spotfire-type image URLs are built from the row's entity ID, so if
							// the entity column has no descriptor, none of these URLs is built.
							var entityIdColumn =
								_liveReportColumnsDescriptors.FirstOrDefault(d =>
									d.AddableColumnId == _entityIdColumn.Value.Id.ToString());

							if (entityIdColumn != null)
							{
								var entityIdColumnExportedName =
									_model.GetExportedColumnName(_entityIdColumn.Value, entityIdColumn);
								// The row must contain the entity column under its exported name,
								// or the dictionary indexer throws.
								var entityId = row[entityIdColumnExportedName];
								if (columnMetadata.ColumnType == AddableColumnType.COMPOUND_PRODUCT_UPLOADED_IMAGE ||
								    columnMetadata.ColumnType == AddableColumnType.TEXT_TO_IMAGE_RENDERING)
								{
									// The URL uses the column's own id, except for uploaded images
									// with a matching formula whose AddableId parses as an int; in
									// that case the formula's addable id is used.
									int formulaOrCombosColumnIdInt = columndMetadataIdInt;

									if (columnMetadata.ColumnType == AddableColumnType.COMPOUND_PRODUCT_UPLOADED_IMAGE)
									{
										var formula = _metadata.Metadata.Formulas.FirstOrDefault(c => c.Id == columnMetadataId);

										if (formula != null && int.TryParse(formula.AddableId, out var formulaAddableInt))
										{
											formulaOrCombosColumnIdInt = formulaAddableInt;
										}
									}

									return string.Format("{0}/livedesign/api/compounds/{1}/highlighted_substructure?format=svg&height=900&width=1200&addable_column_id={2}&imageExportOptions=show_stereo_annotation",
										liveDesignArg.LiveDesignServerUrl,
										entityId, formulaOrCombosColumnIdInt);
								}

								if (columnMetadata.ColumnType == AddableColumnType.BASIC_STRUCTURE_RENDERING
									|| columnMetadata.ColumnType == AddableColumnType.MOLECULE_DIFF_RENDERING)
								{
									// Only the first column named "Matched Scaffold" is examined,
									// because the loop breaks after it.
									foreach (var matchedScaffoldColumn in _metadata.Metadata.Columns.Where(c =>
										c.Value.ColumnType == AddableColumnType.MOLECULE_DIFF_RENDERING &&
										c.Value.ValueType == LiveDesignValueType.XML_IMAGE_SPOTFIRE_TYPE &&
										c.Value.Name == "Matched Scaffold"))
									{
										var matchedScaffoldDescriptor =
											_liveReportColumnsDescriptors.FirstOrDefault(d =>
												d.AddableColumnId == matchedScaffoldColumn.Value.Id.ToString());
										var matchedScaffoldColumnExportedName = _model.GetExportedColumnName(
											matchedScaffoldColumn.Value,
											matchedScaffoldDescriptor);
										var matchedScaffoldId = row[matchedScaffoldColumnExportedName];
										// A scaffold URL is built only for diff renderings with a
										// non-blank scaffold id in that row; basic renderings and
										// blank ids fall through to the later checks.
										if (!string.IsNullOrWhiteSpace(matchedScaffoldId) &&
										    columnMetadata.ColumnType == AddableColumnType.MOLECULE_DIFF_RENDERING)
										{
											return liveDesignArg.LiveDesignServerUrl +
												   "/livedesign/api/scaffolds/" + matchedScaffoldId +
												   "?format=svg&height=900&width=1200&bgcolor=FFFFFF&imageExportOptions=show_stereo_annotation";
										}

										break;
									}
								}
							}
						}

						// XML_IMAGE values are image ids, turned into an image URL on the server.
						if (columnMetadata.ValueType == LiveDesignValueType.XML_IMAGE)
						{
							return liveDesignArg.LiveDesignServerUrl + "/livedesign/api/image/" + colValue;
						}

						// Freeform and model attachment values are attachment ids, turned into an
						// attachment download URL.
						if (IsFreeformOrModelAttachmentColumn(columnMetadata))
						{
							return liveDesignArg.LiveDesignServerUrl + "/livedesign/api/attachment/" + colValue;
						}
					}
				}

				if (!string.IsNullOrWhiteSpace(columnMetadataId) && argument is LiveDesignSbdfWriterOutputArg && columnMetadata != null && IsThreedColumn(columnMetadata))
				{
					var valueFromBase = base.GetValueForColumn(colMetadata, colValue, argument, rowIndex,
						rowErrorsNotification, row, columns);
					// An invalid value from the base conversion is recognised by its type name and
					// returned as is, without the entity prefix.
					if (valueFromBase.ToString() == "Spotfire.Dxp.Data.Formats.Sbdf.SbdfValueType+InvalidHolder")
					{
						return valueFromBase;
					}

					string entityId = null;
					SbdfColumnMetadata entityIdColumnMetadata = null;
					// If several columns carry the entity marker, the last one wins; a row without
					// that column leaves entityId null, and the value is returned without a
					// prefix.
					foreach (var columnMetadataToCheck in columns)
					{
						if (columnMetadataToCheck.Value.TryGetProperty<string>(LiveDesignEntityColumnPropertyName,
							out string result) && result == "true")
						{
							entityId = row.TryGetValue(columnMetadataToCheck.Key, out string entityIdValue) ? entityIdValue : null;
							entityIdColumnMetadata = columnMetadataToCheck.Value;
						}
					}

					if (entityId != null && entityIdColumnMetadata != null)
					{
						// Gives "entity|value"; for example entity "42" and 3D value "7" give
						// "42|7".
						return entityId + SeparatorForThreedIdAndEntityId +
						       (valueFromBase != null ? valueFromBase.ToString() : null);
					}

					return valueFromBase;
				}
			}

			// Columns that were not rewritten above, including basic renderings without a scaffold
			// URL, get the base conversion.
			return base.GetValueForColumn(colMetadata, colValue, argument, rowIndex, rowErrorsNotification, row, columns);
		}
	}
}
