// Stand-in for a workflow server computation: the row-by-row sum of the columns of an SBDF table
// (the host stand-in's SBDF layout, read and written with its Formats.Sbdf classes), as a table of
// one Real column; a row with a missing or non-numeric value gets a missing sum.
using System;
using System.Globalization;
using System.IO;
using Spotfire.Dxp.Data.Formats.Sbdf;

namespace WorkflowServer
{
    internal static class RowSum
    {
        internal static void Compute(string sourceFile, string resultFile)
        {
            using (var reader = new BinaryReader(File.OpenRead(sourceFile)))
            using (var writer = new BinaryWriter(File.Create(resultFile)))
            {
                SbdfFileHeader.Read(reader);
                SbdfTableMetadata source = SbdfTableMetadata.Read(reader);
                var builder = new SbdfTableMetadataBuilder();
                builder.AddColumn(new SbdfColumnMetadata("Sum", SbdfValueType.Double));
                SbdfTableMetadata result = builder.Build();
                SbdfFileHeader.WriteCurrentVersion(writer);
                result.Write(writer);
                using (var values = new SbdfTableReader(reader, source))
                using (var sums = new SbdfTableWriter(writer, result))
                {
                    int column = 0;
                    double? sum = 0;
                    foreach (object value in values.Values)
                    {
                        bool numeric = value is IConvertible && !(value is string) && !(value is DateTime) && !(value is bool);
                        sum = numeric && sum.HasValue ? sum + Convert.ToDouble(value, CultureInfo.InvariantCulture) : null;
                        if (++column == source.Columns.Count)
                        {
                            sums.AddValue(sum.HasValue ? sum.Value : SbdfValueType.Double.InvalidValue);
                            column = 0;
                            sum = 0;
                        }
                    }
                }
            }
        }
    }
}
