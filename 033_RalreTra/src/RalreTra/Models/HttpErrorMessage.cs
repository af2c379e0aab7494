namespace RalreTra.Models
{
	/// <summary>
	/// The JSON body of an error reply from the lab web API.
	/// </summary>
	public class HttpErrorMessage
	{
		public string Message { get; set; }
	}
}
