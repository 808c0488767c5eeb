/*
 * Saves the current document as a tool hidden from menus and gated by its own licensed function.
 * IsEnabledCore checks the preference license key against the default project name and stores the
 * result, which both execute methods read, so the availability check must come first. The
 * prompting path returns a list describing the outcome, while the plain path only logs.
 */
using log4net;
using Spotfire.Dxp.Application;
using Spotfire.Dxp.Application.Extension;
using Spotfire.Dxp.Framework.License;
using Spotfire.Dxp.Framework.Preferences;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace ClientAutomationCommon.Core
{
    public class SaveTool : CustomTool<AnalysisApplication>
    {
        private bool m_isLicenseOK;

        private static ILog m_logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public SaveTool()
            : base("Web Player Save", License.Functions.seltezoWebPlayerSaveLicense)
        {
            m_logger.Debug("WebPlayerSaveTool Constructor");
        }

        /// <summary>
        /// Always enabled; the call only refreshes the stored license state.
        /// </summary>
        protected override bool IsEnabledCore(AnalysisApplication context)
        {
            m_isLicenseOK = License.Check(context.GetService<PreferenceManager>().GetPreference<Preference>().LicenseKey);
            return true;
        }

        protected override bool IsVisibleCore(AnalysisApplication p_context)
        {
            return false;
        }

        /// <summary>
        /// The whole list is built before returning, so a save exception is caught here rather than
        /// when the caller enumerates the result.
        /// </summary>
        protected override IEnumerable<object> ExecuteAndPromptCore(AnalysisApplication p_context)
        {
            List<object> returnValue = new List<object>();
            if (m_isLicenseOK)
            {
                try
                {
                    p_context.Save();
                    returnValue.Add(new MessageModel("Saving document ok"));
                }
                catch (Exception ex)
                {
                    m_logger.Error("Error on save", ex);
                    returnValue.Add("Error on saving document. Please contact administrator");
                }
            }
            else
            {
                returnValue.Add(new MessageModel("The license is not set, or has expired. Please set a correct license number"));
            }
            return returnValue;
        }

        /// <summary>
        /// Save errors are logged and not rethrown, so the caller sees no failure.
        /// </summary>
        protected override void ExecuteCore(AnalysisApplication p_context)
        {
            if (m_isLicenseOK)
            {
                try
                {
                    p_context.Save();
                }
                catch (Exception ex)
                {
                    m_logger.Error("Error on save", ex);
                }
            }
            else
            {
                m_logger.Warn("The license is not set, or has expired. Please set a correct license number");
            }
        }
    }
}
