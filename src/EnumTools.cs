/*
 * Lists an enum's members. With excludeDefault, members equal to zero are dropped, so { None = 0,
 * A = 1 } yields only A.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public static class EnumTools
{
    public static IEnumerable<T> GetValues<T>(bool excludeDefault = false) where T: struct, Enum
    {
        var all = Enum.GetValues(typeof(T)).Cast<T>();
        return excludeDefault ? all.Where(i => !i.Equals(default(T))) : all;
    }
}
