// Stands in for the host API assembly: lets the host runner reach the stand-in's inner state.
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("SpotfireHost")]
// The tests attach a licensed panel to the page the way the host does once its licence check has passed.
[assembly: InternalsVisibleTo("Seltezo.Tests")]
