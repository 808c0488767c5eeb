/*
 * Writes a row reader through the given data writer into a file of the given name in the temp
 * folder, overwriting any existing file, and returns that file's full path.
 */
using Spotfire.Dxp.Data;
using Spotfire.Dxp.Data.Export;
using System.IO;

namespace Seltezo.DataFunctionCore.Util
{
    public class DataTableExportWriter
    {
        public string WriteToTemp(DataRowReader rowReader, DataWriter writer, string p_filename)
        {
            string v_filename = p_filename;
            string v_tempPath = Path.Combine(Path.GetTempPath(), v_filename);
            FileStream v_tempExportFile = new System.IO.FileStream(v_tempPath, FileMode.Create);
            writer.Write(v_tempExportFile, rowReader);
            v_tempExportFile.Close();
            return v_tempPath;
        }
    }
}
