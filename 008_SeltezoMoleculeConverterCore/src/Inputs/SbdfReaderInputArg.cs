/*
 * Holds the SBDF file path and the molecule column name for the SBDF reader and checks them before
 * use. TryValidate stops at the first failed check: reader type, file existence, a non-blank
 * column name, and then the column's presence in the file's table metadata. The last check
 * requires opening the file and reading its header.
 */
using System;
using System.IO;
using System.Linq;
using Seltezo.MoleculeConverter.Common;
using Seltezo.MoleculeConverter.Common.Inputs;

using Spotfire.Dxp.Data.Formats.Sbdf;

namespace Seltezo.MoleculeConverter.Core.Inputs
{
    /// <summary>
    /// Sbdf Reader args.
    /// </summary>
    public class SbdfReaderInputArg : ReaderInputArg, ISbdfReaderInputArg, IReaderInputArg
    {
	    public SbdfReaderInputArg()
	    {
		    ReaderType = "SBDF";
	    }

	    /// <summary>
	    /// Sets ReaderType itself instead of chaining to the default constructor.
	    /// </summary>
	    public SbdfReaderInputArg(SbdfReaderInputArgDto dto)
	    {
		    ReaderType = "SBDF";
			SbdfFilePath = dto.SbdfFilePath;
			MoleculeColumnName = dto.MoleculeColumnName;
	    }

		/// <summary>
		/// Path to sbdf.
		/// </summary>
		public string SbdfFilePath { get; set; }
        /// <summary>
        /// The name of the column that contains the molecule.
        /// </summary>
        public string MoleculeColumnName { get; set; }

		/// <summary>
		/// Returns true only when no check assigned ex. Exceptions thrown while opening or reading
		/// the file are not caught and reach the caller.
		/// </summary>
		public override bool TryValidate(out Exception ex)
		{
			ex = null;
			if (ReaderType != "SBDF")
			{
				ex = new WrongReaderTypeException("SBDF");
			}
			else if (!File.Exists(SbdfFilePath))
			{
				ex = new FileNotFoundException("The SBDF file " + SbdfFilePath + " doesn't exists.");
			}
			else if (String.IsNullOrWhiteSpace(MoleculeColumnName))
			{
				ex = new ArgumentException("MoleculeColumnName can't be emmpty.");
			}
			else
			{
				using (FileStream fileStream = File.OpenRead(SbdfFilePath))
				using (BinaryReader binaryReader = new BinaryReader(fileStream))
				{
					SbdfFileHeader.Read(binaryReader);
					var sbdfTable = SbdfTableMetadata.Read(binaryReader);
					if (!sbdfTable.Columns.ToList().Exists(c => c.Name == MoleculeColumnName))
					{
						ex = new ArgumentException("Sbdf doesn't contain the column " + MoleculeColumnName +
						                           " that must contain the molecule");
					}
				}
			}

			return ex == null;
		}
    }
}
