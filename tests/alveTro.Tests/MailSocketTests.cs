using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using alveTro.MailWrapper;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace alveTro.Tests
{
    public class MailSocketTests
    {
        // A one-mail SMTP listener on port 25, the port SmtpMail uses; returns the DATA it received.
        static Task<string> ReceiveOneMail()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 25);
            listener.Start();
            return Task.Run(() =>
            {
                try
                {
                    using (TcpClient client = listener.AcceptTcpClient())
                    using (StreamReader reader = new StreamReader(client.GetStream()))
                    using (StreamWriter writer = new StreamWriter(client.GetStream()) { AutoFlush = true, NewLine = "\r\n" })
                    {
                        StringBuilder data = new StringBuilder();
                        writer.WriteLine("220 test");
                        string line;
                        while ((line = reader.ReadLine()) != null)
                        {
                            if (line.StartsWith("DATA"))
                            {
                                writer.WriteLine("354 go on");
                                while ((line = reader.ReadLine()) != ".")
                                    data.AppendLine(line);
                            }
                            if (line.StartsWith("QUIT")) { writer.WriteLine("221 bye"); break; }
                            writer.WriteLine("250 ok");
                        }
                        return data.ToString();
                    }
                }
                finally { listener.Stop(); }
            });
        }

        static MailSocket NewMail()
        {
            return new MailSocket { Server = "127.0.0.1", To = "to@example.org", From = "from@example.org", Subject = "Greetings", Body = "Hello there" };
        }

        static void AssertArrived(string mail)
        {
            Assert.Contains("To: <to@example.org>", mail);
            Assert.Contains("From: <from@example.org>", mail);
            Assert.Contains("Subject: Greetings", mail);
            Assert.Contains("Hello there", mail);
        }

        [Fact]
        public async Task SendMessage_DeliversTheMailToTheServer()
        {
            Task<string> received = ReceiveOneMail();
            NewMail().SendMessage();
            AssertArrived(await received);
        }

        [Fact]
        public async Task SendMessage_WithNtlmAndCredentials_Delivers()
        {
            Task<string> received = ReceiveOneMail();
            MailSocket mail = NewMail();
            mail.NTLM = true;
            mail.Username = "user";
            mail.Password = "secret";
            mail.SendMessage();
            AssertArrived(await received);
        }

        [Fact]
        public void SendMessage_ReportsTheFirstMissingParameter()
        {
            MailSocket mail = new MailSocket { To = " ", From = "", Body = "\t", Server = null };
            Assert.Equal("ERROR[MISSING_PARAMETER]: \"To\" returned a null value.", Assert.Throws<Exception>(() => mail.SendMessage()).Message);
            Assert.Null(mail.To);
            mail.To = "to@example.org";
            Assert.Contains("\"From\"", Assert.Throws<Exception>(() => mail.SendMessage()).Message);
            mail.From = "from@example.org";
            Assert.Contains("\"Body\"", Assert.Throws<Exception>(() => mail.SendMessage()).Message);
            mail.Body = "Hello";
            Assert.Contains("\"Server\"", Assert.Throws<Exception>(() => mail.SendMessage()).Message);

            // Credentials are only asked for with NTLM: Password first, then Username.
            mail.Server = "127.0.0.1";
            mail.NTLM = true;
            mail.Username = " ";
            Assert.Contains("\"Password\"", Assert.Throws<Exception>(() => mail.SendMessage()).Message);
            mail.Password = "secret";
            Assert.Contains("\"Username\"", Assert.Throws<Exception>(() => mail.SendMessage()).Message);
        }
    }
}
