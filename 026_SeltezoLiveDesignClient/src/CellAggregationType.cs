using System.ComponentModel;

namespace Seltezo.LiveDesign.Client
{
    /// <summary>
    /// Represented the types of cells aggregation in LiveDesign.
    /// </summary>
    public enum CellAggregationType
    {
        /// <summary>
        /// Arithmetic mean
        /// </summary>
        [Description("arithmetic_mean")]
        ArithmeticMean = 0,

        /// <summary>
        /// Count aggregation
        /// </summary>
        [Description("count")]
        Count,

        /// <summary>
        /// Geometric mean
        /// </summary>
        [Description("geometric_mean")]
        GeometricMean,

        /// <summary>
        /// Harmonic mean
        /// </summary>
        [Description("harmonic_mean")]
        HarmonicMean,

        /// <summary>
        /// Latest available value
        /// </summary>
        [Description("latest")]
        Latest,

        /// <summary>
        /// Logit mean.
        /// </summary>
        [Description("logit_mean")]
        LogitMean,

        /// <summary>
        /// Max cell value
        /// </summary>
        [Description("max")]
        Max,

        /// <summary>
        /// Median on cells.
        /// </summary>
        [Description("median")]
        Median,

        /// <summary>
        /// Min on cells
        /// </summary>
        [Description("min")]
        Min,

        /// <summary>
        /// Standard deviation on cells.
        /// </summary>
        [Description("std_dev")]
        StdDev,

        /// <summary>
        /// System Defauled on cells.
        /// </summary>
        [Description("system_default")]
        SystemDefault,

        /// <summary>
        /// Unaggregated value on cells.
        /// </summary>
        [Description("unaggregated")]
        Unaggregated
    }
}
