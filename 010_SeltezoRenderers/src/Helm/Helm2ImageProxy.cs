/*
 * Fetches a rendered HELM image from an HTTP service and returns it as a Base64 string, turning
 * SVG responses into PNG on the way. GetImageAsString builds the URL from the request and runs the
 * download and conversion on a background worker thread. The caller blocks on a ManualResetEvent
 * with a timeout. The worker passes back its result and any exception through captured locals, and
 * the caller rethrows that exception after the wait.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Net.Http;
using System.Threading;
using System.Xml;
using Seltezo.Renderers.Utils;
using Svg;
using Svg.Transforms;

namespace Seltezo.Renderers.Helm
{
    public class Helm2ImageProxy
    {
        private readonly string _helm2ImageUrl;
        private readonly HttpClient _httpClient;

        public Helm2ImageProxy(string helm2ImageUrl)
        {
            _helm2ImageUrl = helm2ImageUrl;
            _httpClient = new HttpClient();
        }


        /// <summary>
        /// contentType is set from request.UsePng before any network call, so it is filled even
        /// when the call fails. When the service returns SVG, the string holds PNG bytes while
        /// contentType stays the SVG type.
        /// </summary>
        public string GetImageAsString(HelmToImageRequest request, int? height, int? width, out string contentType)
        {
            var imgUrl = _helm2ImageUrl + "/" + request.GetUrlPart();
            contentType = request.UsePng ? ContentTypes.Png : ContentTypes.Svg;
            string imageAsString = String.Empty;

            // Set in the worker's finally block, so the wait ends on success, on any exception,
            // and when a failed response throws nothing.
            ManualResetEvent semaphore = new ManualResetEvent(false);
            Exception workerException = null;

            bool isSvgReturned = contentType == ContentTypes.Svg;
            Thread thread = new Thread(() =>
            {
                try
                {
                    // The blocking .Result calls stay on this worker thread, and any exception
                    // from them, including the AggregateException that .Result raises, ends up in
                    // workerException.
                    var response = _httpClient.GetAsync(imgUrl).Result;
                    if (response.IsSuccessStatusCode)
                    {
                        var result = response.Content.ReadAsByteArrayAsync().Result;
                        if (isSvgReturned)
                        {
                            var helmAsSvgDoc = new XmlDocument();
                            helmAsSvgDoc.LoadXml(System.Text.Encoding.UTF8.GetString(result));
                            var helmAsSvg = SvgDocument.Open(helmAsSvgDoc);
                            // Unless both height and width are given, the SVG is drawn at twice
                            // its own size. With both, the smaller ratio keeps the aspect: a
                            // 100x50 SVG with height 200 and width 300 gives min(200/50, 300/100)
                            // = 3, so a 300x150 bitmap.
                            float ratio = 2;
                            if (height != null && width != null)
                                ratio = Math.Min(height.Value / helmAsSvg.Height.Value, width.Value / helmAsSvg.Width.Value);
                            var imgHeight = helmAsSvg.Height.Value * ratio;
                            var imgWidth = helmAsSvg.Width.Value * ratio;
                            helmAsSvg.Width = new SvgUnit(SvgUnitType.Pixel, imgWidth);
                            helmAsSvg.Height = new SvgUnit(SvgUnitType.Pixel, imgHeight);
                            var svgTransformCollection = new SvgTransformCollection();
                            // The scale transform enlarges the drawn content to fill the new pixel
                            // width and height set above.
                            svgTransformCollection.Add(new SvgScale(ratio,ratio));

                            helmAsSvg.Transforms = svgTransformCollection;
                            using (var bitmap = new Bitmap((int)imgWidth, (int)imgHeight))
                            {
                                using (var graphics = Graphics.FromImage(bitmap))
                                {
                                    using (var imageFormats = new System.IO.MemoryStream())
                                    {
                                        graphics.SmoothingMode = SmoothingMode.Default;
                                        graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBilinear;
                                        graphics.PixelOffsetMode = PixelOffsetMode.HighQuality;
                                        
                                        helmAsSvg.Draw(graphics);
                                        
                                        // The PNG bytes replace the downloaded SVG bytes, so the
                                        // Base64 below encodes the raster image.
                                        bitmap.Save(imageFormats, ImageFormat.Png);
                                        result = imageFormats.ToArray();
                                    }
                                }
                            }
                        }

                        imageAsString = Convert.ToBase64String(result);
                    }
                    else
                    {
                        // A failed response with an empty body throws nothing, so the method
                        // returns an empty string.
                        var errorMsg = response.Content.ReadAsStringAsync().Result;
                        if (!string.IsNullOrEmpty(errorMsg))
                            throw new HelmToSvgException(errorMsg); //custom exception so that we'll give user the detail error from Helm2Image

                    }
                }
                catch (Exception ex)
                {
                    workerException = ex;
                }
                finally
                {
                    semaphore.Set();
                }
            })
            { Name = "Helm2ImageWorker_" + request.HelmNotation, IsBackground = true };


            thread.Start();
            // If the timeout elapses first, no exception is raised and the background worker keeps
            // running. The caller gets whatever imageAsString holds at that moment, normally
            // empty.
            semaphore.WaitOne(RendererContext.HelmRendererTimeoutInMs);
            if (workerException != null)
                throw workerException;
            return
             imageAsString;
        }

    }
}
