namespace ElbeRen.Geometry
{
  /// <summary>
  /// Pixel counts of a blob mask inside and outside a polygon.
  /// </summary>
  public class BlobAreas
  {
    public int InsidePoly;
    public int OutsidePoly;
    public int BlobArea;
  }
}
