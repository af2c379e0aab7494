/*
 * Holds plain per-blob measurements (box, area, centroid, colour means and bins, labels).
 * BlobStatsList gathers them with image info and writes them to XML through XmlSerializer. The
 * Blob constructor fills only box, area and centroid; the others stay at defaults until set.
 * RgbHistogram is marked XmlIgnore, so it is left out of the XML.
 */
using ElbeRen.Geometry;
using System.Xml.Serialization;
using System.Drawing;
using LordaTec;
using System.IO;

namespace ImageProcessing
{
	/// <summary>
	/// Summary description for BlobStats.
	/// </summary>
	public class BlobStats
	{
		private System.Drawing.Rectangle boundingBox;
		private byte meanR;
		private byte meanG;
		private byte meanB;
		private int maxRedBin;
		private int maxGreenBin;
		private int maxBlueBin;
		private string pitchSide;
		private ulong blobNumber;
		private System.Drawing.PointF centroid;
		private int area;
		private int maxHueBin;
		private HistogramND rgbHistogram;
		/// <summary>
		/// Starts at -1 and stays there until TeamNumber is set.
		/// </summary>
		private int teamNumber = -1;

		public ulong BlobNumber
		{
			get{ return blobNumber; }
			set{ blobNumber = value; }
		}

		public int MaxRedBin
		{
			get{ return maxRedBin; }
			set{ maxRedBin = value; }
		}

		public int MaxGreenBin
		{
			get{ return maxGreenBin; }
			set{ maxGreenBin = value; }
		}

		public int MaxBlueBin
		{
			get{ return maxBlueBin; }
			set{ maxBlueBin = value; }
		}

		public string PitchSide
		{
			get{ return pitchSide; }
			set{ pitchSide = value; }
		}

		public int MaxHueBin
		{
			get{ return maxHueBin; }
			set{ maxHueBin = value; }
		}

		public System.Drawing.Rectangle BoundingBox
		{
			get{ return boundingBox; }
			set{ boundingBox = value; }
		}

		public byte MeanR
		{
			get{ return meanR; }
			set{ meanR = value; }
		}

		public byte MeanG
		{
			get{ return meanG; }
			set{ meanG = value; }
		}

		public byte MeanB
		{
			get{ return meanB; }
			set{ meanB = value; }
		}

		public System.Drawing.PointF Centroid
		{
			get{ return centroid; }
			set{ centroid = value; }
		}

		public int Area
		{
			get{ return area; }
			set{ area = value; }
		}

		public int TeamNumber
		{
			get
			{
				return this.teamNumber;
			}
			set
			{
				this.teamNumber = value;
			}
		}

		[XmlIgnore]
		public HistogramND RgbHistogram
		{
			get{ return rgbHistogram; }
			set{ rgbHistogram = value; }
		}

		/// <summary>
		/// XmlSerializer needs a public parameterless constructor to deserialize this type.
		/// </summary>
		public BlobStats()
		{
		}

		/// <summary>
		/// A null blob leaves every field at its default. The centroid is read from the blob's
		/// CentroidX and CentroidY properties, which BlobImage.CalculateBlobProperties computes.
		/// </summary>
		public BlobStats( Blob aBlob )
		{
			if ( aBlob != null )
			{
				this.boundingBox = aBlob.BoundingBox;
				this.area = aBlob.PixelCount;
				this.centroid = (PointF) new Vector2D( (float)aBlob.GetBlobProperty( Blob.BlobProperties.CentroidX ), (float)aBlob.GetBlobProperty( Blob.BlobProperties.CentroidY ) );
			}
		}

		public BlobStats(
			Rectangle boundingBox, byte meanR, byte meanG, byte meanB, 
			int maxRedBin, int maxGreenBin, int maxBlueBin, PointF centroid, 
			int area, int maxHueBin )
		{
			this.boundingBox = boundingBox;
			this.meanR = meanR;
			this.meanG = meanG;
			this.meanB = meanB;
			this.maxRedBin = maxRedBin;
			this.maxGreenBin = maxGreenBin;
			this.maxBlueBin = maxBlueBin;
			this.centroid = centroid;
			this.area = area;
			this.maxHueBin = maxHueBin;
		}

		/// <summary>
		/// Gives the box, then area, then centroid; colour fields and labels are omitted.
		/// </summary>
		public override string ToString()
		{
			string str = "";
			str = str + "[" + boundingBox + "] area: " + area; 
			str = str + " Centroid: " + centroid;
			return str;
		}
	}

	public class BlobStatsList
	{
		public jpgImage ImageInfo;
		public System.Collections.Generic.List<BlobStats> blobStatsList = new System.Collections.Generic.List<BlobStats>();

		public BlobStatsList()
		{
		}

		public BlobStatsList( BlobStats[] blobStats, jpgImage imageInfo )
		{
			ImageInfo = imageInfo;
			blobStatsList.AddRange( blobStats );
		}

		/// <summary>
		/// The StreamWriter creates the file or overwrites an existing one. The whole list, with
		/// ImageInfo, goes into one XML document.
		/// </summary>
		public void saveList( string fileName )
		{
			XmlSerializer writer = new XmlSerializer( typeof( BlobStatsList ) );
			StreamWriter file = new StreamWriter( fileName );

			writer.Serialize( file, this );
			file.Close();
		}

		/// <summary>
		/// Stats accumulate across calls, but ImageInfo is replaced each time, so it describes only
		/// the last image added.
		/// </summary>
		public void AddRange( BlobStats[] blobStats, jpgImage anImageInfo )
		{
			ImageInfo = anImageInfo;
			blobStatsList.AddRange( blobStats );
		}
	}
}
