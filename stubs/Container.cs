// Stand-in for the maker's Container library, which cannot be had: a list of named, typed
// entries and the disposers that run when the container is disposed.
using System;
using System.Collections.Generic;

namespace torneTec.EIF.Container
{
    /// <summary>
    /// Container of named and typed objects
    /// </summary>
    public class Container : IDisposable
    {
        private readonly List<Tuple<String, Type, Object>> Entries = new List<Tuple<String, Type, Object>>();
        private readonly List<Action<Container>> Disposers = new List<Action<Container>>();

        /// <summary>
        /// Add an entry
        /// </summary>
        public void Add(String Name, Type Type, Object Object)
        {
            Entries.Add(Tuple.Create(Name, Type, Object));
        }

        /// <summary>
        /// First entry added with type T, else default
        /// </summary>
        public T Get<T>()
        {
            foreach (var EntryN in Entries)
            {
                if (EntryN.Item2 == typeof(T))
                {
                    return (T)EntryN.Item3;
                }
            }
            return default(T);
        }

        /// <summary>
        /// Entry of that name that is a T, else default
        /// </summary>
        public T Get<T>(String Name)
        {
            foreach (var EntryN in Entries)
            {
                if (EntryN.Item1 == Name && EntryN.Item3 is T)
                {
                    return (T)EntryN.Item3;
                }
            }
            return default(T);
        }

        /// <summary>
        /// New container holding the same entries
        /// </summary>
        public Container Clone()
        {
            Container Copy = new Container();
            Copy.Entries.AddRange(Entries);
            return Copy;
        }

        /// <summary>
        /// Register a method that is called with this container when it is disposed
        /// </summary>
        public void RegisterObjectDisposer(Action<Container> Disposer)
        {
            Disposers.Add(Disposer);
        }

        /// <summary>
        /// Call each registered disposer with this container
        /// </summary>
        public void Dispose()
        {
            foreach (Action<Container> DisposerN in Disposers)
            {
                DisposerN(this);
            }
        }
    }
}
