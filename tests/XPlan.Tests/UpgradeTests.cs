/*
 * Checks how an upgrade is chosen from an XML release history: the history is loaded into a
 * ReleaseList, then UpgradeHelper picks a release for the current version under a filter of
 * license type, an optional date and a license group. The expected results show that the license
 * type limits how far an upgrade may reach, and that some filters yield no upgrade at all.
 * Malformed entries must make loading throw.
 */
using System;
using License;
using Xunit;

namespace XPlan.Tests
{
    public class UpgradeTests
    {
        /// <summary>
        /// Four releases: one of them is beta, one has no priority, and only 2.0 is in a new major
        /// version.
        /// </summary>
        const string History = @"<Releases>
  <Release access=""public""><Version>1.1</Version><Date>2024-03-01</Date><UpgradePriority>Recommended</UpgradePriority>
    <Changes><Change to=""user""><Type>Fix</Type><Description>Fixed the board.</Description></Change></Changes></Release>
  <Release access=""beta""><Version>1.2</Version><Date>2024-04-01</Date><UpgradePriority>Optional</UpgradePriority></Release>
  <Release access=""public""><Version>1.3</Version><Date>2024-05-01</Date></Release>
  <Release access=""public""><Version>2.0</Version><Date>2024-06-01</Date><UpgradePriority>Optional</UpgradePriority>
    <Changes><Change to=""user""><Type>New</Type><Description>Views.</Description></Change></Changes></Release>
</Releases>";

        /// <summary>
        /// Loads the given XML into a fresh list so that each test starts clean.
        /// </summary>
        static ReleaseList Load(string xml)
        {
            var releases = new ReleaseList();
            releases.Load(xml);
            return releases;
        }

        [Fact]
        public void UpgradeIsTheNewestReleaseTheLicenceAllows()
        {
            ReleaseList releases = Load(History);
            var current = new ReleaseVersion("1.0");

            // A OneTime license stays within major version 1 here; the pick is 1.1, with its
            // Recommended priority and its single change.
            Release sameMajor = UpgradeHelper.GetUpgrade(releases, current, new UpgradeFilter(LicenseType.OneTime, null, LicenseGroup.Public));
            Assert.Equal("1.1", sameMajor.Version.Major + "." + sameMajor.Version.Minor);
            Assert.Equal(UpgradePriority.Recommended, sameMajor.UpgradePriority);
            Assert.Single(sameMajor.Changes);

            // OneTimePlus reaches 2.0, whose two changes match the one of 1.1 plus the one of 2.0
            // in this history.
            Release nextMajor = UpgradeHelper.GetUpgrade(releases, current, new UpgradeFilter(LicenseType.OneTimePlus, null, LicenseGroup.Public));
            Assert.Equal(2, nextMajor.Version.Major);
            Assert.Equal(2, nextMajor.Changes.Count);

            // A date earlier than every release blocks all upgrades, and so does a Demo license.
            Assert.Null(UpgradeHelper.GetUpgrade(releases, current, new UpgradeFilter(LicenseType.OneTimePlus, new DateTime(2024, 1, 1), LicenseGroup.Public)));
            Assert.Null(UpgradeHelper.GetUpgrade(releases, current, new UpgradeFilter(LicenseType.Demo, null, LicenseGroup.Public)));
        }

        [Fact]
        public void MalformedHistoryIsRejected()
        {
            // A release without a Version, or with an unknown priority name, makes Load throw
            // FormatException.
            Assert.Throws<FormatException>(() => Load("<Releases><Release><Date>2024-03-01</Date></Release></Releases>"));
            Assert.Throws<FormatException>(() => Load("<Releases><Release><Version>1.1</Version><Date>2024-03-01</Date><UpgradePriority>Urgent</UpgradePriority></Release></Releases>"));
        }
    }
}
