/*
 * Identifier kinds for compounds, keyed by CSV_-prefixed codes in Description.
 */
using System.ComponentModel;

namespace Seltezo.LiveDesign.Client.LiveReports;

public enum CompoundIdentifierType
{
    [Description("CSV_CORP_ID")]
    CorpId,

    [Description("CSV_SMILES")]
    Smiles,
}
