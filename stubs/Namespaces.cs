// Stand-in for outside helper namespaces the game imports: the NoLinq FirstOrDefault helper and three namespaces with nothing used.
using System;

namespace IS.Gesture.Assets.Scripts.Tools.NoLinq
{
    public static class NoLinqExtensions
    {
        public static T FirstOrDefault<T>(this T[] array, Func<T, bool> predicate)
        {
            foreach (T item in array)
            {
                if (predicate(item))
                {
                    return item;
                }
            }
            return default(T);
        }
    }
}

// A namespace exists for "using" in another assembly only if it holds a type, hence one empty marker in each.
namespace Extensions.List
{
    internal static class NamespaceMarker
    {
    }
}

namespace Extensions.NonPrimitives
{
    internal static class NamespaceMarker
    {
    }
}

namespace NoLinq
{
    internal static class NamespaceMarker
    {
    }
}
