/*
 * Builds a board of work items, with workflow states as columns and one grouping as rows: none,
 * type, tag, importance, urgency, need, or half-step bands for any other grouping. InitRows and
 * InitColumns fill parallel key and name arrays from the database, and the getters fill them
 * lazily. ReadItems indexes the key arrays directly, so Init must run first. It returns one cell's
 * items by combining a per-cell filter with the global filter. It also records empty rows and
 * columns in two skip sets that persist across calls, so the order in which cells are read changes
 * what gets skipped.
 */
using System.Collections.Generic;
using System.Linq;
using XPlan.Entities;
using XPlan.Filters;

namespace XPlan {
	public class WorkItemSliceQuery {
		/// <summary>
		/// Shared by every Evaluate call in ReadItems for the life of this query.
		/// </summary>
		readonly FieldCache fieldCache = new FieldCache();
		/// <summary>
		/// Row indexes found empty while reading column 0; later reads of those rows return an
		/// empty list. Nothing in this class removes entries.
		/// </summary>
		readonly SortedSet<int> rowIndexesToSkip = new SortedSet<int>();
		/// <summary>
		/// Column indexes found empty while reading row 0, used the same way as the row set.
		/// </summary>
		readonly SortedSet<int> columnIndexesToSkip = new SortedSet<int>();
		Filter globalFilter;
		ViewGrouping rowGrouping;
		/// <summary>
		/// rowKeys[i] and rowNames[i] describe the same row; a null key marks the "no value" row.
		/// </summary>
		object[] rowKeys;
		string[] rowNames;
		/// <summary>
		/// Workflow state ids, boxed ints that ReadItems unboxes with a cast.
		/// </summary>
		object[] columnKeys;
		string[] columnNames;

		public WorkItemSliceQuery(Filter globalFilter, ViewGrouping rowGrouping) {
			this.globalFilter = globalFilter;
			this.rowGrouping = rowGrouping;
		}

		/// <summary>
		/// Must run before ReadItems, which reads columnKeys and rowKeys without going through the
		/// lazy getters.
		/// </summary>
		public void Init() {
			InitRows();
			InitColumns();
		}

		public object[] GetColumnKeys() {
			if (columnKeys != null)
				return columnKeys;
			InitColumns();
			return columnKeys;
		}

		public string[] GetColumnNames() {
			if (columnNames != null)
				return columnNames;
			InitColumns();
			return columnNames;
		}

		public void InitColumns() {
			List<object> ll = new List<object>();
			List<string> ml = new List<string>();
			// Columns follow each state's Order value; keys are state ids and names are state
			// names.
			foreach (XWorkItemState state in Main.Db.WorkItemStates.OrderBy(a => a.Order)) {
				ll.Add(state.Id);
				ml.Add(state.Name);
			}
			columnKeys = ll.ToArray();
			columnNames = ml.ToArray();
		}

		public object[] GetRowKeys() {
			if (rowKeys != null)
				return rowKeys;
			InitRows();
			return rowKeys;
		}

		public string[] GetRowNames() {
			if (rowNames != null)
				return rowNames;
			InitRows();
			return rowNames;
		}

		public void InitRows() {
			List<object> ll = new List<object>();
			List<string> ml = new List<string>();

			// None gives a single row with a null key that covers every item of a state.
			if (rowGrouping == ViewGrouping.None) {
				ll.Add(null);
				ml.Add("");
			} else if (rowGrouping == ViewGrouping.Type) {
				// The later OrderBy sets the primary sort, so rows end up ordered by Level.
				foreach (XWorkItemType type in Main.Db.WorkItemTypes.OrderBy(a => a.Name).OrderBy(a => a.Level)) {
					ll.Add(type.Id);
					ml.Add(type.Name);
				}
			} else if (rowGrouping == ViewGrouping.Tag) {
				foreach (XTag tag in Main.Db.Tags.OrderBy(a => a.Name)) {
					ll.Add(tag.Id);
					ml.Add(tag.Name);
				}
				// A trailing row for items with no tag.
				ll.Add(null);
				ml.Add("- null -");
			} else if (rowGrouping == ViewGrouping.Importance || rowGrouping == ViewGrouping.Urgency || rowGrouping == ViewGrouping.Need) {
				// Keys run from 5 down to 1, and key k stands for ticks from k*10 up to but
				// excluding (k+1)*10; for example, key 3 covers 30 through 39. The trailing null
				// row collects items that have no ticks.
				for (int i = 5; i > 0; --i) {
					ll.Add(i);
					ml.Add(i.ToString());
				}
				ll.Add(null);
				ml.Add("- null -");
			} else {
				// Eight half-step bands: i from 9 down to 2 gives keys 4.5, 4, …, 1 and names
				// "4½+", "4+", …, "1+". For i=9, 9/2f is 4.5, integer 9/2 is 4, and 9 is odd, so
				// the name is "4½+". The Priority branch of ReadItems reads these float keys back
				// as band starts.
				for (int i = 9; i > 1; --i) {
					ll.Add(i / 2f);
					ml.Add((i / 2).ToString() + (i % 2 > 0 ? "½+" : "+"));
				}
			}
			rowKeys = ll.ToArray();
			rowNames = ml.ToArray();
		}

		/// <summary>
		/// Returns the items in the cell at rowIndex and columnIndex. The list is empty when the
		/// cell is skipped or filtered out, or when no query is built for it.
		/// </summary>
		public List<XWorkItem> ReadItems(int rowIndex, int columnIndex) {
			Filter filter = null;
			Filter newGlobalFilter = globalFilter;
			var newItems = new List<XWorkItem>();
			IEnumerable<XWorkItem> items = null;

			int stateId = (int) columnKeys[columnIndex];
			string stateType = XWorkItemState.GetItem(stateId).Type.ToString();
			object rowKey = rowKeys[rowIndex];
			// If the global filter rules out this state id or state type, the cell gets a
			// FailFilter so the FailAlways check below can skip all database work for it.
			if (globalFilter != null && !FilterHelper.AllowsStateId(globalFilter, stateId))
				filter = new FailFilter();
			else if(globalFilter != null && !FilterHelper.AllowsStateType(globalFilter, stateType))
				filter = new FailFilter();


			if ((filter == null || !FilterHelper.FailAlways(filter)) && (!rowIndexesToSkip.Contains(rowIndex) && !columnIndexesToSkip.Contains(columnIndex))) {
				// Only the row-0 read of a column checks whether the state has any items. An empty
				// state is added to the column skip set, so rows read later in that column are
				// skipped too.
				if (rowIndex == 0) {
					// do not display empty state columns
					if (Main.Db.WorkItems.Where(tt => tt.StateId == stateId).Select(tt => tt.Id).Count() == 0)
						columnIndexesToSkip.Add(columnIndex);
				}
				if (rowGrouping == ViewGrouping.Type) {
					// Likewise, only the column-0 read of a row checks whether the row is empty
					// across all states. A row's other columns read before that are not yet
					// skipped.
					if (columnIndex == 0) {
						// do not display empty type rows
						if (Main.Db.WorkItems.Where(tt => tt.TypeId == (int) rowKey).Select(tt => tt.Id).Count() == 0)
							rowIndexesToSkip.Add(rowIndex);
					}
					if (!rowIndexesToSkip.Contains(rowIndex) && !columnIndexesToSkip.Contains(columnIndex))
						items = Main.Db.WorkItems.Where(tt => tt.StateId == stateId && tt.TypeId == (int) rowKey);
				} else if (rowGrouping == ViewGrouping.Tag) {
					if (columnIndex == 0) {
						// do not display empty tag rows
						if (rowKey != null) {
							if (Main.Db.WorkItems.Join(
								    Main.Db.WorkItemTagLinks,
								    tt => tt.Id,
								    tag => tag.WorkItemId,
								    (tt, tag) => new {
									    tt,
									    tag
								    }).Where(h => h.tag.TagId == (int) rowKey).Select(h => h.tt.Id).Count() == 0) {
								rowIndexesToSkip.Add(rowIndex);
							}
						}
					}
					if (!rowIndexesToSkip.Contains(rowIndex) && !columnIndexesToSkip.Contains(columnIndex)) {
						// For the null-tag row, the query takes every item in the state and leaves
						// the tag test to an EqualFilter on Tag with null, evaluated in memory
						// below.
						if (rowKey == null) {
							items = Main.Db.WorkItems.Where(tt => tt.StateId == stateId);
							filter = new EqualFilter(FilterField.Tag, null);
						} else {
							// Joins through the tag links and keeps items in this state that carry
							// this tag.
							items = Main.Db.WorkItems.Join(
								    Main.Db.WorkItemTagLinks,
								    tt => tt.Id,
								    tag => tag.WorkItemId,
								    (tt, tag) => new {
									    tt,
									    tag
								    }).Where(h => h.tt.StateId == stateId && h.tag.TagId == (int) rowKey).Select(h => h.tt);
						}
					}
				} else if (rowGrouping == ViewGrouping.Importance) {
					if (columnIndex == 0) {
						// do not display empty rows
						if (rowKey == null) {
							// Uses the same bucket rule as InitRows: key k matches ImportanceTicks
							// from k*10 up to but excluding (k+1)*10.
							if (Main.Db.WorkItems.Where(tt => tt.ImportanceTicks == null).Select(tt => tt.Id).Count() == 0)
								rowIndexesToSkip.Add(rowIndex);
						} else if (Main.Db.WorkItems.Where(tt => tt.ImportanceTicks != null && tt.ImportanceTicks.Value >= (int) rowKey * 10 && tt.ImportanceTicks.Value < ((int) rowKey + 1) * 10).Select(tt => tt.Id).Count() == 0)
							rowIndexesToSkip.Add(rowIndex);
					}

					if (!rowIndexesToSkip.Contains(rowIndex) && !columnIndexesToSkip.Contains(columnIndex)) {
						if (rowKey == null) {
							items = Main.Db.WorkItems.Where(tt => tt.StateId == stateId && tt.ImportanceTicks == null);
						} else {
							items = Main.Db.WorkItems.Where(tt => tt.StateId == stateId && tt.ImportanceTicks != null && tt.ImportanceTicks.Value >= (int) rowKey * 10 && tt.ImportanceTicks.Value < ((int) rowKey + 1) * 10);
						}
					}
				} else if (rowGrouping == ViewGrouping.Urgency) {
					if (columnIndex == 0) {
						// do not display empty rows
						if (rowKey == null) {
							if (Main.Db.WorkItems.Where(tt => tt.UrgencyTicks == null).Select(tt => tt.Id).Count() == 0)
								rowIndexesToSkip.Add(rowIndex);
						} else if (Main.Db.WorkItems.Where(tt => tt.UrgencyTicks != null && tt.UrgencyTicks.Value >= (int) rowKey * 10 && tt.UrgencyTicks.Value < ((int) rowKey + 1) * 10).Select(tt => tt.Id).Count() == 0)
							rowIndexesToSkip.Add(rowIndex);
					}

					if (!rowIndexesToSkip.Contains(rowIndex) && !columnIndexesToSkip.Contains(columnIndex)) {
						if (rowKey == null) {
							items = Main.Db.WorkItems.Where(tt => tt.StateId == stateId && tt.UrgencyTicks == null);
						} else {
							items = Main.Db.WorkItems.Where(tt => tt.StateId == stateId && tt.UrgencyTicks != null && tt.UrgencyTicks.Value >= (int) rowKey * 10 && tt.UrgencyTicks.Value < ((int) rowKey + 1) * 10);
						}
					}
				} else if (rowGrouping == ViewGrouping.Need) {

					if (columnIndex == 0) {
						// do not display empty rows
						if (rowKey == null) {
							if (Main.Db.WorkItems.Where(tt => tt.NeedTicks == null).Select(tt => tt.Id).Count() == 0)
								rowIndexesToSkip.Add(rowIndex);
						} else if (Main.Db.WorkItems.Where(tt => tt.NeedTicks != null && tt.NeedTicks.Value >= (int) rowKey * 10 && tt.NeedTicks.Value < ((int) rowKey + 1) * 10).Select(tt => tt.Id).Count() == 0)
							rowIndexesToSkip.Add(rowIndex);
					}

					if (!rowIndexesToSkip.Contains(rowIndex) && !columnIndexesToSkip.Contains(columnIndex)) {
						if (rowKey == null) {
							items = Main.Db.WorkItems.Where(tt => tt.StateId == stateId && tt.NeedTicks == null);
						} else {
							items = Main.Db.WorkItems.Where(tt => tt.StateId == stateId && tt.NeedTicks != null && tt.NeedTicks.Value >= (int) rowKey * 10 && tt.NeedTicks.Value < ((int) rowKey + 1) * 10);
						}
					}
				} else if (rowGrouping == ViewGrouping.Priority) {
					if (!rowIndexesToSkip.Contains(rowIndex) && !columnIndexesToSkip.Contains(columnIndex)) {
						// The band runs from the row key up to the next half step; for example,
						// key 3.5 gives 3.5 <= priority < 4. The database query fixes only the
						// state, and the band test runs as a filter.
						filter = new GreaterEqualFilter(FilterField.Priority, (float) rowKey);
						// нетипичный максимум
						if ((float) rowKey == 4.5f) {
							filter = new AndFilter(filter, new LessEqualFilter(FilterField.Priority, 5f));
						} else {
							filter = new AndFilter(filter, new LessFilter(FilterField.Priority, (float) rowKey + 0.5f));
						}
						items = Main.Db.WorkItems.Where(tt => tt.StateId == stateId);
					}
				} else {
					// Any other grouping takes every item in the state.
					if (!rowIndexesToSkip.Contains(rowIndex) && !columnIndexesToSkip.Contains(columnIndex))
						items = Main.Db.WorkItems.Where(tt => tt.StateId == stateId);
				}
			}

			if (items != null) {
				// The cell filter narrows the global filter with AND; with no global filter, the
				// cell filter is used alone.
				if (this.globalFilter != null && filter != null) {
					newGlobalFilter = new AndFilter(this.globalFilter, filter);
				} else if (filter != null) {
					newGlobalFilter = filter;
				}

				// For LINQ: optimization
				newGlobalFilter = FilterHelper.Optimize(newGlobalFilter);

				// With no filter left, every queried item is returned unchanged.
				if (newGlobalFilter == null) {
					foreach (var item in items)
						newItems.Add(item);
					return newItems;
				}

				// Each item is tested in memory against the combined filter, sharing fieldCache
				// across items.
				if (!FilterHelper.FailAlways(newGlobalFilter)) {
					foreach (var item in items) {
						if (newGlobalFilter == null || newGlobalFilter.Evaluate(item, fieldCache))
							newItems.Add(item);
					}
				}
			}
			return newItems;
		}
	}
}
