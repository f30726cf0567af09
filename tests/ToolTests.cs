/*
 * Checks Tool against an in-memory model. It covers which model and base access the tool takes
 * from the handle, and that Delete marks objects and their tree descendants through IsDeleted. It
 * also covers how the comparers and equality comparers treat ranges that are equal, nested,
 * touching, apart or partly overlapping.
 */
using System;
using System.Collections.Generic;

using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using torneTec.EIF.Container;
using torneTec.EIF.Tools.Base;
using TorneTec.Hbc.Data;
using Xunit;

public class ToolTests
{
    private readonly Tool Tool;

    /// <summary>
    /// The handle has only an "Access" entry, so BaseAccess stays null for this Tool.
    /// </summary>
    public ToolTests()
    {
        Container Handle = new Container();
        Handle.Add("Access", typeof(Access), new Access());
        Tool = new Tool(Handle, new Container());
    }

    private IObjectBase Range(UInt64 Address, UInt64 AddressEnd)
    {
        IObjectBase iObject = new DataObject();
        Tool.iDatAddress.SetValue(iObject, Address);
        Tool.iDatAddressEnd.SetValue(iObject, AddressEnd);
        Tool.iDatLength.SetValue(iObject, AddressEnd - Address + 1);
        return iObject;
    }

    [Fact]
    public void OpensTheModelOfTheHandle()
    {
        Access Model = new Access();
        Container Handle = new Container();
        Handle.Add("Access", typeof(Access), Model);
        Tool Tool = new Tool(Handle, new Container());
        // This entry is added after the Tool is built and must not be seen through Tool.Handle, so
        // the test expects the tool to hold its own copy of the handle's entries.
        Handle.Add("Later", typeof(String), "later");

        Assert.Same(Model, Tool.Access);
        Assert.Null(Tool.Handle.Get<String>("Later"));
        IObjectBase iObject = new DataObject();
        Tool.iDatVersion.SetValue(iObject, "1.2");
        Tool.iDatIsDeleted.SetValue(iObject, true);
        Assert.Equal("1.2", Model.DataAspect.GetDataAccessor<String>("Version").GetValue(iObject));
        Assert.True(Model.DataAspect.GetDataAccessor<bool>("IsDeleted").GetValue(iObject));
    }

    [Theory]
    [InlineData(new[] { "BaseAccess", "DataKernel" }, "BaseAccess")]
    [InlineData(new[] { "DataKernel" }, "DataKernel")]
    [InlineData(new String[0], null)]
    public void BaseAccessFallsBackToDataKernelElseNull(String[] Names, String Expected)
    {
        Container Handle = new Container();
        Handle.Add("Access", typeof(Access), new Access());
        // Entries keeps each Access that was added, so the expected one can be checked by
        // identity. "BaseAccess" wins over "DataKernel", and with neither entry BaseAccess is
        // null.
        var Entries = new Dictionary<String, Access>();
        foreach (String NameN in Names)
        {
            Entries[NameN] = new Access();
            Handle.Add(NameN, typeof(Access), Entries[NameN]);
        }
        Tool Tool = new Tool(Handle, new Container());
        Assert.Same(Expected == null ? null : Entries[Expected], Tool.BaseAccess);
    }

    [Fact]
    public void DeleteMarksObjectListAndTreeChildrenToo()
    {
        IObjectBase Single = new DataObject(), ListA = new DataObject(), ListB = new DataObject();
        IObjectBase Root = new DataObject(), Child = new DataObject(), GrandChild = new DataObject(), Other = new DataObject();
        RelationAccessor Relation = new RelationAccessor();
        Relation.Add(Root, Child);
        Relation.Add(Child, GrandChild);

        Tool.Delete(Single);
        Tool.Delete(new List<IObjectBase> { ListA, ListB });
        // Delete with a relation walks down from the root through every level, so GrandChild is
        // marked too. No call reaches Other, so it stays false.
        Tool.Delete(new[] { Root }, Relation);

        foreach (IObjectBase iObject in new[] { Single, ListA, ListB, Root, Child, GrandChild })
        {
            Assert.True(Tool.iDatIsDeleted.GetValue(iObject));
        }
        Assert.False(Tool.iDatIsDeleted.GetValue(Other));
    }

    [Fact]
    public void EqualityComparers()
    {
        IObjectBase A = Range(0x100, 0x1FF), Same = Range(0x100, 0x1FF), Shorter = Range(0x100, 0x17F);
        // Touching shares only 0x1FF with A. Apart starts at 0x200, right after A's end, and
        // shares no address with it.
        IObjectBase Nested = Range(0x120, 0x130), Touching = Range(0x1FF, 0x300), Apart = Range(0x200, 0x300);

        // Addressable equality holds for a shared start even when the ends differ; segmentable
        // equality needs both start and end to match.
        Assert.True(Tool.iEqualityComparerAddressable.Equals(A, Shorter));
        Assert.False(Tool.iEqualityComparerAddressable.Equals(A, Nested));
        Assert.True(Tool.iEqualityComparerSegmentable.Equals(A, Same));
        Assert.False(Tool.iEqualityComparerSegmentable.Equals(A, Shorter));
        Assert.True(Tool.iEqualityComparerSegmentableTouching.Equals(Touching, A));
        Assert.False(Tool.iEqualityComparerSegmentableTouching.Equals(A, Apart));
        // Overlaying equality holds when one range lies within the other. A and Touching share
        // 0x1FF, but neither holds the other, so the result is false.
        Assert.True(Tool.iEqualityComparerSegmentableOverlaying.Equals(Nested, A));
        Assert.False(Tool.iEqualityComparerSegmentableOverlaying.Equals(A, Touching));

        foreach (IEqualityComparer<IObjectBase> Comparer in new[] { Tool.iEqualityComparerAddressable, Tool.iEqualityComparerSegmentable,
                                                                    Tool.iEqualityComparerSegmentableTouching, Tool.iEqualityComparerSegmentableOverlaying })
        {
            // A and Same are equal under all four comparers, so each comparer must also give them
            // the same hash code for the set to keep a single entry.
            Assert.Single(new HashSet<IObjectBase>(new[] { A, Same }, Comparer));
        }
    }

    [Fact]
    public void ComparersOrderAddressedObjects()
    {
        IObjectBase A = Range(0x100, 0x1FF), Nested = Range(0x120, 0x130);
        IObjectBase Touching = Range(0x1FF, 0x300), Apart = Range(0x200, 0x300);

        var List = new List<IObjectBase> { Apart, Nested, A };
        List.Sort(Tool.iComparerAddressable);
        Assert.Equal(new[] { A, Nested, Apart }, List);

        // The touching comparer gives 0 when two ranges share an address, -1 when the first lies
        // wholly below the second, and 1 the other way round.
        Assert.Equal(0, Tool.iComparerSegmentableTouching.Compare(A, Touching));
        Assert.Equal(-1, Tool.iComparerSegmentableTouching.Compare(Nested, Apart));
        Assert.Equal(1, Tool.iComparerSegmentableTouching.Compare(Apart, Nested));

        // The overlaying comparer ranks the range that holds the other one higher. A against
        // Nested, and A against 0x100 to 0x17F, both give 1, and identical ranges give 0.
        Assert.Equal(1, Tool.iComparerSegmentableOverlaying.Compare(A, Nested));
        Assert.Equal(-1, Tool.iComparerSegmentableOverlaying.Compare(Nested, A));
        Assert.Equal(1, Tool.iComparerSegmentableOverlaying.Compare(A, Range(0x100, 0x17F)));
        Assert.Equal(-1, Tool.iComparerSegmentableOverlaying.Compare(Range(0x100, 0x17F), A));
        Assert.Equal(0, Tool.iComparerSegmentableOverlaying.Compare(A, Range(0x100, 0x1FF)));
    }

    [Fact]
    public void OverlayingComparerThrowsOnPartlyOverlappingRanges()
    {
        IObjectBase A = Range(0x100, 0x1FF), Partly = Range(0x180, 0x280);
        // A and Partly share 0x180 to 0x1FF, but neither holds the other, so the comparer throws
        // instead of ordering them.
        Assert.Throws<Tool.NotTouchingException>(() => Tool.iComparerSegmentableOverlaying.Compare(A, Partly));
    }
}
