/*
 * Ways a cell's values are combined, each with its code held in its member's Description. Members
 * run from 0 to 11 in code order, so ArithmeticMean is what an unset field holds.
 */
using System.ComponentModel;

namespace Seltezo.LiveDesign.Client.LiveDesignColumns;

public enum CellAggregationType
{
    [Description("arithmetic_mean")]
    ArithmeticMean,

    [Description("count")]
    Count,

    [Description("geometric_mean")]
    GeometricMean,

    [Description("harmonic_mean")]
    HarmonicMean,

    [Description("latest")]
    Latest,

    [Description("logit_mean")]
    LogitMean,

    [Description("max")]
    Max,

    [Description("median")]
    Median,

    [Description("min")]
    Min,

    [Description("std_dev")]
    StdDev,

    [Description("system_default")]
    SystemDefault,

    [Description("unaggregated")]
    Unaggregated,
}
