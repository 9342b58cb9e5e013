/*
 * Emails a notice for each courier still awaiting collection, and runs the work only on days that
 * are not listed holidays, second Saturdays or Sundays. On such a day, Main uses one
 * operationMySql connection for two queries over the same uncollected couriers. The first
 * addresses each receiver's own email. The second addresses emails looked up per company, division
 * or department. Each result goes to Courier_Mail_Send, which groups rows by address and sends one
 * HTML table per address through the mail web service. Any exception is reported by sendErrorMail,
 * and the program then exits.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Data;

namespace CyraLix
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

             try
            {
                #region CREATING COURIER MAIL
                     // Fixed dates parsed with the invariant culture, whatever the machine's; a new
                     // year's holidays must be added here or those days count as working days.
                     string[] strHoliday = { "26-Jan-2017", "13-Mar-2017", "15-Aug-2017", "30-Sep-2017",
                                            "02-Oct-2017", "19-Oct-2017", "04-Nov-2017", "25-Dec-2017"};

                     bool flagHoliday = false; 
                     for (int i = 0; i < strHoliday.Length; i++)
                     {
                         // DateTime.Today carries a midnight time, and the parsed dates carry no
                         // time, so plain equality matches the whole day.
                         if (DateTime.Today == DateTime.Parse(strHoliday[i], System.Globalization.CultureInfo.InvariantCulture))
                         { flagHoliday = true; }
                     }


                     bool flagSecondSaturday = false;
                     // A month's second Saturday always falls on day 8 to 14. For example,
                     // Saturday the 9th sets the flag, while Saturday the 2nd or the 16th does
                     // not.
                     if (DateTime.Today.Day >= 8 && DateTime.Today.Day <= 14 && DateTime.Today.DayOfWeek == DayOfWeek.Saturday)
                     {
                         flagSecondSaturday = true;
                     }

                    bool flagSunday = false;
                    if (DateTime.Today.DayOfWeek == DayOfWeek.Sunday)
                    {
                        flagSunday = true;
                    }

                     // Mail goes out only when none of the three flags is set.
                     if (flagHoliday == false && flagSecondSaturday == false && flagSunday == false)
                     {
                         operationMySql o = new operationMySql();
                         // This query selects rows with no PRINT_DATE. A blank or null receiver
                         // email becomes '-', so those rows group together and are later dropped
                         // without a mail. AVAILABLE_AT depends on whether ACK_DATE is set, and
                         // the ORDER BY fixes the row order within each mail.
                         string sql = @"SELECT IID, To_char(ENTRY_DATE, 'DD-MON-YYYY HH:MI PM') ENTRY_DATE, RECEIVER_NAME , (CASE WHEN RECEIVER_Email='' OR RECEIVER_Email IS NULL THEN '-' ELSE RECEIVER_Email END) RECEIVER_Email, 
                        DIV_DEPT, To_char(ACK_DATE, 'DD-MON-YYYY HH:MI PM') ACK_DATE,(CASE WHEN ACK_DATE IS NULL THEN 'Security Main Gate (Extn: 208)' else 'CRPO Mailing Room (Extn: 104)' END ) AVAILABLE_AT,
                        COURIER_NO, COURIER_Name , PRINT_DATE 
                        FROM COURIER_INCOMING_MASTER 
                        WHERE  PRINT_DATE IS NULL 
                        ORDER BY DIV_DEPT, RECEIVER_NAME, COURIER_NAME, ENTRY_DATE";

                         DataSet ds = o.DTSET(sql);
                         Courier_Mail_Send(ds, "");
                         ds.Clear();

                         // This query takes addresses from COURIER_DIV_DEPT_EMAIL using regex
                         // matches. A row matches when the receiver name matches COMPANY_DIV, or
                         // when DIV_DEPT matches BRANCH_CODE and also DEPT_CODE. When DEPT_CODE is
                         // null, both sides become '-', so that part always holds. Several matches
                         // join into one comma-separated recipient list, and HAVING drops couriers
                         // with no match.
                         sql = @"SELECT A.IID, To_char(A.ENTRY_DATE, 'DD-MON-YYYY HH:MI PM') ENTRY_DATE, A.RECEIVER_NAME, 
                        (SELECT GROUP_CONCAT((CASE WHEN B.TO_EMAIL='' OR B.TO_EMAIL IS NULL THEN '-' ELSE B.TO_EMAIL END) SEPARATOR ', ') FROM COURIER_DIV_DEPT_EMAIL B
                        WHERE (A.RECEIVER_NAME RLIKE B.COMPANY_DIV 
                        OR (A.DIV_DEPT RLIKE B.BRANCH_CODE AND (CASE WHEN B.DEPT_CODE IS NULL THEN '-' ELSE A.DIV_DEPT END) RLIKE IFNULL(B.DEPT_CODE,'-')) )) RECEIVER_Email, 
                        A.DIV_DEPT, To_char(A.ACK_DATE, 'DD-MON-YYYY HH:MI PM') ACK_DATE,
                        (CASE WHEN A.ACK_DATE IS NULL THEN 'Security Main Gate (Extn: 208)' else 'CRPO Mailing Room (Extn: 104)' END ) AVAILABLE_AT,
                        A.COURIER_NO, A.COURIER_Name, A.PRINT_DATE 
                        FROM COURIER_INCOMING_MASTER A
                        WHERE A.PRINT_DATE IS NULL 
                        HAVING RECEIVER_Email IS NOT NULL
                        ORDER BY DIV_DEPT, RECEIVER_NAME, COURIER_NAME, ENTRY_DATE";
                         ds = o.DTSET(sql);
                         Courier_Mail_Send(ds, "GROUP");
                         ds.Clear();   
                         // closecon disposes the connection, so o cannot run further queries after
                         // this.
                         o.closecon();
                     }      
                #endregion

                    Application.Exit();

             }
             catch (Exception ex)
             {
                // GetCurrentMethod is Main here, so the subject reads as the product name plus
                // ".Main". Only the exception message is sent, not its stack trace.
                sendErrorMail(Application.ProductName + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, ex.Message);
                 Application.Exit();
             } 
        }


        #region ALL USER DEFINED METHODS CREATED

        /// <summary>
        /// Consumes the first table of ds: every row is removed as it is mailed, so the table is
        /// empty on return. flagGroup is compared case-insensitively with "GROUP" after trimming.
        /// </summary>
        private static void Courier_Mail_Send(DataSet ds, string flagGroup)
        {
            // Each pass takes the first remaining row's address, collects every row with that
            // exact address and removes them. Each distinct address therefore gets one mail. For
            // example, rows addressed a, b, a give two passes: one mail with both a rows, then one
            // with the b row.
            while (ds.Tables[0].Rows.Count > 0)
            {
                string mailId = ds.Tables[0].Rows[0]["RECEIVER_Email"].ToString();
                // Single quotes are doubled because the address is embedded in a DataTable filter
                // expression, where a lone quote would end the string literal.
                DataRow[] dr = ds.Tables[0].Select("RECEIVER_Email='" + mailId.Replace("'", "''") + "'");

                string msg = @"<html>
                                    <head></head>
                                    <body>
                                        <table cellpadding='3' cellspacing='0' style='font-size:11pt;font-family:Calibri;'>
                                            <tr>
                                                <td>Respected Sir/Madam, 
                                                    <br/>                                                    
                                                    <br/>
                                                    This is to inform that your courier has arrived at Central House. You are requested to kindly get the same collected from the location given below:<br/>
                                                </td>
                                            </tr>
                                            <tr>
                                                <td>
                                                    <table cellpadding='3' cellspacing='0' style='font-size:10pt;font-family:Calibri;'>
                                                        <tr style='font-weight:bold;'>
                                                            <td style='border-top:solid 1px #e0e0e0;border-bottom:solid 1px #e0e0e0;border-left:solid 1px #e0e0e0;'>Sr#</td>
                                                            <td style='border-top:solid 1px #e0e0e0;border-bottom:solid 1px #e0e0e0;border-left:solid 1px #e0e0e0;'>Addresesee</td>
                                                            <td style='border-top:solid 1px #e0e0e0;border-bottom:solid 1px #e0e0e0;border-left:solid 1px #e0e0e0;'>Courier Name</td>
                                                            <td style='border-top:solid 1px #e0e0e0;border-bottom:solid 1px #e0e0e0;border-left:solid 1px #e0e0e0;'>Courier No.</td>
                                                            <td style='border-top:solid 1px #e0e0e0;border-bottom:solid 1px #e0e0e0;border-left:solid 1px #e0e0e0; color:blue;'>Available At</td>
                                                            <td style='border-top:solid 1px #e0e0e0;border-bottom:solid 1px #e0e0e0;border-left:solid 1px #e0e0e0;'>Arrived at Main Gate</td>
                                                            <td style='border-top:solid 1px #e0e0e0;border-bottom:solid 1px #e0e0e0;border-left:solid 1px #e0e0e0;border-right:solid 1px #e0e0e0;'>Received at Courier Desk</td>
                                                        </tr>";

                // The serial number restarts at 1 in each mail.
                for (int i = 0; i < dr.Length; i++)
                {
                    msg = msg + @"<tr>
                                        <td style='border-top:solid 1px #e0e0e0;border-bottom:solid 1px #e0e0e0;border-left:solid 1px #e0e0e0;'>"
                        + (i + 1).ToString() + "</td>"
                        + " <td style='border-top:solid 1px #e0e0e0;border-bottom:solid 1px #e0e0e0;border-left:solid 1px #e0e0e0;'>" + dr[i]["RECEIVER_NAME"].ToString() + "</td>"
                        + " <td style='border-top:solid 1px #e0e0e0;border-bottom:solid 1px #e0e0e0;border-left:solid 1px #e0e0e0;'>" + dr[i]["COURIER_Name"].ToString() + "</td>"
                        + " <td style='border-top:solid 1px #e0e0e0;border-bottom:solid 1px #e0e0e0;border-left:solid 1px #e0e0e0;'>" + dr[i]["COURIER_No"].ToString() + "</td>"
                        + " <td style='border-top:solid 1px #e0e0e0;border-bottom:solid 1px #e0e0e0;border-left:solid 1px #e0e0e0;color:blue;'>" + dr[i]["AVAILABLE_AT"].ToString() + "</td>"
                        + " <td style='border-top:solid 1px #e0e0e0;border-bottom:solid 1px #e0e0e0;border-left:solid 1px #e0e0e0;'>" + dr[i]["ENTRY_DATE"].ToString() + "</td>"
                        + " <td style='border-top:solid 1px #e0e0e0;border-bottom:solid 1px #e0e0e0;border-left:solid 1px #e0e0e0;border-right:solid 1px #e0e0e0;'>" + dr[i]["ACK_DATE"].ToString() + "</td>"
                        + " </tr>";
                    // dr is a separate array, so removing rows from the table does not disturb
                    // this loop. This removal is what makes the outer while loop end; without it,
                    // the same first row would be picked forever.
                    ds.Tables[0].Rows.Remove(dr[i]);
                }

                msg = msg + @"       </table>
                                    </td>
                                </tr>
                                <tr>
                                    <td><br/>                                  
                                        Thanking You,
                                        <br/><br/>
                                        With Regards,<br/>
                                        Alex Morgan
                                    </td>
                                </tr>
                            </table>
                            <br/><br/>
                        </body>
                    </html>";


                // Rows whose address is '-' have already been removed above, so they are consumed
                // without any mail being sent.
                if (mailId.Trim() != "-")
                {
                    CyraLix.QUARAVIO_MailWebServices.Mail_WebServices mailObj = new CyraLix.QUARAVIO_MailWebServices.Mail_WebServices();
                    string mailFrom = "CRPO Mailing Room<mailroom@company.example>";
                    string mailReplyTo = "CRPO Mailing Room<mailroom@company.example>";
                    // In the group pass this can be a comma-separated list built by GROUP_CONCAT,
                    // and it is passed on unchanged apart from case and trimming.
                    string mailTo = mailId.ToLower().Trim();
                    string mailCc = "";
                    string mailBcc = "";
                    if(flagGroup.ToUpper().Trim() == "GROUP"){
                       mailBcc = "";
                    }
                    string mailSubject = "Courier Delivery";

                    // If this call throws, the exception reaches Main's catch. Addresses still
                    // left in the table get no mail on that run.
                    mailObj.MailSendReplyTo(mailFrom, mailReplyTo, mailTo, mailCc, mailBcc, mailSubject, msg);
                }
            }
        }

    
        /// <summary>
        /// Sends the error notice and swallows any failure in sending it, so the error path in Main
        /// cannot throw again before Application.Exit.
        /// </summary>
        private static void sendErrorMail(string strMethodName, string strErrorMessage)
        {
            try
            {
                CyraLix.QUARAVIO_MailWebServices.Mail_WebServices mailObj = new CyraLix.QUARAVIO_MailWebServices.Mail_WebServices();

                mailObj.MailSendReplyTo(Application.ProductName + "<donotreply@company.example>", "admin@company.example",
                    "admin@company.example", "support@company.example", "", "Error: " + strMethodName, strErrorMessage);
            }
            catch { }
        }

        #endregion
    }
}
