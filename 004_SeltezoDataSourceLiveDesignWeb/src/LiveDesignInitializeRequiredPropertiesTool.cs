/*
 * Makes sure the document holds the string properties read by the application context and the
 * LiveDesign Python tool, creating any missing one with an empty default. Get-or-create leaves
 * existing values alone, so a stored script and its parameters survive repeated runs. The
 * last-error property is the exception: it is cleared on every run, so an error from an earlier
 * script run does not linger.
 */
using System;
using ClientAutomationCommon.Core;
using Seltezo.DataSource.LiveDesign.Utils;
using log4net;
using Spotfire.Dxp.Application;
using Spotfire.Dxp.Data;

namespace Seltezo.DataSource.LiveDesign.Web
{
    public class LiveDesignInitializeRequiredPropertiesTool : InitializeRequiredPropertiesTool
    {

        protected override void ExecuteCore(AnalysisApplication context)
        {
            // Each property is document-level and marked as a suggested default.
            DocumentExtensions.GetOrCreateDataProperty(context.Document, ApplicationContext.ApplicationContextPropertyName, DataType.String, string.Empty,
                DataPropertyClass.Document, DataPropertyAttributes.SuggestedDefault);

            DocumentExtensions.GetOrCreateDataProperty(context.Document, LiveDesignPythonTool.SCRIPT_PROPERTY_NAME, DataType.String, string.Empty,
                DataPropertyClass.Document, DataPropertyAttributes.SuggestedDefault);
            DocumentExtensions.GetOrCreateDataProperty(context.Document, LiveDesignPythonTool.SCRIPT_PARAMETERS_PROPERTY_NAME, DataType.String, string.Empty,
                DataPropertyClass.Document, DataPropertyAttributes.SuggestedDefault);
            DocumentExtensions.GetOrCreateDataProperty(context.Document, LiveDesignPythonTool.SCRIPT_RETURN_PROPERTY_NAME, DataType.String, string.Empty,
                DataPropertyClass.Document, DataPropertyAttributes.SuggestedDefault);
            // Unlike the others, this property's value is also reset to empty after it is fetched.
            DocumentExtensions.GetOrCreateDataProperty(context.Document, LiveDesignPythonTool.SCRIPT_LASTERROR_PROPERTY_NAME, DataType.String, string.Empty,
                DataPropertyClass.Document, DataPropertyAttributes.SuggestedDefault).Value = string.Empty;
        }

    }
}
