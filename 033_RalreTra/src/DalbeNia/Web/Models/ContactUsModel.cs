using ValvaRex.Validation;

namespace DalbeNia.Web.Models
{
	/// <summary>
	/// The contact form posted to api/contactus/*; the service sends it back with its field
	/// errors filled in.
	/// </summary>
	public class ContactUsModel : BaseValidate
	{
		public string Name { get; set; }
		public string Email { get; set; }
		public string Phone { get; set; }
		public string Subject { get; set; }
		public string Message { get; set; }
	}
}
