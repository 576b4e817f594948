/*
 * Maps a settings row holding a required name of up to 64 characters, an optional object id and an
 * optional value of up to 1024 characters.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace XPlan {
	[Table("Settings")]
	public class XSetting : DbEntity {
		[Required]
		[MaxLength(64, ErrorMessage = "Excessive name length.")]
		public string Name { get; set; }

		public long? ObjectId { get; set; }

		[MaxLength(1024, ErrorMessage = "Excessive value length.")]
		public string Value { get; set; }
	}
}
