/*
 * Drives a dashboard page that shows a clock, four COP figures computed from the pumplog table, a
 * chart fed from the copdata table and a CSV export of that table. Every request runs restate and
 * restate2 from Page_Load, and two timers rerun them, so the labels refresh on each postback. The
 * date dropdowns and calendar only write cookies: page7 marks range mode, and p7day and p7eday
 * hold the range start and end. lbee_click and lbqq_click switch between range mode and
 * latest-rows mode. GetChartData2 reads those cookies on later requests, while lbexport_click
 * reads ss1's image to pick its mode.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.Services;

using IxriRa.CMS.Kernel.DataAccess;
using MySql.Data.MySqlClient;

namespace IxriRa.CMS.Web.pump
{
    public partial class page7 : System.Web.UI.Page
    {
        /// <summary>
        /// Labels are refilled on every request, postback or not, before any event handler runs;
        /// dropdowns and cookies are reset only on the first, non-postback load.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            restate();
            restate2();
            restate3();

            if (!Page.IsPostBack)
            {
                // A first load empties all three cookies, so the chart falls back to latest-rows
                // mode until a range is chosen again; each emptied cookie still lives two days.
                HttpCookie c = new HttpCookie("page7");
                c.Value = Server.UrlEncode("");

                c.Expires = DateTime.Now.AddDays(2);
                HttpContext.Current.Response.Cookies.Add(c);

                HttpCookie c2 = new HttpCookie("p7day");
                c2.Value = Server.UrlEncode("");
                c2.Expires = DateTime.Now.AddDays(2);
                HttpContext.Current.Response.Cookies.Add(c2);

                HttpCookie c3 = new HttpCookie("p7eday");
                c3.Value = Server.UrlEncode("");
                c3.Expires = DateTime.Now.AddDays(2);
                HttpContext.Current.Response.Cookies.Add(c3);

                DropDownList1.Items.Clear();
                DropDownList6.Items.Clear();

                // The year lists run from 50 years before to 50 years after the current year, 101
                // entries in all.
                int date1 = Convert.ToInt32(DateTime.Now.ToString("yyyy"));
                date1 -= 50;

                for (int i = date1; i <= date1 + 100; i++)
                {
                    DropDownList1.Items.Add(i.ToString());
                    DropDownList6.Items.Add(i.ToString());
                }

                // date1 goes back to the current year here and is reused below to count the days
                // of the current month.
                date1 += 50;
                DropDownList1.SelectedValue = date1.ToString();
                DropDownList6.SelectedValue = date1.ToString();

                DropDownList2.Items.Clear();
                DropDownList7.Items.Clear();

                for (int i = 1; i < 13; i++)
                {
                    DropDownList2.Items.Add(i.ToString());
                    DropDownList7.Items.Add(i.ToString());
                }
                // Parsing the "MM" text drops a leading zero, so month 3 becomes "3" and matches
                // the unpadded list items; the day below works the same way.
                int date2 = Convert.ToInt32(DateTime.Now.ToString("MM"));
                DropDownList2.SelectedValue = date2.ToString();
                DropDownList7.SelectedValue = date2.ToString();

                DropDownList3.Items.Clear();
                DropDownList8.Items.Clear();
                int date3 = Convert.ToInt32(DateTime.Now.ToString("dd"));
                // The day lists get as many entries as the current month has, e.g. 29 for month 2
                // of a leap year, so today's day number is always among them when it is selected.
                int date33 = System.DateTime.DaysInMonth(date1, date2);
                for (int ii = 1; ii <= date33; ii++)
                {
                    DropDownList3.Items.Add(ii.ToString());
                    DropDownList8.Items.Add(ii.ToString());
                }

                DropDownList3.SelectedValue = date3.ToString();
                DropDownList8.SelectedValue = date3.ToString();
            }
        }

        /// <summary>
        /// Rebuilds the start-day list after the start year or month changes. The chosen day is
        /// kept when it still exists, or else clamped to the month's last day: day 31 with month 4
        /// picked gives 30 entries and selects 30.
        /// </summary>
        protected void Index1_Changed(object sender, EventArgs e)
        {
            // The old day is read before Clear, which drops the selection along with the items.
            string s = DropDownList3.SelectedValue;
            int date1 = System.DateTime.DaysInMonth(Convert.ToInt32(DropDownList1.SelectedValue), Convert.ToInt32(DropDownList2.SelectedValue));
            DropDownList3.Items.Clear();
            for (int i = 1; i <= date1; i++)
            {
                DropDownList3.Items.Add(i.ToString());

            }
            int ii = Convert.ToInt32(s);
            if (ii > date1)
            {
                DropDownList3.SelectedValue = (date1).ToString();
            }
            else
            {
                DropDownList3.SelectedValue = s;
            }
        }

        /// <summary>
        /// Same steps as Index1_Changed, applied to the end-date lists DropDownList6, DropDownList7
        /// and DropDownList8.
        /// </summary>
        protected void Index2_Changed(object sender, EventArgs e)
        {
            string s = DropDownList8.SelectedValue;
            int date1 = System.DateTime.DaysInMonth(Convert.ToInt32(DropDownList6.SelectedValue), Convert.ToInt32(DropDownList7.SelectedValue));
            DropDownList8.Items.Clear();
            for (int i = 1; i <= date1; i++)
            {
                DropDownList8.Items.Add(i.ToString());

            }
            int ii = Convert.ToInt32(s);
            if (ii > date1)
            {
                DropDownList8.SelectedValue = (date1).ToString();
            }
            else
            {
                DropDownList8.SelectedValue = s;
            }
        }

        /// <summary>
        /// Stores only the calendar's date, with no time part, as the range start; unlike
        /// datestart_click, it passes the value through Server.UrlEncode and keeps it for two days.
        /// </summary>
        protected void Selection_Change(Object sender, EventArgs e)
        {
            HttpCookie c = new HttpCookie("p7day");
            c.Value = Server.UrlEncode(Calendar1.SelectedDate.ToString("yyyy-MM-dd "));

            c.Expires = DateTime.Now.AddDays(2);
            HttpContext.Current.Response.Cookies.Add(c);
        }


        protected void Timer1_Tick(object sender, EventArgs e)
        {
            restate();
        }

        /// <summary>
        /// Page_Load has already run restate2 and restate3 on this postback, so the tick runs them
        /// a second time in the same request.
        /// </summary>
        protected void Timer2_Tick(object sender, EventArgs e)
        {
            restate2();
            restate3();
        }

        /// <summary>
        /// The start value is year-month-day plus midnight, built from the unpadded list items:
        /// month 3 and day 5 give "...-3-5 00:00:00". It is stored unencoded with a 60-day life.
        /// </summary>
        protected void datestart_click(object sender, EventArgs e)
        {
            HttpCookie c = new HttpCookie("p7day");
            string st1 = DropDownList1.SelectedValue + "-" + DropDownList2.SelectedValue + "-" + DropDownList3.SelectedValue + " ";
            st1 += "00:00:00";
            c.Value = st1;

            c.Expires = DateTime.Now.AddDays(60);
            HttpContext.Current.Response.Cookies.Add(c);
        }

        /// <summary>
        /// The end of the range is the chosen day at 23:59:00, stored in p7eday unencoded with a
        /// 60-day life.
        /// </summary>
        protected void dateend_click(object sender, EventArgs e)
        {
            HttpCookie c = new HttpCookie("p7eday");
            string st1 = DropDownList6.SelectedValue + "-" + DropDownList7.SelectedValue + "-" + DropDownList8.SelectedValue + " ";
            st1 += "23:59:00";
            c.Value = st1;

            c.Expires = DateTime.Now.AddDays(60);
            HttpContext.Current.Response.Cookies.Add(c);
        }

        /// <summary>
        /// Switches to range mode: it builds both bounds from the dropdowns as datestart_click and
        /// dateend_click do, sets page7 to "page7", and swaps the ss1/ss2 images, which
        /// lbexport_click later reads as the mode flag.
        /// </summary>
        protected void lbee_click(object sender, EventArgs e)
        {
            string st1 = DropDownList1.SelectedValue + "-" + DropDownList2.SelectedValue + "-" + DropDownList3.SelectedValue + " ";
            st1 += "00:00:00";
            string st2 = DropDownList6.SelectedValue + "-" + DropDownList7.SelectedValue + "-" + DropDownList8.SelectedValue + " ";
            st2 += "23:59:00";

            ss1.ImageUrl = "img/51.png";
            ss2.ImageUrl = "img/40.png";

            // Cookies set here reach the server only with the browser's next request, so
            // GetChartData2 sees range mode from its following call on.
            HttpCookie cpage7 = new HttpCookie("page7");
            cpage7.Value = Server.UrlEncode("page7");
            cpage7.Expires = DateTime.Now.AddDays(2);
            HttpContext.Current.Response.Cookies.Add(cpage7);

            HttpCookie c = new HttpCookie("p7day");
            c.Value = st1;
            c.Expires = DateTime.Now.AddDays(60);
            HttpContext.Current.Response.Cookies.Add(c);

            HttpCookie c2 = new HttpCookie("p7eday");
            c2.Value = st2;
            c2.Expires = DateTime.Now.AddDays(60);
            HttpContext.Current.Response.Cookies.Add(c2);
        }

        /// <summary>
        /// Returns to latest-rows mode by emptying page7 and swapping the images back; p7day and
        /// p7eday keep their values for a later switch to range mode.
        /// </summary>
        protected void lbqq_click(object sender, EventArgs e)
        {
            ss1.ImageUrl = "img/50.png";
            ss2.ImageUrl = "img/41.png";

            HttpCookie cpage7 = new HttpCookie("page7");
            cpage7.Value = Server.UrlEncode("");
            cpage7.Expires = DateTime.Now.AddDays(2);
            HttpContext.Current.Response.Cookies.Add(cpage7);
        }

        protected void lbexport_click(object sender, EventArgs e)
        {
            // The mode comes from ss1's image URL, not from the page7 cookie: img/50.png, set by
            // lbqq_click, means the ten newest rows.
            if (ss1.ImageUrl == "img/50.png")
            {
                ExportCSV2(HttpContext.Current, "copdata", "COP趨勢");
            }
            else
            {
                try
                {
                    // If either cookie is absent, reading .Value throws and the empty catch ends
                    // the click with no download; a blank bound also leads to no export.
                    HttpCookie cpage7_1 = System.Web.HttpContext.Current.Request.Cookies["p7day"];
                    HttpCookie cpage7_2 = System.Web.HttpContext.Current.Request.Cookies["p7eday"];
                    if (!string.IsNullOrEmpty(cpage7_2.Value.Trim()) && !string.IsNullOrEmpty(cpage7_1.Value.Trim()))
                    {
                        ExportCSV(HttpContext.Current, "copdata", "COP趨勢", cpage7_1.Value, cpage7_2.Value);
                    }
                }
                catch (Exception ex)
                {

                }
            }
        }

        /// <summary>
        /// Exports the ten newest copdata rows, newest first, as a CSV download. MySQL writes the
        /// rows with INTO OUTFILE, the file is copied into the Temp folder, a header line is
        /// prepended, and the result is streamed to the client.
        /// </summary>
        private void ExportCSV2(System.Web.HttpContext context, String tableName, String functinname)
        {
            try
            {
                // A relative path resolves against the current request's folder. CreateDirectory
                // does nothing when the folder exists, and any failure here is ignored and only
                // surfaces when the copy below fails.
                String tempFolder = context.Server.MapPath("Temp");

                try
                {
                    System.IO.Directory.CreateDirectory(tempFolder);
                }
                catch (Exception ex)
                {
                }

                // Any OS string without "window" counts as Linux; the result only picks the
                // separator used in both paths.
                bool isLinux = true;
                try
                {
                    string OSVersionString = System.Environment.OSVersion.VersionString;

                    isLinux = OSVersionString.ToLower().Contains("window") ? false : true;
                }
                catch
                {
                    isLinux = true;
                }

                String sep = "/";
                if (isLinux)
                {
                    sep = "/";
                }
                else
                {
                    sep = "\\";
                }

                // Each export has files of its own: the database server may own the outfile, which
                // this process then cannot delete, and INTO OUTFILE writes over no file.
                String file = tempFolder + sep + tableName + "_" + Guid.NewGuid().ToString("N");
                // The output path always starts with "/tmp"; on Windows it becomes "/tmp\copdata_...".
                String outfile = "/tmp" + sep + Path.GetFileName(file);

                // With fresh GUID names, both files are normally absent; File.Delete on a missing
                // file does not throw, and other failures are ignored.
                try
                {
                    System.IO.File.Delete(file);
                    System.IO.File.Delete(outfile);
                }
                catch (Exception ex)
                {
                }

                // Backslashes are doubled because MySQL reads them as escapes inside the quoted
                // path; fields come out comma-separated and double-quoted, one row per
                // \n-terminated line.
                string SqlExportSqlStr = "Select wdatetime,cop FROM " + tableName + "  order by wdatetime  desc limit 10 Into outfile '" + outfile.Replace("\\", "\\\\") + "' FIELDS TERMINATED BY ',' ENCLOSED BY '\"' LINES TERMINATED BY '\n'; ";
                SqlHelper.ExecuteNonQuery(SqlExportSqlStr);

                // File.Copy reads outfile on this machine, so the export needs the database server
                // and this process to see the same path. A missing file throws, and the outer
                // catch then ends the export without touching the response.
                System.IO.File.Copy(outfile, file);
                string[] arr = System.IO.File.ReadAllLines(file);
                String al = "時間,COP";



                // The header is followed by each exported line, rejoined with Environment.NewLine
                // in place of MySQL's \n, and the whole text is rewritten with Encoding.UTF8,
                // which puts a byte-order mark first.
                string HeadStr = al + Environment.NewLine;
                for (int i = 0; i < arr.Length; i++)
                {
                    HeadStr = HeadStr + arr[i] + Environment.NewLine;
                }
                System.IO.File.WriteAllText(file, HeadStr, System.Text.Encoding.UTF8);
                // Clear drops the page output buffered so far, so only the file reaches the
                // client; the download name is the function name plus a local timestamp in
                // yyyyMMdd-HHmmss form.
                context.Response.Buffer = true;
                context.Response.Clear();
                context.Response.ContentType = "application/download";
                context.Response.AddHeader("Content-Disposition", "attachment;   filename=" + functinname + "_" + DateTime.Now.ToString("yyyyMMdd-HHmmss") + ".csv;");
                context.Response.TransmitFile(file);
                context.Response.Flush();
                // Mono now and then renders the page after End all the same: keep it out of the file.
                context.Response.SuppressContent = true;

                context.Response.End();
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Works like ExportCSV2, but exports the rows whose wdatetime lies between sdate and
        /// edate, oldest first. The bounds come from the p7day and p7eday cookies and are passed as
        /// MySQL parameters.
        /// </summary>
        private void ExportCSV(System.Web.HttpContext context, String tableName, String functinname, String sdate, String edate)
        {
            try
            {
                String tempFolder = context.Server.MapPath("Temp");

                try
                {
                    System.IO.Directory.CreateDirectory(tempFolder);
                }
                catch (Exception ex)
                {
                }

                bool isLinux = true;
                try
                {
                    string OSVersionString = System.Environment.OSVersion.VersionString;

                    isLinux = OSVersionString.ToLower().Contains("window") ? false : true;
                }
                catch
                {
                    isLinux = true;
                }

                String sep = "/";
                if (isLinux)
                {
                    sep = "/";
                }
                else
                {
                    sep = "\\";
                }

                String file = tempFolder + sep + tableName + "_" + Guid.NewGuid().ToString("N");
                String outfile = "/tmp" + sep + Path.GetFileName(file);

                try
                {
                    System.IO.File.Delete(file);
                    System.IO.File.Delete(outfile);
                }
                catch (Exception ex)
                {
                }

                string SqlExportSqlStr = "Select wdatetime,cop FROM " + tableName + "  where wdatetime between  @sdate and @edate order by wdatetime  Into outfile '" + outfile.Replace("\\", "\\\\") + "' FIELDS TERMINATED BY ',' ENCLOSED BY '\"' LINES TERMINATED BY '\n'; ";

                // The statement text is written to /tmp/vsql.txt, replacing that file on each
                // export; it holds the parameter names, not their values.
                using (StreamWriter sw = new StreamWriter("/tmp/vsql.txt"))
                {
                    sw.WriteLine(SqlExportSqlStr);
                }

                SqlHelper.ExecuteNonQuery(SqlExportSqlStr, false, new MySqlParameter[] { new MySqlParameter("@sdate", sdate), new MySqlParameter("@edate", edate) });

                System.IO.File.Copy(outfile, file);
                string[] arr = System.IO.File.ReadAllLines(file);
                String al = "時間,COP";



                string HeadStr = al + Environment.NewLine;
                for (int i = 0; i < arr.Length; i++)
                {
                    HeadStr = HeadStr + arr[i] + Environment.NewLine;
                }
                System.IO.File.WriteAllText(file, HeadStr, System.Text.Encoding.UTF8);
                context.Response.Buffer = true;
                context.Response.Clear();
                context.Response.ContentType = "application/download";
                context.Response.AddHeader("Content-Disposition", "attachment;   filename=" + functinname + "_" + DateTime.Now.ToString("yyyyMMdd-HHmmss") + ".csv;");
                context.Response.TransmitFile(file);
                context.Response.Flush();
                // Mono now and then renders the page after End all the same: keep it out of the file.
                context.Response.SuppressContent = true;

                context.Response.End();
            }
            catch (Exception ex)
            {
            }
        }


        /// <summary>
        /// A static page method that sees no page controls and works only from the request's
        /// cookies. It returns chart rows as [label, value] arrays, starting with a ["  ", "  "]
        /// row, and any exception is appended to /tmp/ppuummppError.txt while the rows gathered so
        /// far are still returned.
        /// </summary>
        [WebMethod(EnableSession = true)]
        public static List<Object> GetChartData2()
        {
            List<Object> chartData = new List<Object>();
            // Stays true until a database row is read, and decides whether the filler rows are
            // added at the end.
            Boolean noRowsRead = true;

            try
            {
                // Data
                chartData.Add(new object[] { "  ", "  " });
                // A missing page7 cookie makes the next line throw, which lands in the catch
                // below; any value other than "page7" selects the ten newest rows.
                HttpCookie cpage7 = System.Web.HttpContext.Current.Request.Cookies["page7"];
                if (cpage7.Value == "page7")
                {
                    HttpCookie cpage7_1 = System.Web.HttpContext.Current.Request.Cookies["p7day"];
                    // With no start date, 8 zero rows are added. noRowsRead stays true, so the 61
                    // filler rows below follow them.
                    if (string.IsNullOrEmpty(cpage7_1.Value.Trim()))
                    {
                        for (int ii = 0; ii < 8; ii++)
                        {
                            chartData.Add(new object[] { ii.ToString(), 0 });
                        }

                    }
                    else
                    {
                        HttpCookie cpage7_2 = System.Web.HttpContext.Current.Request.Cookies["p7eday"];
                        string st1 = cpage7_1.Value;
                        string st2 = cpage7_2.Value;
                        // With a start but no end date, nothing is queried, and the 61 filler rows
                        // below stand in.
                        if (!string.IsNullOrEmpty(cpage7_2.Value.Trim()) && !string.IsNullOrEmpty(cpage7_1.Value.Trim()))
                        {

                            string SqlString = "select wdatetime,cop from copdata  where wdatetime between  @sdate and @edate order by wdatetime desc  ";

                            List<Object> chartData2 = new List<Object>();
                            int iii = 0;
                            using (MySqlDataReader sdr = SqlHelper.ExecuteReader(SqlString, false, new MySqlParameter[] { new MySqlParameter("@sdate", st1), new MySqlParameter("@edate", st2) }))
                            {
                                while (sdr.Read())
                                {
                                    noRowsRead = false;
                                    // The label is the timestamp as a string, and the value is the
                                    // raw cop column, which is DBNull for a NULL cop.
                                    chartData2.Add(new object[] { sdr[0].ToString(), sdr[1] });
                                    iii++;
                                }
                            }
                            // Rows arrive newest first and are appended in reverse, so the chart
                            // runs oldest first: rows t3, t2 and t1 give iii = 3, and ii = 2, 1, 0
                            // appends t1, t2, t3.
                            for (int ii = iii - 1; ii > -1; ii--)
                            {
                                chartData.Add(chartData2[ii]);
                            }
                        }
                    }

                }
                else
                {
                    // Latest mode takes the ten newest rows and reverses them the same way, so at
                    // most ten data rows follow the first row.
                    string SqlString = "select wdatetime,cop from copdata  order by wdatetime  desc limit 10 ";

                    List<Object> chartData2 = new List<Object>();
                    using (MySqlDataReader sdr = SqlHelper.ExecuteReader(SqlString))
                    {
                        while (sdr.Read())
                        {
                            noRowsRead = false;
                            chartData2.Add(new object[] { sdr[0].ToString(), sdr[1] });
                        }
                    }
                    for (int ii = chartData2.Count - 1; ii > -1; ii--)
                    {
                        chartData.Add(chartData2[ii]);
                    }
                }
                if (noRowsRead)
                {
                    // When no row was read, 61 rows of ["0", 0] to ["60", 0] are added so the
                    // chart has data to draw.
                    for (int ii = 0; ii < 61; ii++)
                    {
                        chartData.Add(new object[] { ii.ToString(), 0 });
                    }
                }


            }
            catch (Exception ex)
            {
                using (StreamWriter sw = new StreamWriter("/tmp/ppuummppError.txt", true))
                {
                    sw.WriteLine(ex.ToString() + System.Environment.NewLine);
                }
            }
            return chartData;
        }

        protected void restate3()
        {
        }

        /// <summary>
        /// Fills four labels with a COP figure for today, this month, yesterday and last month.
        /// Each figure combines the average hotoutc1 and coldoutc1 with the MAX−MIN spans of
        /// watermeter and ckw4 over the same period, and is shown with two decimals. All four
        /// blocks share one try, so the first failure skips the rest.
        /// </summary>
        protected void restate2()
        {
            Boolean ggk1 = true;
            DateTime yesterday;
            DateTime daynow;
            DateTime today;

            string scop1;

            daynow = System.DateTime.Today;
            yesterday = daynow.AddDays(-1);
            today = System.DateTime.Today;



            double n1, h1, m1, c1, p1, pc1;
            double j1, k1, m11, c11, p11, pc11;
            double y1, z1, m111, c111, p111, pc111;
            double o1, q1, m1111, c1111, p1111, pc1111;
            try
            {


                coptoday.Text = "0.0";
                h1 = 0;
                c1 = 0;
                // Averages count only rows with a nonzero wateradd, while the second query takes
                // the spans over all rows; today's window ends three minutes before now, while
                // this month's ends at now.
                scop1 = "select AVG(hotoutc1),AVG(coldoutc1),MIN(watermeter) AS wmini,   MAX(watermeter) AS wmaxi,MIN(ckw4) AS minpckw4,   MAX(ckw4) AS maxpckw4  from pumplog where logdatetime between  '" + today.ToString("yyyy-MM-dd ") + "00:00:00' and '" + System.DateTime.Now.AddMinutes(-3).ToString("yyyy-MM-dd HH:mm:ss") + "' and wateradd is not null  and wateradd != 0 ";
                using (MySqlDataReader sdr = SqlHelper.ExecuteReader(scop1))
                {
                    // AVG over no rows is NULL: today's averages then stay 0 and the pass goes on.
                    if (sdr.Read() && !sdr.IsDBNull(0))
                    {
                        h1 = double.Parse(sdr["AVG(hotoutc1)"].ToString());
                        c1 = double.Parse(sdr["AVG(coldoutc1)"].ToString());
                    }
                }
                scop1 = "select AVG(hotoutc1),AVG(coldoutc1),MIN(watermeter) AS wmini,   MAX(watermeter) AS wmaxi,MIN(ckw4) AS minpckw4,   MAX(ckw4) AS maxpckw4  from pumplog where logdatetime between  '" + today.ToString("yyyy-MM-dd ") + "00:00:00' and '" + System.DateTime.Now.AddMinutes(-3).ToString("yyyy-MM-dd HH:mm:ss") + "'  ";
                using (MySqlDataReader sdr = SqlHelper.ExecuteReader(scop1))
                {
                    // Column 2 is wmini: a NULL there means there are no rows today at all, and
                    // the label then keeps "0.0".
                    if (sdr.Read() && !sdr.IsDBNull(2))
                    {
                        n1 = double.Parse(sdr["wmaxi"].ToString());
                        m1 = double.Parse(sdr["wmini"].ToString());
                        o1 = double.Parse(sdr["maxpckw4"].ToString());
                        p1 = double.Parse(sdr["minpckw4"].ToString());
                        // Example: averages 45 and 40, watermeter span 1000 and ckw4 span 10 give
                        // 5 × 1000 × 4.187 / (10 × 3600) = 0.5815..., shown as "0.58". A zero ckw4
                        // span divides by zero in double arithmetic, which yields infinity or NaN
                        // text rather than an exception.
                        coptoday.Text = ((((h1 - c1) * (n1 - m1)) * 4.187) / (((o1 - p1) * 3600))).ToString("F2");
                    }
                }

                // This month's label starts empty rather than "0.0", so it stays blank when the
                // month has no rows.
                copthism.Text = "";

                j1 = 0;
                k1 = 0;
                // The month starts at the 1st, built by formatting now with a literal 01 day.
                scop1 = "select AVG(hotoutc1),AVG(coldoutc1),MIN(watermeter) AS wmini,   MAX(watermeter) AS wmaxi,MIN(ckw4) AS minpckw4,   MAX(ckw4) AS maxpckw4  from pumplog where logdatetime between  '" + System.DateTime.Now.ToString("yyyy-MM-01 ") + "00:00:00' and '" + System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss ") + "'  and wateradd is not null  and wateradd != 0 ";
                using (MySqlDataReader sdr = SqlHelper.ExecuteReader(scop1))
                {
                    if (sdr.Read() && !sdr.IsDBNull(0))
                    {
                        j1 = double.Parse(sdr["AVG(hotoutc1)"].ToString());
                        k1 = double.Parse(sdr["AVG(coldoutc1)"].ToString());
                    }
                }
                scop1 = "select AVG(hotoutc1),AVG(coldoutc1),MIN(watermeter) AS wmini,   MAX(watermeter) AS wmaxi,MIN(ckw4) AS minpckw4,   MAX(ckw4) AS maxpckw4  from pumplog where logdatetime between  '" + System.DateTime.Now.ToString("yyyy-MM-01 ") + "00:00:00' and '" + System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss ") + "'  ";
                using (MySqlDataReader sdr = SqlHelper.ExecuteReader(scop1))
                {
                    if (sdr.Read() && !sdr.IsDBNull(2))
                    {
                        y1 = double.Parse(sdr["wmaxi"].ToString());
                        z1 = double.Parse(sdr["wmini"].ToString());
                        m111 = double.Parse(sdr["maxpckw4"].ToString());
                        c111 = double.Parse(sdr["minpckw4"].ToString());
                        // Dividing by 860 gives almost the same factor as the 4.187 / 3600 used by
                        // the other figures: 1 / 860 ≈ 0.0011628 against 0.0011631.
                        copthism.Text = ((((j1 - k1) * (y1 - z1)) / 860) / (m111 - c111)).ToString("F2");
                    }
                }

                copysday.Text = "0.0";

                o1 = 0;
                q1 = 0;
                // Yesterday runs from its midnight to today's midnight; BETWEEN includes both
                // ends, so a row stamped exactly at today's midnight counts both here and in
                // today's figure.
                scop1 = "select AVG(hotoutc1),AVG(coldoutc1),MIN(watermeter) AS wmini,   MAX(watermeter) AS wmaxi,MIN(ckw4) AS minpckw4,   MAX(ckw4) AS maxpckw4  from pumplog where logdatetime between  '" + yesterday.ToString("yyyy-MM-dd ") + "00:00:00' and '" + daynow.ToString("yyyy-MM-dd ") + "00:00:00'   and wateradd is not null  and wateradd != 0 ";
                using (MySqlDataReader sdr = SqlHelper.ExecuteReader(scop1))
                {
                    // A day with no rows returns NULL averages, whose string is empty, so
                    // double.Parse throws; the catch logs it, and the last-month block is not
                    // reached in this pass.
                    if (sdr.Read())
                    {
                        o1 = double.Parse(sdr["AVG(hotoutc1)"].ToString());
                        q1 = double.Parse(sdr["AVG(coldoutc1)"].ToString());
                    }
                }
                scop1 = "select AVG(hotoutc1),AVG(coldoutc1),MIN(watermeter) AS wmini,   MAX(watermeter) AS wmaxi,MIN(ckw4) AS minpckw4,   MAX(ckw4) AS maxpckw4  from pumplog where logdatetime between  '" + yesterday.ToString("yyyy-MM-dd ") + "00:00:00' and '" + daynow.ToString("yyyy-MM-dd ") + "00:00:00'  ";
                using (MySqlDataReader sdr = SqlHelper.ExecuteReader(scop1))
                {
                    if (sdr.Read())
                    {
                        m1111 = double.Parse(sdr["wmaxi"].ToString());
                        c1111 = double.Parse(sdr["wmini"].ToString());
                        p1111 = double.Parse(sdr["maxpckw4"].ToString());
                        pc1111 = double.Parse(sdr["minpckw4"].ToString());
                        copysday.Text = ((((o1 - q1) * (m1111 - c1111)) * 4.187) / (((p1111 - pc1111) * 3600))).ToString("F2");
                    }
                }


                // The 1st of the current month is parsed back and one month subtracted, so in
                // month 1 the start lands on month 12 of the prior year.
                copbefm.Text = "0.0";
                daynow = System.DateTime.Now;
                daynow = System.DateTime.Parse(daynow.ToString("yyyy-MM-01 "));
                daynow = daynow.AddMonths(-1);
                string lastMonthStart = daynow.ToString("yyyy-MM-dd ");

                // A single query gives all six values here, so these averages include rows with a
                // zero or null wateradd.
                scop1 = "select AVG(hotoutc1),AVG(coldoutc1),MIN(watermeter) AS wmini,   MAX(watermeter) AS wmaxi,MIN(ckw4) AS minpckw4,   MAX(ckw4) AS maxpckw4  from pumplog where logdatetime between  '" + lastMonthStart + "00:00:00' and '" + System.DateTime.Now.ToString("yyyy-MM-01 ") + "00:00:00' ";
                using (MySqlDataReader sdr = SqlHelper.ExecuteReader(scop1))
                {
                    if (sdr.Read())
                    {
                        p11 = double.Parse(sdr["AVG(hotoutc1)"].ToString());
                        pc11 = double.Parse(sdr["AVG(coldoutc1)"].ToString());
                        p111 = double.Parse(sdr["wmaxi"].ToString());
                        pc111 = double.Parse(sdr["wmini"].ToString());
                        m1 = double.Parse(sdr["maxpckw4"].ToString());
                        m11 = double.Parse(sdr["minpckw4"].ToString());
                        copbefm.Text = ((((p11 - pc11) * (p111 - pc111)) * 4.187) / (((m1 - m11) * 3600))).ToString("F2");
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors from any of the four blocks are appended to /tmp/coperror.txt with a
                // timestamp, and labels set before the failure keep their new values.
                if (ggk1)
                {
                    using (StreamWriter sw = File.AppendText("/tmp/coperror.txt"))
                    {
                        sw.WriteLine(DateTime.Now.ToString("yyyyMMdd hhmmss") + Environment.NewLine);
                        sw.WriteLine(ex.ToString() + Environment.NewLine);
                    }
                }
            }

            try
            {
                using (MySqlDataReader sdr = SqlHelper.ExecuteReader("select * from pumplog order by logdatetime desc limit 1"))
                {
                    if (sdr.Read())
                    {
                    }
                }
            }
            catch (Exception ex)
            {
                using (StreamWriter sw = File.AppendText("/tmp/pumperror.txt"))
                {
                    sw.WriteLine(DateTime.Now.ToString("yyyyMMdd hhmmss") + Environment.NewLine);
                    sw.WriteLine(ex.ToString() + Environment.NewLine);
                }
            }

            
        }

        /// <summary>
        /// Each label reads the clock on its own, and Labelddd gets its weekday character from
        /// getChtWeek.
        /// </summary>
        protected void restate()
        {
            LabelHH.Text = System.DateTime.Now.ToString("HH");
            Labelmm.Text = System.DateTime.Now.ToString("mm");
            Labelss.Text = System.DateTime.Now.ToString("ss");

            Labelyyyy.Text = System.DateTime.Now.ToString("yyyy");
            LabelMM2.Text = System.DateTime.Now.ToString("MM");
            Labeldd.Text = System.DateTime.Now.ToString("dd");
            Labelddd.Text = getChtWeek(System.DateTime.Now);


        }

        /// <summary>
        /// Maps the DayOfWeek by its enum name to a single weekday character, "一" for Monday
        /// through "六" for Saturday and "日" for Sunday; every one of the seven names has a case.
        /// </summary>
        protected string getChtWeek(DateTime inputDT)
        {
            System.DayOfWeek chtstrtemp;

            //Get current week day
            chtstrtemp = inputDT.DayOfWeek;

            switch (chtstrtemp.ToString())
            {
                case "Monday":
                    return "一";
                case "Tuesday":
                    return "二";
                case "Wednesday":
                    return "三";
                case "Thursday":
                    return "四";
                case "Friday":
                    return "五";
                case "Saturday":
                    return "六";
                case "Sunday":
                    return "日";
                default:
                    return "";
            }
        }
    }
}
