/*
 * Collects extension methods over comparable values, colours, WinForms controls, exceptions,
 * sequences, lists, dictionaries, files and URIs. The colour methods form a chain. ToHSVN turns a
 * Color into hue in degrees, saturation from 0 to 1, and value on the 0-255 channel scale. Invert
 * rotates that hue, rescales the value and rebuilds the colour through FromHSVN, which uses Trim
 * to cap each channel at 255. The other methods stand alone and keep no state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Net;
using System.Windows.Forms;
using System.Runtime.CompilerServices;

namespace FENRATRA.Utils
{
    public static class Extensions
    {
        /// <summary>
        /// Caps self at max and leaves smaller values alone, with no lower bound; 300f.Trim(255f)
        /// is 255f.
        /// </summary>
        public static T Trim<T>(this T self, T max) where T : IComparable<T>
        {
            return self.CompareTo(max) > 0 ? max : self;
        }

        #region GUI Funcs
        /// <summary>
        /// ToHSVN gives v on the 0-255 scale while FromHSVN wants 0-1, so v is divided by 255
        /// before a third is added. White (v 255) becomes 1.333 and wraps to 0.333. Black gets h -1
        /// plus 120 with s 0, so it comes back as a gray at a third of full value.
        /// </summary>
        public static Color Invert(this Color self)
        {
            float h, s, v;
            self.ToHSVN(out h, out s, out v);
            h += 120f;
            h = (h >= 360f) ? h - 360f : h;
            v = v / 255f + 120f/360f;
            v = (v > 1f) ? v - 1f : v;
            return FromHSVN(h, s, v);
        }

        /// <summary>
        /// Pure red (255,0,0) gives max 255, delta 255, s 1 and h 0. (255,0,128) gives h
        /// (0-128)/255*60, about -30.1, which is lifted to about 329.9. Grays have delta 0, so h is
        /// 0 and s is 0.
        /// </summary>
        public static void ToHSVN(this Color self, out float h, out float s, out float v)
        {
            float min = Math.Min(Math.Min(self.R, self.G), self.B);
            float max = Math.Max(Math.Max(self.R, self.G), self.B);

            v = max;
            float delta = max - min;

            if (max != 0)
            {
                s = delta / max;
            }
            else
            {
                // if max is 0, then r = g = b = 0
                // s = 0, h is undefined
                s = 0;
                // h is an out parameter and must be assigned on this early path too; -1 marks the
                // hue as undefined for black.
                h = -1;
                return;
            }

            if (delta == 0)
            {
                h = 0;
            }
            else if (self.R == max)
            {
                h = ((float)(self.G - self.B)) / delta;
            }
            else if (self.G == max)
            {
                h = 2 + ((float)(self.B - self.R)) / delta;
            }
            else
            {
                h = 4 + ((float)(self.R - self.G)) / delta;
            }

            h *= 60;
            if (h < 0)
            {
                h += 360;
            }
        }

        /// <summary>
        /// Expects h in degrees and s, v in 0-1. h/60 picks one of six sectors, f is the position
        /// inside it, and p, q, t are the falling and rising channel levels.
        /// </summary>
        private static Color FromHSVN(float h, float s, float v)
        {
            float r, g, b;

            if (v <= 0)
            {
                r = g = b = 0;
            }
            else if (s == 0)
            {
                r = g = b = v;
            }
            else
            {
                h /= 60;
                var sector = (int)Math.Floor(h);
                var f = h - sector;
                var p = v * (1 - s);
                var q = v * (1 - s * f);
                var t = v * (1 - s * (1 - f));

                switch (sector)
                {
                    case 0:
                        r = v;
                        g = t;
                        b = p;
                        break;

                    case 1:
                        r = q;
                        g = v;
                        b = p;
                        break;

                    case 2:
                        r = p;
                        g = v;
                        b = t;
                        break;

                    case 3:
                        r = p;
                        g = q;
                        b = v;
                        break;

                    case 4:
                        r = t;
                        g = p;
                        b = v;
                        break;

                    case 5:
                        r = v;
                        g = p;
                        b = q;
                        break;
                        
                    // Sector 6 is reached when h is exactly 360, and -1 when h is slightly
                    // negative; they reuse the colours of sectors 0 and 5.
                    case 6:
                        r = v;
                        g = t;
                        b = p;
                        break;

                    case -1:
                        r = v;
                        g = p;
                        b = q;
                        break;

                    default:
                        r = g = b = v;
                        break;
                }
            }

            // Channels are scaled to 0-255 and capped by Trim so Color.FromArgb gets no value
            // above 255.
            return Color.FromArgb(((int)Trim(r * 255, 255)), ((int)Trim(g * 255, 255)), ((int)Trim(b * 255, 255)));
        }

        #region Control
        /// <summary>
        /// Walks from the control up its Parent chain and returns true as soon as any of them is
        /// disposing.
        /// </summary>
        public static bool GetAnyDisposingInHierarchy(this Control self)
        {
            for (Control mc = self; mc != null; mc = mc.Parent)
            {
                if (mc.Disposing)
                    return true;
            }
            return false;
        }
        #endregion
        #endregion

        #region Exception
        /// <summary>
        /// Recurses through InnerException, putting each exception on its own line as "TypeName:
        /// message", outermost first.
        /// </summary>
        public static string ToCompleteString(this Exception self)
        {
            if (self == null)
            {
                return "Unknown exception.";
            }

            return self.GetType().Name + ": " + self.Message + (self.InnerException != null ? Environment.NewLine + ToCompleteString(self.InnerException) : string.Empty);
        }
        #endregion

        #region IEnumerable
        /// <summary>
        /// Returns the same instance when self is already an IList, so changes to the result reach
        /// the source; otherwise copies into a new List.
        /// </summary>
        public static IList<T> ToList<T>(this IEnumerable<T> self)
        {
            IList<T> list = self as IList<T>;
            if (list != null) return list;
            
            list = new List<T>();
            foreach (T obj in self) list.Add(obj);
            return list;
        }

        /// <summary>
        /// Runs lazily as an iterator. Returns up to sides items before the first match of center,
        /// the match itself, and up to sides items after it; for 1..10, center 5 and sides 2, both
        /// paths give 3, 4, 5, 6, 7.
        /// </summary>
        public static IEnumerable<T> Surrounding<T>(this IEnumerable<T> self, T center, int sides) where T : IEquatable<T>
        {
            IList<T> list = self as IList<T>;

            if (list != null)
            {
                int index = list.IndexOf(center);
                // As below, a list without center yields nothing.
                if (index < 0)
                    yield break;

                int start = index - sides;
                for (int i = start < 0 ? 0 : start; i < index; i++)
                    yield return list[i];

                yield return list[index];

                // Positions past the end are skipped, so a center near the end yields fewer items
                // after it.
                for (int i = index + 1; i <= index + sides; i++)
                    if (i < list.Count) yield return list[i];
            }
            else
            {
                bool centerFound = false;
                int onSide = 0;
                // Holds the last sides + 1 items seen, so on a match it contains the center and up
                // to sides items before it.
                Queue<T> queue = new Queue<T>(sides);
                foreach (T obj in self)
                {
                    if (queue.Count == sides + 1) queue.Dequeue(); // remove
                    queue.Enqueue(obj); // add

                    if (obj.Equals(center))
                    {
                        // yield queue
                        foreach (T queued in queue)
                            yield return queued;
                        centerFound = true;
                        continue;
                    }

                    // After the center, items are yielded until sides of them have passed; the
                    // next one ends the loop.
                    if (centerFound && onSide++ < sides)
                        yield return obj;
                    else
                        if (centerFound) break;
                }
            }
        }

        /// <summary>
        /// Simple in check function.
        /// </summary>
        /// <param name="c">IEnumerable</param>
        /// <returns>True if this exists in the enumerable.</returns>
        public static bool IsIn(this object self, IEnumerable c)
        {
            // Lists use IList.Contains; other sequences compare with each element's Equals, so a
            // null element there raises NullReferenceException.
            IList list = c as IList;
            if (list != null)
                return list.Contains(self);
            else
                foreach (object o in c)
                    if (o.Equals(self)) return true;
            return false;
        }

        /// <summary>
        /// Clones a list.
        /// </summary>
        public static List<TKey> Clone<TKey>(this List<TKey> lst)
        {
            // Shallow copy: a new list with the same elements in order; reference-type items are
            // shared.
            List<TKey> rtn = new List<TKey>();
            for (int i = 0; i < lst.Count; i++)
                rtn.Add((TKey)lst[i]);
            return rtn;
        }
        #endregion

        #region Dictionary
        public static bool IsNullOrEmpty<TValue>(this IList<TValue> list)
        {
            return list == null || list.Count == 0;
        }

        public static bool IsNullOrEmpty<TKey, TValue>(this IDictionary<TKey, TValue> dictionary)
        {
            return dictionary == null || dictionary.Count == 0;
        }
        #endregion

        #region File
        public static void Rename(this FileInfo file, string name)
        {
            // Cuts FullName at the last occurrence of the file name, keeping the directory and
            // trailing separator, so dir\a.txt with name b.txt moves to dir\b.txt.
            file.MoveTo(file.FullName.Remove(file.FullName.LastIndexOf(file.Name)) + name);
        }

        public static void MoveTo(this FileInfo file, FileInfo destFile)
        {
            // Both FileInfo objects are refreshed afterwards so their cached Exists and Length
            // match the disk.
            file.MoveTo(destFile.FullName);
            file.Refresh();
            destFile.Refresh();
        }
        #endregion

        #region Uri
        /// <summary>
        /// Sends a HEAD request with a 15-second timeout and returns its Content-Length, which
        /// HttpWebResponse reports as -1 when the header is absent. A WebException gives 0.
        /// </summary>
        public static long GetFileSize(this Uri uri)
        {
            HttpWebResponse response = null;
            long length;
            try
            {
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(uri);
                req.Method = "HEAD";
                req.Timeout = 15000;
                response = (HttpWebResponse)req.GetResponse();
                length = response.ContentLength;
            }
            catch (WebException)
            {
                return 0;
            }
            finally
            {
                // Runs on both paths, including the return in the catch, so a response once
                // obtained is closed.
                if (response != null) response.Close();
            }
            return length;
        }
        #endregion
    }
}
