/*
 * File name plus the attachment's raw bytes, held in a byte array.
 */
namespace NorvoVio.Models
{
    public class EmailAttachment
    {
        public string FileName { get; set; }
        public byte[] Attachment { get; set; }
    }
}
