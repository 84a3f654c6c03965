/*
 * Shows electricity use of a set of meters, read from the TB_Energy table, as a banded daily chart
 * and an hourly chart, and exports meter data as CSV downloads. The chosen day and the four chart
 * checkboxes are kept only in two cookies, page3Labeldate and page3ckboxdate. The page writes them
 * on first load, when a calendar day is picked and when a checkbox is clicked. The static web
 * methods GetChartData2 and GetChartData3 read them back on every call, so a cookie change takes
 * effect on the next chart request. GetChartData2 asks countkwh to split each meter's use on the
 * chosen day into time-of-day bands, and GetChartData3 returns hourly use for the meters picked by
 * the checkbox flags; both take use as the largest minus the smallest F_EP inside a time window.
 * The export button turns the cookie day into either a month of daily totals or a week of raw
 * F_Power readings, writes them to a temp file and sends that file as an attachment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using IxriRa.CMS.Kernel.DataAccess;
using System.Text;
using System.Data.SqlClient;
using System.Web.Services;
using MySql.Data.MySqlClient;
using HtmlAgilityPack;
using System.IO.Pipes;

namespace IxriRa.CMS.Web.pump
{
    public partial class page3 : System.Web.UI.Page
    {
        /// <summary>
        /// On the first GET the page seeds both cookies and the date label with defaults; restate
        /// then runs on every request, postbacks included. A fresh visit overwrites any cookies
        /// left from an earlier visit, so the charts always start on yesterday with no checkbox
        /// flag set, whatever was chosen before.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {

            if (!IsPostBack)
            {
                string lsenergy = "";
                // Yesterday is the default because Calendar1_DayRender makes today and every later
                // day unselectable, so yesterday is the latest day a user could pick.
                Labeldate.Text = DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd");
                // The cookie holds yesterday's date joined to the current time of day, for example
                // yesterday at 09:15:00. GetChartData2 moves any past date to 23:59:59 and
                // GetChartData3 drops the time part, so this time does not shorten yesterday's
                // windows in either chart.
                lsenergy = DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd HH:mm:ss");

                HttpCookie myCookie = new HttpCookie("page3Labeldate");
                myCookie.Value = lsenergy;
                // Both cookies expire two days after they are written. Once gone, GetChartData2
                // and GetChartData3 fall back to the current time, GetChartData3 falls back to the
                // "0000" flags, and lbexport_click exports nothing.
                myCookie.Expires = DateTime.Now.AddDays(2);
                Response.Cookies.Add(myCookie);

                // The calendar stays hidden until lbc_click shows it, and
                // Calendar1_SelectionChanged hides it again after a pick.
                Calendar1.Visible = false;


                HttpCookie myCookie2 = new HttpCookie("page3ckboxdate");
                // "0000" means no checkbox is ticked. GetChartData3 answers it with meter 1's hour
                // axis and every one of the seven series set to zero, so the chart shows the hours
                // of the day with no use.
                myCookie2.Value = "0000";
                myCookie2.Expires = DateTime.Now.AddDays(2);
                Response.Cookies.Add(myCookie2);

            }
            else
            {
            }

            // Runs on every request, so Labelupdt is restamped and Timer1's interval is set again
            // even on postbacks caused by the calendar, the checkboxes or the export button.
            restate();

            restate2();

        }
        /// <summary>
        /// Stores the picked day in the same cookie Page_Load writes, joined to the current time of
        /// day; a pick made at 14:20 gives "yyyy-MM-dd 14:20:00" for the chosen date. Nothing here
        /// queries the meters: GetChartData2 and GetChartData3 see the new day the next time they
        /// are called.
        /// </summary>
        protected void Calendar1_SelectionChanged(object sender, EventArgs e)
        {

            Labeldate.Text = Calendar1.SelectedDate.ToString("yyyy-MM-dd");

            // The trailing space in the date format separates the date from the appended time, so
            // DateTime.Parse in the web methods and Convert.ToDateTime in lbexport_click can read
            // the value back.
            string lsenergy = Calendar1.SelectedDate.ToString("yyyy-MM-dd ") + DateTime.Now.ToString("HH:mm:ss");

            HttpCookie myCookie = new HttpCookie("page3Labeldate");
            myCookie.Value = lsenergy;
            myCookie.Expires = DateTime.Now.AddDays(2);
            // The expiry is renewed to two days from now on every pick, so an active user keeps
            // the chosen day.
            Response.Cookies.Add(myCookie);

            Calendar1.Visible = false;

        }

        /// <summary>
        /// Called once for each day cell the calendar renders. Today and every later day become
        /// unselectable, so a stored pick is always a past day, which GetChartData2 then treats as
        /// a complete day ending at 23:59:59.
        /// </summary>
        protected void Calendar1_DayRender(object sender, DayRenderEventArgs e)
        {
            // The comparison is by date only: today's cell is blocked at any hour, and yesterday
            // stays selectable right up to midnight.
            if (e.Day.Date >= DateTime.Now.Date)
            {

                e.Day.IsSelectable = false;
            }
        }

        /// <summary>
        /// A Timer1 tick only refreshes Labelupdt and the interval; chart data is not fetched here
        /// but through the web methods.
        /// </summary>
        protected void Timer1_Tick(object sender, EventArgs e)
        {
            restate();
        }

        protected void Timer2_Tick(object sender, EventArgs e)
        {
            restate2();
        }

        protected void restate2()
        {


        }


        /// <summary>
        /// Has the same effect as a Timer1 tick: Labelupdt gets the current time and
        /// Timer1.Interval is set again.
        /// </summary>
        protected void lbup_click(object sender, EventArgs e)
        {
            restate();

        }

        /// <summary>
        /// Only reveals the calendar; the pick itself is handled in Calendar1_SelectionChanged,
        /// which also hides the calendar again.
        /// </summary>
        protected void lbc_click(object sender, EventArgs e)
        {


            Calendar1.Visible = true;
        }

        /// <summary>
        /// Stamps Labelupdt with the server's current time and sets Timer1 to tick every 900000 ms,
        /// which is 15 minutes.
        /// </summary>
        protected void restate()
        {
            // The format puts a colon directly after the date, giving text such as "yyyy-MM-dd:
            // 08:05".
            Labelupdt.Text = DateTime.Now.ToString("yyyy-MM-dd: HH:mm");
            Timer1.Interval = 900000;
        }




        /// <summary>
        /// Returns a header row of four blank strings followed by sixteen rows of the form [label,
        /// kwh1, kwh2, kwh3], one for each meter id from 1 to 9 and from 11 to 17, for the day held
        /// in page3Labeldate. The three numbers are countkwh's band results rounded to two places.
        /// EnableSession is set, but the method reads only cookies. Rows reach the result only in
        /// the last loop, so an exception before that loop leaves the caller with just the header
        /// row.
        /// </summary>
        [WebMethod(EnableSession = true)]
        public static List<Object> GetChartData2()
        {
            List<Object> chartData = new List<Object>();

            // DateTime.Now is the fallback. A missing cookie makes myCookie null and reading its
            // Value throws; a malformed value makes Parse throw. Both are swallowed, leaving vdate
            // at the current time.
            DateTime vdate = DateTime.Now;
            try
            {
                var req = HttpContext.Current.Request;
                var myCookie = req.Cookies["page3Labeldate"];
                vdate = DateTime.Parse(myCookie.Value);

            }
            catch (Exception)
            {
            }


            // A past day is stretched to 23:59:59 so that countkwh measures the whole day. Today,
            // which is reachable only through the DateTime.Now fallback, stays at the current
            // time, and every window is cut off there. Example: a cookie value of yesterday at
            // 09:15:00 becomes yesterday at 23:59:59.
            if (vdate < DateTime.Now.Date)
            {

                int iyear = Convert.ToInt32(vdate.ToString("yyyy"));
                int imonth = Convert.ToInt32(vdate.ToString("MM"));
                int iday = Convert.ToInt32(vdate.ToString("dd"));
                vdate = new DateTime(iyear, imonth, iday, 23, 59, 59);

            }



            try
            {


                // Header row: four blank strings, one for each column of the data rows (label and
                // three bands).
                chartData.Add(new object[]
                {
                    " ",
                    " ",
                    " ",
                    " "
             

                           });


                List<Object> chartData2 = new List<object>();

                // list 開始
                List<string> tbname = new List<string>();
                List<double> lkwh = new List<double>();
                List<double> lkwh2 = new List<double>();
                List<double> lkwh3 = new List<double>();

                // Sixteen labels in the order of the meter ids visited by the loop below: indexes
                // 0 to 8 are meters 1 to 9, and indexes 9 to 15 are meters 11 to 17. The labels
                // and the three value lists are paired by index, so adding or removing a meter
                // must change both in step.
                tbname.Add("台電總錶");
                tbname.Add("熱泵電錶");
                tbname.Add("1F");
                tbname.Add("2F");
                tbname.Add("3F");
                tbname.Add("4F");
                tbname.Add("5F");
                tbname.Add("6F");
                tbname.Add("總電(110V)");
                tbname.Add("1F");
                tbname.Add("2F");
                tbname.Add("3F");
                tbname.Add("4F");
                tbname.Add("5F");
                tbname.Add("6F");
                tbname.Add("總電(220V)");

                //電度
                double kwh1 = 0;
                double kwh2 = 0;
                double kwh3 = 0;


                // i runs from 0 to 17 and skips 9 and 17, so the meter ids i+1 are 1 to 9 and 11
                // to 17. That is sixteen calls, matching the sixteen labels. Meters 10 and 18 are
                // never queried here, and both CSV exports drop them as well.
                for (int i = 0; i < 18; i++)
                {

                    // The values are reset for each meter because countkwh writes only the bands
                    // that apply to the day of the week. The other bands must read as zero and not
                    // carry over the previous meter's values.
                    kwh1 = 0;
                    kwh2 = 0;
                    kwh3 = 0;
                    if (i == 9 || i == 17)
                    {
                        continue;
                    }

                    // The meter id is passed as text, and countkwh inserts it directly into its
                    // query.
                    countkwh(vdate, (i + 1).ToString(), ref kwh1, ref kwh2, ref kwh3);

                    // Math.Round(double, 2) rounds half to even, so 0.125 becomes 0.12, not 0.13.
                    lkwh.Add(Math.Round(kwh1, 2));
                    lkwh2.Add(Math.Round(kwh2, 2));
                    lkwh3.Add(Math.Round(kwh3, 2));

                }

                // Builds one row per label, taking the same index from each list. All four lists
                // are sixteen long here, so no index runs past the end of a list.
                for (int i = 0; i < tbname.Count; i++)
                {
                    object[] d1 =
                    {
                        tbname[i],
                        lkwh[i],
                        lkwh2[i],
                        lkwh3[i]
                    };
                    chartData2.Add(d1);
                }








                //電度 end

                for (int i = 0; i < tbname.Count; i++)
                {

                    // Data rows follow the header in meter order, 1 to 9 and then 11 to 17.
                    chartData.Add(chartData2[i]);
                }


            }
            catch (Exception)
            {
            }

            // Because the header is added first inside the try, a caller gets at least the header
            // row even when a later step throws.
            return chartData;
        }







        /// <summary>
        /// Splits one meter's use on vdate's day into bands that depend on the weekday. kwh1 holds
        /// the whole of Sunday, or 07:30 to 22:30 from Monday to Friday. kwh2 holds 07:30 to 22:30
        /// on Saturday. kwh3 holds 00:00 to 07:30 plus 22:30 to 23:59:59 on Saturday and on
        /// weekdays. Each band is MAX(F_EP) minus MIN(F_EP) inside its window, and no window ends
        /// later than vdate. Bands that do not apply to the day keep the value the caller passed
        /// in.
        /// </summary>
        protected static void countkwh(DateTime vdate, string whichone, ref double kwh1, ref double kwh2, ref double kwh3)
        {
            // Only the Sunday character ("日") and the Saturday character ("六") choose a branch;
            // every other day goes to the final else branch.
            string dayweek = getChtWeek(vdate);

            int iyear = Convert.ToInt32(vdate.ToString("yyyy"));
            int imonth = Convert.ToInt32(vdate.ToString("MM"));
            int iday = Convert.ToInt32(vdate.ToString("dd"));

            // On Sunday the whole day is one window and its result goes to kwh1 only; kwh2 and
            // kwh3 stay as passed in.
            if (dayweek == "日")
            {
                //增減量
                try
                {



                    DateTime reg1 = new DateTime(iyear, imonth, iday, 0, 0, 0);

                    DateTime reg2 = new DateTime(iyear, imonth, iday, 23, 59, 59);
                    // The end is clipped to vdate. For a past day vdate is 23:59:59, so nothing
                    // changes; for today at 10:00 the window becomes 00:00 to 10:00.
                    if (vdate < reg2)
                    {
                        reg2 = vdate;
                    }

                    // An aggregate query without GROUP BY returns one row even when no reading
                    // matches. In that case MAX and MIN are NULL, ToString gives an empty string,
                    // Double.Parse throws, and the catch sets the band to zero. Example: readings
                    // ranging from 1200.5 to 1234.0 give 33.5.
                    using (MySqlDataReader countData = SqlHelper.ExecuteReader("   select F_Energy_Id, MAX(F_EP), MIN(F_EP) from TB_Energy where F_DateTime between  '" + reg1.ToString("yyyy-MM-dd HH:mm:ss") + "' and '" + reg2.ToString("yyyy-MM-dd HH:mm:ss") + "' and F_Energy_Id ='" + whichone + "'"))
                    {
                        if (countData.Read())
                        {
                            double maxkwh = Double.Parse(countData["MAX(F_EP)"].ToString());
                            double minkwh = Double.Parse(countData["MIN(F_EP)"].ToString());

                            kwh1 = maxkwh - minkwh;
                        }
                        else
                        {


                        }
                    }


                }
                catch
                {
                    kwh1 = 0;
                }




            }
            else if (dayweek == "六")
            {


                //增減量
                try
                {



                    // Saturday's 07:30 to 22:30 span goes to kwh2, not kwh1, so in GetChartData2
                    // Saturday daytime use shows up in the third column of the row.
                    DateTime reg1 = new DateTime(iyear, imonth, iday, 7, 30, 0);

                    DateTime reg2 = new DateTime(iyear, imonth, iday, 22, 30, 0);
                    // There is no check here that vdate has passed the window start. If vdate is
                    // earlier, reg2 falls before reg1, BETWEEN matches nothing, and the NULL
                    // result ends in the catch with a zero.
                    if (vdate < reg2)
                    {
                        reg2 = vdate;
                    }

                    using (MySqlDataReader countData = SqlHelper.ExecuteReader("   select F_Energy_Id, MAX(F_EP), MIN(F_EP) from TB_Energy where F_DateTime between  '" + reg1.ToString("yyyy-MM-dd HH:mm:ss") + "' and '" + reg2.ToString("yyyy-MM-dd HH:mm:ss") + "' and F_Energy_Id ='" + whichone + "'"))
                    {
                        if (countData.Read())
                        {
                            double maxkwh = Double.Parse(countData["MAX(F_EP)"].ToString());
                            double minkwh = Double.Parse(countData["MIN(F_EP)"].ToString());

                            kwh2 = maxkwh - minkwh;

                        }
                        else
                        {


                        }
                    }


                }
                catch
                {
                    kwh2 = 0;
                }

                //增減量
                try
                {



                    // The early window from 00:00 to 07:30 sets kwh3; the late window below is
                    // added onto it.
                    DateTime reg1 = new DateTime(iyear, imonth, iday, 0, 0, 0);

                    DateTime reg2 = new DateTime(iyear, imonth, iday, 7, 30, 0);
                    if (vdate < reg2)
                    {
                        reg2 = vdate;
                    }

                    using (MySqlDataReader countData = SqlHelper.ExecuteReader("   select F_Energy_Id, MAX(F_EP), MIN(F_EP) from TB_Energy where F_DateTime between  '" + reg1.ToString("yyyy-MM-dd HH:mm:ss") + "' and '" + reg2.ToString("yyyy-MM-dd HH:mm:ss") + "' and F_Energy_Id ='" + whichone + "'"))
                    {
                        if (countData.Read())
                        {
                            double maxkwh = Double.Parse(countData["MAX(F_EP)"].ToString());
                            double minkwh = Double.Parse(countData["MIN(F_EP)"].ToString());

                            kwh3 = maxkwh - minkwh;
                        }
                        else
                        {


                        }
                    }


                }
                catch
                {
                    kwh3 = 0;
                }

                //增減量
                try
                {



                    // The late window from 22:30 to 23:59:59 is added onto kwh3. Its catch leaves
                    // kwh3 unchanged, so if this query fails or finds no reading, kwh3 keeps the
                    // early-morning amount. Example: 4.2 before 07:30 plus 1.3 after 22:30 gives
                    // 5.5.
                    DateTime reg1 = new DateTime(iyear, imonth, iday, 22, 30, 0);

                    DateTime reg2 = new DateTime(iyear, imonth, iday, 23, 59, 59);
                    if (vdate < reg2)
                    {
                        reg2 = vdate;
                    }

                    using (MySqlDataReader countData = SqlHelper.ExecuteReader("   select F_Energy_Id, MAX(F_EP), MIN(F_EP) from TB_Energy where F_DateTime between  '" + reg1.ToString("yyyy-MM-dd HH:mm:ss") + "' and '" + reg2.ToString("yyyy-MM-dd HH:mm:ss") + "' and F_Energy_Id ='" + whichone + "'"))
                    {
                        if (countData.Read())
                        {
                            double maxkwh = Double.Parse(countData["MAX(F_EP)"].ToString());
                            double minkwh = Double.Parse(countData["MIN(F_EP)"].ToString());

                            kwh3 = kwh3 + (maxkwh - minkwh);
                        }
                        else
                        {


                        }
                    }


                }
                catch
                {

                }






            }
            else
            {

                //增減量
                try
                {

                    // Monday to Friday: the 07:30 to 22:30 span goes to kwh1, and kwh2 keeps the
                    // caller's value.
                    DateTime reg1 = new DateTime(iyear, imonth, iday, 7, 30, 0);

                    DateTime reg2 = new DateTime(iyear, imonth, iday, 22, 30, 0);
                    if (vdate < reg2)
                    {
                        reg2 = vdate;
                    }
                    // The window is queried only once vdate has passed its start. For today at
                    // 06:00 this band is skipped and kwh1 keeps the zero passed in.
                    if (vdate > reg1)
                    {
                        using (MySqlDataReader countData = SqlHelper.ExecuteReader("   select F_Energy_Id, MAX(F_EP), MIN(F_EP) from TB_Energy where F_DateTime between  '" + reg1.ToString("yyyy-MM-dd HH:mm:ss") + "' and '" + reg2.ToString("yyyy-MM-dd HH:mm:ss") + "' and F_Energy_Id ='" + whichone + "'"))
                        {
                            if (countData.Read())
                            {
                                double maxkwh = Double.Parse(countData["MAX(F_EP)"].ToString());
                                double minkwh = Double.Parse(countData["MIN(F_EP)"].ToString());

                                kwh1 = maxkwh - minkwh;


                            }
                        }
                    }


                }
                catch (Exception)
                {

                    kwh1 = 0;
                }




                //增減量
                try
                {

                    // The early window sets kwh3. This catch does not reset kwh3, so a failed
                    // parse leaves the caller's zero in place.
                    DateTime reg1 = new DateTime(iyear, imonth, iday, 0, 0, 0);

                    DateTime reg2 = new DateTime(iyear, imonth, iday, 7, 30, 0);
                    if (vdate < reg2)
                    {
                        reg2 = vdate;
                    }
                    // The check excludes only a vdate of exactly midnight, where the window would
                    // be empty.
                    if (vdate > reg1)
                    {
                        using (MySqlDataReader countData = SqlHelper.ExecuteReader("   select F_Energy_Id, MAX(F_EP), MIN(F_EP) from TB_Energy where F_DateTime between  '" + reg1.ToString("yyyy-MM-dd HH:mm:ss") + "' and '" + reg2.ToString("yyyy-MM-dd HH:mm:ss") + "' and F_Energy_Id ='" + whichone + "'"))
                        {

                            if (countData.Read())
                            {
                                double maxkwh = Double.Parse(countData["MAX(F_EP)"].ToString());
                                double minkwh = Double.Parse(countData["MIN(F_EP)"].ToString());

                                kwh3 = maxkwh - minkwh;


                            }
                        }
                    }


                }
                catch (Exception)
                {
                }


                //增減量
                try
                {

                    // Adds 22:30 to 23:59:59 onto kwh3. For today this runs only once 22:30 has
                    // passed; at 23:00 the window is 22:30 to 23:00.
                    DateTime reg1 = new DateTime(iyear, imonth, iday, 22, 30, 0);

                    DateTime reg2 = new DateTime(iyear, imonth, iday, 23, 59, 59);
                    if (vdate < reg2)
                    {
                        reg2 = vdate;
                    }
                    if (vdate > reg1)
                    {
                        using (MySqlDataReader countData = SqlHelper.ExecuteReader("   select F_Energy_Id, MAX(F_EP), MIN(F_EP) from TB_Energy where F_DateTime between  '" + reg1.ToString("yyyy-MM-dd HH:mm:ss") + "' and '" + reg2.ToString("yyyy-MM-dd HH:mm:ss") + "' and F_Energy_Id ='" + whichone + "'"))
                        {

                            if (countData.Read())
                            {
                                double maxkwh = Double.Parse(countData["MAX(F_EP)"].ToString());
                                double minkwh = Double.Parse(countData["MIN(F_EP)"].ToString());

                                kwh3 = kwh3 + (maxkwh - minkwh);


                            }
                        }
                    }


                }
                catch (Exception)
                {

                }




            }



        }







        /// <summary>
        /// Returns a header row of eight blank strings and then one row per hour of the form [hour
        /// "HH:00:00", seven kWh values], oldest hour first, for the day held in page3Labeldate.
        /// The four-character flag string in page3ckboxdate, written by Check_Clicked, chooses
        /// which meters fill the seven value columns. Each value is that hour's MAX(F_EP) minus
        /// MIN(F_EP), rounded to two places in the query.
        /// </summary>
        [WebMethod(EnableSession = true)]
        public static List<Object> GetChartData3()
        {

            List<Object> chartData = new List<Object>();


            // As in GetChartData2, a missing or unreadable cookie leaves vdate at the current
            // time, and the check below then turns that into today up to one hour ago.
            DateTime vdate = DateTime.Now;
            try
            {
                var req = HttpContext.Current.Request;
                var myCookie = req.Cookies["page3Labeldate"];
                vdate = DateTime.Parse(myCookie.Value);
            }
            catch (Exception)
            {
            }



            int iyear = Convert.ToInt32(vdate.ToString("yyyy"));
            int imonth = Convert.ToInt32(vdate.ToString("MM"));
            int iday = Convert.ToInt32(vdate.ToString("dd"));

            DateTime startd = vdate;
            DateTime endd = vdate;

            try
            {
                // The hourly window runs from midnight of the chosen day to 23:59:59, so BETWEEN
                // does not take the next midnight's reading as a 25th hour. The cookie's time of
                // day is dropped.
                startd = new DateTime(iyear, imonth, iday, 0, 0, 0);
                endd = startd.AddDays(1).AddSeconds(-1);
            }
            catch (Exception)
            {

            }


            // When vdate is later than one hour ago, as with the DateTime.Now fallback, the range
            // becomes today's midnight up to the current time minus one hour. Example: at 10:20
            // the range ends at 09:20, giving hour buckets 00:00 to 09:00, with the last one
            // covering only 09:00 to 09:20. Between midnight and 01:00 the end falls before the
            // start, and only the header row is returned.
            if (vdate > DateTime.Now.AddHours(-1))
            {
                vdate = DateTime.Now;
                iyear = Convert.ToInt32(vdate.ToString("yyyy"));
                imonth = Convert.ToInt32(vdate.ToString("MM"));
                iday = Convert.ToInt32(vdate.ToString("dd"));

                startd = new DateTime(iyear, imonth, iday, 0, 0, 0);
                endd = DateTime.Now.AddHours(-1);
            }

            try
            {


                // Header row of eight blanks: one for the hour label and one for each of the seven
                // series.
                chartData.Add(new object[]
                {
                    " ",
                    " ",
                    " ",
                    " ",
                    " ",
                    " ",
                    " ",
                    " "
             

                           });

                List<Object> chartData2 = new List<object>();

                // list 開始
                List<string> reg1 = new List<string>();
                // reg1 holds the hour labels and sets the number of rows; usekwh to usekwh7 are
                // the seven series. Rows are built by position, so every series needs at least as
                // many entries as reg1, in the same hour order. A shorter series throws in the row
                // loop, and the caller then gets only the header row.
                List<double> usekwh = new List<double>();
                List<double> usekwh2 = new List<double>();
                List<double> usekwh3 = new List<double>();
                List<double> usekwh4 = new List<double>();
                List<double> usekwh5 = new List<double>();
                List<double> usekwh6 = new List<double>();
                List<double> usekwh7 = new List<double>();


                // Defaults to "0000" when the cookie is missing. A value that matches no case
                // reaches the default case and yields only the header row.
                string valueclicked = "0000";
                try
                {
                    var req = HttpContext.Current.Request;
                    var myCookie = req.Cookies["page3ckboxdate"];
                    valueclicked = myCookie.Value;
                }
                catch (Exception)
                {
                }



                // The flag string lists CheckBox1 to CheckBox4 in order, "1" meaning ticked. When
                // more than one box is ticked, CheckBox1 puts meter 1 in series 1, CheckBox2 meter
                // 2 in series 2, CheckBox3 meter 9 in series 3 and CheckBox4 meter 17 in series 4.
                // The first query of each case sets the hour axis and zero-fills the series that
                // no later query of that case fills; each later query adds values to one series
                // only.
                switch (valueclicked)
                {
                    // "0000" queries meter 1 only to obtain its hours; every series gets zero.
                    case "0000":

                        #region sqltton1
                        {
                            // DATE_FORMAT cuts each F_DateTime down to "yyyy-MM-dd HH:00:00", so
                            // grouping on that alias gives one bucket per hour. The groups are
                            // requested in descending order, and the reversal loop at the end
                            // restores time order.
                            string sql1 = "select  DATE_FORMAT(F_DateTime,'%Y-%m-%d %H:00:00') as vdate ,round(max(F_EP)-min(F_EP),2) as kwh  from TB_Energy where F_DateTime between  '" + startd.ToString("yyyy-MM-dd HH:mm:ss") + "' and '" + endd.ToString("yyyy-MM-dd HH:mm:ss") + "' and F_Energy_Id = '1'  group by vdate desc ";

                            using (MySqlDataReader readData = SqlHelper.ExecuteReader(sql1))
                            {

                                while (readData.Read())
                                {
                                    // Only the time part is kept as the label, such as "13:00:00",
                                    // since every row lies on the same day.
                                    DateTime reg2 = DateTime.Parse(readData["vdate"].ToString());
                                    reg1.Add(reg2.ToString("HH:mm:ss"));
                                    usekwh.Add(0);
                                    usekwh2.Add(0);
                                    usekwh3.Add(0);
                                    usekwh4.Add(0);
                                    usekwh5.Add(0);
                                    usekwh6.Add(0);
                                    usekwh7.Add(0);

                                }
                            }
                        }
                        #endregion
                        break;
                    // "1000": meter 1 in series 1, zeros in the other six.
                    case "1000":

                        #region sqltton1
                        {
                            string sql1 = "select  DATE_FORMAT(F_DateTime,'%Y-%m-%d %H:00:00') as vdate ,round(max(F_EP)-min(F_EP),2) as kwh  from TB_Energy where F_DateTime between  '" + startd.ToString("yyyy-MM-dd HH:mm:ss") + "' and '" + endd.ToString("yyyy-MM-dd HH:mm:ss") + "' and F_Energy_Id = '1'  group by vdate desc ";

                            using (MySqlDataReader readData = SqlHelper.ExecuteReader(sql1))
                            {
                                while (readData.Read())
                                {
                                    DateTime reg2 = DateTime.Parse(readData["vdate"].ToString());
                                    reg1.Add(reg2.ToString("HH:mm:ss"));
                                    usekwh.Add(double.Parse(readData["kwh"].ToString()));
                                    usekwh2.Add(0);
                                    usekwh3.Add(0);
                                    usekwh4.Add(0);
                                    usekwh5.Add(0);
                                    usekwh6.Add(0);
                                    usekwh7.Add(0);
                                }
                            }
                        }
                        #endregion
                        break;
                    // "0100": meter 2 in series 2; meter 2's own hours form the axis.
                    case "0100":

                        #region sqltton1
                        {
                            string sql1 = "select  DATE_FORMAT(F_DateTime,'%Y-%m-%d %H:00:00') as vdate ,round(max(F_EP)-min(F_EP),2) as kwh  from TB_Energy where F_DateTime between  '" + startd.ToString("yyyy-MM-dd HH:mm:ss") + "' and '" + endd.ToString("yyyy-MM-dd HH:mm:ss") + "' and F_Energy_Id = '2'  group by vdate desc ";

                            using (MySqlDataReader readData = SqlHelper.ExecuteReader(sql1))
                            {
                                while (readData.Read())
                                {
                                    DateTime reg2 = DateTime.Parse(readData["vdate"].ToString());
                                    reg1.Add(reg2.ToString("HH:mm:ss"));
                                    usekwh.Add(0);
                                    usekwh2.Add(double.Parse(readData["kwh"].ToString()));
                                    usekwh3.Add(0);
                                    usekwh4.Add(0);
                                    usekwh5.Add(0);
                                    usekwh6.Add(0);
                                    usekwh7.Add(0);
                                }
                            }
                        }
                        #endregion
                        break;
                    // "0010" fills all seven series: meters 4, 5, 6, 7, 8 and 9 go into series 1
                    // to 6, and meter 3 goes into series 7. The hour axis comes from meter 4
                    // alone.
                    case "0010":

                        #region sqltton1
                        {
                            string sql1 = "select  DATE_FORMAT(F_DateTime,'%Y-%m-%d %H:00:00') as vdate ,round(max(F_EP)-min(F_EP),2) as kwh  from TB_Energy where F_DateTime between  '" + startd.ToString("yyyy-MM-dd HH:mm:ss") + "' and '" + endd.ToString("yyyy-MM-dd HH:mm:ss") + "' and F_Energy_Id = '4'  group by vdate desc ";

                            using (MySqlDataReader readData = SqlHelper.ExecuteReader(sql1))
                            {

                                while (readData.Read())
                                {
                                    DateTime reg2 = DateTime.Parse(readData["vdate"].ToString());
                                    reg1.Add(reg2.ToString("HH:mm:ss"));
                                    usekwh.Add(double.Parse(readData["kwh"].ToString()));
                                }
                            }


                            // Meters 5 to 9 and 3 add only values, no labels, so their values fall
                            // under meter 4's hours by position. They match hour for hour only
                            // when each meter has readings in the same hours.
                            sql1 = "select  DATE_FORMAT(F_DateTime,'%Y-%m-%d %H:00:00') as vdate ,round(max(F_EP)-min(F_EP),2) as kwh  from TB_Energy where F_DateTime between  '" + startd.ToString("yyyy-MM-dd HH:mm:ss") + "' and '" + endd.ToString("yyyy-MM-dd HH:mm:ss") + "' and F_Energy_Id = '5'  group by vdate desc ";

                            using (MySqlDataReader readData = SqlHelper.ExecuteReader(sql1))
                            {
                                while (readData.Read())
                                {

                                    usekwh2.Add(double.Parse(readData["kwh"].ToString()));

                                }
                            }


                            sql1 = "select  DATE_FORMAT(F_DateTime,'%Y-%m-%d %H:00:00') as vdate ,round(max(F_EP)-min(F_EP),2) as kwh  from TB_Energy where F_DateTime between  '" + startd.ToString("yyyy-MM-dd HH:mm:ss") + "' and '" + endd.ToString("yyyy-MM-dd HH:mm:ss") + "' and F_Energy_Id = '6'  group by vdate desc ";

                            using (MySqlDataReader readData = SqlHelper.ExecuteReader(sql1))
                            {
                                while (readData.Read())
                                {

                                    usekwh3.Add(double.Parse(readData["kwh"].ToString()));

                                }
                            }



                            sql1 = "select  DATE_FORMAT(F_DateTime,'%Y-%m-%d %H:00:00') as vdate ,round(max(F_EP)-min(F_EP),2) as kwh  from TB_Energy where F_DateTime between  '" + startd.ToString("yyyy-MM-dd HH:mm:ss") + "' and '" + endd.ToString("yyyy-MM-dd HH:mm:ss") + "' and F_Energy_Id = '7'  group by vdate desc ";

                            using (MySqlDataReader readData = SqlHelper.ExecuteReader(sql1))
                            {
                                while (readData.Read())
                                {

                                    usekwh4.Add(double.Parse(readData["kwh"].ToString()));

                                }
                            }

                            sql1 = "select  DATE_FORMAT(F_DateTime,'%Y-%m-%d %H:00:00') as vdate ,round(max(F_EP)-min(F_EP),2) as kwh  from TB_Energy where F_DateTime between  '" + startd.ToString("yyyy-MM-dd HH:mm:ss") + "' and '" + endd.ToString("yyyy-MM-dd HH:mm:ss") + "' and F_Energy_Id = '8'  group by vdate desc ";

                            using (MySqlDataReader readData = SqlHelper.ExecuteReader(sql1))
                            {
                                while (readData.Read())
                                {

                                    usekwh5.Add(double.Parse(readData["kwh"].ToString()));

                                }
                            }

                            sql1 = "select  DATE_FORMAT(F_DateTime,'%Y-%m-%d %H:00:00') as vdate ,round(max(F_EP)-min(F_EP),2) as kwh  from TB_Energy where F_DateTime between  '" + startd.ToString("yyyy-MM-dd HH:mm:ss") + "' and '" + endd.ToString("yyyy-MM-dd HH:mm:ss") + "' and F_Energy_Id = '9'  group by vdate desc ";

                            using (MySqlDataReader readData = SqlHelper.ExecuteReader(sql1))
                            {
                                while (readData.Read())
                                {

                                    usekwh6.Add(double.Parse(readData["kwh"].ToString()));

                                }
                            }

                            sql1 = "select  DATE_FORMAT(F_DateTime,'%Y-%m-%d %H:00:00') as vdate ,round(max(F_EP)-min(F_EP),2) as kwh  from TB_Energy where F_DateTime between  '" + startd.ToString("yyyy-MM-dd HH:mm:ss") + "' and '" + endd.ToString("yyyy-MM-dd HH:mm:ss") + "' and F_Energy_Id = '3'  group by vdate desc ";

                            using (MySqlDataReader readData = SqlHelper.ExecuteReader(sql1))
                            {
                                while (readData.Read())
                                {

                                    usekwh7.Add(double.Parse(readData["kwh"].ToString()));

                                }
                            }

                        }
                        #endregion
                        break;
                    // "0001": meters 11 to 17 go into series 1 to 7, and the hour axis comes from
                    // meter 11.
                    case "0001":

                        #region sqltton1
                        {
                            string sql1 = "select  DATE_FORMAT(F_DateTime,'%Y-%m-%d %H:00:00') as vdate ,round(max(F_EP)-min(F_EP),2) as kwh  from TB_Energy where F_DateTime between  '" + startd.ToString("yyyy-MM-dd HH:mm:ss") + "' and '" + endd.ToString("yyyy-MM-dd HH:mm:ss") + "' and F_Energy_Id = '11'  group by vdate desc ";

                            using (MySqlDataReader readData = SqlHelper.ExecuteReader(sql1))
                            {

                                while (readData.Read())
                                {
                                    DateTime reg2 = DateTime.Parse(readData["vdate"].ToString());
                                    reg1.Add(reg2.ToString("HH:mm:ss"));
                                    usekwh.Add(double.Parse(readData["kwh"].ToString()));
                                }
                            }


                            sql1 = "select  DATE_FORMAT(F_DateTime,'%Y-%m-%d %H:00:00') as vdate ,round(max(F_EP)-min(F_EP),2) as kwh  from TB_Energy where F_DateTime between  '" + startd.ToString("yyyy-MM-dd HH:mm:ss") + "' and '" + endd.ToString("yyyy-MM-dd HH:mm:ss") + "' and F_Energy_Id = '12'  group by vdate desc ";

                            using (MySqlDataReader readData = SqlHelper.ExecuteReader(sql1))
                            {
                                while (readData.Read())
                                {

                                    usekwh2.Add(double.Parse(readData["kwh"].ToString()));

                                }
                            }


                            sql1 = "select  DATE_FORMAT(F_DateTime,'%Y-%m-%d %H:00:00') as vdate ,round(max(F_EP)-min(F_EP),2) as kwh  from TB_Energy where F_DateTime between  '" + startd.ToString("yyyy-MM-dd HH:mm:ss") + "' and '" + endd.ToString("yyyy-MM-dd HH:mm:ss") + "' and F_Energy_Id = '13'  group by vdate desc ";

                            using (MySqlDataReader readData = SqlHelper.ExecuteReader(sql1))
                            {
                                while (readData.Read())
                                {

                                    usekwh3.Add(double.Parse(readData["kwh"].ToString()));

                                }
                            }



                            sql1 = "select  DATE_FORMAT(F_DateTime,'%Y-%m-%d %H:00:00') as vdate ,round(max(F_EP)-min(F_EP),2) as kwh  from TB_Energy where F_DateTime between  '" + startd.ToString("yyyy-MM-dd HH:mm:ss") + "' and '" + endd.ToString("yyyy-MM-dd HH:mm:ss") + "' and F_Energy_Id = '14'  group by vdate desc ";

                            using (MySqlDataReader readData = SqlHelper.ExecuteReader(sql1))
                            {
                                while (readData.Read())
                                {

                                    usekwh4.Add(double.Parse(readData["kwh"].ToString()));

                                }
                            }

                            sql1 = "select  DATE_FORMAT(F_DateTime,'%Y-%m-%d %H:00:00') as vdate ,round(max(F_EP)-min(F_EP),2) as kwh  from TB_Energy where F_DateTime between  '" + startd.ToString("yyyy-MM-dd HH:mm:ss") + "' and '" + endd.ToString("yyyy-MM-dd HH:mm:ss") + "' and F_Energy_Id = '15'  group by vdate desc ";

                            using (MySqlDataReader readData = SqlHelper.ExecuteReader(sql1))
                            {
                                while (readData.Read())
                                {

                                    usekwh5.Add(double.Parse(readData["kwh"].ToString()));

                                }
                            }

                            sql1 = "select  DATE_FORMAT(F_DateTime,'%Y-%m-%d %H:00:00') as vdate ,round(max(F_EP)-min(F_EP),2) as kwh  from TB_Energy where F_DateTime between  '" + startd.ToString("yyyy-MM-dd HH:mm:ss") + "' and '" + endd.ToString("yyyy-MM-dd HH:mm:ss") + "' and F_Energy_Id = '16'  group by vdate desc ";

                            using (MySqlDataReader readData = SqlHelper.ExecuteReader(sql1))
                            {
                                while (readData.Read())
                                {

                                    usekwh6.Add(double.Parse(readData["kwh"].ToString()));

                                }
                            }

                            sql1 = "select  DATE_FORMAT(F_DateTime,'%Y-%m-%d %H:00:00') as vdate ,round(max(F_EP)-min(F_EP),2) as kwh  from TB_Energy where F_DateTime between  '" + startd.ToString("yyyy-MM-dd HH:mm:ss") + "' and '" + endd.ToString("yyyy-MM-dd HH:mm:ss") + "' and F_Energy_Id = '17'  group by vdate desc ";

                            using (MySqlDataReader readData = SqlHelper.ExecuteReader(sql1))
                            {
                                while (readData.Read())
                                {

                                    usekwh7.Add(double.Parse(readData["kwh"].ToString()));

                                }
                            }

                        }
                        #endregion
                        break;
                    // "1100": the meter 1 query zero-fills series 3 to 7 and leaves series 2
                    // empty, which the meter 2 query below then fills.
                    case "1100":

                        #region sqltton1
                        {
                            string sql1 = "select  DATE_FORMAT(F_DateTime,'%Y-%m-%d %H:00:00') as vdate ,round(max(F_EP)-min(F_EP),2) as kwh  from TB_Energy where F_DateTime between  '" + startd.ToString("yyyy-MM-dd HH:mm:ss") + "' and '" + endd.ToString("yyyy-MM-dd HH:mm:ss") + "' and F_Energy_Id = '1'  group by vdate desc ";

                            using (MySqlDataReader readData = SqlHelper.ExecuteReader(sql1))
                            {
                                while (readData.Read())
                                {
                                    DateTime reg2 = DateTime.Parse(readData["vdate"].ToString());
                                    reg1.Add(reg2.ToString("HH:mm:ss"));
                                    usekwh.Add(double.Parse(readData["kwh"].ToString()));
                                    usekwh3.Add(0);
                                    usekwh4.Add(0);
                                    usekwh5.Add(0);
                                    usekwh6.Add(0);
                                    usekwh7.Add(0);
                                }
                            }


                            sql1 = "select  DATE_FORMAT(F_DateTime,'%Y-%m-%d %H:00:00') as vdate ,round(max(F_EP)-min(F_EP),2) as kwh  from TB_Energy where F_DateTime between  '" + startd.ToString("yyyy-MM-dd HH:mm:ss") + "' and '" + endd.ToString("yyyy-MM-dd HH:mm:ss") + "' and F_Energy_Id = '2'  group by vdate desc ";

                            using (MySqlDataReader readData = SqlHelper.ExecuteReader(sql1))
                            {

                                while (readData.Read())
                                {

                                    usekwh2.Add(double.Parse(readData["kwh"].ToString()));

                                }
                            }


                        }
                        #endregion
                        break;
                    // "1010": meter 1 in series 1 and meter 9 in series 3; series 2 and 4 to 7 are
                    // zero.
                    case "1010":


                        #region sqltton1
                        {
                            string sql1 = "select  DATE_FORMAT(F_DateTime,'%Y-%m-%d %H:00:00') as vdate ,round(max(F_EP)-min(F_EP),2) as kwh  from TB_Energy where F_DateTime between  '" + startd.ToString("yyyy-MM-dd HH:mm:ss") + "' and '" + endd.ToString("yyyy-MM-dd HH:mm:ss") + "' and F_Energy_Id = '1'  group by vdate desc ";

                            using (MySqlDataReader readData = SqlHelper.ExecuteReader(sql1))
                            {

                                while (readData.Read())
                                {
                                    DateTime reg2 = DateTime.Parse(readData["vdate"].ToString());
                                    reg1.Add(reg2.ToString("HH:mm:ss"));
                                    usekwh.Add(double.Parse(readData["kwh"].ToString()));
                                    usekwh2.Add(0);
                                    usekwh4.Add(0);
                                    usekwh5.Add(0);
                                    usekwh6.Add(0);
                                    usekwh7.Add(0);
                                }
                            }


                            sql1 = "select  DATE_FORMAT(F_DateTime,'%Y-%m-%d %H:00:00') as vdate ,round(max(F_EP)-min(F_EP),2) as kwh  from TB_Energy where F_DateTime between  '" + startd.ToString("yyyy-MM-dd HH:mm:ss") + "' and '" + endd.ToString("yyyy-MM-dd HH:mm:ss") + "' and F_Energy_Id = '9'  group by vdate desc ";

                            using (MySqlDataReader readData = SqlHelper.ExecuteReader(sql1))
                            {
                                while (readData.Read())
                                {
                                    usekwh3.Add(double.Parse(readData["kwh"].ToString()));

                                }
                            }

                        }
                        #endregion
                        break;
                    // "1001": meter 1 in series 1 and meter 17 in series 4; the other series are
                    // zero.
                    case "1001":

                        #region sqltton1
                        {
                            string sql1 = "select  DATE_FORMAT(F_DateTime,'%Y-%m-%d %H:00:00') as vdate ,round(max(F_EP)-min(F_EP),2) as kwh  from TB_Energy where F_DateTime between  '" + startd.ToString("yyyy-MM-dd HH:mm:ss") + "' and '" + endd.ToString("yyyy-MM-dd HH:mm:ss") + "' and F_Energy_Id = '1'  group by vdate desc ";

                            using (MySqlDataReader readData = SqlHelper.ExecuteReader(sql1))
                            {

                                while (readData.Read())
                                {
                                    DateTime reg2 = DateTime.Parse(readData["vdate"].ToString());
                                    reg1.Add(reg2.ToString("HH:mm:ss"));
                                    usekwh.Add(double.Parse(readData["kwh"].ToString()));
                                    usekwh2.Add(0);
                                    usekwh3.Add(0);
                                    usekwh5.Add(0);
                                    usekwh6.Add(0);
                                    usekwh7.Add(0);
                                }
                            }


                            sql1 = "select  DATE_FORMAT(F_DateTime,'%Y-%m-%d %H:00:00') as vdate ,round(max(F_EP)-min(F_EP),2) as kwh  from TB_Energy where F_DateTime between  '" + startd.ToString("yyyy-MM-dd HH:mm:ss") + "' and '" + endd.ToString("yyyy-MM-dd HH:mm:ss") + "' and F_Energy_Id = '17'  group by vdate desc ";

                            using (MySqlDataReader readData = SqlHelper.ExecuteReader(sql1))
                            {
                                while (readData.Read())
                                {
                                    usekwh4.Add(double.Parse(readData["kwh"].ToString()));

                                }
                            }


                        }
                        #endregion
                        break;
                    // "0110": the hour axis comes from meter 2 in series 2, with meter 9 in series
                    // 3.
                    case "0110":

                        #region sqltton1
                        {
                            string sql1 = "select  DATE_FORMAT(F_DateTime,'%Y-%m-%d %H:00:00') as vdate ,round(max(F_EP)-min(F_EP),2) as kwh  from TB_Energy where F_DateTime between  '" + startd.ToString("yyyy-MM-dd HH:mm:ss") + "' and '" + endd.ToString("yyyy-MM-dd HH:mm:ss") + "' and F_Energy_Id = '2'  group by vdate desc ";

                            using (MySqlDataReader readData = SqlHelper.ExecuteReader(sql1))
                            {

                                while (readData.Read())
                                {
                                    DateTime reg2 = DateTime.Parse(readData["vdate"].ToString());
                                    reg1.Add(reg2.ToString("HH:mm:ss"));
                                    usekwh2.Add(double.Parse(readData["kwh"].ToString()));
                                    usekwh.Add(0);
                                    usekwh4.Add(0);
                                    usekwh5.Add(0);
                                    usekwh6.Add(0);
                                    usekwh7.Add(0);

                                }
                            }


                            sql1 = "select  DATE_FORMAT(F_DateTime,'%Y-%m-%d %H:00:00') as vdate ,round(max(F_EP)-min(F_EP),2) as kwh  from TB_Energy where F_DateTime between  '" + startd.ToString("yyyy-MM-dd HH:mm:ss") + "' and '" + endd.ToString("yyyy-MM-dd HH:mm:ss") + "' and F_Energy_Id = '9'  group by vdate desc ";

                            using (MySqlDataReader readData = SqlHelper.ExecuteReader(sql1))
                            {
                                while (readData.Read())
                                {
                                    usekwh3.Add(double.Parse(readData["kwh"].ToString()));

                                }
                            }

                        }
                        #endregion
                        break;
                    // "0101": meter 2 in series 2 and meter 17 in series 4, with the axis from
                    // meter 2.
                    case "0101":

                        #region sqltton1
                        {
                            string sql1 = "select  DATE_FORMAT(F_DateTime,'%Y-%m-%d %H:00:00') as vdate ,round(max(F_EP)-min(F_EP),2) as kwh  from TB_Energy where F_DateTime between  '" + startd.ToString("yyyy-MM-dd HH:mm:ss") + "' and '" + endd.ToString("yyyy-MM-dd HH:mm:ss") + "' and F_Energy_Id = '2'  group by vdate desc ";

                            using (MySqlDataReader readData = SqlHelper.ExecuteReader(sql1))
                            {

                                while (readData.Read())
                                {
                                    DateTime reg2 = DateTime.Parse(readData["vdate"].ToString());
                                    reg1.Add(reg2.ToString("HH:mm:ss"));
                                    usekwh2.Add(double.Parse(readData["kwh"].ToString()));
                                    usekwh.Add(0);
                                    usekwh3.Add(0);
                                    usekwh5.Add(0);
                                    usekwh6.Add(0);
                                    usekwh7.Add(0);
                                }
                            }


                            sql1 = "select  DATE_FORMAT(F_DateTime,'%Y-%m-%d %H:00:00') as vdate ,round(max(F_EP)-min(F_EP),2) as kwh  from TB_Energy where F_DateTime between  '" + startd.ToString("yyyy-MM-dd HH:mm:ss") + "' and '" + endd.ToString("yyyy-MM-dd HH:mm:ss") + "' and F_Energy_Id = '17'  group by vdate desc ";

                            using (MySqlDataReader readData = SqlHelper.ExecuteReader(sql1))
                            {
                                while (readData.Read())
                                {
                                    usekwh4.Add(double.Parse(readData["kwh"].ToString()));

                                }
                            }

                        }
                        #endregion
                        break;
                    // "0011": the axis comes from meter 9 in series 3, with meter 17 in series 4;
                    // series 1, 2 and 5 to 7 are zero.
                    case "0011":

                        #region sqltton1
                        {
                            string sql1 = "select  DATE_FORMAT(F_DateTime,'%Y-%m-%d %H:00:00') as vdate ,round(max(F_EP)-min(F_EP),2) as kwh  from TB_Energy where F_DateTime between  '" + startd.ToString("yyyy-MM-dd HH:mm:ss") + "' and '" + endd.ToString("yyyy-MM-dd HH:mm:ss") + "' and F_Energy_Id = '9'  group by vdate desc ";

                            using (MySqlDataReader readData = SqlHelper.ExecuteReader(sql1))
                            {

                                while (readData.Read())
                                {
                                    DateTime reg2 = DateTime.Parse(readData["vdate"].ToString());
                                    reg1.Add(reg2.ToString("HH:mm:ss"));
                                    usekwh3.Add(double.Parse(readData["kwh"].ToString()));
                                    usekwh.Add(0);
                                    usekwh2.Add(0);
                                    usekwh5.Add(0);
                                    usekwh6.Add(0);
                                    usekwh7.Add(0);

                                }
                            }


                            sql1 = "select  DATE_FORMAT(F_DateTime,'%Y-%m-%d %H:00:00') as vdate ,round(max(F_EP)-min(F_EP),2) as kwh  from TB_Energy where F_DateTime between  '" + startd.ToString("yyyy-MM-dd HH:mm:ss") + "' and '" + endd.ToString("yyyy-MM-dd HH:mm:ss") + "' and F_Energy_Id = '17'  group by vdate desc ";

                            using (MySqlDataReader readData = SqlHelper.ExecuteReader(sql1))
                            {
                                while (readData.Read())
                                {
                                    usekwh4.Add(double.Parse(readData["kwh"].ToString()));

                                }
                            }

                        }
                        #endregion
                        break;
                    // "1110": meters 1, 2 and 9 in series 1 to 3, with the axis from meter 1.
                    case "1110":

                        #region sqltton1
                        {
                            string sql1 = "select  DATE_FORMAT(F_DateTime,'%Y-%m-%d %H:00:00') as vdate ,round(max(F_EP)-min(F_EP),2) as kwh  from TB_Energy where F_DateTime between  '" + startd.ToString("yyyy-MM-dd HH:mm:ss") + "' and '" + endd.ToString("yyyy-MM-dd HH:mm:ss") + "' and F_Energy_Id = '1'  group by vdate desc ";

                            using (MySqlDataReader readData = SqlHelper.ExecuteReader(sql1))
                            {

                                while (readData.Read())
                                {
                                    DateTime reg2 = DateTime.Parse(readData["vdate"].ToString());
                                    reg1.Add(reg2.ToString("HH:mm:ss"));
                                    usekwh.Add(double.Parse(readData["kwh"].ToString()));
                                    usekwh4.Add(0);
                                    usekwh5.Add(0);
                                    usekwh6.Add(0);
                                    usekwh7.Add(0);

                                }
                            }


                            sql1 = "select  DATE_FORMAT(F_DateTime,'%Y-%m-%d %H:00:00') as vdate ,round(max(F_EP)-min(F_EP),2) as kwh  from TB_Energy where F_DateTime between  '" + startd.ToString("yyyy-MM-dd HH:mm:ss") + "' and '" + endd.ToString("yyyy-MM-dd HH:mm:ss") + "' and F_Energy_Id = '2'  group by vdate desc ";

                            using (MySqlDataReader readData = SqlHelper.ExecuteReader(sql1))
                            {
                                while (readData.Read())
                                {
                                    usekwh2.Add(double.Parse(readData["kwh"].ToString()));

                                }
                            }


                            sql1 = "select  DATE_FORMAT(F_DateTime,'%Y-%m-%d %H:00:00') as vdate ,round(max(F_EP)-min(F_EP),2) as kwh  from TB_Energy where F_DateTime between  '" + startd.ToString("yyyy-MM-dd HH:mm:ss") + "' and '" + endd.ToString("yyyy-MM-dd HH:mm:ss") + "' and F_Energy_Id = '9'  group by vdate desc ";

                            using (MySqlDataReader readData = SqlHelper.ExecuteReader(sql1))
                            {
                                while (readData.Read())
                                {
                                    usekwh3.Add(double.Parse(readData["kwh"].ToString()));

                                }
                            }

                        }
                        #endregion
                        break;
                    // "1101": meters 1, 2 and 17 in series 1, 2 and 4; series 3 and 5 to 7 are
                    // zero.
                    case "1101":


                        #region sqltton1
                        {
                            string sql1 = "select  DATE_FORMAT(F_DateTime,'%Y-%m-%d %H:00:00') as vdate ,round(max(F_EP)-min(F_EP),2) as kwh  from TB_Energy where F_DateTime between  '" + startd.ToString("yyyy-MM-dd HH:mm:ss") + "' and '" + endd.ToString("yyyy-MM-dd HH:mm:ss") + "' and F_Energy_Id = '1'  group by vdate desc ";

                            using (MySqlDataReader readData = SqlHelper.ExecuteReader(sql1))
                            {
                                while (readData.Read())
                                {
                                    DateTime reg2 = DateTime.Parse(readData["vdate"].ToString());
                                    reg1.Add(reg2.ToString("HH:mm:ss"));
                                    usekwh.Add(double.Parse(readData["kwh"].ToString()));
                                    usekwh3.Add(0);
                                    usekwh5.Add(0);
                                    usekwh6.Add(0);
                                    usekwh7.Add(0);
                                }
                            }


                            sql1 = "select  DATE_FORMAT(F_DateTime,'%Y-%m-%d %H:00:00') as vdate ,round(max(F_EP)-min(F_EP),2) as kwh  from TB_Energy where F_DateTime between  '" + startd.ToString("yyyy-MM-dd HH:mm:ss") + "' and '" + endd.ToString("yyyy-MM-dd HH:mm:ss") + "' and F_Energy_Id = '2'  group by vdate desc ";

                            using (MySqlDataReader readData = SqlHelper.ExecuteReader(sql1))
                            {

                                while (readData.Read())
                                {

                                    usekwh2.Add(double.Parse(readData["kwh"].ToString()));

                                }
                            }


                            sql1 = "select  DATE_FORMAT(F_DateTime,'%Y-%m-%d %H:00:00') as vdate ,round(max(F_EP)-min(F_EP),2) as kwh  from TB_Energy where F_DateTime between  '" + startd.ToString("yyyy-MM-dd HH:mm:ss") + "' and '" + endd.ToString("yyyy-MM-dd HH:mm:ss") + "' and F_Energy_Id = '17'  group by vdate desc ";

                            using (MySqlDataReader readData = SqlHelper.ExecuteReader(sql1))
                            {
                                while (readData.Read())
                                {
                                    usekwh4.Add(double.Parse(readData["kwh"].ToString()));

                                }
                            }

                        }
                        #endregion
                        break;
                    // "1011": meters 1, 9 and 17 in series 1, 3 and 4; series 2 and 5 to 7 are
                    // zero.
                    case "1011":

                        #region sqltton1
                        {
                            string sql1 = "select  DATE_FORMAT(F_DateTime,'%Y-%m-%d %H:00:00') as vdate ,round(max(F_EP)-min(F_EP),2) as kwh  from TB_Energy where F_DateTime between  '" + startd.ToString("yyyy-MM-dd HH:mm:ss") + "' and '" + endd.ToString("yyyy-MM-dd HH:mm:ss") + "' and F_Energy_Id = '1'  group by vdate desc ";

                            using (MySqlDataReader readData = SqlHelper.ExecuteReader(sql1))
                            {
                                while (readData.Read())
                                {
                                    DateTime reg2 = DateTime.Parse(readData["vdate"].ToString());
                                    reg1.Add(reg2.ToString("HH:mm:ss"));
                                    usekwh.Add(double.Parse(readData["kwh"].ToString()));
                                    usekwh2.Add(0);
                                    usekwh5.Add(0);
                                    usekwh6.Add(0);
                                    usekwh7.Add(0);
                                }
                            }


                            sql1 = "select  DATE_FORMAT(F_DateTime,'%Y-%m-%d %H:00:00') as vdate ,round(max(F_EP)-min(F_EP),2) as kwh  from TB_Energy where F_DateTime between  '" + startd.ToString("yyyy-MM-dd HH:mm:ss") + "' and '" + endd.ToString("yyyy-MM-dd HH:mm:ss") + "' and F_Energy_Id = '9'  group by vdate desc ";

                            using (MySqlDataReader readData = SqlHelper.ExecuteReader(sql1))
                            {
                                while (readData.Read())
                                {
                                    usekwh3.Add(double.Parse(readData["kwh"].ToString()));

                                }
                            }


                            sql1 = "select  DATE_FORMAT(F_DateTime,'%Y-%m-%d %H:00:00') as vdate ,round(max(F_EP)-min(F_EP),2) as kwh  from TB_Energy where F_DateTime between  '" + startd.ToString("yyyy-MM-dd HH:mm:ss") + "' and '" + endd.ToString("yyyy-MM-dd HH:mm:ss") + "' and F_Energy_Id = '17'  group by vdate desc ";

                            using (MySqlDataReader readData = SqlHelper.ExecuteReader(sql1))
                            {
                                while (readData.Read())
                                {
                                    usekwh4.Add(double.Parse(readData["kwh"].ToString()));

                                }
                            }

                        }
                        #endregion
                        break;
                    // "0111": meters 2, 9 and 17 in series 2 to 4, with the axis from meter 2.
                    case "0111":

                        #region sqltton1
                        {
                            string sql1 = "select  DATE_FORMAT(F_DateTime,'%Y-%m-%d %H:00:00') as vdate ,round(max(F_EP)-min(F_EP),2) as kwh  from TB_Energy where F_DateTime between  '" + startd.ToString("yyyy-MM-dd HH:mm:ss") + "' and '" + endd.ToString("yyyy-MM-dd HH:mm:ss") + "' and F_Energy_Id = '2'  group by vdate desc ";

                            using (MySqlDataReader readData = SqlHelper.ExecuteReader(sql1))
                            {
                                while (readData.Read())
                                {
                                    DateTime reg2 = DateTime.Parse(readData["vdate"].ToString());
                                    reg1.Add(reg2.ToString("HH:mm:ss"));
                                    usekwh2.Add(double.Parse(readData["kwh"].ToString()));
                                    usekwh.Add(0);
                                    usekwh5.Add(0);
                                    usekwh6.Add(0);
                                    usekwh7.Add(0);
                                }
                            }


                            sql1 = "select  DATE_FORMAT(F_DateTime,'%Y-%m-%d %H:00:00') as vdate ,round(max(F_EP)-min(F_EP),2) as kwh  from TB_Energy where F_DateTime between  '" + startd.ToString("yyyy-MM-dd HH:mm:ss") + "' and '" + endd.ToString("yyyy-MM-dd HH:mm:ss") + "' and F_Energy_Id = '9'  group by vdate desc ";

                            using (MySqlDataReader readData = SqlHelper.ExecuteReader(sql1))
                            {
                                while (readData.Read())
                                {
                                    usekwh3.Add(double.Parse(readData["kwh"].ToString()));

                                }
                            }


                            sql1 = "select  DATE_FORMAT(F_DateTime,'%Y-%m-%d %H:00:00') as vdate ,round(max(F_EP)-min(F_EP),2) as kwh  from TB_Energy where F_DateTime between  '" + startd.ToString("yyyy-MM-dd HH:mm:ss") + "' and '" + endd.ToString("yyyy-MM-dd HH:mm:ss") + "' and F_Energy_Id = '17'  group by vdate desc ";

                            using (MySqlDataReader readData = SqlHelper.ExecuteReader(sql1))
                            {
                                while (readData.Read())
                                {
                                    usekwh4.Add(double.Parse(readData["kwh"].ToString()));

                                }
                            }

                        }
                        #endregion
                        break;
                    // "1111": meters 1, 2, 9 and 17 in series 1 to 4; series 5 to 7 are zero.
                    case "1111":

                        #region sqltton1
                        {
                            string sql1 = "select  DATE_FORMAT(F_DateTime,'%Y-%m-%d %H:00:00') as vdate ,round(max(F_EP)-min(F_EP),2) as kwh  from TB_Energy where F_DateTime between  '" + startd.ToString("yyyy-MM-dd HH:mm:ss") + "' and '" + endd.ToString("yyyy-MM-dd HH:mm:ss") + "' and F_Energy_Id = '1'  group by vdate desc ";

                            using (MySqlDataReader readData = SqlHelper.ExecuteReader(sql1))
                            {
                                while (readData.Read())
                                {
                                    DateTime reg2 = DateTime.Parse(readData["vdate"].ToString());
                                    reg1.Add(reg2.ToString("HH:mm:ss"));
                                    usekwh.Add(double.Parse(readData["kwh"].ToString()));
                                    usekwh5.Add(0);
                                    usekwh6.Add(0);
                                    usekwh7.Add(0);
                                }
                            }


                            sql1 = "select  DATE_FORMAT(F_DateTime,'%Y-%m-%d %H:00:00') as vdate ,round(max(F_EP)-min(F_EP),2) as kwh  from TB_Energy where F_DateTime between  '" + startd.ToString("yyyy-MM-dd HH:mm:ss") + "' and '" + endd.ToString("yyyy-MM-dd HH:mm:ss") + "' and F_Energy_Id = '2'  group by vdate desc ";

                            using (MySqlDataReader readData = SqlHelper.ExecuteReader(sql1))
                            {
                                while (readData.Read())
                                {
                                    usekwh2.Add(double.Parse(readData["kwh"].ToString()));

                                }
                            }


                            sql1 = "select  DATE_FORMAT(F_DateTime,'%Y-%m-%d %H:00:00') as vdate ,round(max(F_EP)-min(F_EP),2) as kwh  from TB_Energy where F_DateTime between  '" + startd.ToString("yyyy-MM-dd HH:mm:ss") + "' and '" + endd.ToString("yyyy-MM-dd HH:mm:ss") + "' and F_Energy_Id = '9'  group by vdate desc ";

                            using (MySqlDataReader readData = SqlHelper.ExecuteReader(sql1))
                            {
                                while (readData.Read())
                                {
                                    usekwh3.Add(double.Parse(readData["kwh"].ToString()));

                                }
                            }


                            sql1 = "select  DATE_FORMAT(F_DateTime,'%Y-%m-%d %H:00:00') as vdate ,round(max(F_EP)-min(F_EP),2) as kwh  from TB_Energy where F_DateTime between  '" + startd.ToString("yyyy-MM-dd HH:mm:ss") + "' and '" + endd.ToString("yyyy-MM-dd HH:mm:ss") + "' and F_Energy_Id = '17'  group by vdate desc ";

                            using (MySqlDataReader readData = SqlHelper.ExecuteReader(sql1))
                            {
                                while (readData.Read())
                                {
                                    usekwh4.Add(double.Parse(readData["kwh"].ToString()));

                                }
                            }

                        }
                        #endregion
                        break;

                    // Any other string adds no rows, so only the header row is returned.
                    default:
                        break;
                }




                // list 結束

                for (int i = 0; i < reg1.Count; i++)
                {
                    // Each row takes the same index from reg1 and from all seven series.
                    object[] d1 =
                    {
                        reg1[i],
                        usekwh[i],
                        usekwh2[i],
                        usekwh3[i],
                        usekwh4[i],
                        usekwh5[i],
                        usekwh6[i],
                        usekwh7[i]
                    };
                    chartData2.Add(d1);
                }



                // chartData2 holds the newest hour first, following the descending query, so
                // walking it backwards appends the oldest hour first. Example: hours 02, 01 and 00
                // in chartData2 give header, 00, 01, 02 in the result.
                for (int i = reg1.Count - 1; i >= 0; i--)
                {

                    chartData.Add(chartData2[i]);
                }


            }
            catch (Exception)
            {
            }
            return chartData;

        }
        /// <summary>
        /// Encodes the four checkboxes as a four-character string in box order, "1" for ticked, so
        /// ticking boxes 1 and 3 gives "1010". The string is stored in page3ckboxdate with a
        /// two-day expiry. GetChartData3 reads it on its next call and has a case for each of the
        /// sixteen possible strings.
        /// </summary>
        protected void Check_Clicked(Object sender, EventArgs e)
        {
            string v1 = "0";
            string v2 = "0";
            string v3 = "0";
            string v4 = "0";
            if (CheckBox1.Checked)
            {
                v1 = "1";
            }
            if (CheckBox2.Checked)
            {
                v2 = "1";
            }
            if (CheckBox3.Checked)
            {
                v3 = "1";

            }
            if (CheckBox4.Checked)
            {
                v4 = "1";

            }

            string flags = v1 + v2 + v3 + v4;
            // 寫入cookies 
            HttpCookie myCookie = new HttpCookie("page3ckboxdate");
            myCookie.Value = flags;
            myCookie.Expires = DateTime.Now.AddDays(2);
            Response.Cookies.Add(myCookie);
        }

        /// <summary>
        /// Maps a date's weekday to one character. DayOfWeek.ToString() gives the enum member
        /// names, which do not depend on culture, and all seven are listed, so the empty default is
        /// never returned.
        /// </summary>
        protected static string getChtWeek(DateTime inputDT)
        {
            string cWeek = "";

            switch (inputDT.DayOfWeek.ToString())
            {
                case "Monday": cWeek = "一"; break;
                case "Tuesday": cWeek = "二"; break;
                case "Wednesday": cWeek = "三"; break;
                case "Thursday": cWeek = "四"; break;
                case "Friday": cWeek = "五"; break;
                case "Saturday": cWeek = "六"; break;
                case "Sunday": cWeek = "日"; break;
            }

            return cWeek;
        }



        /// <summary>
        /// Reads the day from page3Labeldate and exports daily totals when optday is checked, or
        /// raw readings otherwise. A missing cookie makes myCookie null, and the exception is
        /// swallowed, so nothing is exported and the postback renders the page as usual.
        /// </summary>
        protected void lbexport_click(object sender, EventArgs e)
        {
            if (optday.Checked)
            {

                try
                {

                    var req = HttpContext.Current.Request;
                    var myCookie = req.Cookies["page3Labeldate"];
                    // A blank cookie value skips the export without an error.
                    if (!String.IsNullOrEmpty(myCookie.Value.Trim()))
                    {
                        string vdate = myCookie.Value;
                        // Parses the "yyyy-MM-dd HH:mm:ss" text written by Page_Load or
                        // Calendar1_SelectionChanged; a parse failure is swallowed like a missing
                        // cookie.
                        DateTime vdate2 = System.Convert.ToDateTime(vdate);

                        // The range runs from one month before the cookie day at midnight to the
                        // cookie day at 23:59:59. A cookie on the 15th at 13:00 gives the 15th of
                        // the previous month at 00:00:00 through the 15th at 23:59:59. AddMonths
                        // keeps the day number unless the earlier month is shorter, in which case
                        // it uses that month's last day.
                        ExportCSV(Context, "TB_Energy", "範例機構用電趨勢", vdate2.AddMonths(-1).ToString("yyyy-MM-dd 00:00:00"), vdate2.ToString("yyyy-MM-dd 23:59:59"));


                    }

                }
                catch
                {
                }




            }
            else
            {

                try
                {
                    var req = HttpContext.Current.Request;
                    var myCookie = req.Cookies["page3Labeldate"];
                    if (!String.IsNullOrEmpty(myCookie.Value.Trim()))
                    {
                        string vdate = myCookie.Value;
                        DateTime vdate2 = System.Convert.ToDateTime(vdate);

                        // Seven calendar days: from six days before the cookie day at midnight
                        // through the cookie day at 23:59:59.
                        ExportCSV2(Context, "TB_Energy", "範例機構用電趨勢", vdate2.AddDays(-6).ToString("yyyy-MM-dd 00:00:00"), vdate2.ToString("yyyy-MM-dd 23:59:59"));


                    }
                }
                catch
                {
                }


            }
        }





        /// <summary>
        /// Writes one CSV line per reading timestamp with each meter's F_Power value in its own
        /// column and sends it as a download. Each call writes its own temp file, named tableName
        /// plus "_" and a new Guid.
        /// </summary>
        private void ExportCSV2(HttpContext context, String tableName, String functinname, String sdate, String edate)
        {
            try
            {
                // MapPath with a relative name resolves against the requested page's folder, so
                // the file goes into a Temp folder beside this page. CreateDirectory does nothing
                // when the folder already exists.
                string path = context.Server.MapPath("Temp");
                try
                {
                    System.IO.Directory.CreateDirectory(path);
                }
                catch (Exception)
                {
                }

                // Chooses the path separator from the OS version text: any system whose version
                // string lacks "window" counts as Unix, and the same rule applies if reading the
                // version fails.
                bool isunix = true;
                try
                {
                    string os = System.Environment.OSVersion.VersionString;
                    isunix = !os.ToLower().Contains("window");
                }
                catch
                {
                    isunix = true;
                }
                string sep = "/";
                if (isunix)
                    sep = "/";
                else
                    sep = "\\";

                // Format "N" writes the Guid as 32 hex digits with no dashes, so each call writes
                // to its own file, and two exports never share one.
                string path2 = path + sep + tableName + "_" + Guid.NewGuid().ToString("N");
                string path3 = "/tmp" + sep + tableName;

                // File.Delete does nothing when the file is missing, and path2 is brand new, so
                // that delete normally has no effect. Any failure in either delete is ignored.
                try
                {
                    System.IO.File.Delete(path2);
                    System.IO.File.Delete(path3);
                }
                catch (Exception)
                {
                }


                // Gives one row per reading time and meter, carrying that reading's F_Power. The
                // line builder below needs all rows of one timestamp to arrive together, with
                // meter ids ascending.
                string sql3 = "Select F_DateTime as ia,F_Energy_Id  ,F_Power as kwhh FROM TB_Energy  where F_DateTime between   '" + sdate + "' and '" + edate + "'  group by ia,F_Energy_Id ";



                // dd holds one CSV line per timestamp, idnow indexes the line being built, and ccc
                // is the next meter column to write, running 1 to 9 and then 11 to 17.
                List<string> dd = new List<string>();
                int ccc = 1;
                int idnow = -1;

                string dateo = "";
                using (MySqlDataReader readData = SqlHelper.ExecuteReader(sql3))
                {
                    while (readData.Read())
                    {
                        //檢查日期

                        string v1 = readData["ia"].ToString();
                        // A new timestamp opens a new line starting with the time and resets ccc
                        // to column 1.
                        if (dateo != v1)
                        {
                            dateo = v1;
                            dd.Add(readData["ia"].ToString() + ",");
                            idnow++;
                            ccc = 1;
                        }



                        // Meters 10 and 18 have no column in the header and are skipped.
                        if (readData["F_Energy_Id"].ToString() != "10" && readData["F_Energy_Id"].ToString() != "18")
                        {

                            // Adds a blank cell for each meter id below this one that had no row,
                            // jumping from 9 to 11; ccc < 19 caps the padding. Example: rows for
                            // meters 1, 2 and 4 at time T give "T,v1,v2, ,v4,".
                            while (ccc < System.Convert.ToInt32(readData["F_Energy_Id"].ToString()) && ccc < 19 && readData["F_Energy_Id"].ToString() != "10" && readData["F_Energy_Id"].ToString() != "18")
                            {
                                dd[idnow] = dd[idnow] + " ,";
                                ccc++;
                                if (ccc == 10)
                                {
                                    ccc = 11;
                                }
                            }

                            dd[idnow] = dd[idnow] + readData["kwhh"].ToString() + ",";
                            ccc++;
                            // Jumping over 10 here means meter 11 follows meter 9 without a blank
                            // cell.
                            if (ccc == 10)
                            {
                                ccc = 11;
                            }
                        }
                    }
                }
                // A title line holding the range, then a header with the time column plus sixteen
                // meter columns (meters 1 to 9 and 11 to 17); each header cell after the first
                // begins with a tab.
                string he = "統計報表（每分）," + sdate + " - " + edate + "," + Environment.NewLine;
                he += "時間,\t台電總錶總用電(kw),\t熱泵用電(kw),\t插座電錶1F用電(kw),\t插座電錶2F用電(kw),\t插座電錶3F用電(kw),\t插座電錶4F用電(kw),\t插座電錶5F用電(kw),\t插座電錶6F用電(kw),\t插座電錶總用電(kw),\t電燈電錶1F用電(kw),\t電燈電錶2F用電(kw),\t電燈電錶3F用電(kw),\t電燈電錶4F用電(kw),\t電燈電錶5F用電(kw),\t電燈電錶6F用電(kw),\t電燈電錶總用電(kw),";
                string he5 = he + Environment.NewLine;
                for (int i = 0; i < dd.Count; i++)
                {

                    he5 = he5 + dd[i] + Environment.NewLine;
                }
                // Encoding.UTF8 writes a byte order mark before the text.
                System.IO.File.WriteAllText(path2, he5, Encoding.UTF8);
                context.Response.Buffer = true;
                // Clear drops any page output buffered so far, so the response carries only the
                // file.
                context.Response.Clear();
                context.Response.ContentType = "application/download";
                // The browser's file name is functinname, an underscore, the server time as
                // yyyyMMdd-HHmmss, and ".csv"; the Guid name on disk is not shown to the client.
                context.Response.AddHeader("Content-Disposition", "attachment;   filename=" + functinname + "_" + DateTime.Now.ToString("yyyyMMdd-HHmmss") + ".csv;");


                // TransmitFile streams the file from disk without reading it into memory first,
                // and Flush sends it before the request ends.
                context.Response.TransmitFile(path2);
                context.Response.Flush();
                // Mono now and then renders the page after End all the same: keep it out of the file.
                context.Response.SuppressContent = true;


            }
            catch (Exception)
            {
            }
            finally
            {
                // End in finally stops the request whether the export succeeded or not, so the
                // postback never goes on to render the page.
                context.Response.End();
            }

        }

        /// <summary>
        /// Writes one CSV line per day with each meter's use that day and sends it as a download.
        /// The server-side file is named tableName plus "_" and a new Guid, with no extension, and
        /// the browser file name is functinname plus the current time.
        /// </summary>
        private void ExportCSV(HttpContext context, String tableName, String functinname, String sdate, String edate)
        {
            try
            {
                // Same temp-file setup as ExportCSV2: a Temp folder beside the page, a separator
                // chosen from the OS, and a Guid-named file.
                string path = context.Server.MapPath("Temp");
                try
                {
                    System.IO.Directory.CreateDirectory(path);
                }catch (Exception)
                {
                }

                bool isunix = true;
                try
                {
                    string os = System.Environment.OSVersion.VersionString;
                    isunix = !os.ToLower().Contains("window");
                }
                catch
                {
                    isunix = true;
                }
                string sep = "/";
                if (isunix)
                    sep = "/";
                else
                    sep = "\\";

                string path2 = path + sep + tableName + "_" + Guid.NewGuid().ToString("N");
                string path3 = "/tmp" + sep + tableName;

                try
                {
                    System.IO.File.Delete(path2);
                    System.IO.File.Delete(path3);
                }
                catch (Exception)
                {
                }

           
                // Gives one row per meter per day: that day's MAX(F_EP) minus MIN(F_EP), rounded
                // to two places. Readings of zero or below are left out, so they can never be a
                // day's minimum. Rows are grouped by meter before day, so a day's line is built up
                // across many rows. The padding below needs each day's meters to arrive in
                // ascending id order.
                string sql3 = "Select DATE_FORMAT(F_DateTime,'%Y-%m-%d') as ia,F_Energy_Id  ,ROUND(max(F_EP)-min(F_EP),2) as kwhh FROM TB_Energy  where F_DateTime between   '" + sdate + "' and '" + edate + "' and F_EP > 0  group by F_Energy_Id ,ia";

                List<string> dd = new List<string>();
                    using (MySqlDataReader readData = SqlHelper.ExecuteReader(sql3))
                    {
                        while (readData.Read())
                        {


                        // gotit and gotid record whether a line for this day already exists, and
                        // where it is.
                        bool gotit = false;
                        int gotid = -1;
                       
                        
                        // Finds the day's line by its leading date text. Values are appended in
                        // arrival order; a meter with no row on some day leaves a blank cell, so
                        // each value stays under its own header column (meters 11 to 17 follow 9).
                        for (int p = 0; p < dd.Count; p++)
                        {
                     
                            if (   dd[p].StartsWith(readData["ia"].ToString())   )
                            {
                                gotit = true;
                                gotid = p;
                       
                            }


                            
                        }


                        if (readData["F_Energy_Id"].ToString() != "10" && readData["F_Energy_Id"].ToString() != "18")
                        {





                            // column is the 1-based CSV column: ids 1 to 9 map to 1 to 9, and ids
                            // 11 to 17 map to 10 to 16, matching the header.
                            int column = System.Convert.ToInt32(readData["F_Energy_Id"].ToString());
                            column = column < 10 ? column : column - 1;
                            // filled counts the value cells already on the line. "D,v1,v2," splits
                            // into four parts; dropping the date and the trailing empty part
                            // leaves 2. Meter 4 on that line has column 4 and gets one blank pad,
                            // giving "D,v1,v2, ,v4,".
                            int filled = gotit ? dd[gotid].Split(',').Length - 2 : 0;
                            // Math.Max keeps the pad at zero when filled already reaches the
                            // column, and the value then goes straight after the last cell.
                            string pad = string.Concat(Enumerable.Repeat(" ,", Math.Max(0, column - 1 - filled)));

                            // A new day starts its line with the date; if meter 3 arrives first,
                            // the line is "D, , ,v3,".
                            if (gotit)
                            {
                                //有重複 就修改

                                dd[gotid] = dd[gotid] + pad + readData["kwhh"].ToString() + ",";


                            }
                            else
                            {
                                //沒有重複==新增

                                dd.Add(readData["ia"].ToString()  + "," + pad + readData["kwhh"].ToString() + ",");


                              
                            }
                        }



                    }
                    }



            

                // A title line holding the range, then the date column plus sixteen meter columns
                // in kWh, in the same meter order as the column numbers computed above.
                string aa = "統計報表（每日）," + sdate + " - " + edate + "," + Environment.NewLine;
                aa += "日期,\t台電總錶總用電(kwh),\t熱泵用電(kwh),\t插座電錶1F用電(kwh),\t插座電錶2F用電(kwh),\t插座電錶3F用電(kwh),\t插座電錶4F用電(kwh),\t插座電錶5F用電(kwh),\t插座電錶6F用電(kwh),\t插座電錶總用電(kwh),\t電燈電錶1F用電(kwh),\t電燈電錶2F用電(kwh),\t電燈電錶3F用電(kwh),\t電燈電錶4F用電(kwh),\t電燈電錶5F用電(kwh),\t電燈電錶6F用電(kwh),\t電燈電錶總用電(kwh),";

                string aa5 = aa + Environment.NewLine;
       

                for (int i = 0; i < dd.Count; i++)
                {
                    // Lines stay in the order their days first appeared in the query result; dd is
                    // never sorted.
                    aa5 = aa5 + dd[i] + Environment.NewLine;
                }
               
                System.IO.File.WriteAllText(path2, aa5, Encoding.UTF8);
                context.Response.Buffer = true;
                context.Response.Clear();
                context.Response.ContentType = "application/download";
                context.Response.AddHeader("Content-Disposition", "attachment;   filename=" + functinname + "_" + DateTime.Now.ToString("yyyyMMdd-HHmmss") + ".csv;");

         
                context.Response.TransmitFile(path2);
                context.Response.Flush();
                // Mono now and then renders the page after End all the same: keep it out of the file.
                context.Response.SuppressContent = true;


            }
            catch (Exception)
            {
            }
            finally
            {
                // As in ExportCSV2, End in finally ends the request after the download or after a
                // failure, so the page itself is never rendered.
                context.Response.End();
            }

        }








    }
}
