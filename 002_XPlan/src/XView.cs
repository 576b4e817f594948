/*
 * Holds a saved view as a stored entity: its name, a main filter and a quick filter as text, and
 * column and row grouping stored as text but exposed as ViewGrouping values. Each filter getter
 * parses the stored text again with a new FilterParser on every call. GetFilter joins both filters
 * with an AndFilter when both are present. Static helpers find views through Db.Views, and Clone
 * copies a view's settings under a new id.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace XPlan
{
  using System.Collections.Generic;
  using System.Linq;

  [Table("Views")]
  public class XView : DbEntity, System.ICloneable
  {
    public const string DefaultQuickFilter = "statetype<>closed AND startdate<>future";
    /// <summary>
    /// New views start with DefaultQuickFilter as their quick filter.
    /// </summary>
    public XView()
    {
      QuickFilter = DefaultQuickFilter;
    }

    [Required]
    [MaxLength(64, ErrorMessage = "Excessive name length.")]
    public string Name { get; set; }

    [MaxLength(1024, ErrorMessage = "Excessive filter length.")]
    public string Filter { get; set; }

    [MaxLength(1024, ErrorMessage = "Excessive quick filter length.")]
    public string QuickFilter { get; set; }

    [Column("ColumnGrouping")]
    public string ColumnGroupingText { get; set; }

    [Column("RowGrouping")]
    public string RowGroupingText { get; set; }

    [NotMapped]
    public ViewGrouping ColumnGrouping
    {
      get
      {
        // Empty or unrecognised text reads back as None, so the getter does not throw on bad
        // stored values.
        return TextToGrouping(ColumnGroupingText);
      }
      set
      {
        // Stores the enum name, e.g. Type becomes "Type", which TextToGrouping matches
        // case-insensitively; None becomes "None" and reads back as None through the fallback.
        ColumnGroupingText = value.ToString();
      }
    }

    [NotMapped]
    public ViewGrouping RowGrouping
    {
      get
      {
        return TextToGrouping(RowGroupingText);
      }
      set
      {
        RowGroupingText = value.ToString();
      }
    }

    /// <summary>
    /// Input is lowercased before each comparison, so "PRIORITY" gives Priority, while "foo" falls
    /// through to None.
    /// </summary>
    protected ViewGrouping TextToGrouping(string s)
    {
      if (string.IsNullOrEmpty(s))
      {
        return ViewGrouping.None;
      }
      if (s.ToLower() == "type")
      {
        return ViewGrouping.Type;
      }
      if (s.ToLower() == "tag")
      {
        return ViewGrouping.Tag;
      }
      if (s.ToLower() == "state")
      {
        return ViewGrouping.State;
      }
      if (s.ToLower() == "priority")
      {
        return ViewGrouping.Priority;
      }
      if (s.ToLower() == "urgency")
      {
        return ViewGrouping.Urgency;
      }
      if (s.ToLower() == "importance")
      {
        return ViewGrouping.Importance;
      }
      if (s.ToLower() == "need")
      {
        return ViewGrouping.Need;
      }
      return ViewGrouping.None;
    }

    public bool IsDefault => LocalSettings.DefaultViewIdCache == Id;

    public static string GetName(int id) => Db.Views.Find(id)?.Name;

    public static XView GetItem(int id) => Db.Views.Find(id);

    /// <summary>
    /// Matches whole names case-insensitively and can yield several views.
    /// </summary>
    public static IEnumerable<XView> ItemsByName(string s) => Db.Views.Where(t => t.Name.ToLower() == s.ToLower());

    public XPlan.Filters.Filter GetQueryFilter()
    {
      var parser = new XPlan.Filters.FilterParser();

      // Returns null when no filter text is set, so callers must handle null.
      if (!string.IsNullOrEmpty(Filter))
        return parser.Parse(Filter);
      else
        return null;
    }

    public XPlan.Filters.Filter GetQuickFilter()
    {
      var parser = new XPlan.Filters.FilterParser();

      var s = QuickFilter;
      if (!string.IsNullOrEmpty(s))
      {
        // Trims the text and drops one leading "AND ", so " AND tag=x" parses as "tag=x"; this
        // check is case-sensitive.
        s = s.Trim();
        if (s.StartsWith("AND "))
          s = s.Substring(4);
      }

      if (!string.IsNullOrEmpty(s))
        return parser.Parse(s);
      else
        return null;
    }

    public XPlan.Filters.Filter GetFilter()
    {
      var parser = new XPlan.Filters.FilterParser();

      XPlan.Filters.Filter filter = null;
      XPlan.Filters.Filter quickFilter = null;

      if (!string.IsNullOrEmpty(Filter))
        filter = parser.Parse(Filter);

      if (!string.IsNullOrEmpty(QuickFilter))
        quickFilter = parser.Parse(QuickFilter);

      // Both present gives an AndFilter, only the quick filter gives that alone, otherwise the
      // main filter or null.
      if (filter != null && quickFilter != null)
        return new XPlan.Filters.AndFilter(filter, quickFilter);
      else if (quickFilter != null)
        return quickFilter;
      else
        return filter;
    }

    public object Clone()
    {
      var view = new XView();
      // The copy gets its own id and a name such as "Work - Copy" for a source named "Work".
      view.SetNewId();
      view.Name = Name + " - Copy";
      view.Filter = Filter;
      view.QuickFilter = QuickFilter;
      view.ColumnGroupingText = ColumnGroupingText;
      view.RowGroupingText = RowGroupingText;
      return view;
    }
  }
}
