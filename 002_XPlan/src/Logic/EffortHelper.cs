/*
 * Static helpers that pack optional effort bounds into a range and sum a task's own and its
 * children's effort minutes.
 */
using System;
using System.Collections.Generic;

namespace XPlan.Logic
{
    public class EffortHelper
    {
        public static Common.Range<Effort> GetEffortRange(Effort? min, Effort? max)
        {
            Common.Range<Effort> eff;
            eff.Min = min;
            eff.Max = max;
            return eff;
        }

        /// <summary>
        /// Null only if both are null; a missing side counts as 0, so (null, 30) gives 30 and (20,
        /// 30) gives 50.
        /// </summary>
        public static int? GetTotalEffortMinutes(int? minutes, int? childrenMinutes)
        {
            if (!minutes.HasValue && !childrenMinutes.HasValue)
                return null;

            return minutes.GetValueOrDefault() + childrenMinutes.GetValueOrDefault();
        }

    }
}
