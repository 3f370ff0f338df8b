using Grasshopper.Kernel.Types;

namespace Bedrock.Testing.Goo
{
    public static class GooHelper
    {
        /// <summary>The value a goo wraps (e.g. the component inside an object wrapper).</summary>
        public static object? UnwrapGoo(IGH_Goo goo) => goo?.ScriptVariable();
    }
}
