/*
 * Job states; Created, listed first, is the default value 0.
 */
namespace Seltezo.MoleculeConverter.Common.Server
{
	public enum MoleculeConverterJobStatus
	{
		Created,
		Reading,
		Read,
		Writing,
		Written,
		Completed,
		Failed
	}
}
