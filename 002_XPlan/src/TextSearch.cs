/*
 * Declares the base for search providers: a subclass turns a search string into a non-generic list
 * of results through GetResults.
 */
using System.Collections;

namespace XPlan
{
    public abstract class TextSearch
    {
        // -----------------------------------------------------------------------
        // Members
        // -----------------------------------------------------------------------

        private int Limit;

        public abstract IList GetResults(string search);
    }
}
