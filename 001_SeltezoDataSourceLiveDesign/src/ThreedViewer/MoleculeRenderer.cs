/*
 * Draws a fixed placeholder icon in string cells whose content type marks them as 3D values, along
 * with a tooltip asking the user to right-click to send the value to the 3D viewer. RenderCore
 * checks the value and its content type. GetSvgAsBitmapOfGivenSize then parses the embedded SVG
 * resource, scales it to fit the cell within Max3DIconSize, centers it and rasterizes it into a
 * bitmap the size of the cell. The cell's own string is never drawn. Any failure is logged and
 * shown as an error tooltip instead of an image.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Text;
using System.Xml;
using log4net;
using Spotfire.Dxp.Application.Extension;
using Spotfire.Dxp.Application.Visuals.ValueRenderers;
using Svg.Transforms;

namespace Seltezo.DataSource.LiveDesign.ThreedViewer
{
    public class MoleculeRenderer : CustomValueRenderer
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(MoleculeRenderer));
        public static readonly string ThreeDContentType = "image/seltezo-livedesign-threed";
        public const int Max3DIconSize = 70;

        /// <summary>
        /// Both checks must pass, so a 3D content type on a column that is not a string column is
        /// not treated as 3D.
        /// </summary>
        private bool IsThreeDColumn(ValueRendererArgs args)
        {
            return args.DataValue.DataType == Spotfire.Dxp.Data.DataType.String &&
                   args.DataValueProperties.ContentType == ThreeDContentType;
        }

        /// <summary>
        /// The SVG bytes are decoded as UTF-8 text and loaded into an XmlDocument first, so
        /// malformed XML throws here and is caught in RenderCore. The returned bitmap has the full
        /// cell size, and the icon covers only its centered part.
        /// </summary>
        private void GetSvgAsBitmapOfGivenSize(byte[] svg, int width, int height, int maxSize, out Image image)
        {
            var xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(Encoding.UTF8.GetString(svg));
            var svgDocument = Svg.SvgDocument.Open(xmlDoc);

            // 1 - Compute the ratio to scale image in the space
            var width1 = svgDocument.Width.Value;
            var height1 = svgDocument.Height.Value;
            float ratio;
            // Taking the smaller of the two axis ratios lets the whole icon fit the cell. Dividing
            // the int cell sizes by the float SVG sizes gives float division.
            ratio = Math.Min(height / height1, width / width1);
            if (width1 * ratio > maxSize || height1 * ratio > maxSize)
            {
                // Example: a 200x100 cell and a 50x50 SVG give ratio min(100/50, 200/50) = 2,
                // which means 100x100. That exceeds 70, so ratio becomes min(2, 70/50) = 1.4 and
                // the icon is 70x70.
                ratio = Math.Min(ratio, maxSize / Math.Max(width1, height1));
            }

            // 2 - Compute the size of the scaled image
            var width2 = width1 * ratio;
            var height2 = height1 * ratio;

            // 3 - Resize image to the good size
            svgDocument.Width = new Svg.SvgUnit(Svg.SvgUnitType.Pixel, width2);
            svgDocument.Height = new Svg.SvgUnit(Svg.SvgUnitType.Pixel, height2);

            // 4 - Parameters of the image
            var translateX = width / (float)2 - width2 / (float)2;
            var translateY = height / (float)2 - height2 / (float)2;

            // 5 - Building the transform with translations
            svgDocument.Transforms = new SvgTransformCollection
            {
                new SvgTranslate(translateX, translateY),
            };

            // The bitmap is passed to the caller through the out parameter. Only the Graphics
            // object is disposed here.
            var bitmap = new Bitmap(width, height);
            using (var graphics = Graphics.FromImage(bitmap))
            {
                graphics.SmoothingMode = SmoothingMode.Default;
                graphics.InterpolationMode = InterpolationMode.HighQualityBilinear;
                graphics.PixelOffsetMode = PixelOffsetMode.HighQuality;
                svgDocument.Draw(graphics, new System.Drawing.SizeF(width * 1.0f, height * 1.0f));
                image = bitmap;
            }
        }

        protected override void RenderCore(
            ValueRendererSettings rendererSettings,
            ValueRendererArgs args,
            ValueRendererResult renderingResult)
        {
            if (args.DataValue.HasValidValue)
            {
                try
                {
                    _ = args.DataValue.ValidValue;
                    if (IsThreeDColumn(args))
                    {
                        renderingResult.SetTooltip("Right click to send to the 3D viewer.");
                        GetSvgAsBitmapOfGivenSize(Properties.Resources._3dVizSVG, args.Width, args.Height, Max3DIconSize, out var image);
                        renderingResult.SetImage(image);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error("Error rendering 3D image placeholder", ex);
                    renderingResult.SetTooltip("Error rendering 3D image. See Spotfire log for details.");
                }
            }
            else
            {
                renderingResult.SetTooltip("No valid value.");
            }
        }
    }
}
