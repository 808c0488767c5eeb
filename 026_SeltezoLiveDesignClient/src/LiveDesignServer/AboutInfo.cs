/*
 * Server "about" data: runtime, build and licence counts as plain JSON fields, plus two computed,
 * non-serialised views of the release version. Version pulls the first dotted triple out of the
 * release-candidate branch name, and VersionNumber turns that text into a System.Version. Every
 * failure path ends in an empty value, so callers get an empty string or 0.0 instead of an
 * exception.
 */
using log4net;
using Newtonsoft.Json;

namespace Seltezo.LiveDesign.Client.LiveDesignServer;

public class AboutInfo
{
  /// <summary>
  /// Used only to record version-parsing failures in VersionNumber.
  /// </summary>
  private static readonly ILog Logger = LogManager.GetLogger(typeof(AboutInfo));

  [JsonProperty("java_version")]
  public string JavaVersion { get; set; }

  [JsonProperty("java_vendor")]
  public string JavaVendor { get; set; }

  [JsonProperty("livedesign_job_name")]
  public string LiveDesignJobName { get; set; }

  [JsonProperty("livedesign_build_number")]
  public string LiveDesignBuildNumber { get; set; }

  [JsonProperty("livedesign_release_candidate_git_branch")]
  public string LiveDesignReleaseCandidateGitBranch { get; set; }

  [JsonProperty("livedesign_git_revision_number")]
  public string LiveDesignGitRevisionNumber { get; set; }

  [JsonProperty("livedesign_license_days_remaining")]
  public int LiveDesignLicenseDaysRemaining { get; set; }
  
  [JsonProperty("available_licenses_count")]
  public int AvailableLicensesCount { get; set; }

  [JsonProperty("licensed_users_count")]
  public int LicensedUsersCount { get; set; }
  
  [JsonProperty("remaining_design_licenses_count")]
  public int RemainingDesignLicensesCount { get; set; }
  
  [JsonProperty("remaining_read_only_licenses_count")]
  public int RemainingReadOnlyLicensesCount { get; set; }

  [JsonProperty("remaining_viewer_licenses_count")]
  public int RemainingViewerLicensesCount { get; set; }
  
  [JsonProperty("jetty_pod_name")]
  public string JettyPodName { get; set; }

  [JsonIgnore]
  public string Version
  {
    get
    {
      var r = new System.Text.RegularExpressions.Regex("(?<version>[0-9]+\\.[0-9]+\\.[0-9]+)");
      return !string.IsNullOrWhiteSpace(LiveDesignReleaseCandidateGitBranch) &&
             r.IsMatch(LiveDesignReleaseCandidateGitBranch)
        ? r.Match(LiveDesignReleaseCandidateGitBranch).Groups["version"].Value
        : string.Empty;
    }
  }

  [JsonIgnore]
  public Version VersionNumber
  {
    get
    {
      // An empty Version skips parsing altogether and falls through to 0.0.
      if (!string.IsNullOrWhiteSpace(Version))
        try
        {
          // Can still throw, for example OverflowException when a part such as "99999999999"
          // exceeds Int32.
          return new Version(Version);
        }
        catch (Exception ex)
        {
            Logger.Error("Error while parsing version number", ex);
        }

      // new Version() is 0.0, so a missing or unparsable branch compares lower than any real
      // release.
      return new Version();
    }
  }
}
