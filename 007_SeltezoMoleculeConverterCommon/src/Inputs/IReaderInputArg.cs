/*
 * Reader argument contracts: ReaderType holds the reader label, and the SBDF and SDF variants add
 * a file path; the SBDF variant also adds a molecule column name.
 */
namespace Seltezo.MoleculeConverter.Common.Inputs
{
	public interface IReaderInputArg
	{
		string ReaderType { get; set; }
	}

	public interface ISbdfReaderInputArg : IReaderInputArg
	{
		string SbdfFilePath { get; set; }
		string MoleculeColumnName { get; set; }
	}

	public interface ISdfReaderInputArg : IReaderInputArg
	{
		string SdfFilePath { get; set; }
	}

}
