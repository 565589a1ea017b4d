/*
 * Gathers a message's recipients, text and SMTP server settings through properties, then sends one
 * message with System.Web.Mail when SendMessage is called. SendMessage first turns whitespace-only
 * values into null and throws if a required value is missing. It then builds a MailMessage. When
 * NTLM is true it also requires a username and password and adds authentication fields. The server
 * is set on the static SmtpMail class just before the send.
 */
using System;

namespace alveTro.MailWrapper
{
    public class MailSocket
    {
        #region Private Variables
        private string valTo;
        private string valFrom;
        /// <summary>
        /// Defaults to false; when true, SendMessage requires Username and Password and adds
        /// authentication fields to the message.
        /// </summary>
        private bool valNTLM;
        private string valUsername;
        private string valPassword;
        private string valSubject;
        private string valBody;
        private string valServer;     
        #endregion

        #region Public Properties

        public string Server
        {
            get { return valServer; }
            set { valServer = value; }
        }
        public string To
        {
            get
            {
                return valTo;
            }
            set
            {
                valTo = value;
            }
        }
        public string From
        {
            get { return valFrom; }
            set { valFrom = value; }
        }
        public bool NTLM
        {
            get { return valNTLM; }
            set { valNTLM = value; }
        }
        public string Username
        {
            get { return valUsername; }
            set { valUsername = value; }
        }
        public string Password
        {
            get { return valPassword; }
            set { valPassword = value; }
        }
        public string Subject
        {
            get { return valSubject; }
            set { valSubject = value; }
        }
        public string Body
        {
            get { return valBody; }
            set { valBody = value; } 
        }
        #endregion

        /// <summary>
        /// The steps run in a fixed order: normalise, validate, build, send. Normalising writes
        /// back to the fields, so a property set to "   " reads as null afterwards. For example, To
        /// = "  " becomes null and then raises the missing "To" exception.
        /// </summary>
        public void SendMessage()
        {
            if (valTo != null && valTo.Trim() == "")
            { valTo = null; }

            if (valFrom != null && valFrom.Trim() == "")
            { valFrom = null; }

            if (valBody != null && valBody.Trim() == "")
            {  valBody = null; }

            if (valServer != null && valServer.Trim() == "")
            { valServer = null; }

            if (valPassword != null && valPassword.Trim() == "")
            { valPassword = null; }

            if (valUsername != null && valUsername.Trim() == "")
            { valUsername = null; }

            // Only To, From, Body and Server are required on every path. Subject is optional and
            // is never trimmed, so a whitespace-only subject is still sent.
            if (valTo == null) { throw new Exception("ERROR[MISSING_PARAMETER]: \"To\" returned a null value."); }
            if (valFrom == null) { throw new Exception("ERROR[MISSING_PARAMETER]: \"From\" returned a null value."); }
            if (valBody == null) { throw new Exception("ERROR[MISSING_PARAMETER]: \"Body\" returned a null value."); }
            if (valServer == null) { throw new Exception("ERROR[MISSING_PARAMETER]: \"Server\" returned a null value."); }

            System.Web.Mail.MailMessage sm = new System.Web.Mail.MailMessage();

            if (NTLM == false)
            {

                sm.To = valTo;
                sm.From = valFrom;
                sm.Body = valBody;

                if (valSubject != null)
                { sm.Subject = valSubject; }
            
            }
            else
            {
                // The credentials were normalised above, so a whitespace-only password also fails
                // here.
                if (valPassword == null) { throw new Exception("ERROR[MISSING_PARAMETER]: \"Password\" returned a null value."); }
                if (valUsername == null) { throw new Exception("ERROR[MISSING_PARAMETER]: \"Username\" returned a null value."); }

                sm.To = valTo;
                sm.From = valFrom;
                sm.Body = valBody;

                if (valSubject != null)
                { sm.Subject = valSubject; }

                // These fields switch on SMTP authentication and pass the stored username and
                // password to the underlying CDO transport.
                sm.Fields.Add("http://schemas.microsoft.com/cdo/configuration/smtpauthenticate", "1");
                sm.Fields.Add("http://schemas.microsoft.com/cdo/configuration/sendusername", valUsername);
                sm.Fields.Add("http://schemas.microsoft.com/cdo/configuration/sendpassword", valPassword);

            }

            // SmtpServer is static and shared by every SmtpMail send in the process, so it is set
            // right before Send.
            System.Web.Mail.SmtpMail.SmtpServer = valServer;
            System.Web.Mail.SmtpMail.Send(sm);
        }
    }
}
