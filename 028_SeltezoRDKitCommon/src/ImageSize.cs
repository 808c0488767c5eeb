using System;

namespace Seltezo.RDKit.Common
{
	/// <summary>
	/// Size of an image in pixels
	/// </summary>
	[Serializable]
	public class ImageSize
	{
		/// <summary>
		/// Width and height both default to 0 when not set.
		/// </summary>
		public int Width { get; set; }
		public int Height { get; set; }

		#region Constructors

		public ImageSize()
		{
		}

		#endregion
	}
}
