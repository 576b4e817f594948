/*
 * Maps a numbering sequence row: a short prefix and a digit count, linked through SequenceId to
 * the work item types that use it, with a case-insensitive lookup by prefix.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using Common.ComponentModel.DataAnnotations;

namespace XPlan {
	[Table("Sequences")]
	public class XSequence : DbEntity {
		public const int MaxSequences = 32;
		public const int DefaultSequenceId = 6;
		public const byte MinDigitsCount = 1;
		public const byte MaxDigitsCount = 9;

		/// <summary>
		/// A prefix must be 1 to 4 characters long.
		/// </summary>
		[Required(ErrorMessage = "Prefix missing.")]
		[MinLength(1, ErrorMessage = "Prefix missing.")]
		[MaxLength(4, ErrorMessage = "Excessive prefix length.")]
		public string Prefix { get; set; }

		/// <summary>
		/// Digits is bounded by MinDigitsCount and MaxDigitsCount, that is, 1 to 9.
		/// </summary>
		[Required]
		[MinValue(MinDigitsCount, ErrorMessage = "Sequence numbers can be no longer than 1 digits.")]
		[MaxValue(MaxDigitsCount, ErrorMessage = "Sequence numbers can be no longer than 9 digits.")]
		public byte Digits { get; set; }

		[ForeignKey("SequenceId")]
		public virtual ICollection<XWorkItemType> Types { get; set; }

		/// <summary>
		/// Lower-cases both sides, so "ab" and "AB" match the same rows. Several rows can come
		/// back, since nothing here makes prefixes unique.
		/// </summary>
		public static IEnumerable<XSequence> ItemsByPrefix(string s) {
			return Db.Sequences.Where(t => t.Prefix.ToLower() == s.ToLower());
		}
	}
}
