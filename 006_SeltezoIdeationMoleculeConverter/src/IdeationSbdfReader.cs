/*
 * Reads an SBDF table and turns each row into an RDKit molecule. The named molecule column is
 * parsed with a converter chosen by its ContentType, and the row's other non-image columns become
 * molecule properties. The whole table is read into memory as one dictionary per row. Rows are
 * then converted in parallel into an array indexed by row, so output order follows file order.
 * Rows that fail to convert are dropped. Column names and text values can have characters escaped,
 * based on the input's ExtraCharactersToEscape list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Seltezo.Ideation.MoleculeConverter.Common;
using Seltezo.MoleculeConverter.Common.Inputs;
using Seltezo.MoleculeConverter.Core.Inputs;
using GraphMolWrap;
using Newtonsoft.Json;
using Spotfire.Dxp.Data.Formats.Sbdf;

namespace Seltezo.Ideation.MoleculeConverter.Core
{
    public class IdeationSbdfReader : SbdfReader
    {
        /// <summary>
        /// Replaces any existing argument file with a JSON dump of a default
        /// IdeationSbdfReaderInputArg. In that default, the escape list is empty.
        /// </summary>
        public override void CreateArgFile()
        {
            if (File.Exists(DefaultArgFile))
                File.Delete(DefaultArgFile);

            var inputArg = new IdeationSbdfReaderInputArg();

            File.WriteAllText(DefaultArgFile, JsonConvert.SerializeObject(inputArg, Formatting.Indented));
        }

        /// <summary>
        /// Contains no await, so the whole read and conversion run on the calling thread before the
        /// returned task completes. The input must be an IdeationSbdfReaderInputArg, otherwise the
        /// cast throws.
        /// </summary>
        public override async Task<List<ROMol>> ReadMolecules(IReaderInputArg input)
        {
            var inputArg = (IdeationSbdfReaderInputArg)input;
            using (var fs = File.OpenRead(inputArg.SbdfFilePath))
            using (var br = new BinaryReader(fs))
            {
                // 1) Read file header & table metadata
                var _ = SbdfFileHeader.Read(br);
                var tableMetadata = SbdfTableMetadata.Read(br);

                // 2) Pick out the column to parse as a molecule
                var moleculeColumnMetadata = tableMetadata.Columns.First(c => c.Name == inputArg.MoleculeColumnName);
                // A missing, blank or unmapped ContentType yields an empty list rather than an
                // error.
                if (!moleculeColumnMetadata.TryGetProperty("ContentType", out string contentType)
                    || string.IsNullOrWhiteSpace(contentType)
                    || !Converters.TryGetValue(contentType, out var converter))
                {
                    // no valid molecule column → return empty list
                    return new List<ROMol>();
                }

                // 3) Prepare lookup tables for all other columns
                var columnsByName = tableMetadata.Columns.ToDictionary(c => c.Name);
                var imageColumns = new HashSet<string>();
                var sanitizedColumnNames = new Dictionary<string, string>();
                foreach (var colMeta in tableMetadata.Columns)
                {
                    if (colMeta.Name == moleculeColumnMetadata.Name)
                        continue;

                    // Binary columns whose ContentType starts with "image" are later skipped
                    // entirely. Every other non-molecule column gets a sanitized property name.
                    if (colMeta.TryGetProperty("ContentType", out string colType)
                        && colType.StartsWith("image")
                        && Equals(colMeta.DataType, SbdfValueType.Binary))
                    {
                        imageColumns.Add(colMeta.Name);
                    }
                    else
                    {
                        sanitizedColumnNames[colMeta.Name] =
                            SanitizeStringForRdkit(colMeta.Name, inputArg.ExtraCharactersToEscape);
                    }
                }

                // 4) Read the ENTIRE table into memory
                var allRows = new List<Dictionary<string, object>>();
                using (var reader = new SbdfTableReader(br, tableMetadata))
                {
                    int columnIndex = 0;
                    var rowDict = new Dictionary<string, object>(tableMetadata.Columns.Count);

                    object value;
                    // Values arrive one at a time and are assigned to columns in order, and
                    // reading stops at the first null. For example, with 3 columns and 6 values,
                    // the first row is stored when the fourth value arrives, and the second row is
                    // added after the loop.
                    do
                    {
                        value = reader.ReadValue();
                        if (value != null)
                        {
                            // if this is the first column in a new row, start a new row dict
                            if (columnIndex >= tableMetadata.Columns.Count)
                            {
                                // that means tableMetadata.Columns.Count was reached: we just finished a row
                                allRows.Add(rowDict);
                                columnIndex = 0;
                                rowDict = new Dictionary<string, object>(tableMetadata.Columns.Count);
                            }

                            var colMeta = tableMetadata.Columns[columnIndex];
                            rowDict[colMeta.Name] = value;
                            columnIndex++;
                        }
                    } while (value != null);

                    // add the final partial row (should have exactly Columns.Count entries)
                    if (rowDict.Count > 0)
                        allRows.Add(rowDict);
                }

                // Leaves one core free when there are more than two. For example, 8 cores give 7
                // workers, while 2 cores give 2 and 1 core gives 1.
                int maxConcurrency = (Environment.ProcessorCount > 2) ? Environment.ProcessorCount - 1 : Environment.ProcessorCount;
                var parOptions = new ParallelOptions { MaxDegreeOfParallelism = maxConcurrency };
                var molecules = new ROMol[allRows.Count];

                Parallel.For(0, allRows.Count, parOptions, rowIndex =>
                {
                    var row = allRows[rowIndex];
                    var molSource = row[moleculeColumnMetadata.Name];
                    var romol = GetMolFromObject(
                        molSource,
                        converter,
                        row,
                        moleculeColumnMetadata,
                        columnsByName,
                        imageColumns,
                        sanitizedColumnNames,
                        inputArg);
                    // Each iteration writes only its own slot, so the array needs no locking and
                    // keeps row order.
                    molecules[rowIndex] = romol;
                });

                var filtered = new List<ROMol>(allRows.Count);
                foreach (var mol in molecules)
                {
                    // skip nulls if any; this preserves original ordering
                    if (mol != null)
                        filtered.Add(mol);
                }
                return filtered;
            }
        }

        /// <summary>
        /// Returns null when the converter cannot parse the molecule text. Otherwise the molecule
        /// gets one property per non-image column, keyed by the sanitized column name.
        /// </summary>
        RWMol GetMolFromObject(object moleculeAsObject, Func<string, RWMol> converter,
            Dictionary<string, object> row, SbdfColumnMetadata moleculeColumnMetadata,
            Dictionary<string, SbdfColumnMetadata> columnsByName, HashSet<string> imageColumns,
            Dictionary<string, string> sanitizedColumnNames, IdeationSbdfReaderInputArg inputArg)
        {
            // Binary columns and invalid-marker values go through GetSbdfValueAsString. Other
            // valid values use ToString directly, so molecule text from non-binary columns is
            // never escaped.
            string moleculeAsString = Equals(moleculeColumnMetadata.DataType, SbdfValueType.Binary)
                || moleculeAsObject == moleculeColumnMetadata.DataType.InvalidValue
                ? GetSbdfValueAsString(moleculeAsObject, moleculeColumnMetadata, inputArg)
                : moleculeAsObject.ToString();
            RWMol mol = converter(moleculeAsString);
            if (mol == null)
                return mol;

            foreach (var kvp in row)
            {
                // Skip molecule column and image-typed columns
                if (kvp.Key == moleculeColumnMetadata.Name || imageColumns.Contains(kvp.Key))
                    continue;

                var colMeta = columnsByName[kvp.Key];
                var sanitizedKey = sanitizedColumnNames[kvp.Key];

                if (Equals(SbdfValueType.Double, colMeta.DataType)
                    || Equals(SbdfValueType.Decimal, colMeta.DataType)
                    || Equals(SbdfValueType.Float, colMeta.DataType))
                {
                    var raw = GetSbdfValueAsString(kvp.Value, colMeta, inputArg);
                    if (double.TryParse(raw, out var d))
                        mol.setDoubleProp(sanitizedKey, d);
                    else
                        mol.setProp(sanitizedKey, raw);
                }
                else if (Equals(SbdfValueType.Int, colMeta.DataType)
                    || Equals(SbdfValueType.Long, colMeta.DataType))
                {
                    var raw = GetSbdfValueAsString(kvp.Value, colMeta, inputArg);
                    // Long values are parsed as int, so a value outside the int range fails
                    // TryParse and is stored as text.
                    if (int.TryParse(raw, out var i))
                        mol.setIntProp(sanitizedKey, i);
                    else
                        mol.setProp(sanitizedKey, raw);
                }
                else
                {
                    // default → treat as text
                    mol.setProp(sanitizedKey,
                        GetSbdfValueAsString(kvp.Value, colMeta, inputArg));
                }
            }
            return mol;
        }

        /// <summary>
        /// Returns "" for the column type's invalid-value marker. Binary values are decoded as
        /// UTF-8, or give "" if they are not a byte array. All other values are escaped with
        /// ToString.
        /// </summary>
        protected virtual string GetSbdfValueAsString(object moleculeValueAsObject, SbdfColumnMetadata moleculeColumnMetadata, IdeationSbdfReaderInputArg inputArg)
        {
            if (moleculeValueAsObject == moleculeColumnMetadata.DataType.InvalidValue)
                return string.Empty;
            return Equals(moleculeColumnMetadata.DataType, SbdfValueType.Binary) ?
                moleculeValueAsObject is byte[] bytes ? System.Text.Encoding.UTF8.GetString(bytes) : string.Empty
                : SanitizeStringForRdkit(moleculeValueAsObject.ToString(), inputArg.ExtraCharactersToEscape);
        }

        protected virtual string SanitizeStringForRdkit(string fieldName, List<char> forbiddenCharacters)
        {
            if (forbiddenCharacters.Count == 0)
                return fieldName;

            var sb = new System.Text.StringBuilder(fieldName.Length);
            foreach (var c in fieldName)
            {
                if (forbiddenCharacters.Contains(c))
                    sb.AppendFormat("\\u{0:X4}", (int)c);
                else
                    sb.Append(c);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Keys are matched exactly and case-sensitively against the molecule column's ContentType.
        /// The field is protected, so derived readers can add formats.
        /// </summary>
        protected readonly Dictionary<string, Func<string, RWMol>> Converters = new Dictionary<string, Func<string, RWMol>>()
        {
            {"chemical/x-mdl-sdfile", RWMol.MolFromMolBlock},
            {"chemical/x-mdl-molfile", RWMol.MolFromMolBlock},
            {"chemical/mdl-molfile-v3000", RWMol.MolFromMolBlock},
            {"chemical/x-mdl-molfile-v3000", RWMol.MolFromMolBlock},
            {"mol", RWMol.MolFromMolBlock},
            {"chemical/x-mol2", RWMol.MolFromMol2Block},
            {"chemical/x-daylight-smiles", RWMol.MolFromSmiles},
            {"chemical/smiles", RWMol.MolFromSmiles},
            {"chemical/x-smiles", RWMol.MolFromSmiles},
            {"smiles", RWMol.MolFromSmiles},
            {"chemical/x-inchi", s => {
                // A fresh ExtraInchiReturnValues is made for each call, so parallel rows share no
                // state. Its contents are discarded.
                var extraInchiReturnValues = new ExtraInchiReturnValues();
                return RDKFuncs.InchiToMol(s, extraInchiReturnValues);
            }},
        };
    }
}
