/*
 * Base for Spotfire custom tools that hide themselves when the current user's preferences hold a
 * blank license key. The answer is cached per username in a static dictionary. On a cache miss,
 * the preferences are read through the application thread and the result is stored for later
 * calls.
 */
using System.Collections.Concurrent;
using System.Drawing;
using Seltezo.DataSource.LiveDesign.Preferences;
using Spotfire.Dxp.Application;
using Spotfire.Dxp.Application.Extension;
using Spotfire.Dxp.Framework.ApplicationModel;
using Spotfire.Dxp.Framework.License;

namespace Seltezo.DataSource.LiveDesign
{
	public abstract class BaseLiveDesignTools : CustomTool<AnalysisApplication>
	{
		/// <summary>
		/// Entries are only added or overwritten here and never removed, so each username is
		/// checked once per process.
		/// </summary>
		private static readonly ConcurrentDictionary<string, bool?> IsLicenseKeyEmptyByUsername = new ConcurrentDictionary<string, bool?>();

		protected BaseLiveDesignTools(string menuText, LicensedFunction licensedFunction, MenuCategory menuCategory)
			: base(menuText, licensedFunction, menuCategory)
		{
		}

		protected BaseLiveDesignTools(string menuText, LicensedFunction licensedFunction, MenuCategory menuCategory, Image image)
			: base(menuText, licensedFunction, menuCategory, image)
		{
		}

		protected override bool IsVisibleCore(AnalysisApplication context)
		{

			var user = context.GetService<UserContext>();
			var userName = user.Username;

			if (!IsLicenseKeyEmptyByUsername.TryGetValue(userName, out var isLicenseKeyEmpty))
				context.GetService<ApplicationThread>().Invoke(() =>
				{
					LiveDesignDataSourcePreferences preferences = LiveDesignDataSourceContext.GetPreferences(context);
					isLicenseKeyEmpty = string.IsNullOrWhiteSpace(preferences.License);
					IsLicenseKeyEmptyByUsername[userName] = isLicenseKeyEmpty;
				});

			// A null flag, meaning the check has not produced a value yet, counts as visible.
			return !isLicenseKeyEmpty.HasValue || !isLicenseKeyEmpty.Value;
		}
	}
}
