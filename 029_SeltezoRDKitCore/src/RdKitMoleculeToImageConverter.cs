/*
 * Renders molecules given as a molfile, SMILES, InChI or HELM into SVG, and optionally into PNG
 * returned as base64 text. Every input format is parsed to an RWMol and handed to
 * ConvertMoleculeToSvg. That method fills in a default size and default highlight groups,
 * configures RDKit's drawing options, shifts 1-based highlight indexes to 0-based ones, blends the
 * colours of overlapping groups and draws the molecule. SanitizeSvg then moves each inline style
 * into a generated CSS class and splits alpha out of fill colours. The PNG methods render that SVG
 * at double size and scale it down. The options object a caller passes in is modified (ImageSize
 * and the highlight lists), so reusing it carries those values into later calls.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using Seltezo.RDKit.Common;
using Seltezo.RDKit.Common.Utils;
using Seltezo.RDKit.Core.Utils;
using Seltezo.Framework.Workers.Isolated;
using GraphMolWrap;
using HtmlAgilityPack;
using Svg;

namespace Seltezo.RDKit.Core
{
    /// <summary>
    /// Every public conversion method creates its own RWMol, and no shared state is kept between
    /// calls except the flag set by Dispose.
    /// </summary>
    public class RdKitMoleculeToImageConverter : MarshalByRefObject, IRdKitMoleculeToImageConverter
    {
        /// <summary>
        /// Set by Dispose and not read anywhere else.
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// Only the molfile path reads highlight metadata straight from the caller's text, before
        /// any SGroup lines are removed.
        /// </summary>
        public string FromMolToSvg(string moleculeInMolBlockFormat, ConverterOption options = null)
        {
            MolBlockMetadata metadata = new MolBlockMetadata(moleculeInMolBlockFormat);
            options = options ?? new ConverterOption();


            // Highlights stored in the molfile are used only when highlighting is on and the
            // caller supplied no groups of that kind, so caller-supplied groups always take
            // precedence. Groups built here get options.DefaultColorAsArgb.
            if (options.ShowHighlights)
            {
                if (options.HighlightedAtoms == null || options.HighlightedAtoms.Count == 0)
                {
                    if (metadata.HighlightAtoms.Count > 0)
                    {
                        HighlightGroup highlightGroup = new HighlightGroup(metadata.HighlightAtoms.ToList())
                        {
                            ColorAsArgb = options.DefaultColorAsArgb
                        };
                        options.HighlightedAtoms = new List<HighlightGroup>
                        {
                            highlightGroup
                        };
                    }
                }

                if (options.HighlightedBonds == null || options.HighlightedBonds.Count == 0)
                {
                    if (metadata.HighlightBonds.Count > 0)
                    {
                        HighlightGroup highlightGroup = new HighlightGroup(metadata.HighlightBonds.ToList())
                        {
                            ColorAsArgb = options.DefaultColorAsArgb
                        };
                        options.HighlightedBonds = new List<HighlightGroup>
                        {
                            highlightGroup
                        };
                    }
                }
            }

            // By the molfile layout, the fourth line is the counts line that carries the V2000 or
            // V3000 tag. Text with fewer than four lines yields an empty string here, so no lines
            // are stripped.
            string[] lines = moleculeInMolBlockFormat.Split('\n');
            string numbersLine = lines.Length > 3 ? lines[3] : string.Empty;

            // Stripping applies only to V2000 text when ShowSGroups is false. The pattern drops
            // every line that starts with "M", optional whitespace, then "SDI". The remaining
            // lines are rejoined with AppendLine, so their line endings come from the environment.
            if (!options.ShowSGroups && numbersLine.ToLower().Contains("v2000"))
            {
                // Here we remove the SGroups that are not supported by RDKit so they don't annoy the SVG output.
                Regex sGroupsRgx = new Regex(@"^M\s*SDI.+", RegexOptions.Multiline);

                StringBuilder moleculeInMolBlockFormatBuilder = new StringBuilder();
                foreach (string line in moleculeInMolBlockFormat.Split('\n'))
                {
                    if (!sGroupsRgx.IsMatch(line))
                    {
                        moleculeInMolBlockFormatBuilder.AppendLine(line);
                    }
                }

                moleculeInMolBlockFormat = moleculeInMolBlockFormatBuilder.ToString();
            }

            // Parsing happens after stripping, so RDKit never sees the removed SDI lines.
            RWMol molecule = RWMol.MolFromMolBlock(moleculeInMolBlockFormat);
            return ConvertMoleculeToSvg(options, molecule);
        }

        /// <summary>
        /// Unlike the molfile path, no metadata is read from the input here. Default highlights
        /// come only from the molblock that ConvertMoleculeToSvg regenerates.
        /// </summary>
        public string FromSmilesToSvg(string moleculeInSmilesFormat, ConverterOption options = null)
        {
            RWMol molecule = RWMol.MolFromSmiles(moleculeInSmilesFormat);
            return ConvertMoleculeToSvg(options, molecule);
        }

        /// <summary>
        /// The same options instance is passed to both steps. When it is not null,
        /// ConvertMoleculeToSvg has already stored a size in it, which the PNG step then reuses.
        /// When it is null, the PNG falls back to the SVG's own width and height.
        /// </summary>
        public string FromSmilesToPng(string moleculeInSmilesFormat, ConverterOption options = null)
        {
            string resultInSvg = FromSmilesToSvg(moleculeInSmilesFormat, options);
            return ConvertSvgToPng(resultInSvg, options);
        }

        public string FromMolToPng(string moleculeInMolBlockFormat, ConverterOption options)
        {
            string resultInSvg = FromMolToSvg(moleculeInMolBlockFormat, options);
            return ConvertSvgToPng(resultInSvg, options);
        }

        /// <summary>
        /// The ExtraInchiReturnValues object receives the converter's extra output but is not read
        /// afterwards.
        /// </summary>
        public string FromInChiToSvg(string moleculeInInChiFormat, ConverterOption options = null)
        {
            ExtraInchiReturnValues ret = new ExtraInchiReturnValues();
            RWMol molecule = RDKFuncs.InchiToMol(moleculeInInChiFormat, ret);
            return ConvertMoleculeToSvg(options, molecule);
        }

        public string FromInChiToPng(string moleculeInInchiFormat, ConverterOption options)
        {
            string resultInSvg = FromInChiToSvg(moleculeInInchiFormat, options);
            return ConvertSvgToPng(resultInSvg, options);
        }

        public string FromHelmToSvg(string moleculeInHELMFormat, ConverterOption options = null)
        {
            RWMol molecule = RWMol.MolFromHELM(moleculeInHELMFormat);
            return ConvertMoleculeToSvg(options, molecule);
        }

        public string FromHelmToPng(string moleculeInHELMFormat, ConverterOption options = null)
        {
            string resultInSvg = FromHelmToSvg(moleculeInHELMFormat, options);
            return ConvertSvgToPng(resultInSvg, options);
        }

        /// <summary>
        /// Shared by every input format. Besides drawing, it writes ImageSize and both highlight
        /// lists into options, so after a call those lists are non-null.
        /// </summary>
        private static string ConvertMoleculeToSvg(ConverterOption options, RWMol molecule)
        {
            string svgText = string.Empty;
            options = options ?? new ConverterOption();

            // With no requested size, the molecule is drawn once with RDKit's default SVG renderer
            // only to read its width and height. The values are truncated to int, so 250.7 becomes
            // 250.
            if (options.ImageSize == null)
            {
                SvgDocument drawing = SvgDocument.FromSvg<SvgDocument>(molecule.ToSVG());

                options.ImageSize = new ImageSize
                {
                    Height = (int) drawing.Height.Value, Width = (int) drawing.Width.Value
                };
            }

            // When the caller gave no atom groups, the molecule is re-serialised to a molblock and
            // its highlight metadata read back. Such a group uses HighlightGroup's constructor
            // default colour, not DefaultColorAsArgb.
            if (options.HighlightedAtoms == null || options.HighlightedAtoms.Count == 0)
            {
                options.HighlightedAtoms = new List<HighlightGroup>();

                MolBlockMetadata atomsMetadata = new MolBlockMetadata(molecule.MolToMolBlock());

                if (options.ShowHighlights && atomsMetadata.HighlightAtoms.Count > 0)
                {
                    options.HighlightedAtoms.Add(new HighlightGroup(atomsMetadata.HighlightAtoms));
                }
            }

            if (options.HighlightedBonds == null || options.HighlightedBonds.Count == 0)
            {
                options.HighlightedBonds = new List<HighlightGroup>();

                MolBlockMetadata bondsMetadata = new MolBlockMetadata(molecule.MolToMolBlock());

                if (options.ShowHighlights && bondsMetadata.HighlightBonds.Count > 0)
                {
                    options.HighlightedBonds.Add(new HighlightGroup(bondsMetadata.HighlightBonds));
                }
            }

            // The nested using blocks dispose every native RDKit wrapper, including the drawer,
            // vectors, map and palettes, even if drawing throws.
            using (MolDraw2DSVG drawer = new MolDraw2DSVG(options.ImageSize.Width, options.ImageSize.Height))
            {
                using (var drawingOptions = drawer.drawOptions())
                using (var highlightAtomsVect = new Int_Vect())
                {
                    using (var highlightBondsVect = new Int_Vect())
                    {
                        using (var highlightAtomsColor = new Int_Double_Map())
                        {
                            using (var atomColours = new ColourPalette())
                            {
                                using (var bondColours = new ColourPalette())
                                {
                                    // A bond width below 1 is raised to 1, which also keeps the
                                    // int divisor two lines below from being zero.
                                    drawingOptions.bondLineWidth = Math.Max(options.BondsWidth, 1);
                                    drawingOptions.clearBackground = true;
                                    drawingOptions.scaleBondWidth = false;
                                    drawingOptions.fillHighlights = true;
                                    drawingOptions.continuousHighlight = true;
                                    drawingOptions.circleAtoms = true;
                                    drawingOptions.atomHighlightsAreCircles = true;

                                    // The requested highlight width is divided by the truncated
                                    // bond width and never goes below 1. For example, a multiplier
                                    // of 8 with a bond width of 2 gives 4, and any quotient under
                                    // 1 becomes 1.
                                    drawingOptions.highlightBondWidthMultiplier = Math.Max(
                                        options.BondHighlightMultiplier / (int) drawingOptions.bondLineWidth, 1);

                                    drawingOptions.highlightRadius = options.AtomsHighlightRadius;
                                    drawingOptions.multipleBondOffset = options.MultipleBondOffset;
                                    drawingOptions.fixedScale = options.FixedScale;

                                    drawingOptions.addAtomIndices = options.AddAtomIndices;

                                    drawingOptions.addStereoAnnotation = options.AddStereoAnnotation;

                                    // The molecule's stereo groups are replaced with an empty
                                    // vector, which changes the RWMol itself rather than only the
                                    // drawing options.
                                    if (!options.AddStereoAnnotation)
                                    {
                                        molecule.setStereoGroups(new StereoGroup_Vect());
                                    }

                                    drawingOptions.includeAtomTags = true;
                                    drawingOptions.bracketsAroundAtomLists = true;

                                    if (options.ShowHighlights)
                                    {
                                        //RdKit has the unfortunate choice of using BGR instead of RGB, so we need to create a custom dictionary
                                        //to avoid confusion for end-users.
                                        Dictionary<int, DrawColour> highlightColourForAtoms = new Dictionary<int, DrawColour>();
                                        Dictionary<int, DrawColour> highlightColourForBonds = new Dictionary<int, DrawColour>();

                                        // Group indexes are treated as 1-based, so each one is
                                        // shifted down by one to match RDKit's 0-based atom
                                        // indexes. For example, atom 1 in a group becomes atom 0.
                                        if (options.HighlightedAtoms != null && options.HighlightedAtoms.Count > 0)
                                        {
                                            foreach (HighlightGroup highlightGroup in options.HighlightedAtoms)
                                            {
                                                foreach (int index in highlightGroup.Indexes)
                                                {
                                                    int adaptedIndex = index - 1;

                                                    highlightAtomsVect.Add(adaptedIndex);

                                                    RDKitColor alreadyExistingColor = null;
                                                    Color colorToApply = Color.FromArgb(highlightGroup.ColorAsArgb);

                                                    // An atom already coloured by an earlier group has
                                                    // its stored colour taken out and alpha-blended with
                                                    // the new group's colour. Later groups therefore
                                                    // layer over earlier ones, and the dictionary keeps
                                                    // exactly one entry per atom.
                                                    if (highlightColourForAtoms.TryGetValue(adaptedIndex, out DrawColour drawColor))
                                                    {
                                                        alreadyExistingColor =
                                                            new RDKitColor(drawColor.r, drawColor.g, drawColor.b, drawColor.a);

                                                        highlightColourForAtoms.Remove(adaptedIndex);
                                                    }

                                                    if (alreadyExistingColor != null)
                                                    {
                                                        Color existingColor = alreadyExistingColor.ConvertToColor();
                                                        colorToApply = colorToApply.AlphaBlend(existingColor);
                                                    }

                                                    // The blended ARGB value goes through
                                                    // HighlightGroup.GetRdkitColor before its components
                                                    // are used to build the DrawColour.
                                                    RDKitColor rdkitColor = HighlightGroup.GetRdkitColor(colorToApply.ToArgb());

                                                    highlightColourForAtoms.Add(adaptedIndex,
                                                        new DrawColour(rdkitColor.R, rdkitColor.G, rdkitColor.B, rdkitColor.A));

                                                    Atom atom = molecule.getAtomWithIdx((uint) adaptedIndex);
                                                    string symbol = atom.getSymbol();

                                                    // Atoms that IsExplicit reports as drawn with a
                                                    // label get 0.1 more radius for each symbol
                                                    // character beyond the first. For example, with a
                                                    // base radius of 0.3, Cl gets 0.4 and N stays at
                                                    // 0.3. Unlabelled carbons keep the base radius.
                                                    double atomHighlightRadius = atom.IsExplicit()
                                                        ? options.AtomsHighlightRadius + 0.1 * (symbol.Length - 1)
                                                        : options.AtomsHighlightRadius;

                                                    // Only the first radius computed for an atom is
                                                    // kept. A later group changes its colour but not its
                                                    // size.
                                                    if (!highlightAtomsColor.ContainsKey(adaptedIndex))
                                                    {
                                                        highlightAtomsColor.Add(adaptedIndex, atomHighlightRadius);
                                                    }
                                                }
                                            }
                                        }

                                        if (options.HighlightedBonds != null && options.HighlightedBonds.Count > 0)
                                        {
                                            foreach (HighlightGroup highlightGroup in options.HighlightedBonds)
                                            {
                                                foreach (int index in highlightGroup.Indexes)
                                                {
                                                    // Bond indexes get the same 1-based to 0-based shift
                                                    // and colour blending as atoms, but no radius entry.
                                                    int adaptedIndex = index - 1;

                                                    highlightBondsVect.Add(adaptedIndex);

                                                    RDKitColor alreadyExistingColor = null;
                                                    Color colorToApply = Color.FromArgb(highlightGroup.ColorAsArgb);

                                                    if (highlightColourForBonds.TryGetValue(adaptedIndex, out DrawColour drawColor))
                                                    {
                                                        alreadyExistingColor =
                                                            new RDKitColor(drawColor.r, drawColor.g, drawColor.b, drawColor.a);

                                                        highlightColourForBonds.Remove(adaptedIndex);
                                                    }

                                                    if (alreadyExistingColor != null)
                                                    {
                                                        Color existingColor = alreadyExistingColor.ConvertToColor();
                                                        colorToApply = colorToApply.AlphaBlend(existingColor);
                                                    }

                                                    RDKitColor rdkitColor = HighlightGroup.GetRdkitColor(colorToApply.ToArgb());

                                                    highlightColourForBonds.Add(adaptedIndex,
                                                        new DrawColour(rdkitColor.R, rdkitColor.G, rdkitColor.B, rdkitColor.A));
                                                }
                                            }
                                        }

                                        // The palettes are filled only after all groups have been
                                        // processed, so each atom and bond gets its single final
                                        // blended colour. With ShowHighlights false, the palettes
                                        // and vectors stay empty and nothing is highlighted.
                                        foreach (KeyValuePair<int, DrawColour> colorForAtom in highlightColourForAtoms)
                                        {
                                            atomColours.Add(colorForAtom);
                                        }

                                        foreach (KeyValuePair<int, DrawColour> colorForBond in highlightColourForBonds)
                                        {
                                            bondColours.Add(colorForBond);
                                        }

                                        
                                    }

                                    // The molecule is drawn with an empty legend.
                                    RDKFuncs.prepareAndDrawMolecule(drawer, molecule, "", highlightAtomsVect, highlightBondsVect,
                                        atomColours, bondColours, highlightAtomsColor);

                                    // finishDrawing is called before getDrawingText so that the
                                    // text returned is the completed SVG document.
                                    drawer.finishDrawing();
                                    svgText = drawer.getDrawingText();
                                }
                            }
                        }
                    }
                }
            }

            return SanitizeSvg(svgText);
        }

        /// <summary>
        /// The SVG is loaded with the HTML parser, and every element's inline style is turned into
        /// a numbered CSS class inside one style element. The resulting text uses single quotes
        /// throughout.
        /// </summary>
        private static string SanitizeSvg(string svgToSanitize)
        {
            HtmlDocument htmlDoc = new HtmlDocument();
            htmlDoc.LoadHtml(svgToSanitize);

            StringBuilder classBuilder = new StringBuilder();
            int classNo = 1;

            // The first existing style element is reused. If there is none, a new one is prepended
            // inside the root svg element. Either way its contents are replaced at the end of this
            // method.
            HtmlNode styleNode = htmlDoc.DocumentNode.SelectSingleNode("//style");

            if (styleNode == null)
            {
                styleNode = HtmlNode.CreateNode("<style></style>");
                htmlDoc.DocumentNode.SelectSingleNode("/svg").PrependChild(styleNode);
            }

            foreach (HtmlNode node in htmlDoc.DocumentNode.SelectNodes("//*[@style]"))
            {
                string styleProp = node.GetAttributeValue("style", null);

                if (styleProp != null)
                {
                    // The counter advances for every node that has a style attribute, including
                    // blank ones, giving class1, class2 and so on in document order.
                    string className = $"class{classNo++}";

                    if (!string.IsNullOrWhiteSpace(styleProp))
                    {
                        // Both colour patterns need a trailing semicolon, so a fill or stroke
                        // declaration at the very end of a style string without ";" is not
                        // matched.
                        Regex fillColor = new Regex("fill:(?<color>#[^;]+);");
                        Regex strokeColor = new Regex("stroke:(?<color>#[^;]+);");
                        // Matches styles that set a six-digit uppercase hex fill, then later a
                        // stroke colour and a stroke-width in px.
                        Regex noFillStrokeWidth = new Regex("fill:#[0-9A-Z]{6};.+;stroke:(?<color>#[^;]+);stroke-width:[0-9\\.]+px;.+");

                        Match fillColorMatch = fillColor.Match(styleProp);

                        // Matches only eight-digit hex colours of the form #RRGGBBAA. Six-digit
                        // colours pass through unchanged.
                        Regex rgbaHexColorRegex = new Regex("#(?<r>[0-9a-fA-F]{2})(?<g>[0-9a-fA-F]{2})(?<b>[0-9a-fA-F]{2})(?<a>[0-9a-fA-F]{2})");

                        if (fillColorMatch.Success)
                        {
                            // Now we will separate the Alpha (A) bit from the Color (RGB) bits, to use the fill-opacity which is not supported by RDKit.
                            string color = fillColorMatch.Groups["color"].Value;

                            Match rgbaMatch = rgbaHexColorRegex.Match(color);
                            if (rgbaMatch.Success)
                            {
                                Color rgbColor = ColorTranslator.FromHtml(
                                    $"#{rgbaMatch.Groups["r"].Value}{rgbaMatch.Groups["g"].Value}{rgbaMatch.Groups["b"].Value}");
                                // The alpha byte becomes a 0 to 1 opacity. For example, 80 gives
                                // 128/255, about 0.502.
                                double opacity = (Convert.ToInt32(rgbaMatch.Groups["a"].Value, 16) / 255.0);

                                // The culture's decimal separator is swapped for "." so that
                                // cultures using a comma still produce CSS with a dot, such as
                                // 0.502.
                                string newStyleProp =
                                    $"fill:{ColorTranslator.ToHtml(rgbColor)};fill-opacity:{opacity.ToString(CultureInfo.CurrentCulture).Replace(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator, ".")};";

                                // Regex.Replace rewrites every fill declaration in the style with
                                // the value built from the first one.
                                styleProp = fillColor.Replace(styleProp, newStyleProp);
                            }
                        }

                        Match strokeColorMatch = strokeColor.Match(styleProp);

                        if (strokeColorMatch.Success)
                        {
                            string color = strokeColorMatch.Groups["color"].Value;

                            Match rgbaMatch = rgbaHexColorRegex.Match(color);
                            if (rgbaMatch.Success)
                            {
                                Color rgbColor = ColorTranslator.FromHtml(
                                    $"#{rgbaMatch.Groups["r"].Value}{rgbaMatch.Groups["g"].Value}{rgbaMatch.Groups["b"].Value}");

                                // For strokes, the alpha byte is simply dropped, and no
                                // stroke-opacity is added.
                                string newStyleProp = $"stroke:{ColorTranslator.ToHtml(rgbColor)};";

                                styleProp = strokeColor.Replace(styleProp, newStyleProp);
                            }

                            // This check runs only when a stroke colour was found. Only the
                            // literal stroke-width:1.0px is changed, and other widths are left as
                            // they are.
                            Match replaceNoFillStrokeWidth = noFillStrokeWidth.Match(styleProp);

                            if (replaceNoFillStrokeWidth.Success)
                            {
                                styleProp = styleProp.Replace("stroke-width:1.0px", "stroke-width:0.0px");
                            }
                        }
                    }

                    // Each node gets its own rule, such as ".class3 {
                    // fill:#FF0000;fill-opacity:0.502; }", even when two nodes have identical
                    // styles.
                    classBuilder.AppendLine($"." + className + " { " + styleProp + " }");

                    // Any existing class names are kept, and the generated class is appended after
                    // them.
                    string attributeClasses = node.GetAttributeValue("class", null);

                    if (!string.IsNullOrEmpty(attributeClasses))
                    {
                        className = $"{attributeClasses} {className}";
                    }

                    node.SetAttributeValue("class", className);
                    // The inline style is removed so that only the generated class rule styles the
                    // element.
                    node.Attributes.Remove("style");
                }
            }

            string newInnerStyleHtml = classBuilder.ToString();

            styleNode.InnerHtml = newInnerStyleHtml;

            string newDocument = htmlDoc.DocumentNode.OuterHtml;

            // Every double quote in the document becomes a single quote, including any inside text
            // content, not just attribute delimiters.
            newDocument = newDocument.Replace("\"", "'");

            return newDocument;
        }

        /// <summary>
        /// This method accepts any SVG text, not only output from this class. The options argument
        /// may be null, which gives a white background at the SVG's own size.
        /// </summary>
        public string ConvertSvgToPng(string moleculeAsSvg, ConverterOption options = null)
        {
           
            XmlDocument xmlDocSvg = new XmlDocument();
            // With no resolver, loading the SVG does not fetch external DTDs or entities.
            xmlDocSvg.XmlResolver = null;

            xmlDocSvg.LoadXml(moleculeAsSvg);

            ImageSize imageSize = options?.ImageSize;
            bool transparentBackground = options?.TransparentBackground ?? false;

            SvgDocument svg = SvgDocument.Open(xmlDocSvg);

            // Every rectangle in the SVG is repainted, not just the background one: filled white,
            // or left unfilled when a transparent background is requested.
            foreach (var element in svg.Descendants())
            {
                if (element is SvgRectangle rectangle)
                {
                    rectangle.Fill = transparentBackground ? SvgPaintServer.None : new SvgColourServer(Color.White);
                }
            }

            //Enhance render quality by scaling the image size by this factor (and scaling it back to final size later with interpolation).
            const int renderQualityScaleFactor = 2;

            // A requested size takes precedence. Otherwise the SVG's declared width and height are
            // used, truncated to int.
            int width = imageSize?.Width ?? (int) svg.Width.Value;
            int height = imageSize?.Height ?? (int) svg.Height.Value;

            // The drawing is rendered at twice the final size and scaled down afterwards. For
            // example, 300x200 is drawn on a 600x400 bitmap.
            Size sizeForingRenderQuality = new Size(width * renderQualityScaleFactor, height * renderQualityScaleFactor);
            

            using (Bitmap largeImage = new Bitmap(sizeForingRenderQuality.Width, sizeForingRenderQuality.Height,
                PixelFormat.Format32bppArgb))
            {
                using (MemoryStream resizedBitmapPngOutput = new MemoryStream())
                {
                    using (Graphics graph = Graphics.FromImage(largeImage))
                    {
                        graph.CompositingQuality = CompositingQuality.HighQuality;
                        graph.SmoothingMode = SmoothingMode.AntiAlias;
                        graph.InterpolationMode = InterpolationMode.HighQualityBicubic;
                        graph.PixelOffsetMode = PixelOffsetMode.HighQuality;
                        graph.TextRenderingHint = TextRenderingHint.AntiAliasGridFit;

                        // The scale transform doubles every coordinate the SVG draws, so its
                        // content maps onto the doubled bitmap.
                        graph.ScaleTransform(renderQualityScaleFactor, renderQualityScaleFactor);

                        svg.Draw(graph);

                        using (Bitmap resizedUsingRenderQualityScaleFactor =
                            new Bitmap(width, height, PixelFormat.Format32bppArgb))
                        {
                            using (Graphics graphicsResizedBitmap = Graphics.FromImage(resizedUsingRenderQualityScaleFactor))
                            {
                                graphicsResizedBitmap.CompositingQuality = CompositingQuality.HighQuality;
                                graphicsResizedBitmap.InterpolationMode = InterpolationMode.HighQualityBicubic;
                                graphicsResizedBitmap.SmoothingMode = SmoothingMode.AntiAlias;

                                // Bicubic downscaling of the oversized render into the final
                                // bitmap smooths the edges.
                                graphicsResizedBitmap.DrawImage(largeImage, 0, 0, width, height);

                                resizedUsingRenderQualityScaleFactor.Save(resizedBitmapPngOutput, ImageFormat.Png);
                            }
                        }
                    }

                    // The PNG bytes are returned as a base64 string rather than as raw bytes.
                    return Convert.ToBase64String(resizedBitmapPngOutput.ToArray());
                }
            }
        }

        public ICustomLogger Logger { get; set; }

        /// <summary>
        /// Only sets the flag, so a second call does nothing. No native resources are held between
        /// calls, because each conversion disposes its own.
        /// </summary>
        public void Dispose()
        {
            if (_disposed)
                return;

            _disposed = true;
        }
    }
}
