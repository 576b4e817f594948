/*
 * Holds releases parsed from an XML document whose root Releases element contains Release
 * elements, and finds the highest release in each major version. Load appends without clearing the
 * list, so a second call keeps the entries from the first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace XPlan
{
  public class ReleaseList : List<Release>
  {
    #region Methods

    public void Load(String s, ReleaseDataFilter filter = ReleaseDataFilter.All, Boolean flexi = false)
    {
      // Element returns null when the root is not named Releases, and calling Elements on that
      // null throws. Each Release element is parsed with the same filter and flexi flags and added
      // in document order.
      foreach (var el in from el in XDocument.Load(new StringReader(s)).Element("Releases").Elements("Release") select el)
      {
        var release = new Release();
        release.Load(el, filter, flexi);
        this.Add(release);
      }
    }
    /// <summary>
    /// Keeps one release per major number, replacing it whenever a later release compares greater;
    /// 2.1 then 2.3 leaves 2.3 under key 2. On equal versions the first one seen stays.
    /// </summary>
    public Dictionary<Int32, Release> GetMajors()
    {
      var result = new Dictionary<Int32, Release>();
      foreach (var release in this)
      {
        if (result.ContainsKey(release.Version.Major))
        {
          if (release.Version.CompareTo(result[release.Version.Major].Version) > 0)
          {
            result[release.Version.Major] = release;
          }
        }
        else
        {
          result.Add(release.Version.Major, release);
        }
      }
      return result;
    }

    #endregion
  }

}
