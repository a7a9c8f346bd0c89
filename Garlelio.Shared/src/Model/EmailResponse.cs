/*
 * Wraps the list of email messages returned in one response.
 */
using System.Collections.Generic;

namespace Garlelio.Shared.Model
{
    public class EmailResponse
    {
        public List<EmailMessage> messages { get; set; }
    }
}
