/*
 * Converts between WorkItemStateType values and their names. GetName gives the capitalized name,
 * and ParseType reads it back without regard to case. Both throw ArgumentOutOfRangeException for
 * null, unknown or out-of-range input.
 */
using System;
namespace XPlan.Entities
{
  public class WorkItemStateHelper
  {
    public static string GetName(WorkItemStateType v)
    {
      switch (v)
      {
        case WorkItemStateType.Open: return "Open";
        case WorkItemStateType.Closed: return "Closed";
        case WorkItemStateType.Progress: return "Progress";
        // Any value other than the three named states throws instead of producing text.
        default: throw new System.ArgumentOutOfRangeException("Invalid state type value.");
      }
    }

    public static WorkItemStateType ParseType(string name)
    {
      if (name == null) {
        throw new System.ArgumentOutOfRangeException("Invalid state type name.");
      }

      if (name.ToLower() == "open") return WorkItemStateType.Open;
      if (name.ToLower() == "progress") return WorkItemStateType.Progress;
      if (name.ToLower() == "closed") return WorkItemStateType.Closed;
      throw new System.ArgumentOutOfRangeException("Invalid state type name.");
    }
  }
}
