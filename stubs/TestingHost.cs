// Stand-in for the host (Grasshopper): what the assertion components call.
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel.Data
{
    public partial class GH_Structure<T>
    {
        /// <summary>A copy with the same paths holding duplicates of the items.</summary>
        public GH_Structure<T> Duplicate()
        {
            var copy = new GH_Structure<T>();
            foreach (var path in Paths)
                copy.AppendRange(get_Branch(path).Select(g => g == null ? g : (T)g.Duplicate()), path);
            return copy;
        }
    }
}
