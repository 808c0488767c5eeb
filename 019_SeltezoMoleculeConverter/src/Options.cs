/*
 * Declares the command-line options that CommandLineParser fills into an Options instance for
 * Program. The four "Process" strings name the input, output, worker and notifier settings, and
 * the remaining options ask Program to list component types or write a sample args file instead of
 * converting. Worker and Notifier have defaults, so they come back non-blank when the user omits
 * them.
 */
using CommandLine;

namespace Seltezo.MoleculeConverter
{
    public class Options
    {
        /// <summary>
        /// Although described as a path, Program also accepts a registered reader type label or
        /// inline JSON here, trying those first (see GetReaderType).
        /// </summary>
        [Option('i', "input", Required = false, HelpText = "Path to input args JSON file. The input read an input and convert it to RDKit molecules object : { type: \"SDF\", filePath: \"theInputFilePath\", etc... }", Group = "Process")]
        public string Input { get; set; }

        [Option('o', "output", Required = false, HelpText = "Path to output args JSON file. The output read a collection of molecules from a RDKit molecules collection and write to an output pipe (file, console, etc ...) : { type: \"SBDF\", filePath: \"theOutputFilePath\", etc...", Group = "Process")]
        public string Output { get; set; }

        /// <summary>
        /// When omitted, the default label is used, and GetWorkerType returns it unchanged if it is
        /// registered.
        /// </summary>
        [Option('w', "worker", Required = false, HelpText = "Path to the worker args JSON file. The worker orchestrate the conversion process : { type: \"AutomaticFromFiles\",\"NamedPipeTriggered\", etc...", Default = "AutomaticFromFiles", Group = "Process")]
        public string Worker { get; set; }

        /// <summary>
        /// When omitted, the value is "Console", the same label Program uses for its own diagnostic
        /// notifier.
        /// </summary>
        [Option('n', "notifier", Required = false, HelpText = "Path to the notifier args JSON file. The notifier send notification during the process (log, progress, etc ...) : { type: \"PassThrough\", etc ...", Default = "Console", Group = "Process")]
        public string Notifier { get; set; }

        /// <summary>
        /// Program creates a component of the named type and calls CreateArgFile on it, then exits
        /// without converting anything.
        /// </summary>
        [Option("generateOutputArgFileFor", Required = false, HelpText = "Generate locally args json file for output based on the type passed : SBDF, etc...")]
        public string GenerateOutputArgsFor { get; set; }

        [Option("generateInputArgFileFor", Required = false, HelpText = "Generate locally args json file for input based on the type passed : SDF, etc...")]
        public string GenerateInputArgsFor { get; set; }

        [Option("generateWorkerArgFileFor", Required = false, HelpText = "Generate locally args json file for worker based on the type passed : AutomaticFromFile, etc...")]
        public string GenerateWorkerArgsFor { get; set; }

        [Option("generateNotifierArgFileFor", Required = false, HelpText = "Generate locally args json file for notifier based on the type passed : Console, etc...")]
        public string GenerateNotifierArgsFor { get; set; }

        /// <summary>
        /// Each set list flag makes Program call the matching Factory list method and exit. List
        /// flags take precedence over every other option.
        /// </summary>
        [Option("listOutputs", Required = false, HelpText = "List all output type available")]
        public bool ListOutputs { get; set; }

        [Option("listInputs", Required = false, HelpText = "List all input type available")]
        public bool ListInputs { get; set; }

        [Option("listWorkers", Required = false, HelpText = "List all workers available")]
        public bool ListWorkers { get; set; }

        [Option("listNotifiers", Required = false, HelpText = "list all notifiers available")]
        public bool ListNotifiers { get; set; }
    }
}
