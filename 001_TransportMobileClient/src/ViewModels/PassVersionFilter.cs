/*
 * Keeps only the passes whose minimum app version is unset or no higher than the given app
 * version.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Server.Client;
using TransportMobileClient.Storage;

namespace TransportMobileClient.ViewModels
{
	static class PassVersionFilter
	{
		public static IEnumerable<Pass> Invoke(IEnumerable<Pass> passes, string appVersion)
		{
			return passes.Where(x => x.MinDevVer == null || ParseVersion(x.MinDevVer) <= ParseVersion(appVersion));
		}

		/// <summary>
		/// Unparsable strings become 0.0.0, so a pass with a bad minimum always passes, and a bad
		/// app version admits only minimums at or below 0.0.0.
		/// </summary>
		static Version ParseVersion(string versionStr)
		{
			var isParsed = Version.TryParse(versionStr, out var version);

			return isParsed ? version : new Version(0, 0, 0);
		}
	}
}
