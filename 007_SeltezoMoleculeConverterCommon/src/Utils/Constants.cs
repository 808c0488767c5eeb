/*
 * Shared strings: the SBDF property name that carries a content type, plus content-type values for
 * LiveDesign image URLs, 3D images, attachments and SMILES.
 */
namespace Seltezo.MoleculeConverter.Common.Utils
{
	public static class Constants
	{
		public const string SbdfContentTypePropertyName = "ContentType";
		public const string LiveDesignImageUrlContentType = "image/seltezo-livedesign-url";
		public const string LiveDesignThreeDImageContentType = "image/seltezo-livedesign-threed";
		public const string LiveDesignAttachmentContentType = "file/seltezo-livedesign-attachment";
		public const string SmilesContentType = "chemical/x-daylight-smiles";
	}
}
