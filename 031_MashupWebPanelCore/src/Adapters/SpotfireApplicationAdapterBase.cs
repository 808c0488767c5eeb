namespace MashupWebPanel.Core.Adapters
{
    /// <summary>
    /// What a web panel's page works on in the analysis.
    /// </summary>
    public abstract class SpotfireApplicationAdapterBase
    {
    }
}
