// Stands in for the host API: the menu a tool is shown under.
namespace Spotfire.Dxp.Application
{
    public sealed class MenuCategory
    {
        private MenuCategory(string[] path)
        {
            Path = path;
        }

        internal string[] Path { get; }

        /// <summary>
        /// The Tools menu.
        /// </summary>
        public static readonly MenuCategory Default = new MenuCategory(new[] { "Tools" });

        public static MenuCategory CreateCustom(params string[] path)
        {
            return new MenuCategory(path);
        }
    }
}
