/*
 * Reads two lookup tables from SQL Server into model lists and provides small helpers, including
 * the daily text log that NotificationJob writes its run markers and exceptions to. Each query
 * method opens its own connection, fills a DataTable, closes the connection and only then maps
 * rows to objects. During that mapping, database NULL becomes 0 for numbers and null for text.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using WorkerService.Models;

namespace WorkerService.Data
{
    public class DbOperations
    {
        /// <summary>
        /// Returns one SourceMaster per row of the SourceMaster table, with the Name column stored
        /// in Source; an empty table gives an empty list, not null.
        /// </summary>
        public List<SourceMaster> GetAllSourceList(string Id)
        {
            List<SourceMaster> lstmaster = new List<SourceMaster>();


            using (SqlConnection conn = new SqlConnection(DatabaseLayer.Connections.CALTARIXLiveConnString))
            {
                using (SqlCommand cmd = new SqlCommand("SELECT Id, Name FROM[SourceMaster]"))
                {
                    cmd.CommandType = CommandType.Text;
                    cmd.Connection = conn;
                    conn.Open();

                    using (SqlDataAdapter sda = new SqlDataAdapter(cmd))
                    {
                        DataTable dtExcel = new DataTable();

                        sda.Fill(dtExcel);
                        // Closed before mapping so the connection is released while rows are
                        // converted; the using block would dispose it anyway.
                        conn.Close();


                        for (int i = 0; i < dtExcel.Rows.Count; i++)
                        {

                            SourceMaster s = new SourceMaster();

                            // A NULL Id becomes 0, so a stored 0 and a missing Id give the same
                            // value.
                            s.Id = dtExcel.Rows[i]["Id"] == DBNull.Value ? 0 : Convert.ToInt32(dtExcel.Rows[i]["Id"]);

                            s.Source = dtExcel.Rows[i]["Name"] == DBNull.Value ? null : Convert.ToString(dtExcel.Rows[i]["Name"]);

                            lstmaster.Add(s);
                        }
                    }

                }
            }

            return lstmaster;
        }


        /// <summary>
        /// Same pattern as GetAllSourceList, but only contacts whose isactive column equals 'Y' are
        /// returned, and a NULL SourceId maps to 0.
        /// </summary>
        public List<SourceContact> GetAllSourceContactList()
        {
            List<SourceContact> lstmaster = new List<SourceContact>();

            using (SqlConnection conn = new SqlConnection(DatabaseLayer.Connections.CALTARIXLiveConnString))
            {
                using (SqlCommand cmd = new SqlCommand("SELECT Id, Email, SourceId FROM [SourceContact] WHERE isactive = 'Y'"))
                {
                    cmd.CommandType = CommandType.Text;
                    cmd.Connection = conn;
                    conn.Open();

                    using (SqlDataAdapter sda = new SqlDataAdapter(cmd))
                    {
                        DataTable dtExcel = new DataTable();
                        sda.Fill(dtExcel);
                        conn.Close();


                        for (int i = 0; i < dtExcel.Rows.Count; i++)
                        {

                            SourceContact s = new SourceContact();

                            s.Id = dtExcel.Rows[i]["Id"] == DBNull.Value ? 0 : Convert.ToInt32(dtExcel.Rows[i]["Id"]);

                            s.Email = dtExcel.Rows[i]["Email"] == DBNull.Value ? null : Convert.ToString(dtExcel.Rows[i]["Email"]);

                            s.SourceId = dtExcel.Rows[i]["SourceId"] == DBNull.Value ? 0 : Convert.ToInt32(dtExcel.Rows[i]["SourceId"]);

                            lstmaster.Add(s);
                        }
                    }

                }
            }

            return lstmaster;
        }


        /// <summary>
        /// Treats "" and null alike by returning null for both; whitespace such as " " is returned
        /// unchanged.
        /// </summary>
        public string IsNullOrEmprt(string value)
        {
            if (value == "" || value == null)
            {
                value = null;
            }
            return value;
        }


        public void WriteToFile(string Message)
        {
            // Builds one log file per day in a Logs folder under the application base directory.
            // The short date format follows the current culture, and '/' is replaced with '_', so
            // a day/month/year date becomes day_month_year and is a legal file name.
            string filepath = System.AppDomain.CurrentDomain.BaseDirectory + "\\Logs\\AppEventLog_" + DateTime.Now.Date.ToShortDateString().Replace('/', '_') + ".txt";
            // Creates the Logs folder on first use; the call does nothing when the folder already
            // exists.
            Directory.CreateDirectory(Path.GetDirectoryName(filepath));
            if (!File.Exists(filepath))
            {
                // Create a file to write to.   
                using (StreamWriter sw = File.CreateText(filepath))
                {
                    sw.WriteLine(Message);
                }
            }
            else
            {
                using (StreamWriter sw = File.AppendText(filepath))
                {
                    sw.WriteLine(Message);
                }
            }
        }
    }
}
