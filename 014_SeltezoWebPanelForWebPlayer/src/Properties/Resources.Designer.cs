namespace Seltezo.WebPanelForWebPlayer.Properties {
    /// <summary>
    ///   The add-in's images, read from its Resources.resx.
    /// </summary>
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("Seltezo.WebPanelForWebPlayer.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }
        
        internal static System.Drawing.Bitmap Seltezo {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("Seltezo")));
            }
        }
        
        internal static System.Drawing.Icon panel_icon {
            get {
                return ((System.Drawing.Icon)(ResourceManager.GetObject("panel_icon")));
            }
        }
    }
}
