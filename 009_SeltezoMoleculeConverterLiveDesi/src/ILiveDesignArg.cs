/*
 * Connection settings that both LiveDesign reader and writer arguments extend: server URL, live
 * report id, and session, login, password or API token values, which may be null.
 */
using System;

namespace Seltezo.MoleculeConverter.LiveDesign.Common
{
    public interface ILiveDesignArg
    {
        String LiveDesignServerUrl { get; set; }
        int LiveReportId { get; set; }
        String? LiveDesignSessionId { get; set; }
        String? LiveDesignLogin { get; set; }
        String? LiveDesignPassword { get; set; }
        String? LiveDesignApiToken { get; set; }
    }
}
