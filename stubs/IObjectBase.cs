// Stand-in for the maker's foundation library, which cannot be had: only the interface that
// the library uses.
namespace torneTec.Common.Foundation.BasicDataStructureInterfaces
{
    /// <summary>
    /// Object of a data model
    /// </summary>
    public interface IObjectBase
    {
    }
}
