// Stands in for the host API: what a value renderer is given (its settings, the value with the
// properties of its column, the cell size) and what it hands back (an image and a tooltip).
using System;
using System.Drawing;
using Spotfire.Dxp.Data;
using Spotfire.Dxp.Framework.DocumentModel;

namespace Spotfire.Dxp.Application.Visuals.ValueRenderers
{
    [Serializable]
    public abstract class ValueRendererSettings : DocumentNode, IServiceProvider
    {
        protected ValueRendererSettings()
        {
        }

        protected ValueRendererSettings(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }

        object IServiceProvider.GetService(Type serviceType)
        {
            return Services?.GetService(serviceType);
        }
    }

    public sealed class ValueRendererArgs
    {
        internal ValueRendererArgs(DataValue dataValue, DataValueProperties dataValueProperties, int width, int height)
        {
            DataValue = dataValue;
            DataValueProperties = dataValueProperties;
            Width = width;
            Height = height;
        }

        public DataValue DataValue { get; }
        public DataValueProperties DataValueProperties { get; }
        public int Width { get; }
        public int Height { get; }
    }

    public sealed class ValueRendererResult
    {
        internal Image Image { get; private set; }
        internal string Tooltip { get; private set; }

        /// <summary>
        /// The image is copied, so the caller may dispose what it was read from.
        /// </summary>
        public void SetImage(Image image)
        {
            Image = new Bitmap(image);
        }

        public void SetTooltip(string tooltip)
        {
            Tooltip = tooltip;
        }
    }
}
