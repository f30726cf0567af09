/*
 * Checks the relation accessor cache: entries by name, entries by argument list up to a per-name
 * limit, null results from the generator, and dropping entries when a Container in the arguments
 * is disposed. Generate counts its runs, so each test asserts how many calls missed the cache.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using torneTec.EIF.Container;
using torneTec.EIF.Tools.Base;
using TorneTec.Hbc.Data;
using Xunit;

public class RelationAccessorCacheTests
{
    /// <summary>
    /// xUnit makes a new instance for each test, so this count starts at 0 in each one.
    /// </summary>
    private int Runs;

    private IRelationAccessor Generate(String Name, IList Args)
    {
        Runs++;
        return new RelationAccessor();
    }

    [Fact]
    public void CachesByNameAndByArgumentList()
    {
        IRelationAccessor ByName = RelationAccessorCache.CacheAsDefaultObject("ByName", new List<Object>(), 0, Generate);
        Assert.Same(ByName, RelationAccessorCache.CacheAsDefaultObject("ByName", new List<Object>(), 0, Generate));
        Assert.Equal(1, Runs);

        var Args = new List<Object> { "part", 7 };
        IRelationAccessor ByArgs = RelationAccessorCache.CacheByArgumentObject("ByArgs", Args, 10, Generate);
        Assert.Same(ByArgs, RelationAccessorCache.CacheByArgumentObject("ByArgs", Args, 10, Generate));
        Assert.NotSame(ByName, ByArgs);
        Assert.Equal(2, Runs);

        // A second list with the same items is a new key, so entries are matched by list instance
        // rather than by content.
        Assert.NotSame(ByArgs, RelationAccessorCache.CacheByArgumentObject("ByArgs", new List<Object> { "part", 7 }, 10, Generate));
        Assert.Equal(3, Runs);

        // With a limit of 1, Kept fills the one slot for "Limit". OverLimit is then generated on
        // every call and never kept, while Kept's entry stays, so the runs go 4, 5, 6 and then
        // stay at 6.
        var Kept = new List<Object> { "kept" };
        RelationAccessorCache.CacheByArgumentObject("Limit", Kept, 1, Generate);
        var OverLimit = new List<Object> { "over" };
        Assert.NotSame(RelationAccessorCache.CacheByArgumentObject("Limit", OverLimit, 1, Generate),
                       RelationAccessorCache.CacheByArgumentObject("Limit", OverLimit, 1, Generate));
        RelationAccessorCache.CacheByArgumentObject("Limit", Kept, 1, Generate);
        Assert.Equal(6, Runs);
    }

    [Fact]
    public void GeneratorNullIsReturnedAndNotCached()
    {
        // The null result is passed back but not stored, so every call runs the generator: 2 calls
        // times 2 rounds gives 4.
        Func<String, IList, IRelationAccessor> Null = (Name, Args) => { Runs++; return null; };
        var ArgsList = new List<Object> { "x" };
        for (int i = 0; i < 2; i++)
        {
            Assert.Null(RelationAccessorCache.CacheByArgumentObject("Null", new List<Object>(), 0, Null));
            Assert.Null(RelationAccessorCache.CacheByArgumentObject("Null", ArgsList, 0, Null));
        }
        Assert.Equal(4, Runs);
    }

    [Fact]
    public void DisposedContainerDropsOnlyItsEntries()
    {
        Container Disposed = new Container(), Kept = new Container();
        var DisposedArgs = new List<Object> { Disposed };
        var KeptArgs = new List<Object> { Kept };
        IRelationAccessor First = RelationAccessorCache.CacheByArgumentObject("Disposed", DisposedArgs, 10, Generate);
        IRelationAccessor KeptEntry = RelationAccessorCache.CacheByArgumentObject("Disposed", KeptArgs, 10, Generate);

        // Only the entry whose argument list holds Disposed is dropped; the entry for Kept is
        // still returned, which makes 3 runs in all.
        Disposed.Dispose();

        Assert.NotSame(First, RelationAccessorCache.CacheByArgumentObject("Disposed", DisposedArgs, 10, Generate));
        Assert.Same(KeptEntry, RelationAccessorCache.CacheByArgumentObject("Disposed", KeptArgs, 10, Generate));
        Assert.Equal(3, Runs);
    }
}
