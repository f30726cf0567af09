/*
 * Walks through a Tool opened on a model handle: it builds address ranges as model objects, orders
 * and compares them with the tool's comparers, marks a tree of them deleted through a
 * parent-to-child relation, and counts how often the relation accessor cache runs its generator.
 * The Tool must exist before Range is called, since every attribute is written through its
 * accessors.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.EIF.Container;
using torneTec.EIF.Tools.Base;
using TorneTec.Hbc.Data;

// Open a tool on a model whose handle also holds a "DataKernel" Access.
Access DataKernel = new Access();
Container Handle = new Container();
Handle.Add("Access", typeof(Access), new Access());
// Both entries hold an Access. Tool.Access takes the one named "Access", while BaseAccess, with no
// "BaseAccess" entry in the handle, falls back to "DataKernel", so the line below prints True.
Handle.Add("DataKernel", typeof(Access), DataKernel);
Tool Tool = new Tool(Handle, new Container());
Console.WriteLine("BaseAccess is the DataKernel: " + (Tool.BaseAccess == DataKernel));

// The end address is inclusive, so the length counts both ends: 0x100 to 0x1FF gives 0x100, that
// is 256.
IObjectBase Range(String Name, UInt64 Address, UInt64 AddressEnd)
{
    IObjectBase iObject = new DataObject();
    Tool.iDatName.SetValue(iObject, Name);
    Tool.iDatAddress.SetValue(iObject, Address);
    Tool.iDatAddressEnd.SetValue(iObject, AddressEnd);
    Tool.iDatLength.SetValue(iObject, AddressEnd - Address + 1);
    return iObject;
}
String Names(IEnumerable<IObjectBase> Objects) => String.Join(" ", Objects.Select(Tool.iDatName.GetValue));

// Outer holds Inner, Touching shares only 0x1FF with Outer, Partly runs past Outer's end, and
// Apart shares no address with any other range.
IObjectBase Outer = Range("Outer", 0x100, 0x1FF), Inner = Range("Inner", 0x120, 0x130);
IObjectBase Touching = Range("Touching", 0x1FF, 0x280), Partly = Range("Partly", 0x180, 0x2FF);
IObjectBase Apart = Range("Apart", 0x400, 0x4FF);
List<IObjectBase> All = new List<IObjectBase> { Apart, Partly, Touching, Inner, Outer };

// Order.
All.Sort(Tool.iComparerAddressable);
// The sort is by start address, giving Outer, Inner, Partly, Touching, Apart.
Console.WriteLine("Sorted by address: " + Names(All));
// Ranges that share an address compare as 0, and a range lying wholly below another compares as
// -1, as Outer does against Apart.
Console.WriteLine("Touching compare Outer/Touching: " + Tool.iComparerSegmentableTouching.Compare(Outer, Touching));
Console.WriteLine("Touching compare Outer/Apart: " + Tool.iComparerSegmentableTouching.Compare(Outer, Apart));
Console.WriteLine("Overlaying compare Outer/Inner: " + Tool.iComparerSegmentableOverlaying.Compare(Outer, Inner));
// Outer and Partly overlap without either holding the other, so the overlaying comparer throws
// NotTouchingException instead of giving a result.
try
{
    Tool.iComparerSegmentableOverlaying.Compare(Outer, Partly);
}
catch (Tool.NotTouchingException Exception)
{
    Console.WriteLine("Overlaying compare Outer/Partly: " + Exception.Message);
}

// Equality, on a nested and a touching pair.
foreach (var Pair in new[] { (Outer, Inner), (Outer, Touching) })
{
    Console.WriteLine(Names(new[] { Pair.Item1, Pair.Item2 }) +
        ": addressable " + Tool.iEqualityComparerAddressable.Equals(Pair.Item1, Pair.Item2) +
        ", segmentable " + Tool.iEqualityComparerSegmentable.Equals(Pair.Item1, Pair.Item2) +
        ", touching " + Tool.iEqualityComparerSegmentableTouching.Equals(Pair.Item1, Pair.Item2) +
        ", overlaying " + Tool.iEqualityComparerSegmentableOverlaying.Equals(Pair.Item1, Pair.Item2));
}

// Delete a tree through a relation of parent to children.
RelationAccessor Relation = new RelationAccessor();
// Outer is the root, Inner its child and Touching its grandchild. Delete follows the relation
// down, so these three print True, while Partly and Apart print False.
Relation.Add(Outer, Inner);
Relation.Add(Inner, Touching);
Tool.Delete(new[] { Outer }, Relation);
Console.WriteLine("Deleted: " + String.Join(", ", All.Select(o => Tool.iDatName.GetValue(o) + "=" + Tool.iDatIsDeleted.GetValue(o))));

// Cache relation accessors, then dispose the Container among the arguments.
int Runs = 0;
IRelationAccessor Generate(String Name, IList Args)
{
    Runs++;
    return new RelationAccessor();
}
Container Session = new Container();
List<Object> Args = new List<Object> { Session };
RelationAccessorCache.CacheAsDefaultObject("Children", new List<Object>(), 0, Generate);
RelationAccessorCache.CacheAsDefaultObject("Children", new List<Object>(), 0, Generate);
RelationAccessorCache.CacheByArgumentObject("ChildrenOf", Args, 10, Generate);
RelationAccessorCache.CacheByArgumentObject("ChildrenOf", Args, 10, Generate);
// Prints 2, one run per name, because each repeated call returns the accessor already cached.
Console.WriteLine("Generator runs after two calls by name and two by arguments: " + Runs);
Session.Dispose();
// Disposing the Container held in Args drops the entry cached for that list, so this call runs the
// generator again and 3 is printed.
RelationAccessorCache.CacheByArgumentObject("ChildrenOf", Args, 10, Generate);
Console.WriteLine("Generator runs after the Container is disposed and called again: " + Runs);
