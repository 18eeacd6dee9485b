// Stand-in for the ontology library (OCT): the shared string store of the loaders. The stand-in's loaders keep plain .NET strings, so sharing is only switched on and off.
namespace OCT.StringStreamNS
{
    public class ArrayStringHolder
    {
        /// <summary>Whether strings may still be added (until <see cref="EditingFinished"/>).</summary>
        internal bool IsEditable { get; private set; } = true;

        public void EditingFinished() => IsEditable = false;
    }

    public class SharedStringHolder<T>
        where T : ArrayStringHolder
    {
        public static SharedStringHolder<T> Instance { get; } = new();

        public T TheStringHolder { get; private set; }

        public void EnableSharedMode(T holder) => TheStringHolder = holder;
    }
}
