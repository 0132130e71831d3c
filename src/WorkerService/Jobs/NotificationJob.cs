/*
 * Runs the consent-expiry notification. Execute calls DataSubjectMonitoringEmails, which loads
 * subjects from the GetConsentExpiredEmail procedure and keeps those with ExpiryDate "3" or "7", a
 * non-empty email and a source other than "SPM". It then sends one HTML mail, with all those
 * addresses in Bcc, through SendMail. SendMail's result text decides what follows: on success each
 * selected subject is recorded through SendExpiredToEmailUser and marked "Sent"; on failure each
 * is marked "Sending Failed". Errors after loading are logged to the daily file, while errors
 * during loading propagate to Quartz.
 */
using Quartz;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Text;
using System.Threading.Tasks;
using WorkerService.Data;
using WorkerService.Models;

namespace WorkerService.Jobs
{
    class NotificationJob : IJob
    {
        /// <summary>
        /// All work runs synchronously inside this call, so the returned task is already complete
        /// when it comes back.
        /// </summary>
        public async Task Execute(IJobExecutionContext context)
        {
            DataSubjectMonitoringEmails();
        }

        public void DataSubjectMonitoringEmails()
        {
            List<DataSubjectMonitoring> lstObj = new List<DataSubjectMonitoring>();

            using (SqlConnection conn = new SqlConnection(DatabaseLayer.Connections.CALTARIXLiveConnString))
            {
                using (SqlCommand cmd = new SqlCommand("GetConsentExpiredEmail"))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Connection = conn;
                    conn.Open();

                    using (SqlDataAdapter sda = new SqlDataAdapter(cmd))
                    {
                        DataTable dtExcel = new DataTable();
                        sda.Fill(dtExcel);
                        conn.Close();

                        // Each column maps DBNull to null and everything else to text. SubjectId
                        // is filled from the SubjectCode column and ExpiryDate from Expirydate, so
                        // renaming either procedure column makes the row indexer throw an
                        // ArgumentException.
                        for (int i = 0; i < dtExcel.Rows.Count; i++)
                        {

                            DataSubjectMonitoring o = new DataSubjectMonitoring();

                            o.Source = dtExcel.Rows[i]["Source"] == DBNull.Value ? null : Convert.ToString(dtExcel.Rows[i]["Source"]);
                            o.Email = dtExcel.Rows[i]["Email"] == DBNull.Value ? null : Convert.ToString(dtExcel.Rows[i]["Email"]);
                            o.SubjectId = dtExcel.Rows[i]["SubjectCode"] == DBNull.Value ? null : Convert.ToString(dtExcel.Rows[i]["SubjectCode"]);
                            o.FirstName = dtExcel.Rows[i]["FirstName"] == DBNull.Value ? null : Convert.ToString(dtExcel.Rows[i]["FirstName"]);
                            o.LastName = dtExcel.Rows[i]["LastName"] == DBNull.Value ? null : Convert.ToString(dtExcel.Rows[i]["LastName"]);
                            o.Phone = dtExcel.Rows[i]["Phone"] == DBNull.Value ? null : Convert.ToString(dtExcel.Rows[i]["Phone"]);
                            o.Address = dtExcel.Rows[i]["Address"] == DBNull.Value ? null : Convert.ToString(dtExcel.Rows[i]["Address"]);
                            o.Organisation = dtExcel.Rows[i]["Organisation"] == DBNull.Value ? null : Convert.ToString(dtExcel.Rows[i]["Organisation"]);
                            o.OrganisationRef = dtExcel.Rows[i]["OrganisationRef"] == DBNull.Value ? null : Convert.ToString(dtExcel.Rows[i]["OrganisationRef"]);
                            o.ConsentDate = dtExcel.Rows[i]["ConsentDate"] == DBNull.Value ? null : Convert.ToString(dtExcel.Rows[i]["ConsentDate"]);
                            o.DataRetentionPeriod = dtExcel.Rows[i]["DataRetentionPeriod"] == DBNull.Value ? null : Convert.ToString(dtExcel.Rows[i]["DataRetentionPeriod"]);
                            o.ExpiryDate = dtExcel.Rows[i]["Expirydate"] == DBNull.Value ? null : Convert.ToString(dtExcel.Rows[i]["Expirydate"]);
                            o.AgeValue = dtExcel.Rows[i]["AgeValue"] == DBNull.Value ? null : Convert.ToString(dtExcel.Rows[i]["AgeValue"]);




                            lstObj.Add(o);
                        }
                    }

                }

            }


            // Column names are the model's property names, which is why the filter and updates
            // below read "ExpiryDate", "Email", "Source" and "SubjectId".
            var dtSubjects = lstObj.AsDataTable();
            if (dtSubjects.Rows.Count > 0)
            {
                DataTable dtFiltered = dtSubjects.Copy();
                DataTable dtparentuser = dtFiltered.Clone();
                // ExpiryDate is compared as text: "3" passes, but "03" or "3.0" does not. The
                // query is deferred and is evaluated again each time it is enumerated below; it
                // yields the same rows only because dtFiltered is not changed in between.
                var parentresult = dtFiltered.AsEnumerable().Where(r => (r.Field<string>("ExpiryDate") == "3" || r.Field<string>("ExpiryDate") == "7")
               && !string.IsNullOrEmpty(r.Field<string>("Email")) && r.Field<string>("Source") != "SPM"
               );
                // When no row matches, this is an empty string, which Bcc.Add rejects. SendMail
                // then reports failure, and the failure loop below has no rows to update.
                var mailList = String.Join(",", parentresult.Select(x => x.Field<string>("Email")));

                try
                {
                    // The relative path resolves against the process's working directory; a
                    // missing template throws, the catch below logs it, and no status is updated.
                    string Msg = File.ReadAllText(@"MessageTemplate/ExpiryNotifyDSMonitoring.html", Encoding.UTF8);
                    // One message goes to every selected address at once, so a single send failure
                    // marks all of them failed.
                    var res = SendMail(mailList, "testing", Msg, "");

                    // Branches on the exact text SendMail returns; if either string changes there
                    // but not here, neither branch runs.
                    if (res == "Notification Sent Successfully...")
                    {
                        // Copies the matching rows into an empty table with the same schema, so
                        // the updates walk a fixed snapshot.
                        dtparentuser.Clear();
                        foreach (DataRow row in parentresult)
                            dtparentuser.ImportRow(row);
                        foreach (DataRow row in dtparentuser.Rows)
                        {
                            using (var sqlconn = new SqlConnection(DatabaseLayer.Connections.CALTARIXLiveConnString))
                            {
                                sqlconn.Open();
                                using (var command = new SqlCommand("SendExpiredToEmailUser", sqlconn))
                                {

                                    command.CommandType = CommandType.StoredProcedure;
                                    command.Parameters.Add(new SqlParameter("@useremail", SqlDbType.VarChar) { IsNullable = true, Value = row["Email"] });
                                    command.Parameters.Add(new SqlParameter("@source", SqlDbType.VarChar) { IsNullable = true, Value = row["Source"] });
                                    // SubjectId is held as text. A non-numeric code such as "A12",
                                    // or a null one, throws here; the catch logs it, and later
                                    // subjects in the loop are not processed.
                                    command.Parameters.Add(new SqlParameter("@SubjectId", SqlDbType.Int) { IsNullable = false, Value = Convert.ToInt32(row["SubjectId"]) });
                                    // Records the sent notice first; the status update below runs
                                    // only if this call did not throw.
                                    command.ExecuteNonQuery();
                                    if (res == "Notification Sent Successfully...")
                                    {
                                        using (var sqlconn1 = new SqlConnection(DatabaseLayer.Connections.CALTARIXLiveConnString))
                                        {
                                            sqlconn1.Open();
                                            using (var command1 = new SqlCommand("UpdateDataSubjectMonitoringStatus", sqlconn1))
                                            {

                                                command1.CommandType = CommandType.StoredProcedure;
                                                // Each subject opens two fresh connections in turn,
                                                // one for the notice and one for this "Sent" status
                                                // keyed by source and subject.
                                                command1.Parameters.Add(new SqlParameter("@Status", SqlDbType.VarChar) { IsNullable = false, Value = "Sent" });
                                                command1.Parameters.Add(new SqlParameter("@source", SqlDbType.VarChar) { IsNullable = true, Value = row["Source"] });
                                                command1.Parameters.Add(new SqlParameter("@SubjectId", SqlDbType.Int) { IsNullable = false, Value = Convert.ToInt32(row["SubjectId"]) });
                                                command1.ExecuteNonQuery();

                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else if (res == "Notification sending failed...")
                    {
                        // Enumerates the filtered query again and marks each selected subject
                        // "Sending Failed"; any other result text updates nothing.
                        foreach (DataRow row in parentresult)
                        {
                            using (var sqlconn1 = new SqlConnection(DatabaseLayer.Connections.CALTARIXLiveConnString))
                            {
                                sqlconn1.Open();
                                using (var command1 = new SqlCommand("UpdateDataSubjectMonitoringStatus", sqlconn1))
                                {

                                    command1.CommandType = CommandType.StoredProcedure;
                                    command1.Parameters.Add(new SqlParameter("@Status", SqlDbType.VarChar) { IsNullable = false, Value = "Sending Failed" });
                                    command1.Parameters.Add(new SqlParameter("@source", SqlDbType.VarChar) { IsNullable = true, Value = row["Source"] });
                                    command1.Parameters.Add(new SqlParameter("@SubjectId", SqlDbType.Int) { IsNullable = false, Value = Convert.ToInt32(row["SubjectId"]) });
                                    command1.ExecuteNonQuery();
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Logs the full exception text with its stack trace. The job does not rethrow,
                    // so Quartz sees a normal completion.
                    Dbops.WriteToFile(ex.ToString());
                }
            }
        }


        /// <summary>
        /// Shared DbOperations instance; this class uses it only to write to the daily log.
        /// </summary>
        private readonly DbOperations Dbops = new DbOperations();

        /// <summary>
        /// Sends Message as HTML to the comma-separated MailList, all in Bcc, and returns
        /// "Notification Sent Successfully..." or "Notification sending failed..." instead of
        /// throwing. Any exception becomes the failure text, including a bad address, a missing
        /// image file or an SMTP error.
        /// </summary>
        public string SendMail(string MailList, string Subject, string Message, string MailCCList)
        {
            try
            {
                // Writes a fixed marker line to the log on every call, before any mail work.
                Dbops.WriteToFile("15minutesrun");
                string result = "";
                try
                {
                    using (MailMessage mm = new MailMessage { From = new MailAddress("notifications@mailer.example") })
                    {
                        // Bcc.Add parses a comma-separated list, so two addresses joined by a
                        // comma become two recipients who do not see each other.
                        mm.Bcc.Add(MailList);
                        mm.Subject = Subject;
                        mm.Body = Message;
                        mm.IsBodyHtml = true;
                        // The same HTML is added as an alternate view so the images below can be
                        // attached to it as linked resources.
                        AlternateView htmlView = AlternateView.CreateAlternateViewFromString(mm.Body, Encoding.UTF8, "text/html");

                        // Images are read from paths relative to the working directory and
                        // embedded under these content IDs, which the HTML can reference as cid:
                        // links; a missing file throws, and the method returns the failure text.
                        htmlView.LinkedResources.Add(new LinkedResource(@"Images/Payment/tlogo.png") { ContentId = "myImageID3" });
                        htmlView.LinkedResources.Add(new LinkedResource(@"Images/facebook.png") { ContentId = "myImageIDfb" });
                        htmlView.LinkedResources.Add(new LinkedResource(@"Images/Instagram_05.png") { ContentId = "myImageIDinsta" });
                        mm.AlternateViews.Add(htmlView);


                        using (SmtpClient smtp = new SmtpClient())
                        {
                            // Password and host come from Program.Configuration, which is assigned
                            // only after the host is built, so this must run after CreateHost.
                            // Port 587 with EnableSsl upgrades the connection to TLS.
                            smtp.Credentials = new System.Net.NetworkCredential("notifications@mailer.example", Program.Configuration["SmtpPassword"]);
                            smtp.Host = Program.Configuration["SmtpHost"];
                            smtp.EnableSsl = true;
                            smtp.UseDefaultCredentials = false;
                            smtp.DeliveryMethod = SmtpDeliveryMethod.Network;
                            smtp.Port = 587;
                            smtp.Send(mm);
                            // Set only after Send returns without throwing.
                            result = "Notification Sent Successfully...";
                        }

                    }
                }

                catch (Exception ex)
                {
                    result = "Notification sending failed...";

                }
                return result;
            }
            catch (Exception ex)
            {
                // The outer catch covers failures outside the mail block, such as writing the log
                // marker.
                return "Notification sending failed...";
            }
        }
    }
}
