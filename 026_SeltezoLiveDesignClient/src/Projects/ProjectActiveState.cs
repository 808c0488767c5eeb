/*
 * Project activity flag whose Description holds a one-letter code; Active is value 0.
 */
using System.ComponentModel;

namespace Seltezo.LiveDesign.Client.Projects;

public enum ProjectActiveState
{
    [Description("Y")]
    Active, 

    [Description("N")]
    Inactive
}
