/*
 * Describes which upgrades a license may receive. It holds the license expiry and license group,
 * and derives from the license type how many major versions, and whether minor versions, are
 * allowed before expiry.
 */
using System;
using XPlan;

namespace XPlan
{
    public class UpgradeFilter
    {
        public byte MajorsBeforeExpiry;
        public bool MinorsBeforeExpiry;
        public DateTime? Expiry;
        public License.LicenseGroup Group;

        public UpgradeFilter(License.LicenseType licenseType, DateTime? expiry, License.LicenseGroup group)
        {
            this.Expiry = expiry;
            this.Group = group;

            // OneTimePlus allows one extra major version, OneTime and Evaluation allow none, and
            // Demo allows neither majors nor minors; any other license type throws
            // ArgumentOutOfRangeException.
            if (licenseType == License.LicenseType.OneTimePlus)
            {
                MajorsBeforeExpiry = 1;
                MinorsBeforeExpiry = true;
            }
            else if (licenseType == License.LicenseType.OneTime)
            {
                MajorsBeforeExpiry = 0;
                MinorsBeforeExpiry = true;
            }
            else if (licenseType == License.LicenseType.Evaluation)
            {
                MajorsBeforeExpiry = 0;
                MinorsBeforeExpiry = true;
            }
            else if (licenseType == License.LicenseType.Demo)
            {
                MajorsBeforeExpiry = 0;
                MinorsBeforeExpiry = false;
            }
            else
            {
                throw new ArgumentOutOfRangeException();
            }
        }
    }
}
