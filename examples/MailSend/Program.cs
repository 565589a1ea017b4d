using System;
using alveTro.MailWrapper;

namespace alveTro.Examples
{
    /// <summary>
    /// Example: MailSend server to from subject body [username password]
    /// With a user name and password the mail is sent with NTLM.
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            MailSocket mail = new MailSocket();
            try
            {
                mail.Server = args[0];
                mail.To = args[1];
                mail.From = args[2];
                mail.Subject = args[3];
                mail.Body = args[4];
                if (args.Length > 6)
                {
                    mail.NTLM = true;
                    mail.Username = args[5];
                    mail.Password = args[6];
                }
                mail.SendMessage();
                Console.WriteLine("Sent to " + mail.To + " through " + mail.Server + ".");
            }
            catch (IndexOutOfRangeException)
            {
                Console.WriteLine("Usage: MailSend server to from subject body [username password]");
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }
    }
}
