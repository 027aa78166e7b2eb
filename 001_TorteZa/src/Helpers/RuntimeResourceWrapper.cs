namespace TorteZa.Helpers
{
    /// <summary>
    /// Holds a value so that a Binding can take it as its Source; the property is named Color
    /// because the bindings use the path "Color".
    /// </summary>
    public class RuntimeResourceWrapper<T>
    {
        public RuntimeResourceWrapper(T value)
        {
            Color = value;
        }

        public T Color { get; }
    }
}
