/*
 * Runs one automatic pass over recurring work items. An item is activated only if it has a
 * recurrence pattern, is not closed, is recurrent, is a doable occurrence, and its start date is
 * today or earlier. The stored "gone active" date keeps repeated runs from handling the same
 * occurrence twice.
 */
using System;
using System.Linq;

namespace XPlan
{
    public class Automation
    {
        public static void RunAutomaticProcedures()
        {
            ActivateRecurrences();
        }

        private static void ActivateRecurrences()
        {
            foreach (XWorkItem recurringOccurrence in Main.Db.WorkItems.Where(t => t.RecurrencePattern != null))
            {
                if (recurringOccurrence.StateTypeId != (int)WorkItemStateType.Closed && recurringOccurrence.IsRecurrent && recurringOccurrence.IsDoableOccurrence)
                {
                    if (recurringOccurrence.StartDate.HasValue && recurringOccurrence.StartDate.Value.Date > DateTime.Now.Date)
                        continue;

                    DateTime? lastActivatedOccurrence = StoreSettings.GetRecurrenceGoneActiveDate(recurringOccurrence.Id);

                    // An equal stored date means this occurrence was handled on an earlier run.
                    // Skipping it keeps a later state change from being reset on every pass.
                    if (lastActivatedOccurrence.HasValue && lastActivatedOccurrence == recurringOccurrence.RecurrenceReferenceDate)
                        continue;

                    // A missing or non-positive setting means no state change, but the activation
                    // date is still recorded below.
                    int stateId = StoreSettings.StateIdOnActiveOccurrence ?? 0;
                    if (stateId > 0 && recurringOccurrence.StateId != stateId)
                    {
                        recurringOccurrence.StateId = stateId;
                        Main.Db.SaveChanges();
                    }

                    // RecurrenceReferenceDate must be non-null here. It is recorded after the item
                    // is saved, so the stored date marks a completed activation.
                    StoreSettings.SetRecurrenceGoneActiveDate(recurringOccurrence.Id, recurringOccurrence.RecurrenceReferenceDate.Value);
                    StoreSettings.SaveChanges();
                }
            }
        }

    }
}
