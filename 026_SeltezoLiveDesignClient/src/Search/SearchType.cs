/*
 * Kinds of search a request can name. IdStatusType is value 0, so any request whose SearchType is
 * never set carries it.
 */
using System.ComponentModel;

namespace Seltezo.LiveDesign.Client.Search;

public enum SearchType
{
    [Description("id_status_type")]
    IdStatusType,

    [Description("addable_column_search")]
    AddableColumnType,

    [Description("live_report_search")]
    LiveReportSearch,

    [Description("project_search")]
    ProjectSearch,
    [Description("attachment_id")]
    AttachmentId
}
