namespace Seltezo.Sketcher.Panel.Util
{
    /// <summary>
    /// Defines strings for common menu names.
    /// </summary>
    public static class MenuHelpers
    {
        /// <summary>
        /// The name of the Custom Company menu. All the company's add-ins usually create menu actions under this menu name.
        /// </summary>
        /// <remarks>
        /// <para>
        /// If you need to create another company menu, consider adding an equivalent string constant for it in
        /// this class.
        /// </para>
        /// </remarks>
        public static readonly string CompanyMenuName = "Seltezo";
    }
}
