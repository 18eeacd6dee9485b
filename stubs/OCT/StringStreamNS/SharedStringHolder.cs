// Stand-in for the ontology library (OCT): the shared string store of the loaders. The stand-in's loaders keep plain .NET strings, so sharing is only switched on.
namespace OCT.StringStreamNS
{
    public class ArrayStringHolder
    {
        /// <summary>The loaders are done adding strings; plain strings need nothing closed.</summary>
        public void EditingFinished() { }
    }

    public class SharedStringHolder<T>
        where T : ArrayStringHolder
    {
        public static SharedStringHolder<T> Instance { get; } = new();

        public T TheStringHolder { get; private set; }

        public void EnableSharedMode(T holder) => TheStringHolder = holder;
    }
}
