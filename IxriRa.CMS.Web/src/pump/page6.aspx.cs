/*
 * Serves a heat pump monitoring page. Each request refreshes a clock, the cop figures and the
 * latest temperatures from the MySQL pumplog table. On first load it also resets three cookies and
 * fills two sets of year, month, day, hour and minute lists with the current time. The query
 * buttons check the chosen span, store a mode in the page6 cookie and the range in p6day and
 * p6eday; the static GetChartData2 page method reads those cookies back to choose a live,
 * raw-range or per-day chart series. The ss1 to ss3 image URLs record the last chosen mode, and
 * the export link reads them to pick one of three CSV exports, each having MySQL write a file
 * under /tmp that is copied, given a header and streamed back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SqlClient;
using IxriRa.CMS.Kernel.DataAccess;
using System.Transactions;
using System.IO;
using System.Web;
using System.Web.UI.WebControls;
using IxriRa.CMS.Kernel;
using MySql.Data.MySqlClient;

namespace IxriRa.CMS.Web.pump
{
    /// <summary>
    /// The control fields below are bound by name to the markup; as the click handlers read them,
    /// DropDownList1 to 5 hold the start year, month, day, hour and minute, and DropDownList6 to 10
    /// the same parts of the end time.
    /// </summary>
    public class page6 : System.Web.UI.Page
    {
        protected global::System.Web.UI.WebControls.Image pcst1;
        protected global::System.Web.UI.WebControls.Image pcst1s;
        protected global::System.Web.UI.WebControls.Image pcst2s;
        protected global::System.Web.UI.WebControls.Image pcst2;
        protected global::System.Web.UI.WebControls.Image alarm1;
        protected global::System.Web.UI.WebControls.Image alarm2;
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::System.Web.UI.ScriptManager ScriptManager1;
        protected global::System.Web.UI.UpdatePanel UpdatePanel1;
        protected global::System.Web.UI.Timer Timer1;
        protected global::System.Web.UI.Timer Timer2;
        protected global::System.Web.UI.WebControls.Label Labelyyyy;
        protected global::System.Web.UI.WebControls.Label LabelHH;
        protected global::System.Web.UI.WebControls.Label Labelmm;
        protected global::System.Web.UI.WebControls.Label Labelss;
        protected global::System.Web.UI.WebControls.Label LabelMM2;
        protected global::System.Web.UI.WebControls.Label Labeldd;
        protected global::System.Web.UI.WebControls.Label Labelddd;
        protected global::System.Web.UI.WebControls.Label coptoday;
        protected global::System.Web.UI.WebControls.Label copysday;
        protected global::System.Web.UI.WebControls.Label copthism;
        protected global::System.Web.UI.WebControls.Label copbefm;
        protected global::System.Web.UI.WebControls.Label hwc1;
        protected global::System.Web.UI.WebControls.Label bwc1;
        protected global::System.Web.UI.WebControls.Label bucketc1;
        protected global::System.Web.UI.WebControls.Label outc1;
        protected global::System.Web.UI.WebControls.LinkButton lbexport;
        protected global::System.Web.UI.WebControls.ImageButton ss1;
        protected global::System.Web.UI.WebControls.ImageButton ss2;
        protected global::System.Web.UI.WebControls.ImageButton ss3;
        protected global::System.Web.UI.WebControls.LinkButton datestart;
        protected global::System.Web.UI.WebControls.LinkButton dateend;
        protected global::System.Web.UI.WebControls.Calendar Calendar1;
        protected global::System.Web.UI.WebControls.DropDownList DropDownList1;
        protected global::System.Web.UI.WebControls.DropDownList DropDownList2;
        protected global::System.Web.UI.WebControls.DropDownList DropDownList3;
        protected global::System.Web.UI.WebControls.DropDownList DropDownList4;
        protected global::System.Web.UI.WebControls.DropDownList DropDownList5;
        protected global::System.Web.UI.WebControls.DropDownList DropDownList6;
        protected global::System.Web.UI.WebControls.DropDownList DropDownList7;
        protected global::System.Web.UI.WebControls.DropDownList DropDownList8;
        protected global::System.Web.UI.WebControls.DropDownList DropDownList9;
        protected global::System.Web.UI.WebControls.DropDownList DropDownList10;

        /// <summary>
        /// Runs on every request, postbacks and timer ticks included, so the clock, cop and
        /// temperature labels are rebuilt each time before any event handler runs.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            restate();
            restate2();
            restate3();


            // Only the first request resets state: the three cookies go out empty, which sends
            // GetChartData2 to its live branch, and the ten lists are filled; on postbacks the
            // lists keep their items and selections through view state.
            if (!this.Page.IsPostBack)
            {
                // page6 holds the chart mode: empty for live, "page6" for a raw range, "page6dd"
                // for per-day averages.
                HttpCookie myCookie = new HttpCookie("page6");
                myCookie.Value = Server.UrlEncode("");
                // These three cookies get 2 days here; the click handlers later give the range
                // cookies 60 days.
                myCookie.Expires = System.DateTime.Now.AddDays(2);
                Response.Cookies.Add(myCookie);


                HttpCookie myCookie2 = new HttpCookie("p6day");
                myCookie2.Value = Server.UrlEncode("");
                myCookie2.Expires = System.DateTime.Now.AddDays(2);
                Response.Cookies.Add(myCookie2);

                HttpCookie myCookie3 = new HttpCookie("p6eday");
                myCookie3.Value = Server.UrlEncode("");
                myCookie3.Expires = System.DateTime.Now.AddDays(2);
                Response.Cookies.Add(myCookie3);

                DropDownList1.Items.Clear();
                DropDownList6.Items.Clear();
                // The year lists run from 50 years before to 50 years after the current year, 101
                // entries in all. For a current year Y the items are Y-50 through Y+50, and year
                // is put back to Y after the loop.
                int year = Convert.ToInt32(DateTime.Now.ToString("yyyy"));
                year -= 50;
                for (int i = year; i <= (year + 100); i++)
                {
                    DropDownList1.Items.Add(i.ToString());
                    DropDownList6.Items.Add(i.ToString());
                }
                year += 50;
                DropDownList1.SelectedValue = year.ToString();
                DropDownList6.SelectedValue = year.ToString();

                DropDownList2.Items.Clear();
                DropDownList7.Items.Clear();
                for (int i = 1; i < 13; i++)
                {
                    DropDownList2.Items.Add(i.ToString());
                    DropDownList7.Items.Add(i.ToString());
                }
                // Going through int drops the leading zero, so "05" becomes 5 and then "5", which
                // matches the unpadded item text; hour, minute and day are handled the same way.
                int month = Convert.ToInt32(DateTime.Now.ToString("MM"));
                DropDownList2.SelectedValue = month.ToString();
                DropDownList7.SelectedValue = month.ToString();

                DropDownList4.Items.Clear();
                DropDownList9.Items.Clear();
                for (int i = 0; i < 24; i++)
                {
                    DropDownList4.Items.Add(i.ToString());
                    DropDownList9.Items.Add(i.ToString());
                }
                int hour = Convert.ToInt32(DateTime.Now.ToString("HH"));
                DropDownList4.SelectedValue = hour.ToString();
                DropDownList9.SelectedValue = hour.ToString();

                DropDownList5.Items.Clear();
                DropDownList10.Items.Clear();
                for (int i = 0; i < 60; i++)
                {
                    DropDownList5.Items.Add(i.ToString());
                    DropDownList10.Items.Add(i.ToString());
                }
                int minute = Convert.ToInt32(DateTime.Now.ToString("mm"));
                DropDownList5.SelectedValue = minute.ToString();
                DropDownList10.SelectedValue = minute.ToString();

                DropDownList3.Items.Clear();
                DropDownList8.Items.Clear();
                int day = Convert.ToInt32(DateTime.Now.ToString("dd"));
                // The day lists are sized to the current month, so in a 30-day month they stop at
                // 30; Index1_Changed and Index2_Changed resize them when year or month change.
                int daysInMonth = DateTime.DaysInMonth(year, month);
                for (int i = 1; i <= daysInMonth; i++)
                {
                    DropDownList3.Items.Add(i.ToString());
                    DropDownList8.Items.Add(i.ToString());
                }
                // Today's day is always in the list, since the list was just built for this month.
                DropDownList3.SelectedValue = day.ToString();
                DropDownList8.SelectedValue = day.ToString();
            }


           
        }



        /// <summary>
        /// Rebuilds the start day list for the chosen year and month, keeping the old day where it
        /// still exists and otherwise clamping it to the month's last day: day 31 with February of
        /// a non-leap year becomes 28.
        /// </summary>
        protected void Index1_Changed(object sender, EventArgs e)
        {
            // Read before Clear, which empties the list and loses the selection.
            string selectedDay = DropDownList3.SelectedValue;
            int daysInMonth = DateTime.DaysInMonth(Convert.ToInt32(DropDownList1.SelectedValue), Convert.ToInt32(DropDownList2.SelectedValue));
            DropDownList3.Items.Clear();
            for (int i = 1; i <= daysInMonth; i++)
            {
                DropDownList3.Items.Add(i.ToString());
            }
            int day = Convert.ToInt32(selectedDay);
            if (day <= daysInMonth)
            {
                DropDownList3.SelectedValue = selectedDay;
            }
            else
            {
                DropDownList3.SelectedValue = daysInMonth.ToString();
            }
        }

        /// <summary>
        /// Same as Index1_Changed but for the end lists DropDownList6 to 8: day 31 with April
        /// selected becomes 30.
        /// </summary>
        protected void Index2_Changed(object sender, EventArgs e)
        {
            string selectedDay = DropDownList8.SelectedValue;
            int daysInMonth = DateTime.DaysInMonth(Convert.ToInt32(DropDownList6.SelectedValue), Convert.ToInt32(DropDownList7.SelectedValue));
            DropDownList8.Items.Clear();
            for (int i = 1; i <= daysInMonth; i++)
            {
                DropDownList8.Items.Add(i.ToString());
            }
            int day = Convert.ToInt32(selectedDay);
            if (day <= daysInMonth)
            {
                DropDownList8.SelectedValue = selectedDay;
            }
            else
            {
                DropDownList8.SelectedValue = daysInMonth.ToString();
            }
        }

        /// <summary>
        /// Stores the calendar date as the range start in p6day, formatted yyyy-MM-dd followed by a
        /// space and no time, replacing any value set by datestart_click or the query buttons.
        /// </summary>
        protected void Selection_Change(Object sender, EventArgs e)
        {
            HttpCookie myCookie2 = new HttpCookie("p6day");
            myCookie2.Value = Server.UrlEncode(Calendar1.SelectedDate.ToString("yyyy-MM-dd "));
            myCookie2.Expires = System.DateTime.Now.AddDays(2);
            Response.Cookies.Add(myCookie2);
        }

        /// <summary>
        /// Updates only the clock labels, which Page_Load has already refreshed on this postback as
        /// well.
        /// </summary>
        protected void Timer1_Tick(object sender, EventArgs e)
        {
            restate();
        }

        /// <summary>
        /// Because Page_Load also calls restate2 and restate3 on every postback, each tick runs
        /// them twice, once from the load and once here.
        /// </summary>
        protected void Timer2_Tick(object sender, EventArgs e)
        {
            restate2();
            restate3();


          
        }



        /// <summary>
        /// Writes the start time from lists 1 to 5 into p6day without touching the mode cookie.
        /// Parts are not zero padded: year 2024, month 3, day 7, hour 9 and minute 5 give "2024-3-7
        /// 9:5:00".
        /// </summary>
        protected void datestart_click(object sender, EventArgs e)
        {
            HttpCookie myCookie3 = new HttpCookie("p6day");
            string startdate = DropDownList1.SelectedValue + "-" + DropDownList2.SelectedValue + "-" + DropDownList3.SelectedValue + " ";
            startdate += DropDownList4.SelectedValue + ":" + DropDownList5.SelectedValue + ":00";
            myCookie3.Value = startdate;
            myCookie3.Expires = System.DateTime.Now.AddDays(60);
            Response.Cookies.Add(myCookie3);
        }

        /// <summary>
        /// Same as datestart_click for the end time from lists 6 to 10, stored in p6eday.
        /// </summary>
        protected void dateend_click(object sender, EventArgs e)
        {
            HttpCookie myCookie3 = new HttpCookie("p6eday");
            string enddate = DropDownList6.SelectedValue + "-" + DropDownList7.SelectedValue + "-" + DropDownList8.SelectedValue + " ";
            enddate += DropDownList9.SelectedValue + ":" + DropDownList10.SelectedValue + ":00";
            myCookie3.Value = enddate;
            myCookie3.Expires = System.DateTime.Now.AddDays(60);
            Response.Cookies.Add(myCookie3);
        }


        /// <summary>
        /// Raw-range query: builds both times from the lists and refuses spans over 7 days with a
        /// script alert; otherwise it marks the raw-range mode in the ss images, sets the page6
        /// cookie to "page6" and stores both times for GetChartData2 and the export.
        /// </summary>
        protected void lbee_click(object sender, EventArgs e)
        {
            string startdate = DropDownList1.SelectedValue + "-" + DropDownList2.SelectedValue + "-" + DropDownList3.SelectedValue + " ";
            startdate += DropDownList4.SelectedValue + ":" + DropDownList5.SelectedValue + ":00";
            string enddate = DropDownList6.SelectedValue + "-" + DropDownList7.SelectedValue + "-" + DropDownList8.SelectedValue + " ";
            enddate += DropDownList9.SelectedValue + ":" + DropDownList10.SelectedValue + ":00";
            // Convert.ToDateTime accepts the unpadded form such as "2024-3-7 9:5:00", parsed with
            // the current culture.
            DateTime d1 = Convert.ToDateTime(startdate);
            DateTime d2 = Convert.ToDateTime(enddate);
            // The span is counted in fractional days, so 7 days and 1 minute gives about 7.0007
            // and is refused while exactly 7.0 passes; an end before the start gives a negative
            // value and is not refused.
            double days = (d2 - d1).TotalDays;
            if (days > 7)
            {
                // No cookie is written on this path, so the chart and export keep the previous
                // range and mode.
                HttpContext.Current.Response.Write("<script language=javascript>alert('查詢日期不能超過七天');</script>");
            }
            else
            {
                // These URLs are what lbexport_click reads to know the mode: 51/40/60 means raw
                // range.
                ss1.ImageUrl = "img/51.png";
                ss2.ImageUrl = "img/40.png";
                ss3.ImageUrl = "img/60.png";
                HttpCookie myCookie12 = new HttpCookie("page6");
                myCookie12.Value = Server.UrlEncode("page6");
                myCookie12.Expires = System.DateTime.Now.AddDays(2);
                Response.Cookies.Add(myCookie12);



                // The range values go into the cookies as built, without URL encoding, and last 60
                // days while the mode cookie lasts 2.
                HttpCookie myCookie3 = new HttpCookie("p6day");
                myCookie3.Value = startdate;
                myCookie3.Expires = System.DateTime.Now.AddDays(60);
                Response.Cookies.Add(myCookie3);

                HttpCookie myCookie4 = new HttpCookie("p6eday");
                myCookie4.Value = enddate;
                myCookie4.Expires = System.DateTime.Now.AddDays(60);
                Response.Cookies.Add(myCookie4);

            }


        }


        /// <summary>
        /// Returns to live mode: clearing the page6 cookie sends GetChartData2 to its
        /// newest-60-rows branch, and the 50/41/60 images make the export use ExportCSV2. The
        /// stored range cookies stay as they were.
        /// </summary>
        protected void lbqq_click(object sender, EventArgs e)
        {
            ss1.ImageUrl = "img/50.png";
            ss2.ImageUrl = "img/41.png";
            ss3.ImageUrl = "img/60.png";
            HttpCookie myCookie12 = new HttpCookie("page6");
            myCookie12.Value = Server.UrlEncode("");
            myCookie12.Expires = System.DateTime.Now.AddDays(2);
            Response.Cookies.Add(myCookie12);

        }

        /// <summary>
        /// Per-day query: the same steps as lbee_click but with a 31-day limit, the mode value
        /// "page6dd" and the images 50/40/61.
        /// </summary>
        protected void lbdd_click(object sender, EventArgs e)
        {
            string startdate = DropDownList1.SelectedValue + "-" + DropDownList2.SelectedValue + "-" + DropDownList3.SelectedValue + " ";
            startdate += DropDownList4.SelectedValue + ":" + DropDownList5.SelectedValue + ":00";
            string enddate = DropDownList6.SelectedValue + "-" + DropDownList7.SelectedValue + "-" + DropDownList8.SelectedValue + " ";
            enddate += DropDownList9.SelectedValue + ":" + DropDownList10.SelectedValue + ":00";

            DateTime d1 = Convert.ToDateTime(startdate);
            DateTime d2 = Convert.ToDateTime(enddate);
            double days = (d2 - d1).TotalDays;
            if (days > 31)
            {
                HttpContext.Current.Response.Write("<script language=javascript>alert('查詢日期不能超過三十一天');</script>");
            }
            else
            {
                ss1.ImageUrl = "img/50.png";
                ss2.ImageUrl = "img/40.png";
                ss3.ImageUrl = "img/61.png";

                HttpCookie myCookie12 = new HttpCookie("page6");
                myCookie12.Value = Server.UrlEncode("page6dd");
                myCookie12.Expires = System.DateTime.Now.AddDays(2);
                Response.Cookies.Add(myCookie12);



                HttpCookie myCookie3 = new HttpCookie("p6day");
                myCookie3.Value = startdate;
                myCookie3.Expires = System.DateTime.Now.AddDays(60);
                Response.Cookies.Add(myCookie3);

                HttpCookie myCookie4 = new HttpCookie("p6eday");
                myCookie4.Value = enddate;
                myCookie4.Expires = System.DateTime.Now.AddDays(60);
                Response.Cookies.Add(myCookie4);

            }




        }

        /// <summary>
        /// Picks the export from the ss image URLs left by the last query button: 50 with 60
        /// exports the newest 60 raw rows, 61 the per-day report, anything else the raw range. The
        /// two range exports read the dates from the cookies, not from the lists.
        /// </summary>
        protected void lbexport_click(object sender, EventArgs e)
        {
            // A live state from lbqq_click matches here; lbee_click sets ss1 to 51 and so falls
            // through to the last branch.
            if (ss1.ImageUrl == "img/50.png" && ss3.ImageUrl == "img/60.png")
            {
                ExportCSV2(this.Context, "pumplog", "溫度趨勢");




            }
            else if (ss3.ImageUrl == "img/61.png")
            {
                try
                {
                    // A missing cookie throws NullReferenceException here, and the empty catch
                    // means the click then does nothing at all.
                    HttpCookie httpCookie = HttpContext.Current.Request.Cookies["p6day"];
                    HttpCookie httpCookie2 = HttpContext.Current.Request.Cookies["p6eday"];
                    if (!string.IsNullOrEmpty(httpCookie2.Value.Trim()) && !string.IsNullOrEmpty(httpCookie.Value.Trim()))
                    {
                        string d1 = httpCookie.Value;
                        string d2 = httpCookie2.Value;
                        DateTime t1 = Convert.ToDateTime(d1);
                        DateTime t2 = Convert.ToDateTime(d2);
                        double days = (t2 - t1).TotalDays;

                        // datestart_click, dateend_click and Selection_Change can rewrite the
                        // cookies after lbdd_click checked them, so the 31-day rule is applied
                        // again to the stored values.
                        if (days > 31)
                        {
                            HttpContext.Current.Response.Write("<script language=javascript>alert('查詢日期不能超過三十一天');</script>");
                        }
                        else
                        {
                            ExportCSV(this.Context, "pumplog", "溫度趨勢", d1, d2);
                        }

                    }
                }
                catch { }

            }
            else
            {
                try
                {
                    HttpCookie httpCookie = HttpContext.Current.Request.Cookies["p6day"];
                    HttpCookie httpCookie2 = HttpContext.Current.Request.Cookies["p6eday"];
                    if (!string.IsNullOrEmpty(httpCookie2.Value.Trim()) && !string.IsNullOrEmpty(httpCookie.Value.Trim()))
                    {
                        string d1 = httpCookie.Value;
                        string d2 = httpCookie2.Value;
                        DateTime t1 = Convert.ToDateTime(d1);
                        DateTime t2 = Convert.ToDateTime(d2);
                        double days = (t2 - t1).TotalDays;
                        // The same re-check with lbee_click's 7-day limit.
                        if (days > 7)
                        {
                            HttpContext.Current.Response.Write("<script language=javascript>alert('查詢日期不能超過七天');</script>");
                        }
                        else
                        {
                            ExportCSV3(this.Context, "pumplog", "溫度趨勢", d1, d2);
                        }

                    }
                }
                catch (Exception ex) { }

            }

        }

        /// <summary>
        /// Exports the 60 newest rows of the table, newest first, as time and three temperatures,
        /// ignoring the date cookies. Every failure ends in the empty outer catch.
        /// </summary>
        private void ExportCSV2(HttpContext context, string tableName, string functionname)
        {
            try
            {

                // MapPath resolves "Temp" relative to this page's folder, so the download copies
                // land in a Temp folder beside it.
                string tempPath = context.Server.MapPath("Temp");
                try
                {
                    if (!System.IO.Directory.Exists(tempPath))
                    {
                        System.IO.Directory.CreateDirectory(tempPath);
                    }
                }
                catch (Exception ex) { }
                // isLinux is true unless the OS string contains "window" (it also stays true if the
                // OS string cannot be read). That makes sep a backslash on Windows and a forward
                // slash elsewhere. The "/tmp" prefix keeps its forward slash either way.
                bool isLinux = true;
                try
                {
                    string os = Environment.OSVersion.VersionString;

                    bool isContainWindow = os.ToLower().Contains("window");
                    if (isContainWindow)
                    {
                        isLinux = false;
                    }
                    else
                    {
                        isLinux = true;
                    }

                }
                catch
                {
                    isLinux = true;
                }

                string sep = "/";
                if (isLinux)
                {
                    sep = "/";
                }
                else
                {
                    sep = "\\";
                }
                // The GUID in N format (32 hex digits, no dashes) gives each export a fresh name,
                // used both under /tmp for MySQL and under Temp for the download.
                string tempFilename = tempPath + sep + tableName + "_" + Guid.NewGuid().ToString("N");
                string tempFilename2 = "/tmp" + sep + Path.GetFileName(tempFilename);
                try
                {
                    // MySQL will not write INTO OUTFILE over an existing file, and File.Copy below
                    // throws when its target already exists, so each export names its own files.
                    // File.Delete on a missing file does not throw.
                    File.Delete(tempFilename);
                    File.Delete(tempFilename2);

                }
                catch (Exception e)
                {
                }
                // INTO OUTFILE makes the MySQL server write the file, so the File.Copy below only
                // finds it when the database runs on this machine and can write to /tmp.
                // Backslashes are doubled because the path sits inside a quoted SQL string.
                string sql = "Select logdatetime,hotoutc1,coldoutc1,outc1 FROM " + tableName + "  order by logdatetime  desc limit 60 Into outfile '" + tempFilename2.Replace("\\", "\\\\") + "' FIELDS TERMINATED BY ',' ENCLOSED BY '\"' LINES TERMINATED BY '\n'; ";
                SqlHelper.ExecuteNonQuery(sql, false, new MySqlParameter[0]);
                File.Copy(tempFilename2, tempFilename);
                // Each line is already a comma-separated row with every field in double quotes, as
                // the FIELDS and LINES clauses set.
                string[] lines = File.ReadAllLines(tempFilename);
                string exportTemplateHeader = "時間,出水溫度(°C),入水溫度(°C),外氣溫度(°C)";
                string exportTemplateText = exportTemplateHeader + Environment.NewLine;
                for (int i = 0; i < lines.Length; i++)
                {
                    exportTemplateText += lines[i] + Environment.NewLine;
                }
                // Overwrites the copied file with header plus rows; Encoding.UTF8 writes a byte
                // order mark at the start.
                File.WriteAllText(tempFilename, exportTemplateText, Encoding.UTF8);
                // Clear drops any page output buffered so far, so only the file reaches the
                // browser.
                context.Response.Buffer = true;
                context.Response.Clear();



                context.Response.ContentType = "application/download";
                // The download name has the form <functionname>_yyyyMMdd-HHmmss.csv, so two exports
                // in the same second get the same name.
                context.Response.AddHeader("Content-Disposition", "attachment;   filename=" + functionname + "_" + System.DateTime.Now.ToString("yyyyMMdd-HHmmss") + ".csv;");
                context.Response.TransmitFile(tempFilename);
                context.Response.Flush();
                // Mono now and then renders the page after End all the same: keep it out of the file.
                context.Response.SuppressContent = true;
                // Under the .NET Framework, End raises ThreadAbortException, which is rethrown at
                // the end of the catch below, so no code after this runs.
                context.Response.End();

            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// Per-day report between sdate and edate: for each day, max minus min of ckw1 to ckw4 and
        /// watermeter rounded to 2 places, then averages of coldoutc1, hotoutc1 and the mean of
        /// outc1 and outc2 rounded to 1 place.
        /// </summary>
        private void ExportCSV(HttpContext context, string tableName, string functionname, string sdate, string edate)
        {
            try
            {

                string tempPath = context.Server.MapPath("Temp");
                try
                {
                    if (!System.IO.Directory.Exists(tempPath))
                    {
                        System.IO.Directory.CreateDirectory(tempPath);
                    }
                }
                catch (Exception ex) { }
                bool isLinux = true;
                try
                {
                    string os = Environment.OSVersion.VersionString;

                    bool isContainWindow = os.ToLower().Contains("window");
                    if (isContainWindow)
                    {
                        isLinux = false;
                    }
                    else
                    {
                        isLinux = true;
                    }

                }
                catch
                {
                    isLinux = true;
                }

                string sep = "/";
                if (isLinux)
                {
                    sep = "/";
                }
                else
                {
                    sep = "\\";
                }
                string tempFilename = tempPath + sep + tableName + "_" + Guid.NewGuid().ToString("N");
                string tempFilename2 = "/tmp" + sep + Path.GetFileName(tempFilename);
                try
                {
                    File.Delete(tempFilename);
                    File.Delete(tempFilename2);

                }
                catch (Exception e)
                {
                }
                // Days are grouped by the yyyy-MM-dd text of logdatetime and only rows inside the
                // range count, so a range starting at 09:00 gives its first day the differences
                // from 09:00 on.
                string sql = "Select DATE_FORMAT(logdatetime,'%Y-%m-%d') as i  ";
                sql += ",ROUND(max(ckw1)-min(ckw1),2),ROUND(max(ckw2)-min(ckw2),2),ROUND(max(ckw3)-min(ckw3),2),ROUND(max(ckw4)-min(ckw4),2),ROUND(max(watermeter)-min(watermeter),2),ROUND(avg(coldoutc1),1),ROUND(avg(hotoutc1),1),ROUND(avg((outc1+outc2)/2),1) FROM pumplog  ";
                sql += " where logdatetime between   @sdate and @edate group by i  Into outfile '" + tempFilename2.Replace("\\", "\\\\") + "' FIELDS TERMINATED BY ',' ENCLOSED BY '\"' LINES TERMINATED BY '\n'; ";
                // Every call overwrites /tmp/vsql.txt with the SQL text, which holds the @sdate
                // and @edate placeholders, not their values.
                using (StreamWriter sw = new StreamWriter("/tmp/vsql.txt"))
                {
                    sw.WriteLine(sql);
                }
                // The dates arrive as the stored cookie strings, e.g. "2024-3-7 9:5:00", and go in
                // as parameters rather than SQL text.
                MySqlParameter[] dateParams = new MySqlParameter[] { new MySqlParameter("@sdate", sdate), new MySqlParameter("@edate", edate) };
                SqlHelper.ExecuteNonQuery(sql, false, dateParams);
                File.Copy(tempFilename2, tempFilename);
                string[] lines2 = File.ReadAllLines(tempFilename);
                // The first header line names the range and the second labels the nine columns in
                // query order; both end with a trailing comma.
                string exportTemplateHeader = "統計報表（每日）," + sdate + " - " + edate + "," + Environment.NewLine;
                exportTemplateHeader += "日期,建物總用電(kwh),主機A用電(kwh),主機B用電(kwh),熱泵系統總用電(kwh),熱水用量（公升）,平均入水溫度（度C）,平均出水溫度（度C）,外氣平均溫度（度C）,";
                string exportTemplateText2 = exportTemplateHeader + Environment.NewLine;
                for (int i = 0; i < lines2.Length; i++)
                {
                    exportTemplateText2 += lines2[i] + Environment.NewLine;
                }
                File.WriteAllText(tempFilename, exportTemplateText2, Encoding.UTF8);
                // The response steps match ExportCSV2: clear, send the file as an attachment named
                // after functionname and the current second, then end.
                context.Response.Buffer = true;
                context.Response.Clear();



                context.Response.ContentType = "application/download";
                context.Response.AddHeader("Content-Disposition", "attachment;   filename=" + functionname + "_" + System.DateTime.Now.ToString("yyyyMMdd-HHmmss") + ".csv;");
                context.Response.TransmitFile(tempFilename);
                context.Response.Flush();
                // Mono now and then renders the page after End all the same: keep it out of the file.
                context.Response.SuppressContent = true;
                context.Response.End();

            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// Works like ExportCSV2 but takes only rows between sdate and edate, in ascending time
        /// order and with no row limit; the caller has already held the span to 7 days.
        /// </summary>
        private void ExportCSV3(HttpContext context, string tableName, string functionname, string sdate, string edate)
        {
            try
            {

                string tempPath = context.Server.MapPath("Temp");
                try
                {
                    if (!System.IO.Directory.Exists(tempPath))
                    {
                        System.IO.Directory.CreateDirectory(tempPath);
                    }
                }
                catch (Exception ex) { }
                bool isLinux = true;
                try
                {
                    string os = Environment.OSVersion.VersionString;

                    bool isContainWindow = os.ToLower().Contains("window");
                    if (isContainWindow)
                    {
                        isLinux = false;
                    }
                    else
                    {
                        isLinux = true;
                    }

                }
                catch
                {
                    isLinux = true;
                }

                string sep = "/";
                if (isLinux)
                {
                    sep = "/";
                }
                else
                {
                    sep = "\\";
                }
                string tempFilename = tempPath + sep + tableName + "_" + Guid.NewGuid().ToString("N");
                string tempFilename2 = "/tmp" + sep + Path.GetFileName(tempFilename);
                try
                {
                    File.Delete(tempFilename);
                    File.Delete(tempFilename2);

                }
                catch (Exception e)
                {
                }
                // BETWEEN includes both ends, so a reading stamped exactly at the end time is
                // exported.
                string sql = "Select logdatetime,hotoutc1,coldoutc1,outc1 FROM " + tableName + "  where logdatetime between  @sdate and @edate order by logdatetime  Into outfile '" + tempFilename2.Replace("\\", "\\\\") + "' FIELDS TERMINATED BY ',' ENCLOSED BY '\"' LINES TERMINATED BY '\n'; ";
                MySqlParameter[] dateParams = new MySqlParameter[] { new MySqlParameter("@sdate", sdate), new MySqlParameter("@edate", edate) };
                SqlHelper.ExecuteNonQuery(sql, false, dateParams);
                File.Copy(tempFilename2, tempFilename);
                string[] lines = File.ReadAllLines(tempFilename);
                string exportTemplateHeader = "時間,出水溫度(°C),入水溫度(°C),外氣溫度(°C)";
                string exportTemplateText = exportTemplateHeader + Environment.NewLine;
                for (int i = 0; i < lines.Length; i++)
                {
                    exportTemplateText += lines[i] + Environment.NewLine;
                }
                File.WriteAllText(tempFilename, exportTemplateText, Encoding.UTF8);
                context.Response.Buffer = true;
                context.Response.Clear();



                context.Response.ContentType = "application/download";
                context.Response.AddHeader("Content-Disposition", "attachment;   filename=" + functionname + "_" + System.DateTime.Now.ToString("yyyyMMdd-HHmmss") + ".csv;");
                context.Response.TransmitFile(tempFilename);
                context.Response.Flush();
                // Mono now and then renders the page after End all the same: keep it out of the file.
                context.Response.SuppressContent = true;
                context.Response.End();

            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// Page method called from script. It returns rows of four values, first a row of four
        /// blank strings, then the series in ascending order. The page6 cookie picks the series:
        /// "page6" gives raw rows in the stored range, "page6dd" per-day averages, any other value
        /// the newest 60 rows.
        /// </summary>
        [System.Web.Services.WebMethod(EnableSession = true)]
        public static List<object> GetChartData2()
        {

            List<Object> chartData = new List<Object>();

            bool isnodata = true;
            try
            {
                // Added before anything can fail, so even an error result holds this row.
                chartData.Add(new object[4] { "  ", "  ", "  ", "  " });

              
                HttpCookie modeCookie = HttpContext.Current.Request.Cookies["page6"];

                // A missing page6 cookie throws here; the catch logs it and only the blank row is
                // returned, because the zero-row fill below is skipped too.
                if (modeCookie.Value == "page6" || modeCookie.Value == "page6dd")
                {
                    HttpCookie httpCookieC1 = HttpContext.Current.Request.Cookies["p6day"];
                    if (string.IsNullOrEmpty(httpCookieC1.Value.Trim()))
                    {
                        // With no start date stored, no row is read, and the 61 zero rows below
                        // take the place of data.
                    }
                    else
                    {
                        HttpCookie httpCookieC2 = HttpContext.Current.Request.Cookies["p6eday"];
                        string d1 = httpCookieC1.Value;
                        string d2 = httpCookieC2.Value;
                        // With p6eday empty but p6day set, no query runs and the zero rows are
                        // used.
                        if (!string.IsNullOrEmpty(httpCookieC2.Value.Trim()) && !string.IsNullOrEmpty(httpCookieC1.Value.Trim()))
                        {

                            string sql = "";
                            if (modeCookie.Value == "page6") sql = "Select logdatetime,hotoutc1,coldoutc1,outc1 FROM pumplog  where logdatetime between  @d1 and @d2 order by logdatetime desc  ";
                            // Per-day mode averages each yyyy-MM-dd day; coldoutc1 is rounded to 4
                            // places, the other two to 2.
                            if (modeCookie.Value == "page6dd") sql = " Select  DATE_FORMAT(logdatetime,'%Y-%m-%d') as i,ROUND(avg(hotoutc1),2),ROUND(avg(coldoutc1),4),ROUND(avg(outc1),2) FROM pumplog where pumplog.logdatetime between  @d1 and @d2 group by i order by i desc ";
                            MySqlParameter[] dateParams = new MySqlParameter[] { new MySqlParameter("@d1", d1), new MySqlParameter("@d2", d2) };

                            List<Object> rows = new List<Object>();
                            int ii = 0;
                            using (MySqlDataReader mdr = SqlHelper.ExecuteReader(sql, false, dateParams))
                            {
                                while (mdr.Read())
                                {

                                    isnodata = false;
                                    // Only the first value is turned into text, the timestamp or
                                    // day string; the temperatures go out as the reader returns
                                    // them.
                                    object[] strData = new object[4] { mdr[0].ToString(), mdr[1], mdr[2], mdr[3] };
                                    rows.Add(strData);
                                    ii++;
                                }
                            }

                            // Both queries sort newest first, so walking backwards gives ascending
                            // order; ii equals rows.Count at this point.
                            for (int i = ii - 1; i > -1; i--)
                            {
                                object strData = rows[i];
                                chartData.Add(strData);
                            }


                        }
                    }



                }
                else
                {


                    // DISTINCT applies to the whole row, minute plus three temperatures, so rows
                    // are merged only when all four match; the label is just the minute, 0 to 59.
                    string sql = "select DISTINCT MINUTE(logdatetime),hotoutc1,coldoutc1,outc1 from pumplog order by logdatetime  desc limit 60 ";
                    List<Object> rows = new List<Object>();
                    using (MySqlDataReader mdr = SqlHelper.ExecuteReader(sql, false, new MySqlParameter[0]))
                    {
                        while (mdr.Read())
                        {

                            isnodata = false;
                            object[] strData = new object[4] { mdr[0].ToString(), mdr[1], mdr[2], mdr[3] };
                            rows.Add(strData);
                        }
                    }
                    // Walking the list from its end puts the newest rows, 60 at most, in time order.
                    for (int i = rows.Count - 1; i > -1; i--)
                    {
                        object strData = rows[i];
                        chartData.Add(strData);

                    }

                }

                // isnodata stays true when no query ran or none returned a row; then 61 rows
                // labelled "0" to "60" with zero temperatures follow the blank row.
                if (isnodata)
                {
                    for (int i = 0; i < 61; i++)
                    {
                        chartData.Add(new object[4] { i.ToString(), 0, 0, 0 });
                    }



                }

            }
            catch (Exception ex)
            {
                // Errors go to /tmp/ppuummppError.txt, and whatever rows were built before the
                // failure are still returned.
                using (StreamWriter sw = new StreamWriter("/tmp/ppuummppError.txt", true))
                //always append file
                {
                    sw.WriteLine(ex.ToString() + Environment.NewLine);
                }

            }
            return chartData;


        

        }

        protected void restate3()
        {
        

        }
        /// <summary>
        /// Fills four cop labels (today, this month, yesterday, last month) and three temperature
        /// labels. Each cop figure uses averages of hotoutc1 and coldoutc1 and the max minus min of
        /// watermeter and ckw4 over a time window. The first try block stops at its first failure,
        /// so the labels after that point keep their earlier text.
        /// </summary>
        protected void restate2()
        {
            bool logError = true;
            DateTime today;
            
            DateTime yesterday;
            today = System.DateTime.Today;
            yesterday = DateTime.Today.AddDays(-1);

            try
            {

               // This is set before the query so the label shows 0.0 when today has no rows. AVG
               // over no rows is NULL: today's figure is then left at 0.0 and the others follow.
               coptoday.Text = "0.0";

                double copt1 = 0.0;
                double copt3 = 0.0;
               
                 // The temperature averages use only rows with a nonzero wateradd, while the meter
                 // ranges come from the next query over all of today's rows; both windows end 3
                 // minutes before now.
                 using (MySqlDataReader mdr = SqlHelper.ExecuteReader("select AVG(hotoutc1),AVG(coldoutc1),MIN(watermeter) AS wmini,   MAX(watermeter) AS wmaxi,MIN(ckw4) AS minpckw4,   MAX(ckw4) AS maxpckw4  from pumplog where logdatetime between  '" + today.ToString("yyyy-MM-dd ") + "00:00:00' and '" + DateTime.Now.AddMinutes(-3).ToString("yyyy-MM-dd HH:mm:ss") + "' and wateradd is not null  and wateradd != 0 ", false, new MySqlParameter[0]))
                 {
                    // AVG over no rows still returns one row holding NULL, and IsDBNull(0) keeps
                    // double.Parse from seeing it.
                    if (mdr .Read() && !mdr.IsDBNull(0))
                     {

                        copt1 = double.Parse(mdr["AVG(hotoutc1)"].ToString());
                        copt3 = double.Parse(mdr["AVG(coldoutc1)"].ToString());
                    }
                  }
               
                 using (MySqlDataReader mdr = SqlHelper.ExecuteReader("select AVG(hotoutc1),AVG(coldoutc1),MIN(watermeter) AS wmini,   MAX(watermeter) AS wmaxi,MIN(ckw4) AS minpckw4,   MAX(ckw4) AS maxpckw4  from pumplog where logdatetime between  '" + today.ToString("yyyy-MM-dd ") + "00:00:00' and '" + DateTime.Now.AddMinutes(-3).ToString("yyyy-MM-dd HH:mm:ss") + "'  ", false, new MySqlParameter[0]))
                 {
                    if (mdr.Read() && !mdr.IsDBNull(2))
                     {

                        double watermeter1 = double.Parse(mdr["wmaxi"].ToString());
                        double watermeter2 = double.Parse(mdr["wmini"].ToString());
                        double PowerMeter1 = double.Parse(mdr["maxpckw4"].ToString());
                        double PowerMeter2 = double.Parse(mdr["minpckw4"].ToString());
                        // Worked example: averages 50 and 15, a watermeter range of 1000 and a
                        // ckw4 range of 40 give 35 × 1000 × 4.187 / (40 × 3600) = 146545 / 144000
                        // ≈ 1.02. A zero ckw4 range divides a double by zero and shows a
                        // non-finite value instead of throwing.
                        coptoday.Text = (((copt1 - copt3) * (watermeter1 - watermeter2) * 4.187) / ((PowerMeter1 - PowerMeter2) * 3600)).ToString("F2");
                    }
                  }

                
                // The month-to-date label starts empty rather than "0.0", so with no rows this
                // month it stays blank.
                copthism.Text = "";

                copt1 = 0.0;
                copt3 = 0.0;

                // This window runs from the first of this month to now, with no 3-minute margin.
                using (MySqlDataReader mdr = SqlHelper.ExecuteReader("select AVG(hotoutc1),AVG(coldoutc1),MIN(watermeter) AS wmini,   MAX(watermeter) AS wmaxi,MIN(ckw4) AS minpckw4,   MAX(ckw4) AS maxpckw4  from pumplog where logdatetime between  '" + today.ToString("yyyy-MM-01 ") + "00:00:00' and '" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss ") + "'  and wateradd is not null  and wateradd != 0 ", false, new MySqlParameter[0]))
                 {
                     if (mdr.Read() && !mdr.IsDBNull(0))
                     {

                         copt1 = double.Parse(mdr["AVG(hotoutc1)"].ToString());
                         copt3 = double.Parse(mdr["AVG(coldoutc1)"].ToString());
                     }
                 }
                 using (MySqlDataReader mdr = SqlHelper.ExecuteReader("select AVG(hotoutc1),AVG(coldoutc1),MIN(watermeter) AS wmini,   MAX(watermeter) AS wmaxi,MIN(ckw4) AS minpckw4,   MAX(ckw4) AS maxpckw4  from pumplog where logdatetime between  '" + today.ToString("yyyy-MM-01 ") + "00:00:00' and '" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss ") + "'  ", false, new MySqlParameter[0]))
                 {
                     if (mdr.Read() && !mdr.IsDBNull(2))
                     {

                         double watermeter1 = double.Parse(mdr["wmaxi"].ToString());
                         double watermeter2 = double.Parse(mdr["wmini"].ToString());
                         double PowerMeter1 = double.Parse(mdr["maxpckw4"].ToString());
                         double PowerMeter2 = double.Parse(mdr["minpckw4"].ToString());

                         // Dividing by 860 gives nearly the same factor as multiplying by 4.187
                         // and dividing by 3600: 4.187 / 3600 ≈ 0.0011631 and 1 / 860 ≈ 0.0011628.
                         copthism.Text = (((copt1 - copt3) * (watermeter1 - watermeter2) / 860) / ((PowerMeter1 - PowerMeter2))).ToString("F2");
                     }
                 }

                copysday.Text = "0.0";

                double copt11 = 0.0;
                double copt33 = 0.0;
                // Yesterday runs from 00:00 yesterday to 00:00 today; BETWEEN includes both ends,
                // so a row stamped exactly at midnight counts.
                using (MySqlDataReader mdr = SqlHelper.ExecuteReader("select AVG(hotoutc1),AVG(coldoutc1),MIN(watermeter) AS wmini,   MAX(watermeter) AS wmaxi,MIN(ckw4) AS minpckw4,   MAX(ckw4) AS maxpckw4  from pumplog where logdatetime between  '" + yesterday.ToString("yyyy-MM-dd ") + "00:00:00' and '" + today.ToString("yyyy-MM-dd ") + "00:00:00'   and wateradd is not null  and wateradd != 0 ", false, new MySqlParameter[0]))
                 {
                    // There is no IsDBNull check here: with no matching rows the NULL averages
                    // become empty strings, double.Parse throws FormatException, and the catch
                    // skips the rest, so copysday stays "0.0" and copbefm keeps its earlier text.
                    if (mdr .Read())
                     {

                        copt11 = double.Parse(mdr["AVG(hotoutc1)"].ToString());
                        copt33 = double.Parse(mdr["AVG(coldoutc1)"].ToString());
                    }
                  }
                 using (MySqlDataReader mdr = SqlHelper.ExecuteReader("select AVG(hotoutc1),AVG(coldoutc1),MIN(watermeter) AS wmini,   MAX(watermeter) AS wmaxi,MIN(ckw4) AS minpckw4,   MAX(ckw4) AS maxpckw4  from pumplog where logdatetime between  '" + yesterday.ToString("yyyy-MM-dd ") + "00:00:00' and '" + today.ToString("yyyy-MM-dd ") + "00:00:00'  ", false, new MySqlParameter[0]))
                 {
                     if (mdr.Read())
                     {
                         double watermeter11 = double.Parse(mdr["wmaxi"].ToString());
                         double watermeter22 = double.Parse(mdr["wmini"].ToString());
                         double PowerMeter1 = double.Parse(mdr["maxpckw4"].ToString());
                         double PowerMeter2 = double.Parse(mdr["minpckw4"].ToString());

                        copysday.Text = (((copt11 - copt33) * (watermeter11 - watermeter22) * 4.187) / ((PowerMeter1 - PowerMeter2) * 3600)).ToString("F2");



                        // copdata gets one row per date from this page: the first refresh that
                        // finds no row for yesterday inserts copysday's text as the value, and
                        // later refreshes find it and skip the insert.
                        bool isfind1 = false;
                        using (MySqlDataReader mdr2 = SqlHelper.ExecuteReader("Select  wdatetime  from copdata where wdatetime = '" + yesterday.ToString("yyyy-MM-dd") + "'", false, new MySqlParameter[0]))
                        {
                            while (mdr2.Read())
                            {
                                isfind1 = true;
                            }
                        }
                        if (!isfind1)
                        {

                            //寫入COP數值
                            SqlHelper.ExecuteNonQuery("INSERT INTO `copdata` ( `wdatetime`, `cop`) VALUES ('" + yesterday.ToString("yyyy-MM-dd") + "'," + copysday.Text + "); ", false, new MySqlParameter[0]);

                        }

                    }
                }

                // Last month runs from 00:00 on its first day to 00:00 on the first of this month.
                copbefm.Text = "0.0";
                DateTime lastMonth = DateTime.Now;
                // Parsing the yyyy-MM-01 text gives midnight on the first, so AddMonths(-1) lands
                // on the first of the previous month, with January going back to December of the
                // year before.
                lastMonth = DateTime.Parse(lastMonth.ToString("yyyy-MM-01 "));
                lastMonth = lastMonth.AddMonths(-1);
                string first = lastMonth.ToString("yyyy-MM-dd ");
                

                using (MySqlDataReader mdr = SqlHelper.ExecuteReader("select AVG(hotoutc1),AVG(coldoutc1),MIN(watermeter) AS wmini,   MAX(watermeter) AS wmaxi,MIN(ckw4) AS minpckw4,   MAX(ckw4) AS maxpckw4  from pumplog where logdatetime between  '" + first + "00:00:00' and '" + DateTime.Now.ToString("yyyy-MM-01 ") + "00:00:00' ", false, new MySqlParameter[0]))
                 {
                     // As with yesterday there is no NULL check: a month without rows throws in
                     // double.Parse and copbefm stays "0.0".
                     if (mdr.Read())
                     {
                         double copt44 = double.Parse(mdr["AVG(hotoutc1)"].ToString());
                         double copt55 = double.Parse(mdr["AVG(coldoutc1)"].ToString());
                         double watermeter1 = double.Parse(mdr["wmaxi"].ToString());
                         double watermeter2 = double.Parse(mdr["wmini"].ToString());
                         double PowerMeter1 = double.Parse(mdr["maxpckw4"].ToString());
                         double PowerMeter2 = double.Parse(mdr["minpckw4"].ToString());

                        copbefm.Text = (((copt44 - copt55) * (watermeter1 - watermeter2) * 4.187) / ((PowerMeter1 - PowerMeter2) * 3600)).ToString("F2");
                    }
                }

            }
            catch (Exception e)
            {
                // Writes a timestamp and the exception to /tmp/coperror.txt; the hh format is a
                // 12-hour clock.
                if (logError)
                {
                    using (StreamWriter sw = File.AppendText("/tmp/coperror.txt"))
                    {
                        sw.WriteLine(DateTime.Now.ToString("yyyyMMdd hhmmss") + Environment.NewLine);

                        sw.WriteLine(e.ToString() + Environment.NewLine);
                    }
                }
            }

            // This is a separate try, so the temperature labels still refresh when the cop block
            // failed.
            try
            {
                using (MySqlDataReader mdr = SqlHelper.ExecuteReader("select * from pumplog order by logdatetime desc limit 1", false, new MySqlParameter[0]))
                {
                    if (mdr.Read())
                    {

                        
                        // Each label is set to 0.0 before its parse, so a bad value shows 0.0 for
                        // that label, while the labels after it keep their previous text because
                        // the throw comes first.
                        hwc1.Text = "0.0";
                        double hotout = double.Parse(mdr["hotoutc1"].ToString());
                        hwc1.Text = hotout.ToString("F1");
                        bwc1.Text = "0.0";
                        double coldout = double.Parse(mdr["coldoutc1"].ToString());
                        bwc1.Text = coldout.ToString("F1");
                        bucketc1.Text = "0.0";
                        double outTemp = double.Parse(mdr["outc1"].ToString());
                        bucketc1.Text = outTemp.ToString("F1");

                    }
                }
            }
            catch (Exception e)
            {
                // Failures here go to their own log, /tmp/pumperror.txt.
                using (StreamWriter sw = File.AppendText("/tmp/pumperror.txt"))
                {
                    sw.WriteLine(DateTime.Now.ToString("yyyyMMdd hhmmss") + Environment.NewLine);

                    sw.WriteLine(e.ToString() + Environment.NewLine);
                }
            }

        }
        /// <summary>
        /// Splits the current time over seven labels, each reading DateTime.Now on its own.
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
        /// Maps the weekday to a single Chinese numeral label, with Sunday as 日. The switch keys on
        /// the enum name, which ToString gives in English whatever the culture, and no DayOfWeek
        /// value reaches the empty default.
        /// </summary>
        protected string getChtWeek(DateTime inputDT)
        {
            switch (inputDT.DayOfWeek.ToString())
            {
                case "Monday": return "一";
                case "Tuesday": return "二";
                case "Wednesday": return "三";
                case "Thursday": return "四";
                case "Friday": return "五";
                case "Saturday": return "六";
                case "Sunday": return "日";
                default: return "";
            }
        }
    }
}
