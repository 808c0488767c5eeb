/*
 * Reads molecules from a Spotfire SBDF file. The file header and table metadata are read first,
 * and the ContentType property of the molecule column selects an RDKit parser from _converters.
 * Cell values are then read one at a time in column order and regrouped into rows. Each row
 * becomes one molecule whose other columns are set as properties, with image columns left out.
 * When the molecule column has no ContentType, or one not found in _converters, no rows are read
 * and an empty list is returned.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using GraphMolWrap;
using Seltezo.MoleculeConverter.Common;
using Seltezo.MoleculeConverter.Common.Inputs;
using Newtonsoft.Json;
using Spotfire.Dxp.Data.Formats.Sbdf;

namespace Seltezo.MoleculeConverter.Core.Inputs
{
    /// <summary>
    /// Reader for SBDF files.
    /// </summary>
    [Export(typeof(IMoleculesReader))]
    [Export("SBDF", typeof(IMoleculesReader))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class SbdfReader : MoleculesReader
    {
        /// <summary>
        /// Maps a ContentType value to the RDKit parser for that text format; lookups are exact and
        /// case-sensitive because the dictionary uses the default string comparer.
        /// </summary>
        private static Dictionary<string, Func<string, RWMol>> _converters = new Dictionary<string, Func<string, RWMol>>()
		{
			{
				"chemical/x-mdl-sdfile",
				RWMol.MolFromMolBlock
			},
			{
				"chemical/x-mdl-molfile",
				RWMol.MolFromMolBlock
			},
			{
				"chemical/mdl-molfile-v3000",
				RWMol.MolFromMolBlock
			},
			{
				"chemical/x-mdl-molfile-v3000",
				RWMol.MolFromMolBlock
			},
			{
				"mol",
				RWMol.MolFromMolBlock
			},
			{
				"chemical/x-mol2",
				RWMol.MolFromMol2Block
			},
			{
				"chemical/x-daylight-smiles",
				RWMol.MolFromSmiles
			},
			{
				"chemical/smiles",
				RWMol.MolFromSmiles
			},
			{
				"chemical/x-smiles",
				RWMol.MolFromSmiles
			},
			{
				"smiles",
				RWMol.MolFromSmiles
			},
			{
				"chemical/x-inchi",
				(string s) => {
					// The InChI parser needs an ExtraInchiReturnValues to fill, and this object is
					// discarded after the call.
					var res = new ExtraInchiReturnValues();
					return RDKFuncs.InchiToMol(s, res);
				}
			}
		};


		/// <summary>
		/// Rejects blank input, deserializes it into SbdfReaderInputArg and delegates; TryValidate
		/// is not called on this path.
		/// </summary>
		public override async Task<List<ROMol>> ReadMolecules(string argumentsJsonStringified)

		{
			if (String.IsNullOrWhiteSpace(argumentsJsonStringified))
			{
				throw new ArgumentNullException("argumentsJsonStringified must not be empty and a SbdfReaderInputArg serialized");
			}

			var args = JsonConvert.DeserializeObject<SbdfReaderInputArg>(argumentsJsonStringified);
			if (args == null)
			{
				throw new ArgumentException("Argument file for reader " + argumentsJsonStringified + " is not a valid SbdfReaderInputArg. Please correct.");
			}

			return await ReadMolecules(args);
		}

		/// <summary>
		/// Replaces DefaultArgFile with a template that holds a default SbdfReaderInputArg.
		/// </summary>
		public override void CreateArgFile()
		{
			if (File.Exists(DefaultArgFile))
			{
				File.Delete(DefaultArgFile);
			}

			var args = new SbdfReaderInputArg();
			// Dump inputArgs as a json file
			File.WriteAllText(DefaultArgFile, JsonConvert.SerializeObject(args, Formatting.Indented));
		}

		public override async Task<List<ROMol>> ReadMolecules(IReaderInputArg input)
		{
			// This is a hard cast, so an argument of another type throws InvalidCastException. A
			// missing file surfaces as an exception from File.OpenRead.
			var args = (SbdfReaderInputArg) input;

			var molecules = new List<ROMol>();

			using (FileStream fileStream = File.OpenRead(args.SbdfFilePath))
			using (BinaryReader binaryReader = new BinaryReader(fileStream))
			{
				SbdfFileHeader.Read(binaryReader);
				var sbdfTable = SbdfTableMetadata.Read(binaryReader);
				// ToDictionary throws if two columns share a name, and the indexer below throws
				// KeyNotFoundException when MoleculeColumnName is not a column.
				var columnLookup = sbdfTable.Columns.ToDictionary(c => c.Name);
				var moleculeColumnMetadata = columnLookup[args.MoleculeColumnName];

				// We need to check ContentType metadata because maybe previously it was checked with the propertyEditorType or DataDefinition.Id in the first version of Knime nodes
				// but that depends on precomputed props from LiveDesign. That does not save us from that we now need to check ContentType in the SBDF to have any kind of compatiblity for the moment at least
				if (moleculeColumnMetadata.TryGetProperty("ContentType", out string contentType)
					&& !string.IsNullOrWhiteSpace(contentType)
					&& _converters.TryGetValue(contentType, out var converter))
				{
					using (SbdfTableReader sbdfTableReader = new SbdfTableReader(binaryReader, sbdfTable))
					{
						int currentColumn = 0;
						var row = new Dictionary<string, object>();
						object moleculeAsObject;
						// Values arrive one cell at a time, row after row, and the loop ends when
						// ReadValue yields null. A row is flushed when the next cell arrives after
						// every column is filled. With 3 columns, cells v1 to v3 fill the row; v4
						// then finds currentColumn at 3, so the row is converted and v4 starts a
						// new row at column 0.
						while ((moleculeAsObject = sbdfTableReader.ReadValue()) != null)
						{
							if (currentColumn >= sbdfTable.Columns.Count)
							{
								var moleculeAsObjectInRow = row[moleculeColumnMetadata.Name];
								var mol = GetMolFromObject(moleculeAsObjectInRow, converter, row, moleculeColumnMetadata, columnLookup);

								if (mol != null)
									molecules.Add(mol);

								currentColumn = 0;
								row = new Dictionary<string, object>();
							}

							SbdfColumnMetadata columnMetadata = sbdfTable.Columns[currentColumn];
							row[columnMetadata.Name] = moleculeAsObject;
							currentColumn++;
						}

						// The last row is never followed by another cell, so it is flushed after
						// the loop. With zero rows the row dictionary is empty and nothing is
						// flushed.
						if (row.Count > 0)
						{
							var lastMol = GetMolFromObject(row[moleculeColumnMetadata.Name], converter, row, moleculeColumnMetadata, columnLookup);
							if (lastMol != null)
								molecules.Add(lastMol);
						}
					}
				}
			}

			return molecules;
		}

		/// <summary>
		/// Parses the molecule cell with the chosen converter, then copies every other column of
		/// the row onto the molecule as a property. Double, Decimal and Float values become double
		/// properties, Int and Long values become int properties, and anything else becomes a
		/// string. A value that fails to parse falls back to a string, so a Long such as 5000000000
		/// is stored as text because it exceeds the int range.
		/// </summary>
		private RWMol GetMolFromObject(object moleculeAsObject, Func<string,RWMol> converter, Dictionary<string, object> row, SbdfColumnMetadata moleculeColumnMetadata, Dictionary<string,SbdfColumnMetadata> columnLookup)
		{
			var moleculeString = GetSbdfValueAsString(moleculeAsObject, moleculeColumnMetadata);
			// Parsers can return null for unparsable input, in which case null is returned
			// without setting properties.
			var mol = converter(moleculeString);
			if (mol == null)
			{
				return null;
			}
			foreach (var kvp in row.Where(p => p.Key != moleculeColumnMetadata.Name))
			{
				// Every row key comes from sbdfTable.Columns, so this lookup always finds an
				// entry.
				SbdfColumnMetadata columnMetadata = columnLookup[kvp.Key];
				// A column is skipped only when it has a ContentType starting with image and is
				// also Binary; any other column becomes a property.
				if (!columnMetadata.TryGetProperty("ContentType", out string cType) ||
				    !cType.StartsWith("image") ||
				    !Equals(columnMetadata.DataType, SbdfValueType.Binary))
				{
					if (Equals(SbdfValueType.Double, columnMetadata.DataType)
					    || Equals(SbdfValueType.Decimal, columnMetadata.DataType)
					    || Equals(SbdfValueType.Float, columnMetadata.DataType))
					{
						var propAsString = GetSbdfValueAsString(kvp.Value, columnMetadata);
						if (double.TryParse(propAsString, out var propAsDouble))
						{
							// Add as double
							mol.setDoubleProp(kvp.Key, propAsDouble);
						}
						else
						{
							// Add as string
							mol.setProp(kvp.Key, propAsString);
						}
					}
					else if (Equals(SbdfValueType.Int, columnMetadata.DataType)
					         || Equals(SbdfValueType.Long, columnMetadata.DataType))
					{
						var propAsString = GetSbdfValueAsString(kvp.Value, columnMetadata);
						if (int.TryParse(propAsString, out var propAsInt))
						{
							// Add as int
							mol.setIntProp(kvp.Key, propAsInt);
						}
						else
						{
							// Add as string
							mol.setProp(kvp.Key, propAsString);
						}
					}
					else
					{
						mol.setProp(kvp.Key, GetSbdfValueAsString(kvp.Value, columnMetadata));
					}
				}
			}

			return mol;
		}
		/// <summary>
		/// Binary cells are decoded as UTF-8 text. Other cells are compared with the type's
		/// InvalidValue using object ==, which is reference equality, and a match gives an empty
		/// string; otherwise ToString is used.
		/// </summary>
		private string GetSbdfValueAsString(object moleculeValueAsObject, SbdfColumnMetadata moleculeColumnMetadata)
		{
			string moleculeString;
			if (Equals(moleculeColumnMetadata.DataType, SbdfValueType.Binary))
			{
				moleculeString = System.Text.Encoding.UTF8.GetString((byte[])moleculeValueAsObject);
			}
			else if (moleculeValueAsObject == moleculeColumnMetadata.DataType.InvalidValue)
				moleculeString = string.Empty;
			else
				moleculeString = moleculeValueAsObject.ToString();
			return moleculeString;
		}

	}
}
