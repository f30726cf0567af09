// Stand-in for the maker's data kernel library, which cannot be had: an in-memory model whose
// attribute values are kept per object, and a relation built from parent-to-child pairs.
using System;
using System.Collections.Generic;

using torneTec.Common.Foundation.BasicDataStructureInterfaces;

namespace TorneTec.Hbc.Data
{
    /// <summary>
    /// Reads and writes one attribute of objects
    /// </summary>
    public interface IDataAccessor<T>
    {
        T GetValue(IObjectBase iObject);
        void SetValue(IObjectBase iObject, T Value);
    }

    /// <summary>
    /// Relation between objects
    /// </summary>
    public interface IRelationAccessor
    {
        IEnumerable<IObjectBase> Children(IObjectBase iObject);
    }

    /// <summary>
    /// Access to an in-memory data model
    /// </summary>
    public class Access
    {
        public readonly DataAspect DataAspect = new DataAspect();
    }

    /// <summary>
    /// Attribute accessors of a data model, one per name
    /// </summary>
    public class DataAspect
    {
        private readonly Dictionary<String, Object> Accessors = new Dictionary<String, Object>();

        public IDataAccessor<T> GetDataAccessor<T>(String Name)
        {
            if (!Accessors.ContainsKey(Name))
            {
                Accessors.Add(Name, new DataAccessor<T>());
            }
            return (IDataAccessor<T>)Accessors[Name];
        }
    }

    /// <summary>
    /// Attribute values kept per object; default when never set
    /// </summary>
    public class DataAccessor<T> : IDataAccessor<T>
    {
        private readonly Dictionary<IObjectBase, T> Values = new Dictionary<IObjectBase, T>();

        public T GetValue(IObjectBase iObject)
        {
            T Value;
            return Values.TryGetValue(iObject, out Value) ? Value : default(T);
        }

        public void SetValue(IObjectBase iObject, T Value)
        {
            Values[iObject] = Value;
        }
    }

    /// <summary>
    /// Plain object of a data model
    /// </summary>
    public class DataObject : IObjectBase
    {
    }

    /// <summary>
    /// Relation made of parent-to-child pairs
    /// </summary>
    public class RelationAccessor : IRelationAccessor
    {
        private readonly Dictionary<IObjectBase, List<IObjectBase>> ChildMap = new Dictionary<IObjectBase, List<IObjectBase>>();

        public void Add(IObjectBase Parent, IObjectBase Child)
        {
            if (!ChildMap.ContainsKey(Parent))
            {
                ChildMap.Add(Parent, new List<IObjectBase>());
            }
            ChildMap[Parent].Add(Child);
        }

        public IEnumerable<IObjectBase> Children(IObjectBase iObject)
        {
            List<IObjectBase> Children;
            return ChildMap.TryGetValue(iObject, out Children) ? Children : new List<IObjectBase>();
        }
    }
}
