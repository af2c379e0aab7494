namespace ObvoTia.Extensions
{
    /// <summary>
    /// The lab parts import ObvoTia.Extensions; a namespace only exists in an assembly through a
    /// type, so this class holds it. The extension methods they call live in ObvoTia.Helpers.
    /// </summary>
    public static class ObjectExtensions
    {
    }
}
