/*
 * Log severities; Debug is numbered 3, after Error at 2.
 */
namespace Seltezo.MoleculeConverter.Common
{
	public enum LogMessageLevel
	{
		Info = 0,
		Warning = 1,
		Error = 2,
		Debug = 3
	}
}
