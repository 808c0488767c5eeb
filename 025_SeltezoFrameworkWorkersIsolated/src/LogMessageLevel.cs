/*
 * Severity carried by LogMessageArg, set by whichever CrossDomainLogger method is called.
 */
namespace Seltezo.Framework.Workers.Isolated
{
    public enum LogMessageLevel { Info,Warning,Error,Debug }
}
