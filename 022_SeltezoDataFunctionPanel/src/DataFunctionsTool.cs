/*
 * A licensed menu tool that opens the Pipeline Pilot data functions panel. When run from the menu,
 * it first checks the license against the connector preferences and stops there if the check
 * fails. Otherwise it makes sure a document is open. It first tries the preferred default analysis
 * from the library, then falls back to a new empty document. It then shows the panel on the active
 * page, adding it only if the page lacks one, and raises an error notification if no document
 * could be opened.
 */
using System;
using System.Collections.Generic;
using Spotfire.Dxp.Application;
using Spotfire.Dxp.Application.Extension;
using Spotfire.Dxp.Framework.ApplicationModel;
using Spotfire.Dxp.Framework.Library;
using Seltezo.DataFunctionCore;
using Seltezo.DataFunctionCore.Util;
using ClientAutomationCommon.Core;

namespace Seltezo.DataFunctionPanel
{
	public class DataFunctionsTool : CustomTool<AnalysisApplication>
	{
		private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(DataFunctionsTool));
		/// <summary>
		/// The tool is named in the menu, tied to the Seltezo license function, grouped under the
		/// company's custom menu category, and shown with the data functions icon.
		/// </summary>
		public DataFunctionsTool() : base("Pipeline Pilot data functions", SeltezoDataFunctionLicense.Functions.SeltezoDataFunctionLicense, MenuCategory.CreateCustom(MenuHelpers.CompanyMenuName), Properties.Resources.PP_DF_icon)
		{
		}

		public DataFunctionsTool(string menuName) : base(menuName)
		{
		}

		/// <summary>
		/// The tool is always enabled and always visible, whatever the document state.
		/// </summary>
		protected override bool IsEnabledCore(AnalysisApplication context)
		{
			return true;
		}

		protected override bool IsVisibleCore(AnalysisApplication context)
		{
			return true;
		}

		protected override bool GetSupportsPromptingCore()
		{
			return true;
		}

		/// <summary>
		/// Both branches return the base result; a failed license check only skips opening the
		/// panel.
		/// </summary>
		protected override IEnumerable<object> ExecuteAndPromptCore(AnalysisApplication context)
		{
			var notifficationSvc = context.GetService<NotificationService>();
			var preferenceManager = context.GetService<Spotfire.Dxp.Framework.Preferences.PreferenceManager>();
			var preferenceData = new DataFunctionConnectorPreference.Data(preferenceManager.GetPreference<DataFunctionConnectorPreference>(),context);
			if (!SeltezoDataFunctionLicense.Check(preferenceData, notifficationSvc)) 
			{
				return base.ExecuteAndPromptCore(context);
			}
			ExecuteCore(context);// creates the panel and open it
			return (base.ExecuteAndPromptCore(context));
		}

		protected override void ExecuteCore(AnalysisApplication context)
		{
			var notifficationSvc = context.GetService<NotificationService>();
			//If no document then open a default document
			if (context.Document == null)
			{
				var preferenceManager = context.GetService<Spotfire.Dxp.Framework.Preferences.PreferenceManager>();
				var preference = preferenceManager.GetPreference<DataFunctionConnectorPreference>();
				var defaultDocumentPath = preference.DefaultDocumentPathOrId;
				var libraryManager = context.GetService<LibraryManager>();
				LibraryItem libItem = null;
				Guid analysisId;
				// Because && binds tighter than ||, a string that parses as a Guid is looked up by
				// id first. If that fails, or the string is not a Guid, the same string is tried
				// as a library path to an analysis.
				if (Guid.TryParse(defaultDocumentPath, out analysisId) && libraryManager.TryGetItem(analysisId, out libItem, LibraryItemRetrievalOption.IncludePath)
					|| libraryManager.TryGetItem(defaultDocumentPath, LibraryItemType.Analysis,out libItem, LibraryItemRetrievalOption.IncludePath)
					)
				{
					// The default analysis opens with automatic configuration and filter creation
					// turned on.
					context.Open(libItem,new DocumentOpenSettings()
					{
						AutoConfigure = true,
						AutoCreateFilters = true
					});
				}
			}
			//Still no doc: open a new empty document
			if (context.Document == null)
			{
				// Runs both when no default was configured or found and when opening it left no
				// document.
				context.OpenNew();
			}
			//Fiinal check
			if (context.Document != null)
			{
				// An existing panel on the active page is reused, so running the tool again never
				// adds a second copy.
				if (!context.Document.ActivePageReference.Panels.TryGetPanel(DataFunctionsCustomPanelIdentifiers.DataFunctionsCustomPanel, out var panel))
				{
					panel = context.Document.ActivePageReference.Panels.AddNew<DataFunctionsCustomPanel>();
				}
				panel.Visible = true;
			}
			else 
			{
				// Reached only when OpenNew also left the application without a document.
				notifficationSvc.AddErrorNotification("Data Functions Connector Error"
					, "No document opened when trying to open the Pipeline Pilot Data Functions panel"
					, $@"No document opened when trying to open the Pipeline Pilot Data Functions panel : contact your Spotfire Administrator and ask him to check if :
                    - default document is in the library and used
                    - if the default document has been import with another Guid, check that the guid is in the DefaultDocumentPathOrId Seltezo Pipeline Pilot Data Functions preference property");
			}

		}
	}
}
