/*
 * Static helpers that combine work item dates and efforts into scheduling values. Binding start
 * dates resolve to the latest of the given dates, and end and due dates to the earliest, skipping
 * missing ones. Effort in days feeds a logarithmic effort coefficient. GetPriority blends that
 * coefficient with importance, need, urgency and the distance to the nearest end or due date into
 * one score.
 */
using Common;
using System;
using XPlan.Logic;

namespace XPlan.Entities
{
  public class WorkItemHelper
  {
    /// <summary>
    /// Returns the later of two dates; if one side is null the other is returned, and two nulls
    /// give null.
    /// </summary>
    public static DateTime? GetBindingStartDate(DateTime? d1, DateTime? d2)
    {
      if (!d1.HasValue)
      {
        return d2;
      }
      if (!d2.HasValue)
      {
        return d1;
      }

      if (d2 > d1)
      {
        return d2;
      }
      else
      {
        return d1;
      }
    }

    /// <summary>
    /// Folds the three dates pairwise, so any of them may be null.
    /// </summary>
    public static DateTime? GetBindingStartDate(DateTime? d1, DateTime? d2, DateTime? d3)
    {
      return GetBindingStartDate(d1, GetBindingStartDate(d2, d3));
    }

    /// <summary>
    /// End dates resolve to the earliest non-null value.
    /// </summary>
    public static DateTime? GetBindingEndDate(DateTime? d1, DateTime? d2)
    {
      if (!d1.HasValue)
      {
        return d2;
      }
      if (!d2.HasValue)
      {
        return d1;
      }

      if (d2 < d1)
      {
        return d2;
      }
      else
      {
        return d1;
      }
    }

    public static DateTime? GetBindingEndDate(DateTime? d1, DateTime? d2, DateTime? d3)
    {
      return GetBindingEndDate(d1, GetBindingEndDate(d2, d3));
    }

    /// <summary>
    /// Follows the same rule as GetBindingEndDate: the earliest non-null date wins.
    /// </summary>
    public static DateTime? GetBindingDueDate(DateTime? d1, DateTime? d2)
    {
      if (!d1.HasValue)
      {
        return d2;
      }
      if (!d2.HasValue)
      {
        return d1;
      }

      if (d2 < d1)
      {
        return d2;
      }
      else
      {
        return d1;
      }
    }

    public static DateTime? GetBindingDueDate(DateTime? d1, DateTime? d2, DateTime? d3)
    {
      return GetBindingDueDate(d1, GetBindingDueDate(d2, d3));
    }

    /// <summary>
    /// With both bounds present it returns their mean, so a minimum of 1 day and a maximum of 3
    /// days give 2. With one bound it returns that bound, and with neither it returns null.
    /// </summary>
    public static float? GetTotalEffortDays(IWorkItem item)
    {
      if (item.EffortMinMinutes != null && item.EffortMaxMinutes != null)
      {
        return (float)((item.EffortMin.Value.TotalDays + item.EffortMax.Value.TotalDays) / 2);
      }

      if (item.EffortMaxMinutes != null)
      {
        return (float)item.EffortMax.Value.TotalDays;
      }

      if (item.EffortMinMinutes != null)
      {
        return (float)item.EffortMin.Value.TotalDays;
      }

      return null;
    }

    /// <summary>
    /// Computes 2 + ln(days) clipped to 1..5. One day gives 2, about 7.4 days gives 4, and anything
    /// under about 0.37 day hits the floor of 1. Without effort data it returns defaultValue.
    /// </summary>
    public static float GetEffortCoefficient(IWorkItem item, float defaultValue = 0)
    {
      if (GetTotalEffortDays(item) != null)
      {
        return MathEx.Clip((float)(2 + (float)System.Math.Log((double)GetTotalEffortDays(item))), 1, 5);
      }

      return defaultValue;
    }

    public static float GetPriority(IWorkItem item)
    {
      //1. The closer is the binding date the higher is the priority
      //2. The smaller is the effort the higher is the priority
      //3. The more is the importance the higher is the priority      
      //4. The more is urgency the higher is the priority
      //5. Item with unset importance, urgency or effort are less influential regarding to their sorting 

      float priorityByBindingDate; //1. The closer is the binding date the higher is the priority
      DateTime bindingDate;
      float bindingDateDistance;
      // A missing end or due date falls back to year 2200. With neither set, the distance is far
      // above 2000 days, so the final blend skips the date term.
      DateTime bindingEndDate = item.BindingEndDate ?? new DateTime(2200, 1, 1);
      DateTime bindingDueDate = item.BindingDueDate ?? new DateTime(2200, 1, 1);
      bindingDate = (bindingEndDate < bindingDueDate) ? bindingEndDate : bindingDueDate;

      // Distance is counted in whole days from today; a date today or in the past counts as 0.
      if (bindingDate > System.DateTime.Now.Date) bindingDateDistance = (bindingDate - System.DateTime.Now.Date).Days;
      else bindingDateDistance = 0;

      float effortCoefficient = GetEffortCoefficient(item, 0);
      // The coefficient exceeds 0.9 only when effort is known, because the default of 0 is used
      // otherwise. In that case distance is divided by twice the effort in days: 20 days away with
      // 5 days of effort gives 6 - 20/10 = 4.
      if (effortCoefficient > 0.9)  //some small restriction
      {
        priorityByBindingDate = MathEx.Clip(6 - MathEx.Clip(bindingDateDistance, 0, 1000) / ((float)GetTotalEffortDays(item) * 2), 1, 5);
      }
      else
      {
        priorityByBindingDate = MathEx.Clip(6 - MathEx.Clip(bindingDateDistance, 0, 1000) / 4, 1, 5);
      }

      float collective = 0;
      float priority = 0;
      if (effortCoefficient > 0.9)  //some small restriction
      {
        // Lower effort scores higher: a coefficient of 2 adds 4.
        priority += MathEx.Clip(6 - effortCoefficient, 1, 5);   //2. The smaller is the effort the higher is the priority 
        collective += 1;
      }

      // Importance, need and urgency are weighted 3, 2 and 1. collective sums the weights actually
      // used, so the division below produces a weighted mean.
      if (item.Importance != null)
      {
        priority += (MathEx.Clip(((float)item.Importance), 1, 5) * 3);
        collective += 3;
      }
      if (item.Need != null)
      {
        priority += (MathEx.Clip(((float)item.Need), 1, 5) * 2);
        collective += 2;
      }
      if (item.Urgency != null)
      {
        priority += MathEx.Clip(((float)item.Urgency), 1, 5);
        collective += 1;
      }

      if (collective > 0)
      {
        if (item.Importance == null && item.Need == null && item.Urgency == null)
        {
          // When only the effort term is present, dividing by 2 halves its weight: an effort score
          // of 4 becomes 2.
          priority /= (collective + 1);  // no information is taken
        }
        else
        {
          priority /= (collective);      // all available information is taken in account
        }
      }
      else
      {
        priority = 1;  //nothing is available
      }

      // The date term can only raise the score, by averaging with it: a priority of 2 and a date
      // term of 5 give 3.5.
      if ((priorityByBindingDate > priority) && (bindingDateDistance < 2000))
      {
        priority = ((float)priority + priorityByBindingDate) / 2;
      }

      return priority;
    }

    /// <summary>
    /// Combines the item's own and its children's minimum and maximum minutes through EffortHelper.
    /// Each side becomes an Effort, or stays null when no total exists.
    /// </summary>
    public static Range<Effort> GetTotalEffort(IWorkItem item)
    {
      Range<Effort> result = new Range<Effort>();
      System.Nullable<int> minEffortMin = EffortHelper.GetTotalEffortMinutes(item.EffortMinMinutes, item.ChildrenEffortMinMinutes);
      if (!minEffortMin.HasValue)
      {
        result.Min = null;
      }
      else
      {
        result.Min = new Effort(0, 0, minEffortMin.Value);
      }

      System.Nullable<int> maxEffort = EffortHelper.GetTotalEffortMinutes(item.EffortMaxMinutes, item.ChildrenEffortMaxMinutes);
      if (!maxEffort.HasValue)
      {
        result.Max = null;
      }
      else
      {
        result.Max = new Effort(0, 0, maxEffort.Value);
      }

      return result;
    }
  }
}
