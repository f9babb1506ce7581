/*
 * Declares sharing a list of file paths with a subject and email address.
 */
using System.Collections.Generic;

namespace MobileInventory.Services
{
    public interface IShareService
    {
        void ShareFiles(List<string> filePaths, string subject, string sendToEmail);
    }
}
