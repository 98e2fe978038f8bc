namespace TorneNex.SymeLix
{
    /// <summary>
    /// The base of the engines that turn data into FlowDocument XAML.
    /// </summary>
    public abstract class XamlEngine
    {
    } // Class
} // Namespace
