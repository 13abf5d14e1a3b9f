/*
 * Builds one shared T per type argument; the runtime runs the static constructor once.
 */
using System.Reflection;
namespace Norroza
{
    public static class Singleton<T> where T : class
    {
        public static readonly T Instance;

        static Singleton()
        {
            // The NonPublic flag lets reflection call a private parameterless constructor, so T
            // needs no public one.
            Instance = typeof (T).InvokeMember (
                typeof (T).Name,
                BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.CreateInstance,
                null,
                null,
                null
            ) as T;
        }
    }
}
