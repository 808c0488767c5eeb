/*
 * Names the two result file formats, SBDF and STDF.
 */
namespace Seltezo.DataFunctionCore
{
    public enum ResultFormat
    {
        SBDF,
        STDF
    }
}
