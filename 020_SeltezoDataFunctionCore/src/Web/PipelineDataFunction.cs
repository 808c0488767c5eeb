// The Method/* files import this namespace, the place of a web service reference that no file
// takes a type from; it holds only this marker so that the imports resolve.
namespace Seltezo.DataFunction.Web.PipelineDataFunction
{
    internal static class NamespaceMarker
    {
    }
}
