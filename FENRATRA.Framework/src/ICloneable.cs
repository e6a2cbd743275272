/*
 * Extends the non-generic ICloneable so Clone returns a typed value.
 */
using System;

namespace FENRATRA
{
    public interface ICloneable<T> : ICloneable
    {
        new T Clone();
    }
}
