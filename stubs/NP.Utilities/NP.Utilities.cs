// Stands in for the NP.Utilities package (not served): only the helpers the till calls and that no
// .NET or Avalonia member already gives (collection Count/RemoveAll are ItemCount/Clear there).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace NP.Utilities
{
    public static class CollectionUtils
    {
        /// <summary>
        /// Runs the action on every item.
        /// </summary>
        public static void DoForEach<T>(this IEnumerable<T> Items, Action<T> Action)
        {
            foreach (T Item in Items)
            {
                Action(Item);
            }
        }
    }

    public static class StrUtils
    {
        public static bool IsNullOrEmpty(this string? Text)
        {
            return string.IsNullOrEmpty(Text);
        }
    }

    public static class ReflectionUtils
    {
        /// <summary>
        /// The value of the named public property; a missing property gives null, or throws when
        /// ThrowWhenMissing is set.
        /// </summary>
        public static object? GetPropValue(object Obj, string PropName, bool ThrowWhenMissing = false)
        {
            PropertyInfo? Property = Obj.GetType().GetProperty(PropName);
            if (Property == null)
            {
                return ThrowWhenMissing ? throw new MissingMemberException(Obj.GetType().Name, PropName) : null;
            }

            return Property.GetValue(Obj);
        }

        public static void SetPropValue(object Obj, string PropName, object? Value)
        {
            PropertyInfo Property = Obj.GetType().GetProperty(PropName) ?? throw new MissingMemberException(Obj.GetType().Name, PropName);
            Property.SetValue(Obj, Value);
        }
    }
}
