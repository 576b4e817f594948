/*
 * Three-part program version that can be parsed from text, compared, cloned and printed. Load
 * resets all parts to 0 and then parses them from text. CompareTo orders versions part by part and
 * also accepts strings by parsing them. ToString drops a zero revision, so its output loads back
 * to the same value.
 */
using System;
using Common;

namespace XPlan
{
	/// <summary>
	///  This class represents a program version number. 
	///  It currently could be represented by a .Net Version class however there is no serialization for the version class,
	///  and it could have trailing zeroes which are different for equal versions. This class does not have those problems,
	///  and it's always convertable to .Net Version.
	/// </summary>
	public class ReleaseVersion : IComparable, ICloneable
	{
		public int Major;
		public int Minor;
		public int Revision;
		public ReleaseVersion()
		{
			Major = 0;
			Minor = 0;
			Revision = 0;
		}
		public ReleaseVersion(int major, int minor, int revision)
		{
			Major = major;
			Minor = minor;
			Revision = revision;
		}
		public ReleaseVersion(int major, int minor)
		{
			Major = major;
			Minor = minor;
			Revision = 0;
		}
		public ReleaseVersion(string s)
		{
			Load(s);
		}
		public void Load(string s)
		{
			const string numberChars = ".0123456789";
			string[] parts;
			Major = 0;
			Minor = 0;
			Revision = 0;
			int n;

			// The string is cut at the index Common.Common.IndexOfNearest gives for a dot or digit
			// and then split on dots and spaces; parts "2", "5", "beta" give Major 2, Minor 5 and
			// Revision 0.
			int prefixEnd = Common.Common.IndexOfNearest(s, numberChars.ToCharArray());
			if (prefixEnd >= 0)
				parts = s.Substring(prefixEnd).Split(". ".ToCharArray());
			else
				parts = s.Split(". ".ToCharArray());

			// Only the major part is required; a non-numeric first part throws FormatException.
			if (parts.Length == 0 || !int.TryParse(parts[0], out n))
				throw new FormatException("Invalid version format.");
			else
				Major = int.Parse(parts[0]);

			// Minor and revision parts that fail to parse are skipped and stay 0, so "1..2" gives
			// 1.0.2.
			if (parts.Length > 1 && int.TryParse(parts[1], out n))
				Minor = int.Parse(parts[1]);

			if (parts.Length > 2 && int.TryParse(parts[2], out n))
				Revision = int.Parse(parts[2]);

			
		}

		/// <summary>
		/// Returns r1 on a tie; a null r1 yields r2, and a null r2 yields r1 because
		/// CompareTo(null) returns 1.
		/// </summary>
		public static ReleaseVersion GetNewer(ReleaseVersion r1, ReleaseVersion r2)
		{
			if (r1 == null) return r2;
			if (r1.CompareTo(r2) >= 0) return r1;
			return r2;
		}

		/// <summary>
		/// Maps the executing assembly version's Build field to Revision; the fourth Version field
		/// is not kept.
		/// </summary>
		public static ReleaseVersion GetAssemblyVersion()
		{
			Version v = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
			return new ReleaseVersion() { Major = v.Major, Minor = v.Minor, Revision = v.Build };
		}

		public int CompareTo(object obj)
		{
			ReleaseVersion other;
			if (obj == null)
				return 1;
			// A string is parsed through Load, so a malformed one throws FormatException; any
			// other non-null type throws ArgumentException.
			if (obj is string)
				other = new ReleaseVersion((string)obj);
			else if (obj is ReleaseVersion)
				other = obj as ReleaseVersion;
			else
				throw new ArgumentException();

			if (other == null)
				return 1;

			if (Major > other.Major) return 1;
			if (Major < other.Major) return -1;
			if (Minor > other.Minor) return 1;
			if (Minor < other.Minor) return -1;
			if (Revision > other.Revision) return 1;
			if (Revision < other.Revision) return -1;
			return 0;
		}

		public object Clone()
		{
			return new ReleaseVersion(Major, Minor, Revision);
		}

		/// <summary>
		/// Unlike CompareTo, only another ReleaseVersion can be equal; a string always gives false.
		/// </summary>
		public override bool Equals(object obj)
		{
			ReleaseVersion other = obj as ReleaseVersion;
			if (other == null)
				return false;

			if (Major == other.Major && Minor == other.Minor && Revision == other.Revision)
				return true;
			else
				return false;

		}

		public override string ToString()
		{
			// A zero revision is omitted, so 1.2.0 prints as "1.2".
			if (Revision > 0) return Major.ToString() + "." + Minor.ToString() + "." + Revision.ToString();
			else return Major.ToString() + "." + Minor.ToString();
		}

	}
}
