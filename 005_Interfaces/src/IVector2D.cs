namespace Interfaces
{
    /// <summary>
    /// A 2D vector handed out by an overlay transform; callers cast it to their concrete vector
    /// type (ElbeRen.Geometry.Vector2D).
    /// </summary>
    public interface IVector2D
    {
    }
}
