using System.Collections.Generic;
using XPlan.Entities;

namespace XPlan
{
    /// <summary>
    /// Parameters for populating a slice of the cube
    /// </summary>
    public class SlicePopulationParams
    {
        /// <summary>
        /// The grouping that the slice is on
        /// </summary>
        public ViewGrouping Grouping;

        /// <summary>
        /// The key of the slice on the rows
        /// </summary>
        public object RowKey;

        /// <summary>
        /// The sequence index of the slice on the rows
        /// </summary>
        public int RowIndex;

        /// <summary>
        /// The key of the slice on the columns
        /// </summary>
        public object ColumnKey;

        /// <summary>
        /// The sequence index of the slice on the columns
        /// </summary>
        public int ColumnIndex;

        /// <summary>
        /// The cache of objects with fields
        /// </summary>
        public FieldCache FieldCache;

        /// <summary>
        /// The sequence indexes of the rows (that are attributes), to skip the preparation of
        /// </summary>
        public SortedSet<int> RowIndexesToSkip;

        /// <summary>
        /// The sequence indexes of the columns (that are attributes), to skip the preparation of
        /// </summary>
        public SortedSet<int> ColumnIndexesToSkip;
    }
}
