/*
 * Caches relation accessors made by a caller-supplied generator. An empty argument list is keyed
 * by name alone; any other list is keyed by name plus the argument list object. Each cached
 * accessor gets an integer ID from a wrapping counter, and three static maps, shared by all
 * callers, link IDs to accessors and keys to IDs. When a cached argument list holds Container
 * objects, each container keeps the IDs it takes part in and gets Dispose registered as a
 * disposer, which removes those entries from every map.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using TorneTec.Hbc.Data;

namespace torneTec.EIF.Tools.Base
{
    using torneTec.EIF.Container;
    // Cache management with default object
    /// <summary>
    /// Provides cache function for RelationAccessor
    /// </summary>
    public class RelationAccessorCache
    {
        /// <summary>
        /// Current IDcounter 
        /// </summary>
        private static Int32      IDCurrent = 0;

        /// <summary>
        /// Map which give a ID a RelationAccessor
        /// </summary>
        static private Dictionary<Int32, IRelationAccessor> RelationAccessorCacheMap = new Dictionary<Int32,IRelationAccessor>();
        /// <summary>
        /// Map to acquire RelationAccessor ID from name and arguments
        /// </summary>
        static private Dictionary<String, Dictionary<Object, Int32>> NameArgsToRelationAccessorMap = new Dictionary<String, Dictionary<Object, Int32>>();
        /// <summary>
        /// Map to acquire RelationAccessor ID from name
        /// </summary>
        static private Dictionary<String, Int32> NameToRelationAccessorMap = new Dictionary<String, Int32>();

        /// <summary>
        /// Next free ID
        /// </summary>
        /// <returns>Next free ID</returns>
        private static Int32 GetNextFreeID()
        {
            // Searches upward from IDCurrent for an ID not yet in RelationAccessorCacheMap,
            // wrapping from Int32.MaxValue to 0. For example, with IDCurrent 5 and IDs 5 and 6
            // taken, it returns 7 and leaves IDCurrent at 8.
            Int32 IDStart = IDCurrent;
            while (RelationAccessorCacheMap.ContainsKey(IDCurrent) == true)
            {
                if (IDCurrent == Int32.MaxValue)
                {
                    IDCurrent = 0;
                }
                else
                {
                    IDCurrent++;
                }
                
                // Getting back to the start ID means every ID was checked and found taken, so -1
                // signals that nothing is free.
                if (IDStart == IDCurrent)
                {
                    return -1;
                }
            }
            IDStart = IDCurrent;
            // The counter moves past the ID it hands out, so the next search starts after it
            // instead of rechecking it.
            IDCurrent++;
            return IDStart;
        }

        /// <summary>
        /// Dispose a Container
        /// </summary>
        /// <param name="Container">Container object</param>
        private static void Dispose(Container Container)
        {
            // Reads the ID list that CacheByArgumentObject stored in this container, and removes
            // each listed ID from all three maps.
            IList<Int32> InstanceMapIDList = Container.Get<IList<Int32>>("RelationAccessorCache.IDMap");
            if (InstanceMapIDList != null)
            {
                foreach (Int32 ID in InstanceMapIDList)
                {
                    if (RelationAccessorCacheMap.ContainsKey(ID))
                    {
                        RelationAccessorCacheMap.Remove(ID);
                    }

                    // Keys are copied into new lists first, because removing from a Dictionary
                    // while enumerating its Keys throws. A per-name dictionary emptied here stays
                    // in the map with a count of zero.
                    foreach (String NameN in new List<String>(NameArgsToRelationAccessorMap.Keys))
                    {
                        foreach (var ArgsN in new List<Object>(NameArgsToRelationAccessorMap[NameN].Keys))
                        {
                            if (NameArgsToRelationAccessorMap[NameN][ArgsN] == ID)
                            {
                                NameArgsToRelationAccessorMap[NameN].Remove(ArgsN);
                            }
                        }
                    }

                    foreach (String NameN in new List<String>(NameToRelationAccessorMap.Keys))
                    {
                        if (NameToRelationAccessorMap[NameN] == ID)
                        {
                            NameToRelationAccessorMap.Remove(NameN);
                        }
                    }
                }
                // The emptied list object stays stored in the container.
                InstanceMapIDList.Clear();
            }
        }

        /// <summary>
        /// Get Container inside this Args
        /// </summary>
        /// <param name="Args">Args with Containers</param>
        /// <returns>List of containers</returns>
        private static List<Container> GetContainerObjects(IList Args)
        {
            List<Container> ContainerObjects = new List<Container>();
            foreach (Object ArgN in Args)
            {
                if (ArgN != null)
                {
                    // This is an exact type test, so subclasses of Container are not tracked and
                    // are not cleaned up on dispose.
                    if (ArgN.GetType() == typeof(Container))
                    {
                        ContainerObjects.Add((Container)ArgN);
                    }
                }
            }
            return ContainerObjects;
        }

        /// <summary>
        /// Cache IRelationAccessor with its name
        /// </summary>
        /// <param name="name">Identification string</param>
        /// <param name="Args">Argument list of RelationAccessor</param>
        /// <param name="CacheLimit">Cache entry limit</param>
        /// <param name="Generator">Generator function</param>
        /// <returns>Generated IRelationAccessor object</returns>
        public static IRelationAccessor CacheAsDefaultObject(String name, IList Args, Int32 CacheLimit, Func<String, IList, IRelationAccessor> Generator)
        {
            // Forwards unchanged, so both entry points share one cache.
            return CacheByArgumentObject(name, Args, CacheLimit, Generator);
        }

        /// <summary>
        /// Cache IRelationAccessor with its name
        /// </summary>
        /// <param name="name">Identification string</param>
        /// <param name="Args">Argument list of RelationAccessor</param>
        /// <param name="CacheLimit">Cache entry limit</param>
        /// <param name="Generator">Generator function</param>
        /// <returns>Generated IRelationAccessor object</returns>
        public static IRelationAccessor CacheByArgumentObject(String name, IList Args, Int32 CacheLimit, Func<String,IList,IRelationAccessor> Generator)
        {
            // An empty argument list is cached by name alone. CacheLimit does not apply here, and
            // no container tracking is done, because there are no arguments.
            if (Args.Count == 0)
            {
                if (NameToRelationAccessorMap.ContainsKey(name))
                {
                    return RelationAccessorCacheMap[NameToRelationAccessorMap[name]];
                }
                IRelationAccessor Relation = Generator(name, Args);
                if (Relation == null)
                {
                    return null;
                }
                Int32 IDNext = GetNextFreeID();
                // When no ID is free, the new accessor is still returned but is not cached.
                if (IDNext < 0)
                {
                    return Relation;
                }                
                RelationAccessorCacheMap.Add(IDNext, Relation);
                NameToRelationAccessorMap.Add(name, IDNext);                
                return Relation;
            }

            // Args is itself the dictionary key, so it is matched through its own Equals and
            // GetHashCode. For List<T> or arrays this is reference equality, so a different list
            // with the same contents misses the cache.
            if ((NameArgsToRelationAccessorMap.ContainsKey(name) == true) && (NameArgsToRelationAccessorMap[name].ContainsKey(Args) == true))
            {
                return RelationAccessorCacheMap[NameArgsToRelationAccessorMap[name][Args]];
            }
            IRelationAccessor RelationAccessor = Generator(name, Args);
            if (RelationAccessor == null)
            {
                return null;
            }
            // Once the name holds CacheLimit entries, further accessors are returned but not cached.
            if ((NameArgsToRelationAccessorMap.ContainsKey(name) ? NameArgsToRelationAccessorMap[name].Count : 0) >= CacheLimit)
            {
                return RelationAccessor;
            }
            // This path is reached only when the name holds fewer than CacheLimit entries. A
            // CacheLimit of 0 or less means nothing is ever cached here.
            Int32 ID = GetNextFreeID();
            if (ID < 0)
            {
                return RelationAccessor;
            }
            RelationAccessorCacheMap.Add(ID, RelationAccessor);
            if (NameArgsToRelationAccessorMap.ContainsKey(name) == false)
            {
                NameArgsToRelationAccessorMap.Add(name, new Dictionary<Object, Int32>());
            }
            // Add cannot hit a duplicate key, because an existing name/Args entry would already
            // have returned at the lookup above.
            NameArgsToRelationAccessorMap[name].Add(Args, ID);

            IList<Int32> InstanceMapIDList;
            // Records the new ID in every Container found among the arguments, so that disposing
            // any one of them drops this entry.
            foreach (Container ContainerN in GetContainerObjects(Args))
            {
                InstanceMapIDList = ContainerN.Get<IList<Int32>>("RelationAccessorCache.IDMap");
                if (InstanceMapIDList == null)
                {
                    // The first time a container is seen it has no list yet. The list is created,
                    // Dispose is registered once, and the list is stored under the key that
                    // Dispose reads back. Later calls find that list and only append to it.
                    InstanceMapIDList = new List<Int32>();
                    InstanceMapIDList.Add(ID);
                    ContainerN.RegisterObjectDisposer(Dispose);
                    ContainerN.Add("RelationAccessorCache.IDMap", typeof(IList<Int32>), InstanceMapIDList);
                }
                else
                {
                    InstanceMapIDList.Add(ID);
                }
            }
            return RelationAccessor;
        }
    }
}
