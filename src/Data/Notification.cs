using System;
using System.Collections.Generic;
using System.Data;
using System.Net.Mail;
using System.Net.Mime;
using System.Text.RegularExpressions;
using System.Threading;

using SYTAREX.Services;

namespace SYTAREX.Data {
    /// <summary>
    /// Notification is a wrapper around the System.Net.Mail functionality
    /// </summary>
    public class Notification {
        #region Constructors
        public Notification() { }

        /// <summary>
        /// Reads the SMTP settings and sender from engine parameters; SSL defaults to off when its
        /// parameter is absent.
        /// </summary>
        public Notification(AdvancedDataEngine Engine) {
            this._Engine = Engine;
            this._strSMTPServer = Engine.GetParameterValue("NotificationSTMPServer");
            this._intSMTPPort = SafeDataCaster.ToInt(Engine.GetParameterValue("NotificationSTMPPort"));
            this._strSMTPUsername = Engine.GetParameterValue("NotificationSTMPUsername");
            this._strSMTPPassword = Engine.GetParameterValue("NotificationSTMPPassword");
            this._blnSMTPSSL = SafeDataCaster.ToBool(Engine.GetParameterValue("NotificationSMTPSSL", "0"), false);

            this._strFrom = Engine.GetParameterValue("NotificationMailFrom");
        }
        #endregion

        #region Public  / Private Variables
        /// <summary>Enable debug log</summary>
        public bool DebugOn = true;

        /// <summary>Instances of notifications require the AdvancedDataEngine</summary>
        protected AdvancedDataEngine _Engine;
        #endregion

        #region Publish Properties
        /// <summary>Email address of the sender</summary>
        public string MailFrom { get { return this._strFrom; } set{ this._strFrom=value; } }
        /// <summary>Email address of the recipient(s) .. can be comma delimited to multiple sources</summary>
        public string MailTo { get { return this._strTo; } set { this._strTo=value; } }
        /// <summary>Subject of the email</summary>
        public string MailSubject { get { return this._strSubject; } set { this._strSubject = value; } }
        /// <summary>Body of the email</summary>
        public string MailBody { get { return this._strBody; } set { this._strBody = value; } }

        /// <summary>Address of your SMTP server - example smtp.gmail.com</summary>
        public string SMTPServer { get { return this._strSMTPServer; } set { this._strSMTPServer = value; } }
        /// <summary>Port of the SMTP server example 587</summary>
        public int SMTPPort { get { return this._intSMTPPort; } set { this._intSMTPPort = value; } }
        /// <summary>Username for your SMTP account</summary>
        public string SMTPUsername { get { return this._strSMTPUsername; } set { this._strSMTPUsername = value; } }
        /// <summary>Password for your SMTP account</summary>
        public string SMTPPassword { get { return this._strSMTPPassword; } set { this._strSMTPPassword = value; } }
        /// <summary>Turn on SSL support</summary>
        public bool SMTPSSL { get { return this._blnSMTPSSL; } set { this._blnSMTPSSL = value; } }

        /// <summary>Enable to send without waiting for a return</summary>
        public bool SendAsync { get { return this._blnSendAsync; } set { this._blnSendAsync = value; } }
        /// <summary>
        /// When set, a recipient that reports mailbox unavailable or busy is retried once after
        /// TryAgainDelayTime.
        /// </summary>
        public bool TryAgianOnFailure { get { return this._blnTryAgianOnFailure; } set { this._blnTryAgianOnFailure = value; } }
        /// <summary>
        /// Delay in milliseconds passed to Thread.Sleep before the retry; defaults to 10000.
        /// </summary>
        public int TryAgainDelayTime { get { return this._intTryAgainDelayTime; } set { this._intTryAgainDelayTime = value; } }

        /// <summary>Is the email body HTML</summary>
        public bool HTMLBody { get { return this._blnHTMLBody; } set { this._blnHTMLBody = value; } }
        #endregion

        #region Public Methods 
        /// <summary>
        /// Send email to the defined MailTo address
        /// </summary>
        /// <returns></returns>
        public bool Send() {
            System.Net.Mail.MailMessage Message = this.InitMailMessage();
            // MailTo is passed whole to the To collection, so a comma separated list adds several
            // recipients.
            Message.To.Add(this._strTo);
            return Send(Message);
        }
        /// <summary>
        /// Send(string[] MailTo) - 
        /// </summary>
        /// <param name="MailTo">String array of MailTo addresses</param>
        /// <returns></returns>
        public bool Send(string[] MailTo) {
            System.Net.Mail.MailMessage Message = this.InitMailMessage();
            
            // The same message is reused, so the To list is cleared each pass and every address
            // gets its own send. The send results are not checked, so this overload always returns
            // true.
            foreach (string To in MailTo) {
                Message.To.Clear();
                Message.To.Add(To);
                this.Send(Message);
            }
            return true;
        }

        /// <summary>
        /// Send a notification to the specified MailTo address - when a debugger is attached, the current user's address is used instead.
        /// </summary>
        /// <param name="MailTo">Email address to notify</param>
        /// <returns></returns>
        public bool Send(string MailTo) {
            System.Net.Mail.MailMessage Message = this.InitMailMessage();

            Message.To.Clear();
            // While a debugger is attached, mail goes to the current Windows user instead of the
            // given address.
            if (System.Diagnostics.Debugger.IsAttached) {
                Message.To.Add(Environment.UserName + "@mailhost.example");
            } else {
                Message.To.Add(MailTo);
            }
            return Send(Message);
        }
        
        /// <summary>
        /// Send a notification to the specified MailTo address
        /// </summary>
        /// <param name="MailTo">Email address to notify</param>
        /// <param name="Subject">Subject of the email</param>
        /// <param name="Message">Body of the email</param>
        /// <param name="IsHTML">Should the email be in HTML format</param>
        /// <returns></returns>
        public bool Send(string MailTo, string Subject, string Message, bool IsHTML = false) {
            try {
                // An empty address returns false without building a message; a null address throws
                // and is caught below.
                if (MailTo.Length == 0) { return false; }
                System.Net.Mail.MailMessage msg = this.InitMailMessage();
                msg.Subject = Subject;
                msg.Body = Message;
                msg.To.Clear();
                msg.IsBodyHtml = IsHTML;
                // Semicolon separated lists are split and trimmed, so "a@x; b@y" becomes two
                // recipients.
                if (MailTo.Contains(";")) {
                    foreach (string To in MailTo.Split(';')) {
                        msg.To.Add(To.Trim());
                    }
                } else {
                    msg.To.Add(MailTo);
                }
                return this.Send(msg);
            } catch (Exception Ex) {
                // Any failure, including a malformed address, is reported on the console and turns
                // into false.
                Console.WriteLine("Unable to send email: " + Ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Send(DataTable Table) - Send emails to a list of email addresses
        /// </summary>
        /// <param name="Table">Datatable containing a list of MailTo addresses</param>
        /// <returns></returns>
        public bool Send(DataTable Table) {
            System.Net.Mail.MailMessage Message = this.InitMailMessage();

            // Only the first column of each row is used as the address; the same message is sent
            // once per row.
            foreach (DataRow row in Table.Rows) {
                Message.To.Clear();
                Message.To.Add(row[0].ToString());
                this.Send(Message);
            }
            return true;
        }

        /// <summary>
        /// Send an HTML Formatted Message
        /// </summary>
        /// <param name="MailTo">Email Address</param>
        /// <param name="Subject">Email Subject</param>
        /// <param name="HTML">HTML Formatted Body</param>
        /// <returns></returns>
        public bool SendHTML(string MailTo, string Subject, string HTML, bool ASync = false) {
            MailMessage msg = new MailMessage();
            msg.From = new MailAddress("info@mailhost.example");
            msg.To.Add(MailTo);
            msg.Subject = Subject;

            // The HTML is sent only as an alternate view with local images embedded, so the
            // message Body itself stays empty.
            msg.AlternateViews.Add(ReplaceResources(HTML));

            // The send result is ignored, so this method always returns true.
            this.Send(msg, ASync);
            return true;
        }

        /// <summary>
        /// Inspect an HTML formatted message and replace local file resources with Image Blocks
        /// </summary>
        /// <param name="HTML"></param>
        /// <returns></returns>
        public static AlternateView ReplaceResources(string HTML) {
            List<LinkedResource> Resources = new List<LinkedResource>();
            // The location group captures the quoted src value including its quotes; they are
            // trimmed before the path is used.
            string pattern = "<img.*?src=(?<location>[\"'].+?[\"'])";
            
            // Strips file URLs so img src values become file paths.
            HTML = HTML.Replace(@"file:///", "");

            var instance = new Regex(pattern, RegexOptions.IgnoreCase);
            int i = 0;
            foreach (Match sMatch in instance.Matches(HTML)) {
                string matchValue = sMatch.Groups["location"].Value;
                string trimVal = matchValue.Substring(1, matchValue.Length - 2);
                // A web address (or any other non-file URI) is left in the HTML as written.
                Uri uri;
                if (Uri.TryCreate(trimVal, UriKind.Absolute, out uri) && !uri.IsFile)
                    continue;
                // Any other src must name a readable file, otherwise constructing the resource throws.
                LinkedResource local = new LinkedResource(trimVal);
                // Content ids run resource0, resource1 and so on, so each image gets a unique cid
                // that the HTML refers to.
                local.ContentId = String.Format("resource{0}", i++);
                local.TransferEncoding = TransferEncoding.Base64;
                Resources.Add(local);
                // Every occurrence of the same quoted path is replaced, so a repeated image points
                // at the first cid.
                HTML = HTML.Replace(matchValue, string.Format("cid:{0}", local.ContentId));
            }

            // make the HTML body
            AlternateView HTMLBody = AlternateView.CreateAlternateViewFromString(HTML, null, MediaTypeNames.Text.Html);
            // add images to the HTML body
            foreach (LinkedResource Res in Resources) {
                HTMLBody.LinkedResources.Add(Res);
            }
            return HTMLBody;
        }
        #endregion

        #region Private Methods
        public SmtpClient InitSmtpClient() {
            SmtpClient Result = new SmtpClient(this._strSMTPServer, this._intSMTPPort);
            Result.Credentials = new System.Net.NetworkCredential(this._strSMTPUsername, this._strSMTPPassword);
            Result.EnableSsl = this._blnSMTPSSL;
            return Result;
        }
        /// <returns></returns>
        protected MailMessage InitMailMessage() {
            MailMessage Result = new MailMessage();
            // The sender address is also used as the display name; an empty or invalid MailFrom
            // throws here.
            Result.From = new MailAddress(this._strFrom, this._strFrom);
            Result.Subject = this._strSubject;
            Result.Body = this._strBody;
            Result.IsBodyHtml = this._blnHTMLBody;
            return Result;
        }

        /// <summary>
        /// Send a message to the mail client
        /// </summary>
        /// <param name="Message">MailMessage to send</param>
        /// <returns></returns>
        protected bool Send(System.Net.Mail.MailMessage Message, bool ASync = false) {
            return Send(this.InitSmtpClient(), Message, ASync);
        }
        private bool Send(SmtpClient Client, System.Net.Mail.MailMessage Message, bool ASync = false) {
            bool Result = true;
            // With a debugger attached the settings and message are written to the engine
            // diagnostic log, with the password masked. This needs a constructor that set the
            // engine.
            if (System.Diagnostics.Debugger.IsAttached) {
                this._Engine.DiagLog("Notification Debug");
                this._Engine.DiagLog("   SMTP Server   : {0}", Client.Host);
                this._Engine.DiagLog("   SMTP Port     : {0}", Client.Port);
                this._Engine.DiagLog("   SMTP User     : {0}", (Client.Credentials as System.Net.NetworkCredential).UserName);
                this._Engine.DiagLog("   SMTP Password : {0}", "********");
                this._Engine.DiagLog("   Mail From     : {0}", Message.From);
                foreach (MailAddress Add in Message.To) {
                    this._Engine.DiagLog("   Mail To       : {0}", Add.Address);
                }
                this._Engine.DiagLog("   Mail Subject  : {0}", Message.Subject);
                this._Engine.DiagLog("   Mail Body     : {0}", Message.Body);
            }

            try {
                object userState = "";
                // An asynchronous send returns before delivery, so later failures are not seen
                // here and Result stays true.
                if (ASync) {
                    Client.SendAsync(Message, userState);
                } else {
                    Client.Send(Message);
                }
            } catch (SmtpFailedRecipientException ex) {
                // Any failed recipient marks the send as failed. A mailbox unavailable or busy
                // code can then retry the whole message to all recipients, once for each such
                // recipient. One failed recipient comes as SmtpFailedRecipientException, several as
                // SmtpFailedRecipientsException.
                SmtpFailedRecipientException[] failed = ex is SmtpFailedRecipientsException ? ((SmtpFailedRecipientsException)ex).InnerExceptions : new[] { ex };
                for (int i = 0; i < failed.Length; i++) {
                    Result = false;
                    SmtpStatusCode status = failed[i].StatusCode;
                    if (status == SmtpStatusCode.MailboxUnavailable || status == SmtpStatusCode.MailboxBusy) {
                        try {
                            if (this._blnTryAgianOnFailure) {
                                Thread.Sleep(this._intTryAgainDelayTime);
                                // The retry uses the SendAsync property rather than the ASync
                                // argument of the first attempt.
                                if (this._blnSendAsync) {
                                    Client.SendAsync(Message, null);
                                } else {
                                    Client.Send(Message);
                                }
                                // A retry that is made and does not throw marks the send as
                                // successful.
                                Result = true;
                            }
                        } catch {
                            Result = false;
                        }
                    }
                }
            }
            return Result;
        }

        /// <summary>
        /// Tries a direct cast first, then "true"/"false" parsing, then a nonzero integer. Anything
        /// else, including null, yields false.
        /// </summary>
        private bool CBool(object value) {
            try {
                return (bool)value;
            } catch { }
            try {
                return bool.Parse(value.ToString());
            } catch { }
            try {
                return int.Parse(value.ToString()) != 0;
            } catch { }
            return false;
        }
        #endregion
        #region Private Variables
        /// <summary>Destination email address</summary>
        private string _strTo = "";
        /// <summary>Sender email address</summary>
        private string _strFrom = "";
        /// <summary>Email Subject</summary>
        private string _strSubject = "";
        /// <summary>Email Body</summary>
        private string _strBody = "";
        /// <summary>Ennable HTML Emails</summary>
        private bool _blnHTMLBody = false;
        /// <summary>Is the message sent async</summary>
        private bool _blnSendAsync = true;
        private bool _blnTryAgianOnFailure = true;

        /// <summary>SMTP Server Address</summary>
        protected string _strSMTPServer = "";
        /// <summary>SMTP Server TCP Port</summary>
        protected int _intSMTPPort = 25;
        /// <summary>SMTP Server Username</summary>
        protected string _strSMTPUsername = "";
        /// <summary>SMTP Server Password</summary>
        protected string _strSMTPPassword = "";
        /// <summary>Enable SSL</summary>
        private bool _blnSMTPSSL = false;

        /// <summary>Current Users Email Address</summary>
        protected string _strCurrentUserEmail = "";
        private int _intTryAgainDelayTime = 10000;
        #endregion
    }
}
