using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using XPlan;

namespace XPlan
{
    public class UpgradeHelper
    {
        public const string DownloadNamePrefix = "xplan-upgrade-";

        /// <summary>
        /// Example: version 2.5 with revision 0 gives "xplan-upgrade-2.5.exe", and revision 3 gives
        /// "xplan-upgrade-2.5.3.exe".
        /// </summary>
        public static string GetDownloadName(ReleaseVersion version)
        {
            string s = DownloadNamePrefix;
            s += version.Major.ToString() + "." + version.Minor.ToString();
            if (version.Revision > 0)
            {
                s += "." + version.Revision.ToString();
            }
            s += ".exe";

            return s;
        }

        /// <summary>
        /// Merge all versions from fromVersion (not including) to the newest version (including) meeting before expiry major/minor requirement
        /// </summary>
        public static Release GetUpgrade(ReleaseList releases, ReleaseVersion fromVersion, UpgradeFilter filter)
        {
            Release ret = null;

            // At first we get the element with the highest version number matching all the filters.
            foreach (Release release in releases)
            {
                // Releases with no priority are skipped.
                if (release.UpgradePriority > UpgradePriority.None && ((filter.Group & release.Access) > 0))
                {

                    Release currentRelease = null;

                    // if unlimited or release before expiry
                    // If there is no expiry date, it means that it is unlimited. Otherwise we must fit in the date.
                    if (filter.Expiry == null || filter.Expiry >= release.Date)
                    {
                        if (release.Version.CompareTo(fromVersion) > 0)
                        {
                            // And the major/minor requirement is fulfilled
                            if ( (fromVersion.Major + filter.MajorsBeforeExpiry >= release.Version.Major) && filter.MinorsBeforeExpiry )
                            {
                                currentRelease = release;
                            }
                        }
                    }

                    if (currentRelease != null)
                    {
                        // The first match becomes a copy with a cloned version and an empty change
                        // list, so the source release is not modified.
                        if (ret == null)
                        {
                            ret = new Release(currentRelease.Version.Clone() as ReleaseVersion, currentRelease.Date, currentRelease.Access, currentRelease.UpgradePriority);
                            ret.Changes = new List<ReleaseChange>();
                        }

                        // The version and date are raised to the highest qualifying release.
                        if (currentRelease.Version.CompareTo(ret.Version) > 0)
                        {
                            ret.Version = currentRelease.Version.Clone() as ReleaseVersion;
                            ret.Date = currentRelease.Date;
                        }
                    }
                }
            }

            if (ret != null)
            {
                // Now we add all the changes of the releases that the filters above let through.
                foreach (Release release in releases)
                {
                    if (release.UpgradePriority > UpgradePriority.None && ((filter.Group & release.Access) > 0) &&
                        (filter.Expiry == null || filter.Expiry >= release.Date) &&
                        release.Version.CompareTo(fromVersion) > 0 &&
                        ret.Version.CompareTo(release.Version) >= 0 &&
                        release.Changes != null)
                    {
                        if (release.Changes != null) ret.Changes.AddRange(release.Changes);
                        if (release.UpgradePriority > ret.UpgradePriority) ret.UpgradePriority = release.UpgradePriority;
                    }
                }
            }

            // Null when no release qualifies.
            return ret;
        }
    }
}
