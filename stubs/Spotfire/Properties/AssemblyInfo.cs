// Stands in for the host API assembly: lets the host runner reach the stand-in's inner state.
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("SpotfireHost")]
