/*
 * Describes a program release: version, date, upgrade priority, list of changes, and the license
 * groups allowed to see it. Load fills an instance from an XML element, turning the access
 * attribute into group flags and rejecting missing or invalid required elements. MergeFrom folds
 * another release into this one.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace XPlan
{
    /// <summary>
    /// Ordered from least to most urgent. MergeFrom depends on this order when it keeps the larger
    /// value.
    /// </summary>
    public enum UpgradePriority
    {
        None,
        Negligible,
        Optional,
        Recommended,
        Mandatory,
    }

    public class Release
    {

        #region Public Fields

        public ReleaseVersion Version;
        public DateTime Date;
        public UpgradePriority UpgradePriority;
        public List<ReleaseChange> Changes;
        public License.LicenseGroup Access;

        #endregion



        /// <summary>
        /// Empty instance meant to be filled by Load.
        /// </summary>
        public Release() { }

        public Release(ReleaseVersion version, DateTime date, License.LicenseGroup access, UpgradePriority upgradePriority)
        {
            this.Version = version;
            this.Date = date;
            this.UpgradePriority = upgradePriority;
            this.Access = access;
            this.Changes = null;
        }

        public Release(string version, DateTime date, License.LicenseGroup access, UpgradePriority upgradePriority)
        {
            this.Version = new ReleaseVersion(version);
            this.Date = date;
            this.UpgradePriority = upgradePriority;
            this.Access = access;
            this.Changes = null;
        }

        public int ChangesCount
        {
            get
            {
                if (Changes == null)
                    return 0;
                else
                    return Changes.Count;
            }
        }

        public void Load(XElement e, ReleaseDataFilter filter = ReleaseDataFilter.All, bool flexi = false)
        {
            XElement ex;

            // Groups are matched by substring, so "public,beta" sets both flags and "all" anywhere
            // overrides the rest. A missing attribute leaves None.
            XAttribute xAccess = e.Attribute("access");
            Access = License.LicenseGroup.None;
            if (xAccess != null)
            {
                if (xAccess.Value.Contains("public"))
                    Access |= License.LicenseGroup.Public;
                if (xAccess.Value.Contains("internal"))
                    Access |= License.LicenseGroup.Internal;
                if (xAccess.Value.Contains("beta"))
                    Access |= License.LicenseGroup.Beta;
                if (xAccess.Value.Contains("test"))
                    Access |= License.LicenseGroup.Test;
                if (xAccess.Value.Contains("all"))
                    Access = License.LicenseGroup.All;
            }

            // Version and Date are required, and a missing one throws FormatException.
            ex = e.Element("Version");
            if (ex == null)
                throw new FormatException();
            Version = new ReleaseVersion();
            Version.Load(ex.Value);

            ex = e.Element("Date");
            if (ex == null)
                throw new FormatException();
            // DateTime.Parse uses the current culture. Dates earlier than the fixed cutoff are
            // rejected as malformed.
            Date = DateTime.Parse(ex.Value);
            if (Date < new DateTime(2019, 1, 1))
                throw new FormatException();

            // A missing element gives None. Unknown text throws unless flexi is set, in which case
            // it also gives None.
            ex = e.Element("UpgradePriority");
            if (ex != null)
            {
                if (ex.Value == "Negligible")
                    UpgradePriority = UpgradePriority.Negligible;
                else if (ex.Value == "Recommended")
                    UpgradePriority = UpgradePriority.Recommended;
                else if (ex.Value == "Mandatory")
                    UpgradePriority = UpgradePriority.Mandatory;
                else if (ex.Value == "Optional")
                    UpgradePriority = UpgradePriority.Optional;
                else if (ex.Value == "None")
                    UpgradePriority = UpgradePriority.None;
                else if (flexi)
                    UpgradePriority = UpgradePriority.None;
                else
                    throw new FormatException();
            }
            else
                UpgradePriority = UpgradePriority.None;

            // Any filter other than All skips the changes and leaves Changes null. An empty
            // Changes element produces an empty list instead.
            if (filter == ReleaseDataFilter.All)
            {
                ex = e.Element("Changes");
                if (ex != null)
                {
                    var exChanges = ex.Elements("Change");
                    if (exChanges != null)
                    {
                        Changes = new List<ReleaseChange>();
                        foreach (XElement xi in exChanges)
                        {
                            ReleaseChange ri = new ReleaseChange();
                            ri.Load(xi, flexi);
                            Changes.Add(ri);
                        }
                    }
                    else
                        Changes = null;
                }
                else
                    Changes = null;
            }
            else
                Changes = null;
        }

        /// <summary>
        /// Keeps the newer version and the later date, the higher priority (Optional merged with
        /// Mandatory gives Mandatory), and the union of access groups. When this release has no
        /// changes, it takes the other list by reference, so later additions show in both.
        /// </summary>
        public void MergeFrom(Release from)
        {
            if (from == null)
                return;

            this.Version = ReleaseVersion.GetNewer(Version, from.Version);
            this.Date = (from.Date > Date ? from.Date : Date);
            this.UpgradePriority = (from.UpgradePriority > this.UpgradePriority ? from.UpgradePriority : this.UpgradePriority);
            this.Access |= from.Access;

            if (Changes == null)
                Changes = from.Changes;
            else
            {
                if (from.Changes != null)
                    Changes.AddRange(from.Changes);
            }
        }

        /// <summary>
        /// Creates the list on first use, so adding works after a constructor that left Changes
        /// null.
        /// </summary>
        public void AddChange(ReleaseChange item)
        {
            if (Changes == null)
                Changes = new List<ReleaseChange>();
            Changes.Add(item);
        }

        public void AddChanges(IEnumerable<ReleaseChange> items)
        {
            if (Changes == null)
                Changes = new List<ReleaseChange>();
            Changes.AddRange(items);
        }
    }
}
