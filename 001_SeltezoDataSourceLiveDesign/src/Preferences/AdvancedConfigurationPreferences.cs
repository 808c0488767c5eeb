/*
 * Declares the connector's advanced tuning settings as a Spotfire custom preference, shown under
 * the "Seltezo LiveDesign Connector" category and the "Advanced" subcategory. The constructor
 * registers each setting through AddPreference, which registers it and returns it, and keeps the
 * returned PreferenceProperty in a readonly field. Each registration passes a stored name, the
 * shared version string, a persistence scope, a usage flag and a default value. The public
 * properties then read and write those fields' Value, so callers work with plain ints, bools and a
 * char array. Every setting here uses PreferencePersistenceScope.Server and
 * PreferenceUsage.CreateDynamicDataConnections.
 */
using System;
using Spotfire.Dxp.Application.Extension;
using Spotfire.Dxp.Framework.Persistence;
using Spotfire.Dxp.Framework.Preferences;

namespace Seltezo.DataSource.LiveDesign.Preferences
{
    [Serializable]
    [PersistenceVersion(1, 0)]
    public class AdvancedConfigurationPreferences : CustomPreference
    {
        /// <summary>
        /// One version string is passed to every registration below, and all nine settings share
        /// it.
        /// </summary>
        private static readonly string Version = "1.0";

        private readonly PreferenceProperty<int> _getLiveReportsLibraryTimeoutInSeconds;
        private readonly PreferenceProperty<int> _getLiveReportLibraryProjectBatchSize;
        private readonly PreferenceProperty<int> _runModelTimeoutInSeconds;
        private readonly PreferenceProperty<int> _attachmentDownloadTimeoutInSeconds;
        private readonly PreferenceProperty<int> _getLiveReportMetadataTimeoutInSeconds;
        private readonly PreferenceProperty<bool> _isDebugMode;
        /// <summary>
        /// Defaults to an empty array rather than null, so a freshly registered setting can be
        /// enumerated without a null check.
        /// </summary>
        private readonly PreferenceProperty<char[]> _extraCharactersToEscape;
        private readonly PreferenceProperty<int> _maximumAttachmentSizeInMegaBytesForDownloadThroughLiveDesignUrl;
        private readonly PreferenceProperty<bool> _sanitizeRGroups;


        public override string Category => "Seltezo LiveDesign Connector";

        public override string SubCategory => "Advanced";

        /// <summary>
        /// AddPreference returns the property it registers, which is why the readonly fields can be
        /// assigned here. The final argument is the default, for example 360 seconds for the
        /// library timeout and 100 projects per batch.
        /// </summary>
        public AdvancedConfigurationPreferences()
        {
            _getLiveReportsLibraryTimeoutInSeconds =
                AddPreference(new PreferenceProperty<int>("GetLiveReportsLibraryTimeoutInSeconds", Version, PreferencePersistenceScope.Server, PreferenceUsage.CreateDynamicDataConnections, 360));

            _getLiveReportLibraryProjectBatchSize =
                AddPreference(new PreferenceProperty<int>("GetLiveReportLibraryProjectBatchSize", Version, PreferencePersistenceScope.Server, PreferenceUsage.CreateDynamicDataConnections, 100));

            _runModelTimeoutInSeconds =
                AddPreference(new PreferenceProperty<int>("RunModelTimeoutInSeconds", Version, PreferencePersistenceScope.Server, PreferenceUsage.CreateDynamicDataConnections, 720));

            _getLiveReportMetadataTimeoutInSeconds = 
                AddPreference(new PreferenceProperty<int>("GetLiveReportMetadataTimeoutInSeconds", Version, PreferencePersistenceScope.Server, PreferenceUsage.CreateDynamicDataConnections, 360));

            _isDebugMode = AddPreference(new PreferenceProperty<bool>("DebugMode", Version, PreferencePersistenceScope.Server, PreferenceUsage.CreateDynamicDataConnections, false));

            _extraCharactersToEscape = AddPreference(new PreferenceProperty<char[]>("ExtraCharactersToEscape", Version, PreferencePersistenceScope.Server, PreferenceUsage.CreateDynamicDataConnections, new char[] { }));
            
            // Registered after the metadata, debug and escape settings even though its field is
            // declared earlier. Its stored name, "AttachmentDownloadTimeoutInSeconds", differs
            // from DownloadAttachmentTimeoutInSeconds, the public property that exposes it.
            _attachmentDownloadTimeoutInSeconds =
               AddPreference(new PreferenceProperty<int>("AttachmentDownloadTimeoutInSeconds", Version, PreferencePersistenceScope.Server, PreferenceUsage.CreateDynamicDataConnections, 360));

            // Stored under the short name "MaxAttachmentDownloadSizeInMB" with a default of 30,
            // while the field and the property keep the long name.
            _maximumAttachmentSizeInMegaBytesForDownloadThroughLiveDesignUrl =
                AddPreference(new PreferenceProperty<int>("MaxAttachmentDownloadSizeInMB", Version, PreferencePersistenceScope.Server, PreferenceUsage.CreateDynamicDataConnections, 30));

            // Stored as "SanitizeRGroups" but exposed as SanitizeRGroupSmiles, and enabled by
            // default.
            _sanitizeRGroups = AddPreference(new PreferenceProperty<bool>("SanitizeRGroups", Version, PreferencePersistenceScope.Server, PreferenceUsage.CreateDynamicDataConnections, true));
        }

        /// <summary>
        /// Each accessor forwards to the matching PreferenceProperty's Value. No range check is
        /// applied, so a zero or negative timeout or batch size passes through unchanged.
        /// </summary>
        public int GetLiveReportsLibraryTimeoutInSeconds { get => _getLiveReportsLibraryTimeoutInSeconds.Value; set => _getLiveReportsLibraryTimeoutInSeconds.Value = value; }
        public int GetLiveReportLibraryProjectBatchSize { get => _getLiveReportLibraryProjectBatchSize.Value; set => _getLiveReportLibraryProjectBatchSize.Value = value; }
        public int RunModelTimeoutInSeconds { get => _runModelTimeoutInSeconds.Value; set => _runModelTimeoutInSeconds.Value = value; }
        public int GetLiveReportMetadataTimeoutInSeconds { get => _getLiveReportMetadataTimeoutInSeconds.Value; set => _getLiveReportMetadataTimeoutInSeconds.Value = value; }

        public bool IsDebugMode { get => _isDebugMode.Value; set => _isDebugMode.Value = value; }

        public char[] ExtraCharactersToEscape { get => _extraCharactersToEscape.Value; set => _extraCharactersToEscape.Value = value; }

        public int DownloadAttachmentTimeoutInSeconds { get => _attachmentDownloadTimeoutInSeconds.Value; set => _attachmentDownloadTimeoutInSeconds.Value = value; }
        public int MaximumAttachmentSizeInMegaBytesForDownloadThroughLiveDesignUrl { get => _maximumAttachmentSizeInMegaBytesForDownloadThroughLiveDesignUrl.Value; set => _maximumAttachmentSizeInMegaBytesForDownloadThroughLiveDesignUrl.Value = value; }

        public bool SanitizeRGroupSmiles { get => _sanitizeRGroups.Value; set => _sanitizeRGroups.Value = value; }
    }
}
