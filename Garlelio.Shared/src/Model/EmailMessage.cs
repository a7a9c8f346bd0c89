/*
 * Holds the subject and snippet of one email message.
 */
namespace Garlelio.Shared.Model
{
    public class EmailMessage
    {
        public string Snippet { get; set; }
        public string Subject { get; set; }
    }
}
