// Stand-in for Xamarin.Essentials Share, Launcher and Email: each request is handed to the device, which prints it.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Share
    {
        public static Task RequestAsync(ShareFileRequest request)
        {
            Console.WriteLine($"[share] {request.Title}: {request.File.FullPath}");
            return Task.CompletedTask;
        }
    }

    public class ShareFileRequest
    {
        public string Title { get; set; }
        public ShareFile File { get; set; }
    }

    public class ShareFile : FileBase
    {
        public ShareFile(string fullPath) : base(fullPath) { }
    }

    public static class Launcher
    {
        public static Task OpenAsync(string uri)
        {
            Console.WriteLine($"[open] {uri}");
            return Task.CompletedTask;
        }
    }

    public static class Email
    {
        public static Task ComposeAsync(EmailMessage message)
        {
            Console.WriteLine($"[email] to {string.Join(", ", message.To)}");
            return Task.CompletedTask;
        }
    }

    public class EmailMessage
    {
        public List<string> To { get; set; } = new List<string>();
    }

    /// <summary>
    /// None of the three stubs above throws it; Xamarin.Essentials throws it when the device lacks
    /// the feature.
    /// </summary>
    public class FeatureNotSupportedException : NotSupportedException { }
}
