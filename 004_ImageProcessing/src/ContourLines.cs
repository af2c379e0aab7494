/*
 * Traces lines at one grey level through an 8bpp indexed image, treating each pixel as a sample
 * and each pair of adjacent pixels as an edge. The constructor runs ComputeContours at once, so
 * the results are in contours as soon as the object exists. ComputeContours locks the image, scans
 * the edges between horizontal neighbours row by row, and from each unchecked edge follows the
 * line from edge to edge with the two CheckNeighBouringEdges methods. Per-edge Checked flags
 * ensure that each edge is tested for a crossing at most once, and this is what ends every trace.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Collections.Generic;
using ElbeRen.Geometry;

namespace ImageProcessing
{
	/// <summary>
	/// Traces contour lines at a given level through an 8bpp image.
	/// </summary>
	public class ContourLines
	{
		/// <summary>
		/// The most contours that are drawn as overlays.
		/// </summary>
		public const int MaxNumberOfOverlays = 1000;

		/// <summary>
		/// base / source image for the contour line algorithm
		/// </summary>
		private readonly Bitmap mask;

		/// <summary>
		/// Set by ComputeContours; the two edge arrays are sized width-1 by height and width by
		/// height-1 from these values.
		/// </summary>
		private int width;
		private int height;
		/// <summary>
		/// Points into the locked pixel data only while ComputeContours holds the lock, so
		/// GetValueAtPos is valid only during that call.
		/// </summary>
		private unsafe byte* src;
		private int stride;

		/// <summary>
		/// Compared inclusively with pixel bytes, so a pixel exactly at this level counts as
		/// crossing on every edge it touches.
		/// </summary>
		private readonly float contourLevel;

			
		/// <summary>
		/// verticalEdges[x,y] is the edge from pixel (x,y) to (x+1,y), and horizontalEdges[x,y] is
		/// the edge from (x,y) to (x,y+1), matching CheckVerticalEdge and CheckHorizontalEdge.
		/// </summary>
		private OneEdges[,] verticalEdges;
		private OneEdges[,] horizontalEdges;
		
		private List<Vector2D> currentContour;

		/// <summary>
		/// Each array is one traced line of interpolated points in pixel coordinates, in the order
		/// they were found; lines are added in scan order.
		/// </summary>
		public readonly List<Vector2D[]> contours = new List<Vector2D[]>();

		[Flags]
			private enum OneEdges : byte
		{
			None = 0,
			Checked = 1,
			Found = 16,
			FinalEdge = 32
		}

		public enum EdgeTypes : int
		{
			Vertical = 0,
			Horizontal = 1,
			Unknown = 2
		}

		/// <summary>
		/// Used with Rectangle.Contains to reject edge positions that fall outside the two arrays,
		/// such as moves past the image border.
		/// </summary>
		private Rectangle boundsVerticalEdges;
		private Rectangle boundsHorizontalEdges;

        /// <summary>
        /// From a horizontal edge at (x,y), these offsets name the six other edges of the two grid
        /// squares to its left and right, which have pixel centres as corners; for example, V(-1,0)
        /// is the edge from (x-1,y) to (x,y).
        /// </summary>
        private readonly EdgeMove[] edgeMovesHorizontal = new EdgeMove[]{
                                   new EdgeMove{Dx=-1, Dy=1, EgdeType =EdgeTypes.Vertical},
                                   new EdgeMove{Dx=-1, Dy=0, EgdeType =EdgeTypes.Horizontal},
                                   new EdgeMove{Dx=-1, Dy=0, EgdeType =EdgeTypes.Vertical},
                                   new EdgeMove{Dx=0, Dy=0, EgdeType =EdgeTypes.Vertical},
                                   new EdgeMove{Dx=1, Dy=0, EgdeType =EdgeTypes.Horizontal},
                                   new EdgeMove{Dx=0, Dy=1, EgdeType =EdgeTypes.Vertical}};
        /// <summary>
        /// The same for a vertical edge at (x,y): the six other edges of the squares above and
        /// below it, such as H(0,-1), the edge from (x,y-1) to (x,y).
        /// </summary>
        private readonly EdgeMove[] edgeMovesVertical = new EdgeMove[]{new EdgeMove(){Dx=0, Dy=0, EgdeType =EdgeTypes.Horizontal},
                                   new EdgeMove(){Dx=0, Dy=-1, EgdeType =EdgeTypes.Horizontal},
                                   new EdgeMove(){Dx=0, Dy=-1, EgdeType =EdgeTypes.Vertical},
                                   new EdgeMove(){Dx=1, Dy=-1, EgdeType =EdgeTypes.Horizontal},
                                   new EdgeMove(){Dx=1, Dy=0, EgdeType =EdgeTypes.Horizontal},
                                   new EdgeMove(){Dx=0, Dy=1, EgdeType =EdgeTypes.Vertical}};

        #region 

        public ContourLines(Bitmap mask, float contourLevel)
        { 
            if (mask == null)
            {
                throw (new ArgumentException("image for contour is null."));
            }
            this.mask = mask;
            this.contourLevel = contourLevel;
            ComputeContours();
        }

        #endregion


        private unsafe void ComputeContours()
		{
			if (mask.PixelFormat != PixelFormat.Format8bppIndexed)
			{
				throw (new ArgumentException("Image needs to be 8bppIndexed, this one is: " + mask.PixelFormat));
			}

			width = mask.Width;
			height = mask.Height;
			
			verticalEdges = new OneEdges[width-1,height];
			boundsVerticalEdges = new Rectangle(0,0,width-1,height);
			horizontalEdges = new OneEdges[width,height-1];
			boundsHorizontalEdges = new Rectangle(0,0,width,height-1);

			BitmapData data = mask.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format8bppIndexed);
			stride = data.Stride;

			Edge oneEdge = new Edge();
			oneEdge.EgdeType = EdgeTypes.Vertical;

			src = (byte*)data.Scan0.ToPointer();
			
			for (int y = 0; y < height; y++)
			{
				
				for (int x = 0; x < width-1; x++)
				{
					// Only vertical edges start lines, and an edge already met while tracing is
					// skipped. The seed edge is not among the six moves, so the line begins at the
					// first crossing found around it.
					if ((verticalEdges[x,y] & OneEdges.Checked)!=OneEdges.Checked )
					{
						oneEdge.X=x;
						oneEdge.Y=y;
					
						Edge newEdge = CheckNeighBouringEdgesVerticalNew(oneEdge);
					
						if(newEdge.EdgeFound)
						{
							currentContour = new List<Vector2D> {newEdge.ContourPos};
							Edge tmp = newEdge;
							// Each step returns an edge that was unchecked and is now checked, so
							// with finitely many edges the loop ends; a step that finds nothing
							// returns EdgeFound false with type Unknown.
							while(tmp.EdgeFound)
							{
								switch (tmp.EgdeType)
								{
									case EdgeTypes.Vertical :
										tmp=CheckNeighBouringEdgesVerticalNew(tmp);
									break;
									case EdgeTypes.Horizontal :
										tmp=CheckNeighBouringEdgesHorizontalNew(tmp);
									break;
								}
								if(tmp.EdgeFound)
								{
									currentContour.Add(tmp.ContourPos);
								}

							}
							contours.Add(currentContour.ToArray());
						}		
					}
				}
			}

			mask.UnlockBits(data);
		}


		private Edge CheckNeighBouringEdgesHorizontalNew(Edge previousEdge)
		{
			Edge result = new Edge();
			result.EgdeType = EdgeTypes.Unknown;
			result.EdgeFound = false;
			int prevX = previousEdge.X;
			int prevY = previousEdge.Y;
			int startIndex = 0;
			// The move index by which the current edge was reached sets where the circular search
			// starts; indices that are not listed leave it at 0.
			if(previousEdge.EgdeType == EdgeTypes.Horizontal)
			{
				switch(previousEdge.NeighbourEdgeIndex)
				{
					case 1:
						startIndex=5;
						break;
					case 4:
						startIndex=2;
						break;
				}
			}
			else
			{
				switch(previousEdge.NeighbourEdgeIndex)
				{
					case 0:
						startIndex=4;
						break;
					case 1:
						startIndex=0;
						break;
					case 3:
						startIndex=1;
						break;
					case 4:
						startIndex=3;
						break;
				}
			}
			// Tries all six moves once, wrapping from the last back to the first, and keeps the
			// first edge that crosses; checking marks each tried edge even when it does not cross.
			for (int i = 0; i < edgeMovesHorizontal.Length; i++)
			{
				EdgeMove next = edgeMovesHorizontal[startIndex];
				Vector2D contourCrossing;
				if(next.EgdeType == EdgeTypes.Horizontal)
				{
					contourCrossing=CheckHorizontalEdge(prevX+next.Dx,prevY+next.Dy);
				}
				else
				{
					contourCrossing=CheckVerticalEdge(prevX+next.Dx,prevY+next.Dy);
				}
				if(!Vector2D.IsNan(contourCrossing))
				{
					result.X=prevX+next.Dx;
					result.Y=prevY+next.Dy;
					result.EgdeType=next.EgdeType;
					result.NeighbourEdgeIndex=startIndex;
					result.ContourPos = contourCrossing;
					result.EdgeFound=true;
					break;
				}
				startIndex++;
				if(startIndex>=edgeMovesHorizontal.Length)
					startIndex=0;
			}
			
			return result;
		}
		private Edge CheckNeighBouringEdgesVerticalNew(Edge previousEdge)
		{
			Edge result = new Edge();
			result.EgdeType = EdgeTypes.Unknown;
			result.EdgeFound = false;
			int prevX = previousEdge.X;
			int prevY = previousEdge.Y;
			int startIndex = 0;
			if(previousEdge.EgdeType == EdgeTypes.Vertical)
			{
				switch(previousEdge.NeighbourEdgeIndex)
				{
					case 2:
						startIndex=0;
						break;
					case 5:
						startIndex=3;
						break;
				}
			}
			else
			{
				switch(previousEdge.NeighbourEdgeIndex)
				{
					case 0:
						startIndex=4;
						break;
					case 2:
						startIndex=5;
						break;
					case 3:
						startIndex=1;
						break;
					case 5:
						startIndex=2;
						break;
				}
			}
			for (int i = 0; i < edgeMovesVertical.Length; i++)
			{
				EdgeMove next = edgeMovesVertical[startIndex];
				Vector2D contourCrossing;
				if(next.EgdeType == EdgeTypes.Horizontal)
				{
					contourCrossing=CheckHorizontalEdge(prevX+next.Dx,prevY+next.Dy);
				}
				else
				{
					contourCrossing=CheckVerticalEdge(prevX+next.Dx,prevY+next.Dy);
				}
				if(!Vector2D.IsNan(contourCrossing))
				{
					result.X=prevX+next.Dx;
					result.Y=prevY+next.Dy;
					result.EgdeType=next.EgdeType;
					result.NeighbourEdgeIndex=startIndex;
					result.ContourPos = contourCrossing;
					result.EdgeFound=true;
					break;
				}
				startIndex++;
				if(startIndex>=edgeMovesVertical.Length)
					startIndex=0;
			}
			
			return result;
		}



        private Vector2D CheckVerticalEdge(int x, int y)
		{
			Vector2D result = Vector2D.Empty;
			// An edge that is out of range or already checked returns Vector2D.Empty untouched;
			// Checked is set before the test, so an edge that does not cross is never tested
			// again.
			if(!boundsVerticalEdges.Contains(x,y) ||(verticalEdges[x,y] & OneEdges.Checked)==OneEdges.Checked)return result;
			verticalEdges[x,y]=(OneEdges)((byte)verticalEdges[x,y] | (byte)OneEdges.Checked);

			byte z0 = GetValueAtPos(x,y);
			byte z1 = GetValueAtPos(x+1,y);
			if(DoesCrossContour(z0,z1))
			{
				result = GetNewContourPoint(z0,z1,new Vector2D(x,y),new Vector2D(x+1,y));
				if((verticalEdges[x,y] & OneEdges.Found)==OneEdges.Found)
				{
					verticalEdges[x,y]=(OneEdges)((byte)verticalEdges[x,y] | (byte)OneEdges.FinalEdge);
				}
				verticalEdges[x,y]=(OneEdges)((byte)verticalEdges[x,y] | (byte)OneEdges.Found);
			}
			return result;
		}

        private Vector2D CheckHorizontalEdge(int x, int y)
		{
			Vector2D result = Vector2D.Empty;
			if(!boundsHorizontalEdges.Contains(x,y) ||(horizontalEdges[x,y] & OneEdges.Checked)==OneEdges.Checked)return result;
			horizontalEdges[x,y]=(OneEdges)((byte)horizontalEdges[x,y] | (byte)OneEdges.Checked);

			byte z0 = GetValueAtPos(x,y);
			byte z1 = GetValueAtPos(x,y+1);
			if(DoesCrossContour(z0,z1))
			{
				result = GetNewContourPoint(z0,z1,new Vector2D(x,y),new Vector2D(x,y+1));
                if ((horizontalEdges[x, y] & OneEdges.Found) == OneEdges.Found)
				{
					horizontalEdges[x,y]=(OneEdges)((byte)horizontalEdges[x,y] | (byte)OneEdges.FinalEdge);
				}
				horizontalEdges[x,y]=(OneEdges)((byte)horizontalEdges[x,y] | (byte)OneEdges.Found);
			}

			return result;
		}

		private unsafe byte GetValueAtPos(int x,int y)
		{
			// Row y starts y*stride bytes in, and 8bpp stores one byte per pixel, so x is added
			// directly; the value read is the palette index, not a colour.
			int pos = y*stride+x;
			byte result = src[pos];
			return result;
		}
		private bool DoesCrossContour(byte z0, byte z1)
		{
			// Example with level 15: (10, 30) and (30, 10) cross, (20, 30) does not, and (15, 40)
			// does because both tests include equality.
			return ((z0<=contourLevel && contourLevel <=z1)||
				(z0>=contourLevel && contourLevel>=z1));
		}
		private Vector2D GetNewContourPoint(byte z0,byte z1,Vector2D pos0,Vector2D pos1)
		{
			// Linear interpolation, for example z0=10, z1=30 and level 15 gives 0.25 along the
			// edge. With z0 equal to z1 equal to the level the edge is flat and pos0 is used.
			float part = z1 == z0 ? 0f : ((contourLevel-z0)/(z1-z0));
			Vector2D result = pos0 + (pos1-pos0)*part;	
			return result;
		}

	}

}
