// Stands in for the host API: licensed functions. The licence manager grants none of them.
namespace Spotfire.Dxp.Framework.License
{
    public sealed class LicensedFunction
    {
        internal LicensedFunction(string product, string feature)
        {
            Product = product;
            Feature = feature;
        }

        internal string Product { get; }
        internal string Feature { get; }

        public string Name
        {
            get { return Feature; }
        }

        public string Id
        {
            get { return Product + "." + Feature; }
        }
    }

    public sealed class LicenseManager
    {
        public bool IsEnabled(LicensedFunction licensedFunction)
        {
            return false;
        }

        /// <summary>
        /// Whether a tool or panel with this licensed function, or with none, may run.
        /// </summary>
        internal bool IsGranted(LicensedFunction licensedFunction)
        {
            return licensedFunction == null || IsEnabled(licensedFunction);
        }
    }
}
