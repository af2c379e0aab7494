namespace RalreTra.Models
{
	/// <summary>
	/// One whole number held as an object, so a list of numbers can be shown and edited item by
	/// item (e.g. the manual focus heights).
	/// </summary>
	public class IntegerValue
	{
		public IntegerValue(int value)
		{
			Value = value;
		}

		public int Value { get; set; }
	}
}
