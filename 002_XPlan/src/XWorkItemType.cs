/*
 * Entity for a work item type in the WorkItemTypes table, with a validated name, a required
 * sequence, an RGB color, a hierarchy level and a border thickness. Static helpers find types by
 * name and check whether sequences are in use. CanChangeLevel checks existing links against a
 * proposed new level.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Windows.Media;

namespace XPlan 
{
    [Table("WorkItemTypes")]
    public class XWorkItemType : DbEntity
    {
        public const int MaxWorkItemTypes = 32;

        [Required(ErrorMessage = "Name missing."),
            MinLength(1, ErrorMessage = "Name missing."),
            MaxLength(32, ErrorMessage = "Excessive name length.")]
        public string Name { get; set; }

        [Required]
        public int SequenceId { get; set; }

        [ForeignKey("SequenceId")]
        public virtual XSequence Sequence { get; set; }

        public byte ColorR { get; set; }

        public byte ColorG { get; set; }

        public byte ColorB { get; set; }

        [Required]
        public byte Level { get; set; }

        [Required]
        public float BorderThickness { get; set; }

        public Brush RgbBrush
        {
            get
            {
                return new SolidColorBrush(RgbColor);
            }
        }

        public Color RgbColor
        {
            get
            {
                return Color.FromRgb(ColorR, ColorG, ColorB);
            }

            set
            {
                ColorR = value.R;
                ColorG = value.G;
                ColorB = value.B;
            }
        }

        /// <summary>
        /// Returns the same value as the RgbColor getter, but has no setter.
        /// </summary>
        public Color Color
        {
            get
            {
                return Color.FromRgb(ColorR, ColorG, ColorB);
            }
        }

        /// <summary>
        /// Returns the user-defined item types with the specified name 
        /// </summary>

        public static IEnumerable<XWorkItemType> ItemsByName(string s)
        {
            // Both names are lowercased, so matching is case-insensitive.
            return (from t in Db.WorkItemTypes where t.Name.ToLower() == s.ToLower() select t);
        }


        /// <summary>
        /// A new level is refused if any item of this type has a parent whose type level is above
        /// it, or a child whose type level is below it. Example: if an item of this type has a
        /// parent whose type is at level 2, changing to level 1 is refused. Links of every link
        /// type are checked, not only hierarchy links.
        /// </summary>
        public bool CanChangeLevel(byte newLevel)
        {
            if(
            ((from t in Db.WorkItems
                      join l in Db.WorkItemLinks on t.Id equals l.ChildId
                      where t.TypeId == Id && l.Parent.Type.Level > newLevel select t).Count() > 0) ||
            ((from t in Db.WorkItems
                      join l in Db.WorkItemLinks on t.Id equals l.ParentId
                      where t.TypeId == Id && l.Child.Type.Level < newLevel select t).Count() > 0))
            {
                return false;
            }

            return true;
        }

        public static bool IsSequenceUsed(int sequenceId)
        {
            return (from t in Db.WorkItemTypes where t.SequenceId == sequenceId select t).Count()>0;
        }

        public static bool OtherThanDefaultSequence()
        {
            // True when any type uses a sequence other than XSequence.DefaultSequenceId.
            return (from t in Db.WorkItemTypes where t.SequenceId != XSequence.DefaultSequenceId select t).Count() > 0;
        }

    }
}
