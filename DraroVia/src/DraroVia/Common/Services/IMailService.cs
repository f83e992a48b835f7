/*
 * Platform service that sends an email with a subject and message asynchronously, either to one
 * address or to several.
 */
using DraroVia.Common.Configuration;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DraroVia.Common.Services
{
    public interface IMailService: IPlatformService
    {
        Task SendEmailAsync(string email, string subject, string message);
        Task SendEmailsAsync(IEnumerable<string> emails, string subject, string message);
    }
}
