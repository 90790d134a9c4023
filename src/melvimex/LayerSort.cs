/*
 * Orders graph layers by ascending Priority. Priorities 2 and 7 give -1, so the 2 comes first, and
 * equal priorities give 0.
 */
using System.Collections.Generic;

namespace melvimex
{
    public class LayerSort : IComparer<GraphLayer>
    {
        public int Compare(GraphLayer a, GraphLayer b)
        {
            if (a.Priority < b.Priority) return -1;
            else if(a.Priority > b.Priority) return 1;
            return 0;
        }
    }
}
