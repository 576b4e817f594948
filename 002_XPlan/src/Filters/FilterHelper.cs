/*
 * Static helpers that inspect a tree of filters built from AndFilter and OrFilter nodes over leaf
 * tests such as EqualFilter and DifferentFilter. FailAlways detects filters that can never match,
 * either by recursing through And and Or nodes or by finding both a tag-is-null and a
 * tag-is-present test in the same And chain. Optimize uses it to replace such a filter with a
 * FailFilter. AllowsStateId and AllowsStateType walk the same tree to decide whether a given state
 * id or type could pass, treating null filters and tests on other fields as allowing it.
 */
using System;

namespace XPlan.Filters
{
    public class FilterHelper
    {
        public static Filter Optimize(Filter filter)
        {
            if (filter == null)
            {
                return null;
            }

            // Optimize hands back the input instance itself unless FailAlways proves it can never
            // match.
            var result = filter;

            if (FailAlways(filter))
            {
                return new FailFilter();
            }

            return result;
        }

        public static bool FailAlways(Filter filter)
        {
            if (filter == null)
            {
                return false;
            }
            else if (filter is FailFilter)
            {
                return true;
            }
            else if (filter is AndFilter)
            {
                var andFilter = filter as AndFilter;

                // An And node with no children counts as always failing, while a single missing
                // child is simply skipped.
                if (andFilter.Filter1 == null && andFilter.Filter2 == null)
                {
                    return true;
                }

                if (andFilter.Filter1 != null && FailAlways(andFilter.Filter1))
                {
                    return true;
                }

                if (andFilter.Filter2 != null && FailAlways(andFilter.Filter2))
                {
                    return true;
                }
            }
            else if (filter is OrFilter)
            {
                var orFilter = filter as OrFilter;

                // An Or node with a missing child never counts as always failing, even when its
                // other child does.
                if (orFilter.Filter1 == null || orFilter.Filter2 == null)
                {
                    return false;
                }

                if (FailAlways(orFilter.Filter1) && FailAlways(orFilter.Filter2))
                {
                    return true;
                }
            }

            // Reached by leaf nodes and by And and Or nodes not settled above; an And whose nested
            // branches hold both an equal-to-null tag test and a different-from-null tag test
            // returns true here, while an Or node itself never satisfies either helper.
            if (IsAndTagNull(filter) && IsAndTagNotNull(filter))
            {
                return true;
            }

            return false;
        }

        public static bool AllowsStateId(Filter filter, int stateId)
        {
            if (filter == null)
            {
                return true;
            }

            // A unary test on any field other than StateId cannot exclude a state, so it allows
            // it; a unary test on StateId falls through to the checks below.
            if (filter is UnaryFilter)
            {
                if ((filter as UnaryFilter).Field != FilterField.StateId)
                {
                    return true;
                }
            }

            if (filter is EqualFilter)
            {
                var equalFilter = filter as EqualFilter;

                if (equalFilter.Value != null)
                {
                    // Value must hold a boxed int or the cast throws InvalidCastException, and an
                    // equal test with a null value allows no state.
                    if ((int)equalFilter.Value == stateId)
                    {
                        return true;
                    }
                }

                return false;
            }
            else if (filter is DifferentFilter)
            {
                var differentFilter = filter as DifferentFilter;

                if (differentFilter.Value == null || (int)differentFilter.Value != stateId)
                {
                    return true;
                }

                return false;
            }
            else if (filter is AndFilter)
            {
                var andFilter = filter as AndFilter;

                // An And allows the state only if every present child does: with stateId 3, an And
                // of equal 3 and different 5 gives true, and with stateId 5 it gives false.
                if (andFilter.Filter1 != null && !AllowsStateId(andFilter.Filter1, stateId))
                {
                    return false;
                }

                if (andFilter.Filter2 != null && !AllowsStateId(andFilter.Filter2, stateId))
                {
                    return false;
                }

                return true;
            }
            else if (filter is OrFilter)
            {
                var orFilter = filter as OrFilter;

                // An Or allows the state as soon as either child is missing or allows it.
                if (orFilter.Filter1 == null || AllowsStateId(orFilter.Filter1, stateId))
                {
                    return true;
                }

                if (orFilter.Filter2 == null || AllowsStateId(orFilter.Filter2, stateId))
                {
                    return true;
                }

                return false;
            }

            // Any other filter kind is treated as allowing the state.
            return true;
        }

        public static bool AllowsStateType(Filter filter, string stateType)
        {
            if (filter == null)
            {
                return true;
            }

            if (filter is UnaryFilter)
            {
                if ((filter as UnaryFilter).Field != FilterField.StateType)
                {
                    return true;
                }
            }

            if (filter is EqualFilter)
            {
                var equalFilter = filter as EqualFilter;

                if (equalFilter.Value != null)
                {
                    // Mirrors AllowsStateId, but Value is cast to string and compared with
                    // Common.Common.Equals under an invariant-culture, case-insensitive
                    // comparison.
                    if (Common.Common.Equals((string)equalFilter.Value, stateType, StringComparison.InvariantCultureIgnoreCase))
                    {
                        return true;
                    }
                }

                return false;
            }
            else if (filter is DifferentFilter)
            {
                var differentFilter = filter as DifferentFilter;

                if (differentFilter.Value == null || !Common.Common.Equals((string)differentFilter.Value, stateType, StringComparison.InvariantCultureIgnoreCase))
                {
                    return true;
                }

                return false;
            }
            else if (filter is AndFilter)
            {
                var andFilter = filter as AndFilter;
                if (andFilter.Filter1 != null && !AllowsStateType(andFilter.Filter1, stateType))
                {
                    return false;
                }

                if (andFilter.Filter2 != null && !AllowsStateType(andFilter.Filter2, stateType))
                {
                    return false;
                }

                return true;
            }
            else if (filter is OrFilter)
            {
                var orFilter = filter as OrFilter;

                if (orFilter.Filter1 == null || AllowsStateType(orFilter.Filter1, stateType))
                {
                    return true;
                }

                if (orFilter.Filter2 == null || AllowsStateType(orFilter.Filter2, stateType))
                {
                    return true;
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// True when an equal test on Tag with a null value appears in this filter or anywhere
        /// inside nested And nodes; an Or node stops the search.
        /// </summary>
        private static bool IsAndTagNull(Filter filter)
        {
            if (filter == null)
            {
                return false;
            }
            else if (filter is EqualFilter &&
                (filter as EqualFilter).Field == FilterField.Tag &&
                (filter as EqualFilter).Value == null)
            {
                return true;
            }
            else if (filter is AndFilter)
            {
                var andFilter = filter as AndFilter;
                return IsAndTagNull(andFilter.Filter1) || IsAndTagNull(andFilter.Filter2);
            }

            return false;
        }

        private static bool IsAndTagNotNull(Filter filter)
        {
            if (filter == null)
            {
                return false;
            }
            else if ((filter is EqualFilter &&
                      (filter as EqualFilter).Field == FilterField.Tag &&
                      (filter as EqualFilter).Value != null)
                     ||
                     (filter is DifferentFilter &&
                      (filter as DifferentFilter).Field == FilterField.Tag &&
                      (filter as DifferentFilter).Value == null))
            {
                return true;
            }
            else if (filter is AndFilter)
            {
                var andFilter = filter as AndFilter;
                return IsAndTagNotNull(andFilter.Filter1) || IsAndTagNotNull(andFilter.Filter2);
            }

            return false;
        }
    }
}
