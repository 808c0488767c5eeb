using System;
using System.Collections.Generic;
using Spotfire.Dxp.Application.Extension;
using Spotfire.Dxp.Data;
using Spotfire.Dxp.Framework.Threading;

namespace Seltezo.DataSource.LiveDesign.Images
{
	/// <summary>
	/// Describes the image renderer.
	/// </summary>
	public class LiveDesignColumnImageRendererFactory : CustomValueRendererFactory<LiveDesignColumnImageRenderer, LiveDesignColumnImageRendererSettings>
	{
		/// <summary>
		/// Must list the same keys as the renderer's content type map.
		/// </summary>
		private static HashSet<string> SupportedContentTypes = new HashSet<string>
		{
			"image/seltezo-livedesign-url",
			"file/seltezo-livedesign-attachment"
		};

		//The constructor implementation allows the CustomTypeIdentifiers.GetAttributeBasedTypeIdentifierForType method
		//that uses Reflection to find the LiveDesignColumnImageRendererTypeIdentifiers class by looking for CustomValueRendererAttribute.
		public LiveDesignColumnImageRendererFactory(CustomTypeIdentifier typeId, Spotfire.Dxp.Framework.License.LicensedFunction requiredLicense) :
			base(typeId, requiredLicense)
		{
		}

		/// <summary>
		/// Returns full priority for the two content types this renderer handles, and zero for
		/// everything else so other renderers are used.
		/// </summary>
		protected override float GetRendererMatchCore(DataValueProperties dataValueProperties)
		{
			if (SupportedContentTypes.Contains(dataValueProperties.ContentType))
			{
				return 100.0f;
			}

			return 0.0f;
		}

		protected override LiveDesignColumnImageRendererSettings CreateRendererSettingsCore()
		{
			return new LiveDesignColumnImageRendererSettings();
		}

		protected override ThreadingModel GetThreadingModelCore()
		{
			// Uses one thread fewer than the processor count, with a minimum of one thread.
			return ThreadingModel.CreateDedicatedThreadingModel(System.Environment.ProcessorCount > 1 ? System.Environment.ProcessorCount - 1 : 1);
		}

		protected override bool SupportsCreateRendererCore { get { return true; } }

		/// <summary>
		/// Entrypoint for this renderer.
		/// </summary>
		protected override LiveDesignColumnImageRenderer CreateRendererCore()
		{
			return new LiveDesignColumnImageRenderer();
		}

		/// <summary>
		/// Specifies the caching behavior for this renderer.
		/// </summary>
		protected override CachingBehavior GetCachingBehaviorCore()
		{
			// Rendered results are cached per user because each fetch uses that user's own
			// credentials.
			return CachingBehavior.User;
		}

		/// <summary>
		/// Returns the model key for this renderer.
		/// </summary>
		protected override object GetModelKeyCore(LiveDesignColumnImageRendererSettings settings)
		{
			// Each settings instance gets a new Guid, so two instances never share a model key.
			return settings.Id;
		}
	}
}
