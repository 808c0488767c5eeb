/*
 * Renders a chemical structure held in a string or binary table cell as an image. RenderCore first
 * checks the license status and raises its warning notification at most once. It then reads the
 * cell as text and picks a conversion function from a dictionary keyed by the column's content
 * type. That function gets the text and options built from the cell size and the renderer
 * settings, and returns a base64 image string, or an empty string on failure. RenderCore decodes a
 * non-empty result into the result image and reports every other outcome as a tooltip.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using log4net;
using Newtonsoft.Json;
using Spotfire.Dxp.Application.Visuals.ValueRenderers;
using Spotfire.Dxp.Data;
using Spotfire.Dxp.Framework;
using Spotfire.Dxp.Framework.ApplicationModel;
using Spotfire.Dxp.Framework.Services;

using Stream = System.IO.Stream;
using System.IO;
using Seltezo.Framework.Workers.Isolated;
using Seltezo.RDKit.Common;
using Seltezo.RDKit.Client;
using Seltezo.Renderers.Helm;
using Seltezo.Renderers.Utils;
using ExtensionValueRenderer = Spotfire.Dxp.Application.Extension.CustomValueRenderer;

namespace Seltezo.Renderers
{
    public class MoleculeRenderer : ExtensionValueRenderer
    {
        /// <summary>
        /// Shared by all instances and used to log conversion and rendering failures with their
        /// exceptions.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(typeof(MoleculeRenderer));

        /// <summary>
        /// The strategies used to convert a molecule of a given content type to an image content type png.
        /// </summary>
        private readonly Dictionary<string, Func<string, ConverterOption, string>> _conversionStrategiesByContentType;

        /// <summary>
        /// Each call opens a new RDKit converter proxy, initializes it before converting and
        /// disposes it when the conversion returns or throws, so a proxy is never reused across
        /// calls.
        /// </summary>
        private readonly Func<string, ConverterOption, string> _fromMolToPng = (mol, options) =>
        {
            using (var rdkitService = new RdKitMoleculeToImageConverterProxy())
            {
                rdkitService.Init();
                return rdkitService.FromMolToPng(mol, options);
            }
        };

        /// <summary>
        /// Same per-call proxy lifetime as the molfile function, applied to SMILES text.
        /// </summary>
        private readonly Func<string, ConverterOption, string> _fromSmilesToPng = (smiles, options) =>
        {
            using (var rdkitService = new RdKitMoleculeToImageConverterProxy())
            {
                rdkitService.Init();
                return rdkitService.FromSmilesToPng(smiles, options);
            }
        };

        /// <summary>
        /// Same per-call proxy lifetime as the molfile function, applied to InChI strings.
        /// </summary>
        private readonly Func<string, ConverterOption, string> _fromInChiToPng = (inchi, options) =>
        {
            using (var rdkitService = new RdKitMoleculeToImageConverterProxy())
            {
                rdkitService.Init();
                return rdkitService.FromInChiToPng(inchi, options);
            }
        };

        /// <summary>
        /// Sends the HELM notation to the image service at RendererContext.Helm2ImageUrl. Height
        /// and width are passed as null when options or its ImageSize is null.
        /// </summary>
        private readonly Func<string, ConverterOption, string> _fromHelmToPng = (helm, options) =>
        {
            var proxy = new Helm2ImageProxy(RendererContext.Helm2ImageUrl);
            var request = new HelmToImageRequest
            {
                HelmNotation = helm
            };

            return proxy.GetImageAsString(request,
                options?.ImageSize?.Height,
                options?.ImageSize?.Width, out var format);
        };

        public MoleculeRenderer()
        {
            // Several content-type names map to the same function. Lookups use the dictionary's
            // default case-sensitive comparer on the exact key, so "SMILES" would not find the
            // "smiles" entry.
            _conversionStrategiesByContentType =
                new Dictionary<string, Func<string, ConverterOption, String>>
                {
                    {
                        "chemical/x-mdl-sdfile", (mol, options) =>
                        {
                            // SD file text is handled like a molfile and passed to FromMolToPng
                            // with its own proxy.
                            using (var rdkitService = new RdKitMoleculeToImageConverterProxy())
                            {
                                rdkitService.Init();
                                return rdkitService.FromMolToPng(mol, options);
                            }
                        }
                    },

                    {"chemical/x-mdl-molfile", _fromMolToPng},
                    {"chemical/mdl-molfile-v3000", _fromMolToPng},
                    {"chemical/x-mdl-molfile-v3000", _fromMolToPng},
                    {"mol", _fromMolToPng},

                    {"chemical/x-daylight-smiles", _fromSmilesToPng},
                    {"chemical/smiles", _fromSmilesToPng},
                    {"chemical/x-smiles", _fromSmilesToPng},
                    {"smiles", _fromSmilesToPng},

                    {"chemical/x-inchi", _fromInChiToPng},

                    {"chemical/x-helm", _fromHelmToPng },

                    { "chemical/x-seltezo-mol", (zalrerenMolAsJson, options) =>
                        {
                            // Expects JSON such as {"molBlock": "...", "highlightedAtoms":
                            // [{"indexes": [0, 1], "color": "red", "opacity": 0.5}]}. Any
                            // exception here is logged with the raw input and leads to the
                            // empty-string return, which RenderCore reports as empty content. This
                            // includes malformed JSON and the literal null, which deserializes to
                            // null and fails on the first member access.
                            try
                            {
                                var zalrerenMol = JsonConvert.DeserializeObject<ZalrerenMolecule>(zalrerenMolAsJson);
                                using (var rdkitService = new RdKitMoleculeToImageConverterProxy())
                                {
                                    rdkitService.Init();
                                    // Apply highlights if provided
                                    if (zalrerenMol.HighlightedAtoms != null && zalrerenMol.HighlightedAtoms.Count > 0)
                                    {
                                        // RenderCore always passes non-null options; this fallback
                                        // keeps the function usable when it is called with null.
                                        options = options ?? new ConverterOption();
                                        // Each JSON group becomes one RDKit highlight group.
                                        // Repeated indexes within a group collapse into one entry
                                        // in the HashSet.
                                        options.HighlightedAtoms = zalrerenMol.HighlightedAtoms.Select(hg => 
                                        {
                                            // Parse color from hex or default
                                            var color = string.IsNullOrWhiteSpace(hg.Color) 
                                                ? Color.FromArgb(options.DefaultColorAsArgb) 
                                                : RDKit.Common.HighlightGroup.GetColorFromString(hg.Color);
                                            
                                            // Apply opacity if it lies in (0, 1]
                                            if (hg.Opacity > 0 && hg.Opacity <= 1.0)
                                            {
                                                // The opacity replaces the color's own alpha. For
                                                // example, 0.5 gives (int)127.5 = 127 and 1.0 gives
                                                // 255. Zero, negative values or values above 1 keep
                                                // the alpha of the parsed or default color.
                                                color = Color.FromArgb((int)(hg.Opacity * 255), color.R, color.G, color.B);
                                            }
                                            
                                            return new RDKit.Common.HighlightGroup
                                            {
                                                Indexes = new HashSet<int>(hg.Indexes),
                                                ColorAsArgb = color.ToArgb()
                                            };
                                        }).ToList();
                                    }

                                    if (zalrerenMol.HighlightedBonds != null && zalrerenMol.HighlightedBonds.Count > 0)
                                    {
                                        options = options ?? new ConverterOption();
                                        // Bonds use the same color and opacity mapping as atoms
                                        // and are written into HighlightedBonds.
                                        options.HighlightedBonds = zalrerenMol.HighlightedBonds.Select(hg => 
                                        {
                                            // Parse color from hex or default
                                            var color = string.IsNullOrWhiteSpace(hg.Color) 
                                                ? Color.FromArgb(options.DefaultColorAsArgb) 
                                                : RDKit.Common.HighlightGroup.GetColorFromString(hg.Color);
                                            
                                            // Apply opacity if it lies in (0, 1]
                                            if (hg.Opacity > 0 && hg.Opacity <= 1.0)
                                            {
                                                color = Color.FromArgb((int)(hg.Opacity * 255), color.R, color.G, color.B);
                                            }
                                            
                                            return new RDKit.Common.HighlightGroup
                                            {
                                                Indexes = new HashSet<int>(hg.Indexes),
                                                ColorAsArgb = color.ToArgb()
                                            };
                                        }).ToList();
                                    }

                                    // Without a MolBlock nothing is drawn, even when highlights
                                    // were given, and control falls through to the empty-string
                                    // return.
                                    if (!string.IsNullOrWhiteSpace(zalrerenMol.MolBlock))
                                    {
                                        return rdkitService.FromMolToPng(zalrerenMol.MolBlock, options);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Logger.Error("zalrerenMolAsJson: " + zalrerenMolAsJson + "\nNot a ZALREREN molecule format.", ex);
                            }

                            return string.Empty;
                        }
                    }
                };
        }

        /// <summary>
        /// Gets the conversion strategy based on the raw content type provided.
        /// </summary>
        /// <param name="contentType">The raw content type.</param>
        /// <returns>The conversion strategy for that kind of raw content type string or null if not supported.</returns>
        private Func<string, ConverterOption, string> GetConversionStrategiesByContentType(string contentType)
        {
            // A null content type makes TryGetValue throw ArgumentNullException, which
            // RenderCore's general catch turns into the generic error tooltip.
            if (_conversionStrategiesByContentType.TryGetValue(contentType, out var converterFunction))
            {
                return converterFunction;
            }

            return null;
        }

        protected override void RenderCore(ValueRendererSettings rendererSettings, ValueRendererArgs args, ValueRendererResult renderingResult)
        {
            var moleculeRendererSettings = rendererSettings as MoleculeRendererSettings;
            // The license is checked on every render. An invalid license stops rendering and shows
            // its message as the tooltip.
            var licenseStatus = RendererContext.GetLicenseStatus(rendererSettings);
            var notifier = rendererSettings.GetService<NotificationService>();
            if (!licenseStatus.IsOk)
            {
                renderingResult.SetTooltip(licenseStatus.Message);
                // The notification is posted on the application thread. The check, lock and
                // re-check on licenseStatus let concurrent render threads queue at most one
                // warning per status object.
                rendererSettings.GetService<ApplicationThread>().InvokeAsynchronously(() =>
                {
                    if (!licenseStatus.Displayed)
                    {
                        lock (licenseStatus)
                        {
                            if (!licenseStatus.Displayed)
                            {
                                licenseStatus.Displayed = true;
                                notifier.AddWarningNotification("Seltezo Renderers",
                                    "Seltezo renderers license needs attention.",
                                   licenseStatus.Message);
                            }
                        }
                    }
                });
                return;
            }
            else if (!string.IsNullOrWhiteSpace(licenseStatus.Message) && !licenseStatus.Displayed)
            {
                // A valid license that still carries a message warns once the same way, but
                // rendering continues below.
                rendererSettings.GetService<ApplicationThread>().InvokeAsynchronously(() =>
                {
                    if (!licenseStatus.Displayed)
                    {
                        lock (licenseStatus)
                        {
                            if (!licenseStatus.Displayed)
                            {
                                licenseStatus.Displayed = true;
                                notifier.AddWarningNotification("Seltezo Renderers",
                                    "Seltezo renderers license needs attention.",
                                    licenseStatus.Message);
                            }
                        }
                    }
                });
            }

            if (args.DataValue.HasValidValue)
            {
                try
                {
                    var valueHolder = args.DataValue.ValidValue;
                    string raw;
                    // Binary cells are decoded as text by StreamReader, which defaults to UTF-8
                    // and follows a byte-order mark. Other data types are rejected with a tooltip.
                    if (args.DataValue.DataType == DataType.Binary && valueHolder is BinaryLargeObject blob)
                    {
                        using (Stream blobStream = blob.GetByteStream())
                        using (var streamReader = new StreamReader(blobStream))
                        {
                            raw = streamReader.ReadToEnd();
                        }
                    }
                    else if (args.DataValue.DataType == DataType.String)
                    {
                        // "as" yields null for a non-string value, which the check below treats as
                        // empty content.
                        raw = valueHolder as String;
                    }
                    else
                    {
                        renderingResult.SetTooltip(string.Format($"Unsupported data type: {args.DataValue.DataType}"));
                        return;
                    }

                    var conversionStrategy =
                        GetConversionStrategiesByContentType(args.DataValueProperties.ContentType);
                    if (conversionStrategy != null && !String.IsNullOrWhiteSpace(raw))
                    {
                        // The cell's pixel width and height become the requested image size.
                        var options = new ConverterOption
                        {
                            ImageSize = new ImageSize
                            {
                                Width = args.Width,
                                Height = args.Height
                            }
                        };
                        // When the settings are not MoleculeRendererSettings, the ConverterOption
                        // defaults are kept for all three values.
                        options.DefaultColorAsArgb = moleculeRendererSettings?.DefaultColorAsArgb ?? options.DefaultColorAsArgb;
                        options.TransparentBackground = moleculeRendererSettings?.TransparentBackground ?? options.TransparentBackground;
                        options.ShowHighlights = moleculeRendererSettings?.ShowHighLights ?? options.ShowHighlights;
                        var base64Raw = conversionStrategy(raw, options);
                        if (!string.IsNullOrWhiteSpace(base64Raw))
                        {
                            // FromBase64String throws on malformed text, and the general catch
                            // reports that as a rendering error.
                            var buffer = Convert.FromBase64String(base64Raw);
                            using (var stream = new MemoryStream(buffer))
                            {
                                var image = Image.FromStream(stream);
                                renderingResult.SetImage(image);
                            }
                        }
                        else
                        {
                            renderingResult.SetTooltip("Molecule content is empty.");
                        }
                    }
                    else
                    {
                        // Both tooltips can be set on one call: with an unsupported content type
                        // and empty text, the empty-content tooltip is set last.
                        if (conversionStrategy == null)
                        {
                            renderingResult.SetTooltip("Unsupported content type: " + args.DataValueProperties.ContentType);
                        }

                        if (String.IsNullOrWhiteSpace(raw))
                        {
                            renderingResult.SetTooltip("Molecule content is empty.");
                        }
                    }
                }
                catch (HelmToSvgException ex)
                {
                    // HELM service failures show their own message as the tooltip. Any other
                    // exception gets a generic tooltip pointing to the log.
                    Logger.Error("Error rendering molecule", ex);
                    if (!string.IsNullOrWhiteSpace(ex.Message))
                    {
                        renderingResult.SetTooltip($"{ex.Message}");
                    }
                    else
                    {
                        renderingResult.SetTooltip("Unknown error while rendering Svg from molecule.");
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error("Error rendering molecule", ex);
                    renderingResult.SetTooltip("Error rendering molecule. See Spotfire log for details.");
                }
            }
            else
            {
                renderingResult.SetTooltip("No valid value.");
            }
        }
    }
}
