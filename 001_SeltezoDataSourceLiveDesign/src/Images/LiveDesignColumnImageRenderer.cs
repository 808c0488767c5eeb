/*
 * Renders Spotfire table cells that hold LiveDesign image URLs or attachment URLs. RenderCore
 * reads the cell's content type, picks a handler from a dictionary and passes it the current
 * user's context. Any exception becomes a logged error and a tooltip. Both handlers take the
 * server URL from the cell's URL and look up a session id and API token for that user and server.
 * They stop with an authentication tooltip when both are blank. Downloads go through the shared
 * RenderImageUrl overload, which chooses SVG, raster or a download icon and scales the result into
 * the cell. SVG text passes through SanitizeSvg before parsing.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;
using Seltezo.LiveDesign.Client;
using Seltezo.LiveDesign.Client.Attachments;
using Seltezo.LiveDesign.Client.LiveDesignColumns;
using HtmlAgilityPack;
using log4net;
using Spotfire.Dxp.Application.Extension;
using Spotfire.Dxp.Application.Visuals.ValueRenderers;
using Spotfire.Dxp.Data;
using Spotfire.Dxp.Framework.ApplicationModel;
using Spotfire.Dxp.Framework.DocumentModel;
using Svg;
using Color = System.Drawing.Color;
using Rectangle = System.Drawing.Rectangle;

namespace Seltezo.DataSource.LiveDesign.Images
{
	/// <summary>
	/// Renders images from LiveDesign data sources.
	/// </summary>
	public class LiveDesignColumnImageRenderer : CustomValueRenderer
	{
		private static readonly ILog Logger = LogManager.GetLogger(typeof(LiveDesignColumnImageRenderer));

		/// <summary>
		/// Generic tooltip used by the image-URL path for every failure, so the detailed cause only
		/// appears in the log.
		/// </summary>
		private static readonly string StandardLiveDesignNoImageMessage = "No valid image from LiveDesign";

		/// <summary>
		/// Keys are the same two content types the factory scores at 100, so a cell routed here
		/// normally finds a handler; any other type gets the "Not supported content type" tooltip
		/// in RenderCore.
		/// </summary>
		private static readonly Dictionary<string, Action<ValueRendererSettings, ValueRendererArgs, ValueRendererResult, UserContext>>
			RenderMethodsByContentType = new Dictionary<string, Action<ValueRendererSettings, ValueRendererArgs, ValueRendererResult, UserContext>>
			{
				{ "image/seltezo-livedesign-url", RenderImageUrl },
				{ "file/seltezo-livedesign-attachment", RenderAttachment }
			};

		/// <summary>
		/// Fetches the attachment's metadata first. Its file type decides between drawing the
		/// image, showing a download icon, or showing a blank cell with a tooltip naming the type.
		/// </summary>
		private static void RenderAttachment(ValueRendererSettings settings, ValueRendererArgs args, ValueRendererResult result, UserContext userContext)
		{
			if (args.DataValue.DataType == DataType.String)
			{
				if (args.DataValue.ValidValue is string attachmentUrl && !string.IsNullOrWhiteSpace(attachmentUrl) && userContext != null)
				{
					Regex attachmentUrlRegex = new Regex("^(?<serverUrl>http[s]*://.+)/livedesign/.+/attachment/(?<attachmentId>[a-zA-Z0-9-]+)");
					Match match = attachmentUrlRegex.Match(attachmentUrl);
					// Blank, cell-sized placeholder used whenever no picture can be produced.
					Bitmap emptyBitmap = new Bitmap(args.Width, args.Height);
					if (match.Success)
					{
						string serverUrl = match.Groups["serverUrl"].Value;
						string attachmentId = match.Groups["attachmentId"].Value;
						if (!string.IsNullOrEmpty(attachmentId))
						{
							// Credentials are stored per user and per server, so the same user may
							// be authenticated against one server and not another.
							string sessionId = LiveDesignDataSourceContext.GetSessionId(userContext.Username, serverUrl);
							string apiToken = LiveDesignDataSourceContext.GetApiToken(userContext.Username, serverUrl);
							// Only the presence of each credential is logged, never its value.
							string sessionIdShortMessage = string.IsNullOrWhiteSpace(sessionId) ? "<empty>" : "***";
							string apiTokenShortMessage = string.IsNullOrWhiteSpace(apiToken) ? "<empty>" : "***";
							Logger.Debug("Rendering for user " + userContext.Username + " from server " + serverUrl + " with sessionId " + sessionIdShortMessage + " and apiToken " + apiTokenShortMessage);
							// Either credential is enough to continue; only when both are blank
							// does the cell get the prompt and no image.
							if (string.IsNullOrWhiteSpace(sessionId) && string.IsNullOrWhiteSpace(apiToken))
							{
								result.SetTooltip("The value could not be rendered. Authenticate to LiveDesign through Seltezo > LiveDesign Connector");
								return;
							}
							// Five-second limit for the metadata request; .Result blocks this
							// rendering thread until the request completes or fails, and a failure
							// reaches the catch in RenderCore.
							int timeout = 5000;
							CancellationToken noCancellationToken = CancellationToken.None;
							LiveDesignModel model = new LiveDesignModel("");
							AttachmentMetadata attachmentMetadata = model.GetAttachmentMetadata(attachmentId, serverUrl, string.Empty, string.Empty, sessionId, apiToken, timeout, noCancellationToken)
								.Result;
							if (attachmentMetadata != null)
							{
								// Images reuse the image-URL download path, with the file name
								// passed in so its extension can identify the format when the
								// response header does not.
								if (attachmentMetadata.FileType == AttachmentType.Image)
								{
									RenderImageUrl(args, result, attachmentUrl, sessionId, apiToken, emptyBitmap, attachmentMetadata.FileName);
								}
								else if (attachmentMetadata.FileType == AttachmentType.Attachment)
								{
									// Non-image attachments show the download icon, with the URL
									// and file name in the tooltip.
									SetDefaultDownloadImage(args, result);
									string tooltipMessage = GetTooltipMessage(attachmentMetadata, attachmentUrl);
									result.SetTooltip(tooltipMessage);
								}
								else
								{
									result.SetImage(emptyBitmap);
									result.SetTooltip("Not supported attachment type : " + attachmentMetadata.FileType.GetDescription());
								}
							}
							else
							{
								result.SetTooltip("Failed to fetch attachment metadata");
							}
						}
						else
						{
							result.SetTooltip("No attachment Id");
							result.SetImage(emptyBitmap);
						}
					}
				}
				else
				{
					result.SetTooltip("Not supported content type");
				}
			}
			else
			{
				result.SetTooltip("Not supported content type");
			}
		}

		/// <summary>
		/// Convenience overload that takes the file name from the metadata.
		/// </summary>
		private static string GetTooltipMessage(AttachmentMetadata attachmentMetadata, string attachmentUrl) => GetTooltipMessage(attachmentMetadata.FileName, attachmentUrl);

		private static string GetTooltipMessage(string attachmentFileName, string attachmentUrl)
		{
			if (!string.IsNullOrWhiteSpace(attachmentFileName))
			{
				return attachmentUrl + "\nFilename: " + attachmentFileName;
			}
			else
			{
				return attachmentUrl ?? "";
			}
		}

		private static void SetDefaultDownloadImage(ValueRendererArgs args, ValueRendererResult result)
		{
			// The bundled icon is drawn with noEnlargement set, so it keeps its native size in
			// large cells and shrinks only in small ones.
			var image = Properties.Resources.FileDownload;
			var resizedImage = ResizeAndCenterBitmap(args, image, true);
			result.SetImage(resizedImage);
		}

		/// <summary>
		/// Scales by the smaller of the width and height ratios, so aspect ratio is kept, then
		/// centres the image on a new cell-sized bitmap. Example: a 200x100 cell and a 50x50 image
		/// give factor min(4, 2) = 2, a 100x100 image and offsets (50, 0); with noEnlargement the
		/// image stays 50x50 at offsets (75, 25).
		/// </summary>
		private static Bitmap ResizeAndCenterBitmap(ValueRendererArgs rendererArgs, Bitmap bitmapToResize, bool noEnlargement = false)
		{
			//calculate image resize
			float scalingFactor = Math.Min((float)rendererArgs.Width / bitmapToResize.Width, (float)rendererArgs.Height / bitmapToResize.Height);
			// noEnlargement only stops factors above 1; images larger than the cell are still
			// shrunk.
			float width = noEnlargement && scalingFactor > 1 ? bitmapToResize.Width : bitmapToResize.Width * scalingFactor;
			float height = noEnlargement && scalingFactor > 1 ? bitmapToResize.Height : bitmapToResize.Height * scalingFactor;

			//count the image offset now that image is resized
			float xOffset = (rendererArgs.Width / 2f) - (width / 2f);
			float yOffset = (rendererArgs.Height / 2f) - (height / 2f);

			Bitmap resizedImage = new Bitmap(rendererArgs.Width, rendererArgs.Height);

			using (var graphics = Graphics.FromImage(resizedImage))
			{
				graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
				graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.Default;
				graphics.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
				graphics.DrawImage(bitmapToResize, xOffset, yOffset, width, height);
			}

			return resizedImage;
		}

		/// <summary>
		/// The renderer settings' context provides the UserContext, which handlers need for the
		/// username in credential lookups. The outer catch turns any handler failure, including
		/// exceptions surfaced by blocking .Result calls, into a tooltip instead of propagating.
		/// </summary>
		protected override void RenderCore(ValueRendererSettings rendererSettings, ValueRendererArgs args, ValueRendererResult renderingResult)
		{
			try
			{
				var userContext = rendererSettings.Context.GetService<UserContext>();
				string contentType = args.DataValueProperties.ContentType;

				// A null content type makes Dictionary.TryGetValue throw ArgumentNullException,
				// which the catch below turns into the generic failure tooltip.
				if (RenderMethodsByContentType.TryGetValue(contentType, out Action<ValueRendererSettings, ValueRendererArgs, ValueRendererResult, UserContext> renderMethod))
				{
					renderMethod(rendererSettings, args, renderingResult, userContext);
				}
				else
				{
					renderingResult.SetTooltip("Not supported content type");

				}
			}
			catch (Exception ex)
			{
				Logger.Error("Failed to render image", ex);
				renderingResult.SetTooltip("Failed to render LiveDesign image");
			}
		}

		private static void RenderImageUrl(ValueRendererSettings rendererSettings, ValueRendererArgs args, ValueRendererResult renderingResult, UserContext userContext)
		{
			if (args.DataValue.DataType == DataType.String)
			{
				if (args.DataValue.ValidValue is string imageUrl && !string.IsNullOrWhiteSpace(imageUrl) && userContext != null)
				{
					Regex regex = new Regex("^(?<serverUrl>http[s]*://.+)/livedesign/.+");
					Match match = regex.Match(imageUrl);
					Bitmap emptyBitmap = new Bitmap(args.Width, args.Height);
					if (match.Success)
					{
						string serverUrl = match.Groups["serverUrl"].Value;
						string sessionId = LiveDesignDataSourceContext.GetSessionId(userContext.Username, serverUrl);
						string apiToken = LiveDesignDataSourceContext.GetApiToken(userContext.Username, serverUrl);
						if (string.IsNullOrWhiteSpace(sessionId) && string.IsNullOrWhiteSpace(apiToken))
						{
							renderingResult.SetTooltip("The value could not be rendered. Authenticate to LiveDesign through Seltezo > LiveDesign Connector");
							return;
						}

						// The runtime raises a ThreadAbortException again at the end of its catch
						// block, so here it is only logged and no placeholder is set.
						try
						{
							RenderImageUrl(args, renderingResult, imageUrl, sessionId, apiToken, emptyBitmap);
						}
						catch (ThreadAbortException ex)
						{
							Logger.Error($"Thread aborted when fetching image from {imageUrl}.", ex);
						}
						catch (Exception e)
						{
							Logger.Error($"Failed to fetch image from {imageUrl}.", e);
							renderingResult.SetTooltip(StandardLiveDesignNoImageMessage);
							renderingResult.SetImage(emptyBitmap);
						}
					}
					else
					{
						renderingResult.SetTooltip(StandardLiveDesignNoImageMessage);
						renderingResult.SetImage(emptyBitmap);
					}
				}
				else
				{
					renderingResult.SetTooltip(StandardLiveDesignNoImageMessage);
				}
			}
			else
			{
				renderingResult.SetTooltip(StandardLiveDesignNoImageMessage);
			}
		}

		/// <summary>
		/// Downloads with a 360000 ms (six-minute) limit, then tests formats in order: SVG by media
		/// type or ".svg" extension, any "image" media type as raster, raster by known extension,
		/// otherwise the download icon. The emptyBitmap is used only for failures.
		/// </summary>
		private static void RenderImageUrl(ValueRendererArgs args, ValueRendererResult renderingResult, string imageUrl, string sessionId, string apiToken, Bitmap emptyBitmap, string attachmentMetadataFileName = null)
		{
			LiveDesignModel model = new LiveDesignModel("");
			var response = model.GetAsync(imageUrl, string.Empty, string.Empty, sessionId, apiToken,
				timeOutInMs: 360000, cancellationToken: CancellationToken.None).Result;

			// Null when no file name is given, which is always the case for image-URL cells, so
			// for them only the media type decides the format.
			var attachmentFileNameExtension = string.IsNullOrWhiteSpace(attachmentMetadataFileName) ? null : Path.GetExtension(attachmentMetadataFileName);
			if (response.IsSuccessStatusCode)
			{
				if (response.Content.Headers.ContentType.MediaType.ToLower().Contains("svg") ||
					attachmentFileNameExtension?.ToLower() == ".svg")
				{
					string svgString = response.Content.ReadAsStringAsync().Result;
					// A body without "<svg" is treated as unusable and gets the placeholder.
					if (svgString.Contains("<svg"))
					{
						// Sanitizing must happen before XmlDocument.LoadXml, because the SVG
						// library reads the rewritten markup.
						svgString = SanitizeSvg(svgString);
						var xmlDocument = new XmlDocument();
						xmlDocument.LoadXml(svgString);

						var svgDocument = SvgDocument.Open(xmlDocument);

						// Only direct children of the root are checked, so the fill is removed
						// from top-level rectangles while nested rectangles keep theirs.
						foreach (var child in svgDocument.Children)
						{
							if (child is SvgRectangle rect)
							{
								rect.Fill = SvgPaintServer.None;
							}
						}

						// Draw renders at the SVG's own size; that bitmap is disposed once
						// ResizeAndCenterBitmap has copied it into a new cell-sized bitmap.
						using (var sizedBitmap = svgDocument.Draw())
						{
							var resizedBitmap = ResizeAndCenterBitmap(args, sizedBitmap);
							renderingResult.SetImage(resizedBitmap);
							renderingResult.SetTooltip(GetTooltipMessage(attachmentMetadataFileName, imageUrl));
						}
					}
					else
					{
						renderingResult.SetTooltip(StandardLiveDesignNoImageMessage);
						renderingResult.SetImage(emptyBitmap);
					}
				}
				else if (response.Content.Headers.ContentType.MediaType.ToLower().Contains("image"))
				{
					// Stream and decoded bitmap are disposed after the copy, which is safe because
					// the result holds only the new bitmap returned by ResizeAndCenterBitmap.
					using (var stream = response.Content.ReadAsStreamAsync().Result)
					{
						using (var rawBitmap = new Bitmap(stream))
						{
							var resizedBitmap = ResizeAndCenterBitmap(args, rawBitmap);
							renderingResult.SetImage(resizedBitmap);
							renderingResult.SetTooltip(GetTooltipMessage(attachmentMetadataFileName, imageUrl));
						}
					}
				}
				else if (attachmentFileNameExtension != null)
				{
					attachmentFileNameExtension = attachmentFileNameExtension.ToLower();
					// Reached only when the media type names neither SVG nor an image; the file
					// extension then decides whether to decode as raster.
					if (attachmentFileNameExtension == ".png" ||
						attachmentFileNameExtension == ".jpg" ||
						attachmentFileNameExtension == ".jpeg" ||
						attachmentFileNameExtension == ".bmp" ||
						attachmentFileNameExtension == ".gif")
					{
						using (var stream = response.Content.ReadAsStreamAsync().Result)
						{
							using (var rawBitmap = new Bitmap(stream))
							{
								var resizedBitmap = ResizeAndCenterBitmap(args, rawBitmap);
								renderingResult.SetImage(resizedBitmap);
								renderingResult.SetTooltip(GetTooltipMessage(attachmentMetadataFileName, imageUrl));
							}
						}
					}
					else
					{
						SetDefaultDownloadImage(args, renderingResult);
						renderingResult.SetTooltip(GetTooltipMessage(attachmentMetadataFileName, imageUrl));
					}
				}
				else
				{
					SetDefaultDownloadImage(args, renderingResult);
					renderingResult.SetTooltip(GetTooltipMessage(attachmentMetadataFileName, imageUrl));
				}
			}
			else
			{
				// The response body is appended to the log message only when it is non-blank and
				// shorter than 100 characters; the user still sees the generic tooltip.
				string message = "Failed to fetch image from " + imageUrl;

				string responseBody = response.Content.ReadAsStringAsync().Result;
				if (!string.IsNullOrWhiteSpace(responseBody) && responseBody.Length < 100)
				{
					message += ": " + responseBody;
				}
				else
				{
					message += ": No Content or content > 100 characters";
				}

				Logger.Error("Failed to fetch image from " + imageUrl + ": " + message);
				renderingResult.SetTooltip(StandardLiveDesignNoImageMessage);
				renderingResult.SetImage(emptyBitmap);
			}
		}

		/// <summary>
		/// Moves every inline style attribute into a generated CSS class inside a &lt;style&gt;
		/// element, and rewrites eight-digit hex fill and stroke colours into six-digit form.
		/// Double quotes become single quotes and the viewBox attribute name is restored before the
		/// text is returned.
		/// </summary>
		private static string SanitizeSvg(string svgToSanitize)
		{
			var htmlDocument = new HtmlDocument();
			htmlDocument.LoadHtml(svgToSanitize);

			StringBuilder stylesSb = new StringBuilder();

			// Counter gives each styled element its own class: class1, class2, and so on, in
			// document order.
			int classCount = 1;

			var styleElement = htmlDocument.DocumentNode.SelectSingleNode("//style");

			// When no <style> exists, one is prepended to the root; this expects <svg> to be a
			// top-level node, otherwise SelectSingleNode returns null and the call throws.
			if (styleElement == null)
			{
				styleElement = HtmlNode.CreateNode("<style></style>");
				htmlDocument.DocumentNode.SelectSingleNode("/svg")
					.PrependChild(styleElement);
			}

			// Replace All Inline Styles
			var uses = htmlDocument.DocumentNode.SelectNodes("//*[@style]");
			if (uses != null)
			{
				foreach (var use in uses)
				{
					var style = use.GetAttributeValue("style", null);
					if (style != null)
					{
						string newClass = string.Format("class{0}", (classCount++));
						// Replace fill-color
						if (!string.IsNullOrWhiteSpace(style))
						{
							// Both patterns need a trailing ";", so a final declaration written
							// without one keeps its original colour.
							Regex fillProperty = new Regex("fill:(?<color>#[^;]+);");
							Regex strokeProperty = new Regex("stroke:(?<color>#[^;]+);");
							Match matchFill = fillProperty.Match(style);
							// Only #RRGGBBAA values match; six-digit colours are left unchanged.
							// Example: "fill:#FF000080;" becomes RGB FF0000 with fill-opacity
							// 128/255 ≈ 0.502.
							var colorRegex = new Regex("#(?<r>[0-9a-fA-F]{2})(?<g>[0-9a-fA-F]{2})(?<b>[0-9a-fA-F]{2})(?<a>[0-9a-fA-F]{2})");
							if (matchFill.Success)
							{
								string colorInHex = matchFill.Groups["color"].Value;
								var colorMatch = colorRegex.Match(colorInHex);
								if (colorMatch.Success)
								{
									var color = System.Drawing.ColorTranslator.FromHtml("#" + colorMatch.Groups["r"].Value + colorMatch.Groups["g"].Value + colorMatch.Groups["b"].Value);
									var opacity = Convert.ToInt32(colorMatch.Groups["a"].Value, 16) / 255d;
									// The culture's decimal separator is replaced with "." so
									// that, for example, "0,5" under a comma culture is still
									// valid CSS as "0.5".
									var convertedStyle = "fill:" + System.Drawing.ColorTranslator.ToHtml(color) + ";fill-opacity:" + opacity.ToString(System.Globalization.CultureInfo.CurrentCulture).Replace(System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator, ".") + ";";
									style = fillProperty.Replace(style, convertedStyle);
								}
							}

							Match matchStroke = strokeProperty.Match(style);
							if (matchStroke.Success)
							{
								string colorInHex = matchStroke.Groups["color"].Value;
								var colorMatch = colorRegex.Match(colorInHex);
								if (colorMatch.Success)
								{
									// Stroke keeps only the RGB part; the alpha byte is dropped
									// and no stroke-opacity is added.
									var color = System.Drawing.ColorTranslator.FromHtml("#" + colorMatch.Groups["r"].Value + colorMatch.Groups["g"].Value + colorMatch.Groups["b"].Value);
									var convertedStyle = "stroke:" + System.Drawing.ColorTranslator.ToHtml(color) + ";";
									style = strokeProperty.Replace(style, convertedStyle);
								}
							}

						}

						// A rule is written for every styled element, even one whose style is
						// blank.
						stylesSb.AppendLine("." + newClass + " { " + style + " }");

						// Existing classes are kept and the new one is appended, for example
						// "bond" becomes "bond class3".
						var existingClass = use.GetAttributeValue("class", null);
						if (!string.IsNullOrEmpty(existingClass))
							newClass = existingClass + " " + newClass;

						use.SetAttributeValue("class", newClass);
						use.Attributes.Remove("style");
					}
				}
			}

			var styles = stylesSb.ToString();
			styleElement.InnerHtml = styles;

			// Double quotes are swapped for single quotes throughout the serialized markup.
			var sanitizedSvg = htmlDocument.DocumentNode.OuterHtml.Replace("\"", "'");
			var viewboxRegex = new Regex("view[bB]ox=");
			// The HTML parser lower-cases attribute names; the SVG library needs "viewBox".
			if (viewboxRegex.IsMatch(sanitizedSvg))
				sanitizedSvg = viewboxRegex.Replace(sanitizedSvg, "viewBox=");
			return sanitizedSvg;
		}
	}
}
