namespace ImageProcessing
{
	/// <summary>
	/// One entry of a blob's property table, in a form XmlSerializer can write and read.
	/// </summary>
	public class XmlBlobProperty
	{
		public Blob.BlobProperties BlobProperty { get; set; }

		public double Value { get; set; }
	}
}
