/*
 * Entity for a work item state in the WorkItemStates table, with a validated name, a display
 * order, an RGB color and a type stored as a byte. Static helpers query the shared Db context.
 * They look states up by id or name, compute the next order value and find the first or last state
 * of a type by order. The lookups by id, name and type return 0 when nothing matches, so 0 acts as
 * the "none" value for both orders and ids.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Windows.Media;
using System.Data.Entity;

namespace XPlan 
{
    [Table("WorkItemStates")]
    public class XWorkItemState : DbEntity
    {
        public const int MaxWorkItemStates = 32;

        [Required(ErrorMessage = "Name missing."),
            MinLength(1, ErrorMessage = "Name missing."),
            MaxLength(32, ErrorMessage = "Excessive name length.")]
        public string Name { get; set; }


        [Required(ErrorMessage = "Order missing.")]
        public int Order { get; set; }

        public byte ColorR { get; set; }

        public byte ColorG { get; set; }

        public byte ColorB { get; set; }

        /// <summary>
        /// Stored in the database column "Type" as a byte that must be 1 to 3; the Type property
        /// converts it to and from WorkItemStateType without checking the range.
        /// </summary>
        [Column("Type"), Required(ErrorMessage = "Type missing."), Range(1,3,ErrorMessage="Invalid state type.")]
        public byte TypeId { get; set; }

        [NotMapped]
        public WorkItemStateType Type
        {
            get 
            {
                return (WorkItemStateType)TypeId;
            }

            set
            {
                TypeId = (byte)value;
            }
        }


        /// <summary>
        /// Each read creates a new SolidColorBrush from the three stored color channels.
        /// </summary>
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


        public static int GetOrder(int id)
        {
            XWorkItemState item = XWorkItemState.GetItem(id);

            if (item == null) return 0;

            return item.Order;
        }

        public static XWorkItemState GetItem(int id)
        {
            return Db.WorkItemStates.Find(id);
        }


        /// <summary>
        /// Returns the user-defined work item states with the specified name 
        /// </summary>

        public static IEnumerable<XWorkItemState> ItemsByName(string s)
        {
            // Both sides are lowercased, so name matching is case-insensitive; the query runs only
            // when the result is enumerated.
            return (from t in Db.WorkItemStates where t.Name.ToLower() == s.ToLower() select t);
        }

        /// <summary>
        /// Pobiera wartość order statusu prac na podstawie nazwy. Jeżeli jest tylko jeden taki element, pobiera jego kolejność.  Zwraca 0, gdy nie ma pasujących lub jest ich za dużo. Porównanie jest case insensitive.
        /// </summary>
        public static int GetOrderByName(string s)
        {
            var items = (from t in Db.WorkItemStates where t.Name.ToLower() == s.ToLower() select t);

            // Returns 0 both when no state has the name and when two or more do; for example,
            // states named "Done" and "done" give 0.
            if (items.Count() == 1)
            {
                return items.First().Order;
            }

            return 0;
        }

        public static int GetNewOrder()
        {
            int order;

            // The next order is the highest existing order plus one, or 1 for an empty table; for
            // example, orders 1, 2 and 5 give 6.
            if (Db.WorkItemStates.Select(n => n.Order).Count() > 0)
            {
                order = Db.WorkItemStates.Select(n => n.Order).Max();
            }
            else
            {
                order = 0;
            }

            return order + 1;
        }

        public static int GetFirstIdByType(WorkItemStateType type)
        {
            int id;

            // Takes the id of the state of this type with the lowest Order, or 0 when the type has
            // no state.
            if (Db.WorkItemStates.Where(n => n.TypeId == (byte)type).Select(n => n.Id).Count() > 0)
            {
                id = (from t in Db.WorkItemStates where t.TypeId == (byte)type orderby t.Order select t.Id ).First();
            }
            else
            {
                id = 0;
            }

            return id;
        }

        public static int GetLastIdByType(WorkItemStateType type)
        {
            int id;

            // Same as GetFirstIdByType, but takes the state with the highest Order.
            if (Db.WorkItemStates.Where(n => n.TypeId == (byte)type).Select(n => n.Id).Count() > 0)
            {
                id = (from t in Db.WorkItemStates where t.TypeId == (byte)type orderby t.Order descending select t.Id).First();
            }
            else
            {
                id = 0;
            }

            return id;
        }
    }
}
