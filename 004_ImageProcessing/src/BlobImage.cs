/*
 * Holds a binary blob image, the blobs BlobCounter finds in it and an optional colour source
 * image, and keeps the image and the list in step as blobs are filtered out. Each Remove method
 * first collects the matching blobs; RemoveBlob then zeroes each one's mask pixels in blobsImage
 * and drops it from the list. The Find methods return the same selections without changing
 * anything. The angled-box filters read properties that CalculateBlobProperties computes, so call
 * it with an AngleBoundBox property first.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using ImageProcessing.Logical;
using ImageProcessing.Mathematical;

namespace ImageProcessing
{
	/// <summary>
	/// Summary description for BlobImage.
	/// </summary>
	public class BlobImage
	{
		/// <summary>
		/// Must match the blobs still set in blobsImage: every removal clears pixels here and
		/// deletes the list entry.
		/// </summary>
		private List<Blob> blobs;

		private Bitmap blobsImage;
		/// <summary>
		/// Only GetRGBimageWithBlobs reads this; the one-argument constructor leaves it null.
		/// </summary>
		private Bitmap srcImage;

		public BlobImage( Bitmap blobsImage, Bitmap srcImage )
		{
			this.blobsImage = blobsImage;
			this.srcImage = srcImage;

			// Blobs are found once, here; later pixel edits to blobsImage never re-run
			// BlobCounter.
			Blob[] blobs = BlobCounter.GetBlobs( blobsImage );
			this.blobs = new List<Blob>( blobs );
		}

		/// <summary>
		/// Blobs of a mask without a source image (GetRGBimageWithBlobs needs one).
		/// </summary>
		public BlobImage( Bitmap blobsImage ) : this( blobsImage, null )
		{
		}

		/// <summary>
		/// The copy gets its own clone of blobsImage and its own list, so removals on one copy
		/// leave the other intact. The Blob objects and srcImage are shared, though, so
		/// FillAllBlobs on either copy rewrites masks seen by both.
		/// </summary>
		public BlobImage( BlobImage aBlobImage )
		{
			blobsImage = (Bitmap) aBlobImage.blobsImage.Clone();
			blobs = new List<Blob>( aBlobImage.blobs );
			srcImage = aBlobImage.srcImage;
		}

		public Bitmap BlobsImage
		{
			get { return blobsImage; }
		}


		public List<Blob> Blobs
		{
			get { return blobs; }
		}

		public void RemoveLargeBlobs( int maxSize )
		{
			List<Blob> blobsToBeRemoved = new List<Blob>();

			foreach ( Blob b in blobs )
				if ( b.PixelCount > maxSize )
					blobsToBeRemoved.Add( b );

			RemoveBlobs( blobsToBeRemoved );
		}

		/// <summary>
		/// A blob with PixelCount equal to minSize is kept; only strictly smaller blobs go.
		/// </summary>
		public void RemoveSmallBlobs( int minSize )
		{
			List<Blob> blobsToBeRemoved = new List<Blob>();

			foreach ( Blob b in blobs )
				if ( b.PixelCount < minSize )
					blobsToBeRemoved.Add( b );

			RemoveBlobs( blobsToBeRemoved );
		}

		/// <summary>
		/// A blob survives only if all three minimums are met. For example, with minSize 50,
		/// minWidth 5 and minHeight 5, a blob of 60 pixels whose box is 4 wide is removed.
		/// </summary>
		public void RemoveSmallBlobs( int minSize, int minWidth, int minHeight)
		{
			List<Blob> blobsToRemove = new List<Blob>();

			foreach ( Blob aBlob in blobs )
			{
				bool removeBlob = true;
				if ( aBlob.PixelCount >= minSize )
				{
					if ( aBlob.BoundingBox.Width >= minWidth )
					{
						if ( aBlob.BoundingBox.Height >= minHeight )
						{
							removeBlob = false;
						}
					}
				}
				if ( removeBlob )
					blobsToRemove.Add( aBlob );
			}
			RemoveBlobs( blobsToRemove );
		}

		public void RemoveBlobsOverlapToAngledBoundingBox( double threshHoldPercent )
		{
			List<Blob> removeBlobs = this.FindBlobsOverlapToAngledBoundingBox( threshHoldPercent );
			this.RemoveBlobs( removeBlobs );
		}

		/// <summary>
		/// Lists blobs whose pixel count strays from their angled box area by more than
		/// threshHoldPercent percent. With 20, the limit becomes 0.2. A 10 by 10 box has area 100;
		/// with 70 pixels, |100 - 70| / 100 = 0.3 exceeds the limit, so the blob is listed. The
		/// list is returned without removing anything.
		/// </summary>
		public List<Blob> FindBlobsOverlapToAngledBoundingBox( double threshHoldPercent )
		{
			//calculate threshHoldPercent
			threshHoldPercent = threshHoldPercent * 0.01;

			List<Blob> removeBlobs = new List<Blob>();

			//for each blob
			foreach ( Blob aBlob in Blobs )
			{
				// look at blobsize and overlap of bounding box
				double boundingBoxArea = aBlob.GetBlobProperty( Blob.BlobProperties.AngleBoundBoxWidth ) * aBlob.GetBlobProperty( Blob.BlobProperties.AngleBoundBoxHeight );
				double size = aBlob.PixelCount;
				if ( Math.Abs( boundingBoxArea - size ) / boundingBoxArea > threshHoldPercent )
					removeBlobs.Add( aBlob );
			}
			return removeBlobs;
		}

		public void RemoveBlobsAngledBoundingBox( double minHeight, double maxWidth )
		{
			List<Blob> removeBlobs = this.FindBlobsAngledBoundingBox(  minHeight,  maxWidth );
			this.RemoveBlobs( removeBlobs );
		}

		/// <summary>
		/// Lists blobs whose angled box is wider than maxWidth or lower than minHeight; a box
		/// exactly equal to either limit passes.
		/// </summary>
		public List<Blob> FindBlobsAngledBoundingBox( double minHeight, double maxWidth )
		{
			List<Blob> removeBlobs = new List<Blob>();

			//for each blob, see if angledBoundingBox is OK
			foreach ( Blob aBlob in Blobs )
			{
				//if malfunctioning
				double width = aBlob.GetBlobProperty( Blob.BlobProperties.AngleBoundBoxWidth );
				double height = aBlob.GetBlobProperty( Blob.BlobProperties.AngleBoundBoxHeight );
				if ( (width > maxWidth) || (height < minHeight) )
					removeBlobs.Add( aBlob );
			}
			return removeBlobs;
		}

		/// <summary>
		/// Returns null when there are no blobs or all have PixelCount 0. On a tie the first blob
		/// in list order wins, because the test is strictly greater.
		/// </summary>
		public Blob GetLargestBlob()
		{
			int max = 0;
			Blob maxBlob = null;
			foreach ( Blob aBlob in Blobs )
			{
				if ( aBlob.PixelCount > max )
				{
					maxBlob = aBlob;
					max = aBlob.PixelCount;
				}
			}

			return maxBlob;
		}
		
		/// <summary>
		/// Removal is done from a separate list because deleting from blobs inside a foreach over
		/// blobs would throw InvalidOperationException.
		/// </summary>
		private void RemoveBlobs(List<Blob> blobsToBeRemoved)
		{
			foreach ( Blob b in blobsToBeRemoved )
				this.RemoveBlob(b);
		}

		private void RemoveBlob( Blob aBlob )
		{
			// Clears the blob's pixels before dropping it from the list; RemoveBlob edits the
			// bitmap in place and returns the same instance.
			this.blobsImage = RemoveBlob( blobsImage, aBlob );

			blobs.Remove( aBlob );
		}

		/// <summary>
		/// Walks the blob's bounding box in blobsImage and its mask side by side, zeroing each
		/// image pixel whose mask pixel is non-zero. Pixels of other blobs that share the box stay
		/// set.
		/// </summary>
		private static unsafe Bitmap RemoveBlob(Bitmap aBlobsImage, Blob aBlob)
		{
			int blobWidth = aBlob.BoundingBox.Width;
			int blobHeight = aBlob.BoundingBox.Height;

			int blobTopLeftX = aBlob.BoundingBox.Location.X;
			int blobTopLeftY = aBlob.BoundingBox.Location.Y;

			int blobBottomRightX = aBlob.BoundingBox.Right;
			int blobBottomRightY = aBlob.BoundingBox.Bottom;

			int width = aBlobsImage.Width;
			int height = aBlobsImage.Height;

			// lock source bitmap data
			BitmapData data = aBlobsImage.LockBits(
				new Rectangle( 0, 0, width, height ),
				ImageLockMode.ReadWrite, PixelFormat.Format8bppIndexed );

			int stride = data.Stride;

			BitmapData blobMaskData = aBlob.BlobMask.LockBits(
				new Rectangle( 0, 0, blobWidth, blobHeight ),
				ImageLockMode.ReadOnly, PixelFormat.Format8bppIndexed );

			// extra space after each row
			int toStridePtr = stride - (blobBottomRightX - blobTopLeftX);
			int blobExtraStride = blobMaskData.Stride - blobWidth;

			byte* blobStrideMove = (byte*) data.Scan0.ToPointer() + blobTopLeftY * stride + blobTopLeftX;
			byte* blobMaskPixels = (byte*) blobMaskData.Scan0.ToPointer();
			for ( int y = blobTopLeftY; y < blobBottomRightY; y++ )
			{
				for ( int x = blobTopLeftX; x < blobBottomRightX; x++, blobStrideMove++, blobMaskPixels++ )
				{
					if ( *blobMaskPixels > 0 )
						*blobStrideMove = 0;
				}
				blobStrideMove += toStridePtr;
				blobMaskPixels += blobExtraStride;
			}

			aBlob.BlobMask.UnlockBits( blobMaskData );

			aBlobsImage.UnlockBits( data );
			return aBlobsImage;
		}

		/// <summary>
		/// Works on a clone, so blobsImage is not changed. The grown copy is differenced against
		/// the unchanged blobsImage, and the result is the Replace mask applied to srcImage. This
		/// needs a non-null srcImage.
		/// </summary>
		public Bitmap GetRGBimageWithBlobs( Color aColor )
		{
			//create the mask
			Bitmap mask = (Bitmap) blobsImage.Clone();

			BinaryGrowMainlyBlackFast growMask = new BinaryGrowMainlyBlackFast();
			mask = growMask.Apply( mask );
			Difference substractMask = new Difference( blobsImage );
			mask = substractMask.Apply( mask );

			Replace colorReplacer = new Replace( mask, aColor );
			Bitmap clone = colorReplacer.Apply( srcImage );

			return clone;
		}

		/// <summary>
		/// Property kinds without a case here are ignored.
		/// </summary>
		public void CalculateBlobProperties( Blob.BlobProperties aBlobProperty )
		{
			switch ( aBlobProperty )
			{
				case Blob.BlobProperties.EllipseMajorAxisLength:
				case Blob.BlobProperties.EllipseMinorAxisLength:
				case Blob.BlobProperties.EllipseEccentricity:
				case Blob.BlobProperties.EllipseOrientation:
					foreach ( Blob aBlob in Blobs )
					{
						Blob.ComputeEllipseParams( aBlob );
					}
					break;
				case Blob.BlobProperties.CentroidX:
				case Blob.BlobProperties.CentroidY:
					foreach ( Blob aBlob in Blobs )
					{
						Blob.ComputeCentroids( aBlob );
					}
					break;
				case Blob.BlobProperties.AngleBoundBoxAngle:
				case Blob.BlobProperties.AngleBoundBoxWidth:
				case Blob.BlobProperties.AngleBoundBoxHeight:
				case Blob.BlobProperties.AngleBoundBoxUpperLeftX:
				case Blob.BlobProperties.AngleBoundBoxUpperLeftY:
				case Blob.BlobProperties.AngleBoundBoxUpperRightX:
				case Blob.BlobProperties.AngleBoundBoxUpperRightY:
				case Blob.BlobProperties.AngleBoundBoxLowerRightX:
				case Blob.BlobProperties.AngleBoundBoxLowerRightY:
				case Blob.BlobProperties.AngleBoundBoxLowerLeftX:
				case Blob.BlobProperties.AngleBoundBoxLowerLeftY:
					foreach ( Blob aBlob in Blobs )
					{
						// The angled box is computed at the ellipse orientation, so ellipse
						// parameters are computed first when the orientation is still NaN.
						double angle = aBlob.GetBlobProperty( Blob.BlobProperties.EllipseOrientation );
						if ( Double.IsNaN( angle ) )
						{
							Blob.ComputeEllipseParams( aBlob );
							angle = aBlob.GetBlobProperty( Blob.BlobProperties.EllipseOrientation );
						}
						Blob.ComputeBoundingBoxAtAngle( aBlob, angle );
					}
					break;
			}
		}

		/// <summary>
		/// Sets the holes of each blob in its mask and in blobsImage. PixelCount keeps the count
		/// found before filling.
		/// </summary>
		public void FillAllBlobs()
		{
			// Each blob's mask is inverted, and blobs are counted in that negative. Negative
			// regions whose box touches the mask border lie outside the blob; the rest are holes.
			foreach ( Blob aBlob in blobs )
			{
				Bitmap blobMask = aBlob.BlobMask;
				ImageProcessing.Logical.Invert inverter = new ImageProcessing.Logical.Invert();
				Bitmap negativeMask = inverter.Apply( blobMask );
				BlobImage blobNegMaskStat = new BlobImage( negativeMask, blobMask );
				if ( blobNegMaskStat.blobs.Count > 0 )
				{
					List<Blob> removeBlobs = new List<Blob>();
					for ( int i = 0; i < blobNegMaskStat.blobs.Count; i++ )
					{
						Blob maskAddedPart = blobNegMaskStat.blobs[i];
						// A hole reaches no edge of the blob's box; the parts of the negative
						// that do lie outside the blob.
						Rectangle box = maskAddedPart.BoundingBox;
						// For example, on a 10 by 10 mask, a region with Left 3, Top 3, Right 6
						// and Bottom 6 touches no edge, so it counts as a hole.
						if ( box.Left > 0 && box.Top > 0 && box.Right < blobMask.Width && box.Bottom < blobMask.Height )
							removeBlobs.Add( maskAddedPart );
					}
					blobNegMaskStat.RemoveBlobs( removeBlobs );
					foreach ( Blob hole in removeBlobs )
					{
						// Hole coordinates are relative to the blob mask, so they need no offset
						// there. In blobsImage they are shifted by the blob's box location.
						FillBlob( blobMask, hole, Point.Empty );
						FillBlob( blobsImage, hole, aBlob.BoundingBox.Location );
					}
				}
			}
		}

		/// <summary>
		/// RemoveBlob's counterpart: sets to 255 the pixels of anImage under aBlob's mask, with
		/// aBlob's bounding box moved by offset.
		/// </summary>
		private static unsafe void FillBlob( Bitmap anImage, Blob aBlob, Point offset )
		{
			int blobWidth = aBlob.BoundingBox.Width;
			int blobHeight = aBlob.BoundingBox.Height;

			int blobTopLeftX = aBlob.BoundingBox.Location.X + offset.X;
			int blobTopLeftY = aBlob.BoundingBox.Location.Y + offset.Y;

			BitmapData data = anImage.LockBits(
				new Rectangle( 0, 0, anImage.Width, anImage.Height ),
				ImageLockMode.ReadWrite, PixelFormat.Format8bppIndexed );

			BitmapData blobMaskData = aBlob.BlobMask.LockBits(
				new Rectangle( 0, 0, blobWidth, blobHeight ),
				ImageLockMode.ReadOnly, PixelFormat.Format8bppIndexed );

			byte* pixels = (byte*) data.Scan0.ToPointer();
			byte* blobMaskPixels = (byte*) blobMaskData.Scan0.ToPointer();
			// Uses indexed addressing rather than a running pointer, so each row's start is
			// recomputed from the two strides.
			for ( int y = 0; y < blobHeight; y++ )
			{
				for ( int x = 0; x < blobWidth; x++ )
				{
					if ( blobMaskPixels[y * blobMaskData.Stride + x] > 0 )
						pixels[(blobTopLeftY + y) * data.Stride + blobTopLeftX + x] = 255;
				}
			}

			aBlob.BlobMask.UnlockBits( blobMaskData );

			anImage.UnlockBits( data );
		}
	}
}
