/*
 * Extension methods that join the items of an indexed list or any sequence into one string. Each
 * item's ToString result is written and the separator goes only between neighbours, so an empty
 * input gives an empty string and a single item gives just its text.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace FENRATRA.Collections
{
    public static class Explosives
    {
        public static string Implode<LT>(this IList<LT> list, char sep)
        {
            // sep + "" turns the char into a one-character string, so ',' joins the items 1, 2 and
            // 3 as "1,2,3".
            return Implode(list, sep + "");
        }
        public static string Implode<LT>(this IList<LT> list, string sep)
        {
            StringBuilder impl = new StringBuilder();
            for (int i = 0; i < list.Count; i++)
            {
                if (i > 0)
                {
                    impl.Append(sep);
                }
                impl.Append(list[i].ToString());
            }
            return impl.ToString();
        }
        public static string Implode(this IEnumerable list, char sep)
        {
            return Implode(list, sep + "");
        }
        public static string Implode(this IEnumerable list, string sep)
        {
            StringBuilder impl = new StringBuilder();
            bool first = true;
            // A plain sequence has no index, so a flag marks the first item instead of the i > 0
            // test; a null item makes ToString throw here just as in the list version.
            foreach (object obj in list)
            {
                if (!first)
                {
                    impl.Append(sep);
                }
                else
                    first = false;
                impl.Append(obj.ToString());
            }
            return impl.ToString();
        }
    }
}
