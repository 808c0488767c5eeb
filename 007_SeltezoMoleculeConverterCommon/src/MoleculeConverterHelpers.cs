/*
 * String labels for reader, writer, notifier and worker types. They match values set elsewhere:
 * "SDF" and "SBDF" in the DTO constructors, "Console" and "PassThrough" in the notifier exports,
 * and "TriggeredFromNamedPipe" in the worker DTO.
 */
namespace Seltezo.MoleculeConverter.Common
{
	public static class MoleculeConverterHelpers
	{
		public const string TriggeredFromNamedPipeWorkerLabel = "TriggeredFromNamedPipe";
		public const string LiveDesignReaderLabel = "LiveDesign";
		public const string SdfReaderLabel = "SDF";
		public const string LiveDesignWriterLabel = "LiveDesign";
		public const string SdfWriterLabel = "SDF";
		public const string SbdfWriterLabel = "SBDF";
		public const string ConsoleNotifierLabel = "Console";
		public const string AutomaticFromFilesWorkerLabel = "AutomaticFromFiles";
		public const string PassThroughNotifierLabel = "PassThrough";
	}

}
