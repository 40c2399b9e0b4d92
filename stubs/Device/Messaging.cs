// Stand-in for the Plugin.Messaging mail client: a sent mail is written as a text file to the
// data folder's "mail" folder and printed. It can send unless a test's own call says otherwise.
using System;
using System.IO;
using StandIn;

namespace Plugin.Messaging
{
    public static class CrossMessaging
    {
        public static MessagingImplementation Current { get; } = new MessagingImplementation();
    }

    public class MessagingImplementation
    {
        public IEmailTask EmailMessenger { get; } = new EmailTask();
    }

    public interface IEmailTask
    {
        bool CanSendEmail { get; }
        void SendEmail(string to, string subject, string message);
    }

    public class EmailTask : IEmailTask
    {
        public bool CanSendEmail { get; set; } = true;

        public void SendEmail(string to, string subject, string message)
        {
            string mail = "To: " + to + "\nSubject: " + subject + "\n\n" + message;
            File.WriteAllText(Path.Combine(DeviceSettings.SubFolder("mail"), DateTime.Now.ToString("yyyyMMdd_HHmmss_fffffff") + ".txt"), mail);
            Console.WriteLine("[mail sent] " + to + ": " + subject);
        }
    }
}
