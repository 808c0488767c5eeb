/*
 * Common writer contract: a writer type label and a computed-properties switch.
 */
namespace Seltezo.MoleculeConverter.Common.Outputs
{
	public interface IWriterOutputArg
	{
		string WriterType { get; set; }
		bool WithComputedProperties { get; set; }
	}
}
