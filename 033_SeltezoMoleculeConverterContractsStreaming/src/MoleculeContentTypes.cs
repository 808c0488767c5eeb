namespace Seltezo.MoleculeConverter.Contracts.Streaming
{
	public static class MoleculeContentTypes
	{
		public const string Sdf = "chemical/x-mdl-sdfile";
		public const string Sbdf = "application/x-sbdf";

		/// <summary>
		/// The SBDF and LiveDesign writers both write SBDF; every other writer writes SDF.
		/// </summary>
		public static string ForWriterType(string writerType)
		{
			return writerType == "SBDF" || writerType == "LiveDesign" ? Sbdf : Sdf;
		}
	}
}
