/*
 * Maps a tag with a name and two flags, linked to work items through tag link rows, with helpers
 * that format, look up and list tags.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;

namespace XPlan {
	[Table("Tags")]
	public class XTag : DbEntity {
		[Required(ErrorMessage = "Name missing.")]
		[MinLength(1, ErrorMessage = "Name missing.")]
		[MaxLength(32, ErrorMessage = "Excessive name length.")]
		public string Name { get; set; }
		public bool Highlight { get; set; }
		public bool System { get; set; }

		[ForeignKey("TagId")]
		public virtual ICollection<XWorkItemTagLink> WorkItemLinks { get; set; }

		/// <summary>
		/// Keeps the non-highlighted, highlighted or all tags according to filter, and returns ""
		/// for any other TagHighlight value. With safe set, each double quote in a name is doubled,
		/// so a"b becomes a""b.
		/// </summary>
		public static string GetTagsString(IEnumerable<XTag> tags, TagHighlight filter = TagHighlight.All, string separator = ", ", bool safe = false) {
			var newtags = new List<string>();
			IEnumerable<XTag> tagsTmp;
			if (filter == TagHighlight.Normal) {
				tagsTmp = tags.Where(t => !t.Highlight);
			} else if (filter == TagHighlight.Highlighted) {
				tagsTmp = tags.Where(t => t.Highlight);
			} else if (filter == TagHighlight.All) {
				tagsTmp = tags;
			} else {
				return "";
			}
			foreach (var tag in tagsTmp) {
				if (safe) {
					newtags.Add(tag.Name.Replace("\"", "\"\""));
				} else {
					newtags.Add(tag.Name);
				}
			}
			return string.Join(separator, newtags.ToArray());
		}

		public static string GetName(int id) {
			// Looks up by primary key; an unknown id gives null rather than throwing.
			var tag = Db.Tags.Find(id);
			if (tag == null) return null;
			return tag.Name;
		}

		/// <summary>
		/// Matches the whole name case-insensitively by lower-casing both sides.
		/// </summary>
		public static IEnumerable<XTag> ItemsByName(string s) {
			return Db.Tags.Where(t => t.Name.ToLower() == s.ToLower());
		}

		/// <summary>
		/// The work items linked to this tag through the tag link table, as a query built again on
		/// each get.
		/// </summary>
		public IEnumerable<XWorkItem> WorkItems {
			get {
				return Db.WorkItems.Join(
					    Db.WorkItemTagLinks,
					    tk => tk.Id,
					    tt => tt.WorkItemId,
					    (tk, tt) => new {
						    tk,
						    tt
					    }).Where(h => h.tt.TagId == Id).Select(h => h.tk);
			}
		}
	}
}
