/*
 * Mutable per-user holder for the default content type affinity, shared by reference.
 */
namespace Seltezo.Renderers.Utils
{
    public class ContentTypeAffinityContainer
    {
        public ContentTypeAffinity DefaultContentTypeAffinity { get; set; }
    }
}
