/*
 * Reads ProgressService's non-public InProgress instance property by reflection and returns it
 * when it holds a bool; a missing property or any other value gives false.
 */
using Spotfire.Dxp.Framework.ApplicationModel;

namespace Seltezo.DataFunctionCore.Extensions
{
    public static class ProgressServiceExtensions
    {
        public static bool IsInProgress(this ProgressService progressService)
        {
            var inProgress = progressService.GetType().GetProperty("InProgress", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)?.GetValue(progressService);

            if (inProgress is bool)
                return (bool)inProgress;

            return false;
        }
    }
}
