namespace Seltezo.WebPanelForWebPlayer.Utils
{
    /// <summary>
    /// Both the New document and Show panel tools use these values as their menu path, so they
    /// appear under Seltezo &gt; Web panel [Beta].
    /// </summary>
    public static class Constants
    {
        public const string MenuCategory = "Seltezo";
        public const string SubMenuCategory = "Web panel [Beta]";
    }
}
