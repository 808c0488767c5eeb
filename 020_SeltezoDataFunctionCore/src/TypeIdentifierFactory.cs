using Spotfire.Dxp.Application.Extension;

namespace Seltezo.DataFunctionCore
{
    /// <summary>
    /// Identifiers are created once when the class is loaded; their name strings are how the
    /// platform finds these types, so renaming them changes identity.
    /// </summary>
    public sealed class TypeIdentifierFactory : CustomTypeIdentifiers
    {
        /// <summary>
        /// Type identifier for data function Pipeline Pilot function executor.
        /// </summary>
        public static readonly CustomTypeIdentifier PipelinePilotExecutor = CreateTypeIdentifier(@"Seltezo.DataFunctionConnectorAddin.PipelinePilotExecutor",
            "PipelinePilot function executor", "Executes a Pipeline Pilot workflow as a data function.");

        /// <summary>
        /// Type identifier for a Pipeline Pilot login panel.
        /// </summary>
        public static readonly CustomTypeIdentifier LoginPanel = CreateTypeIdentifier(@"Seltezo.DataFunctionConnectorAddin.LoginPanel",
            "Pipeline Pilot Login Panel", "Login panel used by data functions to connect with Pipeline Pilot");
    }
}
