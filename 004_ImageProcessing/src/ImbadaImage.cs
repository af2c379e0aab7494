/*
 * Bundles a bitmap with its overlay objects and source file name.
 */
namespace ImageProcessing
{
 using Interfaces;
 using System.Collections.Generic;
 using System.Drawing;

 public class ImbadaImage
 {
  public Bitmap Image;
  public List<IOverlayObj> Overlays;
  public string FileName;
 }
}
