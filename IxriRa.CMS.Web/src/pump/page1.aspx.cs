/*
 * Fills an ASP.NET Web Forms dashboard with per-meter electricity figures and the latest alarms,
 * all read from MySQL through SqlHelper.ExecuteReader. restate writes today's, month-to-date and
 * previous-month kWh for sixteen meter ids, then asks countmoney for each meter's cost so far
 * today and for the whole of yesterday, and shows the difference as a sign plus an amount.
 * countmoney splits a day into time-of-use windows chosen by getChtWeek's weekday string, prices
 * each window's kWh with a summer or non-summer rate from one TB_Set row, and sums the rounded
 * results. restate2 separately fills three alarm rows. Page_Load runs both, while Timer1, Timer2
 * and the lbup button each rerun one of them.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using IxriRa.CMS.Kernel.DataAccess;

namespace IxriRa.CMS.Web.pump
{
    public partial class page1 : System.Web.UI.Page
    {
        /// <summary>
        /// Runs on every request, postbacks included, as nothing here checks IsPostBack; a Timer1
        /// tick or lbup click therefore runs restate twice in one request, once here and once in
        /// its own handler.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            restate();
            restate2();
        }
        /// <summary>
        /// Refreshes only the energy and cost labels; restate also resets Timer1.Interval on each
        /// run, which keeps the tick period at 15 minutes.
        /// </summary>
        protected void Timer1_Tick(object sender, EventArgs e)
        {
            restate();
        }
        /// <summary>
        /// Refreshes only the three alarm rows, leaving the energy and cost labels as they were.
        /// </summary>
        protected void Timer2_Tick(object sender, EventArgs e)
        {
            restate2();
        }
        /// <summary>
        /// 異常狀況
        /// </summary>
        protected void restate2()
        {
            // Counts rows read so far and so picks which of the three numbered label sets receives
            // the current row.
            int loop = 0;
            // Any database or read error is swallowed, so label sets already filled in this call
            // keep their new text and the rest stay unchanged.
            try
            {
                // Ordering by F_ALARMDateTime descending with limit 3 puts the newest alarm in set
                // 1 and the third newest in set 3. The using block disposes the reader even when a
                // read throws.
                using (MySql.Data.MySqlClient.MySqlDataReader sr = SqlHelper.ExecuteReader("select * from TB_ALARM order by F_ALARMDateTime desc limit 3", false))
                {
                    // With fewer than three alarm rows the loop simply ends and the later label
                    // sets keep whatever text they already had.
                    while (sr.Read())
                    {
                        loop++;
                        // The three ifs are independent but at most one matches a given row, since
                        // loop takes each value once.
                        if (loop == 1)
                        {
                            alarmtime1.Text = sr["F_ALARMDateTime"].ToString();
                            checktime1.Text = sr["F_CHECKDateTime"].ToString();
                            // The state label gets the same fixed text for every row rather than a
                            // table value, while check time and checker are read from the row; a
                            // NULL column shows as empty text.
                            state1.Text = "異常";
                            checker1.Text = sr["F_CHECKUser"].ToString();
                        }
                        if (loop == 2)
                        {
                            alarmtime2.Text = sr["F_ALARMDateTime"].ToString();
                            checktime2.Text = sr["F_CHECKDateTime"].ToString();
                            state2.Text = "異常";
                            checker2.Text = sr["F_CHECKUser"].ToString();
                        }
                        if (loop == 3)
                        {
                            alarmtime3.Text = sr["F_ALARMDateTime"].ToString();
                            checktime3.Text = sr["F_CHECKDateTime"].ToString();
                            state3.Text = "異常";
                            checker3.Text = sr["F_CHECKUser"].ToString();
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// 數據更新
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void lbup_click(object sender, EventArgs e)
        {
            // Manual refresh of the energy and cost labels; alarms are also refreshed on this
            // postback because Page_Load runs restate2.
            restate();
        } 
        /// <summary>
        /// 計算今天截止目前消費
        /// </summary>
        /// <param name="vdate"></param>
        /// <param name="whichone"></param>
        /// <returns></returns>
        protected int countmoney(DateTime vdate,string whichone)
        {

            // Year, month and day come from vdate so every window built below lies on vdate's own
            // calendar day.
            int yearint = Convert.ToInt32(vdate.ToString("yyyy"));
            bool isSummer = false;
            // Summer is the half-open range from June 1 00:00 to October 1 00:00 of vdate's year:
            // September 30 at 23:59 counts as summer, October 1 at 00:00 does not.
            DateTime mindate = new DateTime(yearint, 6, 1, 0, 0, 0);
            DateTime maxdate = new DateTime(yearint, 10, 1, 0, 0, 0);

            if (vdate >= mindate && vdate < maxdate)
            {
                isSummer = true;
            }

            int increaseint = 0;
            // The returned string picks the tariff layout: the Sunday string gives one all-day
            // window, the Saturday string three windows, and any other value, weekdays included,
            // the three weekday windows with their own rate columns.
            string weekstr = getChtWeek(vdate);

            int monthint = Convert.ToInt32(vdate.ToString("MM"));
            int dayint = Convert.ToInt32(vdate.ToString("dd"));

            // Per-window accumulators: each first holds the window's kWh and, in the Saturday and
            // weekday branches, is then overwritten with its rounded cost; each stays 0 if its
            // window is skipped or its code throws before assignment.
            double halfdaydouble = 0;
            double physicalday = 0;
            double peakday = 0;
            if (weekstr == "日")
            {
                try
                {
                    // Sunday uses a single window from midnight to 23:59:59, so the whole day is
                    // priced at one rate.
                    DateTime todate = new DateTime(yearint, monthint, dayint, 0, 0, 0);
                    DateTime totoday = new DateTime(yearint, monthint, dayint, 23, 59, 59);
                    // Clamps the window end to vdate so a call for today covers readings only up
                    // to now; for yesterday at 23:59:59 nothing changes because vdate is not
                    // earlier than the end.
                    if (vdate < totoday)
                    {
                        totoday = vdate;
                    }


                    // The meter id is passed as a parameter while the two timestamps are
                    // concatenated as 'yyyy-MM-dd HH:mm:ss' text. Without GROUP BY the aggregate
                    // returns one row even when no reading matches, and then MAX and MIN are NULL.
                    using (MySql.Data.MySqlClient.MySqlDataReader sr = SqlHelper.ExecuteReader("   select F_Energy_Id, MAX(F_EP), MIN(F_EP) from TB_Energy where F_DateTime between  '" + todate.ToString("yyyy-MM-dd HH:mm:ss") + "' and '" + totoday.ToString("yyyy-MM-dd HH:mm:ss") + "' and F_Energy_Id = @whichone", false, new MySql.Data.MySqlClient.MySqlParameter("@whichone", whichone)))
                    {
                        if (sr.Read())
                        {
                            // Window kWh is the spread between the largest and smallest cumulative
                            // reading inside it. NULL aggregates come back as DBNull, whose text
                            // is empty, so double.Parse throws and the catch leaves the result at
                            // 0.
                            double maxdouble = double.Parse(sr["MAX(F_EP)"].ToString());
                            double mindouble = double.Parse(sr["MIN(F_EP)"].ToString());
                            halfdaydouble = maxdouble - mindouble;

                            double moneyperkwh = 0;
                            // The TB_Set row with vindex '1' supplies all rates: txt1_N columns in
                            // summer, txt2_N otherwise, with N fixed per day type and window. If
                            // that row is missing the rate stays 0 and so does the cost.
                            using (MySql.Data.MySqlClient.MySqlDataReader moneyr = SqlHelper.ExecuteReader(" select * from TB_Set where  vindex = '1' ", false))
                            {
                                if (moneyr.Read())
                                {
                                    if (isSummer)
                                        moneyperkwh = Convert.ToDouble(moneyr["txt1_11"].ToString());
                                    else
                                        moneyperkwh = Convert.ToDouble(moneyr["txt2_11"].ToString());
                                }
                            }
                            // Convert.ToInt32 rounds to the nearest integer with midpoints going
                            // to even: rate 2.5 times 10.3 kWh is 25.75 and becomes 26, while 12.5
                            // becomes 12.
                            increaseint = Convert.ToInt32(moneyperkwh * halfdaydouble);
                        }
                    }
                }
                catch
                {

                }
            }
            else if (weekstr == "六")
            {
                try
                {
                    // Saturday middle window, 07:30 to 22:30, priced with column 8 of the chosen
                    // pair.
                    DateTime todate = new DateTime(yearint, monthint, dayint, 7, 30, 0);
                    DateTime totoday = new DateTime(yearint, monthint, dayint, 22, 30, 0);
                    // Saturday has no vdate > todate guard; before 07:30 the clamped BETWEEN range
                    // runs backwards, matches nothing, and the NULL aggregates make this part 0
                    // through the catch.
                    if (vdate < totoday)
                    {
                        totoday = vdate;
                    }


                    using (MySql.Data.MySqlClient.MySqlDataReader sr = SqlHelper.ExecuteReader("   select F_Energy_Id, MAX(F_EP), MIN(F_EP) from TB_Energy where F_DateTime between  '" + todate.ToString("yyyy-MM-dd HH:mm:ss") + "' and '" + totoday.ToString("yyyy-MM-dd HH:mm:ss") + "' and F_Energy_Id = @whichone", false, new MySql.Data.MySqlClient.MySqlParameter("@whichone", whichone)))
                    {
                        if (sr.Read())
                        {
                            double maxdouble = double.Parse(sr["MAX(F_EP)"].ToString());
                            double mindouble = double.Parse(sr["MIN(F_EP)"].ToString());
                            halfdaydouble = maxdouble - mindouble;

                            double moneyperkwh = 0;
                            using (MySql.Data.MySqlClient.MySqlDataReader moneyr = SqlHelper.ExecuteReader(" select * from TB_Set where  vindex = '1' ", false))
                            {
                                if (moneyr.Read())
                                {
                                    if (isSummer)
                                        moneyperkwh = double.Parse(moneyr["txt1_8"].ToString());
                                    else
                                        moneyperkwh = double.Parse(moneyr["txt2_8"].ToString());
                                }
                            }

                            // The cost is rounded here and stored back in the same variable, so
                            // the Convert.ToInt32 applied before adding it changes nothing
                            // further.
                            halfdaydouble = Convert.ToInt32(moneyperkwh * halfdaydouble);
                        }
                    }
                }
                catch
                {

                }
                // Added after the try, so a window whose code threw still contributes the
                // variable's current value, 0 when nothing was assigned.
                increaseint += Convert.ToInt32(halfdaydouble);
                try
                {
                    // Saturday early window, midnight to 07:30, priced with column 9; both BETWEEN
                    // ends are inclusive, so a reading stamped exactly 07:30:00 falls in this
                    // window and in the middle one.
                    DateTime todate = new DateTime(yearint, monthint, dayint, 0, 0, 0);
                    DateTime totoday = new DateTime(yearint, monthint, dayint, 7, 30, 0);
                    if (vdate < totoday)
                    {
                        totoday = vdate;
                    }

                    using (MySql.Data.MySqlClient.MySqlDataReader sr = SqlHelper.ExecuteReader("   select F_Energy_Id, MAX(F_EP), MIN(F_EP) from TB_Energy where F_DateTime between  '" + todate.ToString("yyyy-MM-dd HH:mm:ss") + "' and '" + totoday.ToString("yyyy-MM-dd HH:mm:ss") + "' and F_Energy_Id = @whichone", false, new MySql.Data.MySqlClient.MySqlParameter("@whichone", whichone)))
                    {
                        if (sr.Read())
                        {
                            double maxdouble = double.Parse(sr["MAX(F_EP)"].ToString());
                            double mindouble = double.Parse(sr["MIN(F_EP)"].ToString());
                            physicalday = maxdouble - mindouble;

                            double moneyperkwh = 0;
                            using (MySql.Data.MySqlClient.MySqlDataReader moneyr = SqlHelper.ExecuteReader(" select * from TB_Set where  vindex = '1' ", false))
                            {
                                if (moneyr.Read())
                                {
                                    if (isSummer)
                                        moneyperkwh = double.Parse(moneyr["txt1_9"].ToString());
                                    else
                                        moneyperkwh = double.Parse(moneyr["txt2_9"].ToString());
                                }
                            }

                            physicalday = Convert.ToInt32(moneyperkwh * physicalday);
                        }
                    }
                }
                catch
                {

                }
                increaseint += Convert.ToInt32(physicalday);
                try
                {
                    // Saturday late window, 22:30 to 23:59:59, priced with column 10; at any time
                    // before 22:30 the range is reversed and this part is 0.
                    DateTime todate = new DateTime(yearint, monthint, dayint, 22, 30, 0);
                    DateTime totoday = new DateTime(yearint, monthint, dayint, 23, 59, 59);
                    if (vdate < totoday)
                    {
                        totoday = vdate;
                    }

                    using (MySql.Data.MySqlClient.MySqlDataReader sr = SqlHelper.ExecuteReader("   select F_Energy_Id, MAX(F_EP), MIN(F_EP) from TB_Energy where F_DateTime between  '" + todate.ToString("yyyy-MM-dd HH:mm:ss") + "' and '" + totoday.ToString("yyyy-MM-dd HH:mm:ss") + "' and F_Energy_Id = @whichone", false, new MySql.Data.MySqlClient.MySqlParameter("@whichone", whichone)))
                    {
                        if (sr.Read())
                        {
                            double maxdouble = double.Parse(sr["MAX(F_EP)"].ToString());
                            double mindouble = double.Parse(sr["MIN(F_EP)"].ToString());
                            peakday = maxdouble - mindouble;

                            double moneyperkwh = 0;
                            using (MySql.Data.MySqlClient.MySqlDataReader moneyr = SqlHelper.ExecuteReader(" select * from TB_Set where  vindex = '1' ", false))
                            {
                                if (moneyr.Read())
                                {
                                    if (isSummer)
                                        moneyperkwh = double.Parse(moneyr["txt1_10"].ToString());
                                    else
                                        moneyperkwh = double.Parse(moneyr["txt2_10"].ToString());
                                }
                            }

                            peakday = Convert.ToInt32(moneyperkwh * peakday);
                        }
                    }
                }
                catch
                {

                }
                // The Saturday total is the sum of three separately rounded window costs, e.g. at
                // 10:00 a middle cost of 26, an early cost of 8 and a late cost of 0 give 34.
                increaseint += Convert.ToInt32(peakday);
            }
            else
            {
                // Reached for Monday to Friday; unlike Saturday, each window here checks that
                // vdate is after its start before querying at all.
                try
                {
                    // Weekday middle window, 07:30 to 22:30, priced with column 5; the same
                    // clamp-then-guard pattern repeats for all three weekday windows.
                    DateTime todate = new DateTime(yearint, monthint, dayint, 7, 30, 0);
                    DateTime totoday = new DateTime(yearint, monthint, dayint, 22, 30, 0);
                    if (vdate < totoday)
                    {
                        totoday = vdate;
                    }
                    // Skips the query entirely when vdate is not after the window start, so at
                    // 06:00 this window contributes 0 without touching the database.
                    if (vdate > todate)
                    {
                        using (MySql.Data.MySqlClient.MySqlDataReader sr = SqlHelper.ExecuteReader("   select F_Energy_Id, MAX(F_EP), MIN(F_EP) from TB_Energy where F_DateTime between  '" + todate.ToString("yyyy-MM-dd HH:mm:ss") + "' and '" + totoday.ToString("yyyy-MM-dd HH:mm:ss") + "' and F_Energy_Id = @whichone", false, new MySql.Data.MySqlClient.MySqlParameter("@whichone", whichone)))
                        {
                            if (sr.Read())
                            {
                                double maxdouble = double.Parse(sr["MAX(F_EP)"].ToString());
                                double mindouble = double.Parse(sr["MIN(F_EP)"].ToString());
                                halfdaydouble = maxdouble - mindouble;

                                double moneyperkwh = 0;
                                using (MySql.Data.MySqlClient.MySqlDataReader moneyr = SqlHelper.ExecuteReader(" select * from TB_Set where  vindex = '1' ", false))
                                {
                                    if (moneyr.Read())
                                    {
                                        if (isSummer)
                                            moneyperkwh = double.Parse(moneyr["txt1_5"].ToString());
                                        else
                                            moneyperkwh = double.Parse(moneyr["txt2_5"].ToString());
                                    }
                                }
                                halfdaydouble = Convert.ToInt32(moneyperkwh * halfdaydouble);

                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
                increaseint += Convert.ToInt32(halfdaydouble);
                try
                {
                    // Weekday early window, midnight to 07:30, priced with column 6; at 06:00 it
                    // is clamped to 00:00 through 06:00.
                    DateTime todate = new DateTime(yearint, monthint, dayint, 0, 0, 0);
                    DateTime totoday = new DateTime(yearint, monthint, dayint, 7, 30, 0);
                    if (vdate < totoday)
                    {
                        totoday = vdate;
                    }
                    if (vdate > todate)
                    {

                        using (MySql.Data.MySqlClient.MySqlDataReader sr = SqlHelper.ExecuteReader("   select F_Energy_Id, MAX(F_EP), MIN(F_EP) from TB_Energy where F_DateTime between  '" + todate.ToString("yyyy-MM-dd HH:mm:ss") + "' and '" + totoday.ToString("yyyy-MM-dd HH:mm:ss") + "' and F_Energy_Id = @whichone", false, new MySql.Data.MySqlClient.MySqlParameter("@whichone", whichone)))
                        {
                            if (sr.Read())
                            {
                                double maxdouble = double.Parse(sr["MAX(F_EP)"].ToString());
                                double mindouble = double.Parse(sr["MIN(F_EP)"].ToString());
                                physicalday = maxdouble - mindouble;

                                double moneyperkwh = 0;
                                using (MySql.Data.MySqlClient.MySqlDataReader moneyr = SqlHelper.ExecuteReader(" select * from TB_Set where  vindex = '1' ", false))
                                {
                                    if (moneyr.Read())
                                    {
                                        if (isSummer)
                                            moneyperkwh = double.Parse(moneyr["txt1_6"].ToString());
                                        else
                                            moneyperkwh = double.Parse(moneyr["txt2_6"].ToString());
                                    }
                                }

                                physicalday = Convert.ToInt32(moneyperkwh * physicalday);
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
                increaseint += Convert.ToInt32(physicalday);
                try
                {
                    // Weekday late window starting at 22:30, priced with column 7.
                    DateTime todate = new DateTime(yearint, monthint, dayint, 22, 30, 0);
                    // The weekday late window ends at 23:59:59, as Saturday's and Sunday's do.
                    DateTime totoday = new DateTime(yearint, monthint, dayint, 23, 59, 59);
                    if (vdate < totoday)
                    {
                        totoday = vdate;
                    }
                    // Before 22:30 on the current day this is false and peakday stays 0; for
                    // yesterday at 23:59:59 it always passes.
                    if (vdate > todate)
                    {

                        using (MySql.Data.MySqlClient.MySqlDataReader sr = SqlHelper.ExecuteReader("   select F_Energy_Id, MAX(F_EP), MIN(F_EP) from TB_Energy where F_DateTime between  '" + todate.ToString("yyyy-MM-dd HH:mm:ss") + "' and '" + totoday.ToString("yyyy-MM-dd HH:mm:ss") + "' and F_Energy_Id = @whichone", false, new MySql.Data.MySqlClient.MySqlParameter("@whichone", whichone)))
                        {
                            if (sr.Read())
                            {
                                double maxdouble = double.Parse(sr["MAX(F_EP)"].ToString());
                                double mindouble = double.Parse(sr["MIN(F_EP)"].ToString());
                                peakday = maxdouble - mindouble;

                                double moneyperkwh = 0;
                                using (MySql.Data.MySqlClient.MySqlDataReader moneyr = SqlHelper.ExecuteReader(" select * from TB_Set where  vindex = '1' ", false))
                                {
                                    if (moneyr.Read())
                                    {
                                        if (isSummer)
                                            moneyperkwh = double.Parse(moneyr["txt1_7"].ToString());
                                        else
                                            moneyperkwh = double.Parse(moneyr["txt2_7"].ToString());
                                    }
                                }

                                peakday = Convert.ToInt32(moneyperkwh * peakday);
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
                // Same sum of separately rounded window costs as Saturday, only with rate columns
                // 5, 6 and 7.
                increaseint += Convert.ToInt32(peakday);
            }
            // Whole-unit cost of meter whichone on vdate's day up to vdate, 0 when every window is
            // skipped or fails. Weekday example at 10:00: middle window 26 plus early window 8
            // plus skipped late window 0 returns 34.
            return increaseint;
        }

        /// <summary>
        /// 數據背景執行
        /// </summary>
        protected void restate()
        {
            // Uses server local time; each query below reads DateTime.Now again, so its bounds can
            // be slightly later than this stamp.
            Labelupdt.Text = System.DateTime.Now.ToString("yyyy-MM-dd: HH:mm");
            // 900000 ms is 15 minutes; set on every refresh, overriding whatever interval Timer1
            // had before.
            Timer1.Interval = 900000;



            //目前用電度數
            try
            {
                // Today's kWh per meter: all readings from local midnight to now, grouped by
                // F_Energy_Id, each meter's usage being MAX minus MIN of its cumulative F_EP.
                using (MySql.Data.MySqlClient.MySqlDataReader sr = SqlHelper.ExecuteReader("   select F_Energy_Id, MAX(F_EP), MIN(F_EP) from TB_Energy where F_DateTime between  '" + DateTime.Now.ToString("yyyy-MM-dd ") + "00:00:00' and '" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "' group by F_Energy_Id ", false))
                {
                    // A meter with no readings in the range yields no row, so its label keeps its
                    // previous text.
                    while (sr.Read())
                    {
                        // If a NULL value makes parsing throw, the catch ends the whole loop, and
                        // meters in later rows are not updated on this refresh.
                        double maxdouble = double.Parse(sr["MAX(F_EP)"].ToString());
                        double mindouble = double.Parse(sr["MIN(F_EP)"].ToString());
                        // Meter ids map to label numbers out of order: ids 1 and 2 go to labels 1
                        // and 2, id 9 to label 3, ids 3 to 8 to labels 4 to 9, id 17 to label 10
                        // and ids 11 to 16 to labels 11 to 16; id 10 has no label. The same map
                        // repeats in the two queries below and the countmoney calls and must stay
                        // in step. Values show two decimals, 123.456 as 123.46.
                        if (sr["F_Energy_Id"].ToString() == "1") tkwh1.Text = (maxdouble - mindouble).ToString("F2");
                        if (sr["F_Energy_Id"].ToString() == "2") tkwh2.Text = (maxdouble - mindouble).ToString("F2");
                        if (sr["F_Energy_Id"].ToString() == "9") tkwh3.Text = (maxdouble - mindouble).ToString("F2");
                        if (sr["F_Energy_Id"].ToString() == "3") tkwh4.Text = (maxdouble - mindouble).ToString("F2");
                        if (sr["F_Energy_Id"].ToString() == "4") tkwh5.Text = (maxdouble - mindouble).ToString("F2");
                        if (sr["F_Energy_Id"].ToString() == "5") tkwh6.Text = (maxdouble - mindouble).ToString("F2");
                        if (sr["F_Energy_Id"].ToString() == "6") tkwh7.Text = (maxdouble - mindouble).ToString("F2");
                        if (sr["F_Energy_Id"].ToString() == "7") tkwh8.Text = (maxdouble - mindouble).ToString("F2");
                        if (sr["F_Energy_Id"].ToString() == "8") tkwh9.Text = (maxdouble - mindouble).ToString("F2");
                        if (sr["F_Energy_Id"].ToString() == "17") tkwh10.Text = (maxdouble - mindouble).ToString("F2");
                        if (sr["F_Energy_Id"].ToString() == "11") tkwh11.Text = (maxdouble - mindouble).ToString("F2");
                        if (sr["F_Energy_Id"].ToString() == "12") tkwh12.Text = (maxdouble - mindouble).ToString("F2");
                        if (sr["F_Energy_Id"].ToString() == "13") tkwh13.Text = (maxdouble - mindouble).ToString("F2");
                        if (sr["F_Energy_Id"].ToString() == "14") tkwh14.Text = (maxdouble - mindouble).ToString("F2");
                        if (sr["F_Energy_Id"].ToString() == "15") tkwh15.Text = (maxdouble - mindouble).ToString("F2");
                        if (sr["F_Energy_Id"].ToString() == "16") tkwh16.Text = (maxdouble - mindouble).ToString("F2");
                    }
                }
            }
            catch
            {

            }
            try
            {
                // Month-to-date kWh from the 1st of the current month at 00:00:00 up to now, using
                // the same meter-to-label map for the tmkwh labels.
                using (MySql.Data.MySqlClient.MySqlDataReader sr = SqlHelper.ExecuteReader("   select F_Energy_Id, MAX(F_EP), MIN(F_EP) from TB_Energy where F_DateTime between  '" + DateTime.Now.ToString("yyyy-MM-01 ") + "00:00:00' and '" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "' group by F_Energy_Id ", false))
                {
                    while (sr.Read())
                    {
                        double maxdouble = double.Parse(sr["MAX(F_EP)"].ToString());
                        double mindouble = double.Parse(sr["MIN(F_EP)"].ToString());
                        if (sr["F_Energy_Id"].ToString() == "1") tmkwh1.Text = (maxdouble - mindouble).ToString("F2");
                        if (sr["F_Energy_Id"].ToString() == "2") tmkwh2.Text = (maxdouble - mindouble).ToString("F2");
                        if (sr["F_Energy_Id"].ToString() == "9") tmkwh3.Text = (maxdouble - mindouble).ToString("F2");
                        if (sr["F_Energy_Id"].ToString() == "3") tmkwh4.Text = (maxdouble - mindouble).ToString("F2");
                        if (sr["F_Energy_Id"].ToString() == "4") tmkwh5.Text = (maxdouble - mindouble).ToString("F2");
                        if (sr["F_Energy_Id"].ToString() == "5") tmkwh6.Text = (maxdouble - mindouble).ToString("F2");
                        if (sr["F_Energy_Id"].ToString() == "6") tmkwh7.Text = (maxdouble - mindouble).ToString("F2");
                        if (sr["F_Energy_Id"].ToString() == "7") tmkwh8.Text = (maxdouble - mindouble).ToString("F2");
                        if (sr["F_Energy_Id"].ToString() == "8") tmkwh9.Text = (maxdouble - mindouble).ToString("F2");
                        if (sr["F_Energy_Id"].ToString() == "17") tmkwh10.Text = (maxdouble - mindouble).ToString("F2");
                        if (sr["F_Energy_Id"].ToString() == "11") tmkwh11.Text = (maxdouble - mindouble).ToString("F2");
                        if (sr["F_Energy_Id"].ToString() == "12") tmkwh12.Text = (maxdouble - mindouble).ToString("F2");
                        if (sr["F_Energy_Id"].ToString() == "13") tmkwh13.Text = (maxdouble - mindouble).ToString("F2");
                        if (sr["F_Energy_Id"].ToString() == "14") tmkwh14.Text = (maxdouble - mindouble).ToString("F2");
                        if (sr["F_Energy_Id"].ToString() == "15") tmkwh15.Text = (maxdouble - mindouble).ToString("F2");
                        if (sr["F_Energy_Id"].ToString() == "16") tmkwh16.Text = (maxdouble - mindouble).ToString("F2");
                    }
                }
            }
            catch
            {

            }

            try
            {
                DateTime start = DateTime.Now;
                // Rebuilds the 1st of the current month at midnight by formatting and reparsing;
                // AddMonths(-1) then moves to the 1st of the previous month, so in March this
                // gives February 1 and in January December 1 of the prior year.
                start = DateTime.Parse(start.ToString("yyyy-MM-01 "));
                start = start.AddMonths(-1);
                string timestr = start.ToString("yyyy-MM-dd ");
                // Previous full month: both bounds are midnight on a 1st and BETWEEN includes its
                // end, so a reading stamped exactly 00:00:00 on this month's 1st counts here as
                // well.
                using (MySql.Data.MySqlClient.MySqlDataReader sr = SqlHelper.ExecuteReader("   select F_Energy_Id, MAX(F_EP), MIN(F_EP) from TB_Energy where F_DateTime between  '" + timestr + "00:00:00' and '" + DateTime.Now.ToString("yyyy-MM-01 ") + "00:00:00' group by F_Energy_Id ", false))
                {
                    while (sr.Read())
                    {
                        double maxdouble = double.Parse(sr["MAX(F_EP)"].ToString());
                        double mindouble = double.Parse(sr["MIN(F_EP)"].ToString());
                        if (sr["F_Energy_Id"].ToString() == "1") bekwh1.Text = (maxdouble - mindouble).ToString("F2");
                        if (sr["F_Energy_Id"].ToString() == "2") bekwh2.Text = (maxdouble - mindouble).ToString("F2");
                        if (sr["F_Energy_Id"].ToString() == "9") bekwh3.Text = (maxdouble - mindouble).ToString("F2");
                        if (sr["F_Energy_Id"].ToString() == "3") bekwh4.Text = (maxdouble - mindouble).ToString("F2");
                        if (sr["F_Energy_Id"].ToString() == "4") bekwh5.Text = (maxdouble - mindouble).ToString("F2");
                        if (sr["F_Energy_Id"].ToString() == "5") bekwh6.Text = (maxdouble - mindouble).ToString("F2");
                        if (sr["F_Energy_Id"].ToString() == "6") bekwh7.Text = (maxdouble - mindouble).ToString("F2");
                        if (sr["F_Energy_Id"].ToString() == "7") bekwh8.Text = (maxdouble - mindouble).ToString("F2");
                        if (sr["F_Energy_Id"].ToString() == "8") bekwh9.Text = (maxdouble - mindouble).ToString("F2");
                        if (sr["F_Energy_Id"].ToString() == "17") bekwh10.Text = (maxdouble - mindouble).ToString("F2");
                        if (sr["F_Energy_Id"].ToString() == "11") bekwh11.Text = (maxdouble - mindouble).ToString("F2");
                        if (sr["F_Energy_Id"].ToString() == "12") bekwh12.Text = (maxdouble - mindouble).ToString("F2");
                        if (sr["F_Energy_Id"].ToString() == "13") bekwh13.Text = (maxdouble - mindouble).ToString("F2");
                        if (sr["F_Energy_Id"].ToString() == "14") bekwh14.Text = (maxdouble - mindouble).ToString("F2");
                        if (sr["F_Energy_Id"].ToString() == "15") bekwh15.Text = (maxdouble - mindouble).ToString("F2");
                        if (sr["F_Energy_Id"].ToString() == "16") bekwh16.Text = (maxdouble - mindouble).ToString("F2");
                    }
                }
            }
            catch
            {

            }
            //目前到今天應該花多少費用 
            int nt1_int = countmoney(DateTime.Now, "1");
            int nt2_int = countmoney(DateTime.Now, "2");
            int nt3_int = countmoney(DateTime.Now, "9");
            int nt4_int = countmoney(DateTime.Now, "3");
            int nt5_int = countmoney(DateTime.Now, "4");
            int nt6_int = countmoney(DateTime.Now, "5");
            int nt7_int = countmoney(DateTime.Now, "6");
            int nt8_int = countmoney(DateTime.Now, "7");
            int nt9_int = countmoney(DateTime.Now, "8");
            int nt10_int = countmoney(DateTime.Now, "17");
            int nt11_int = countmoney(DateTime.Now, "11");
            int nt12_int = countmoney(DateTime.Now, "12");
            int nt13_int = countmoney(DateTime.Now, "13");
            int nt14_int = countmoney(DateTime.Now, "14");
            int nt15_int = countmoney(DateTime.Now, "15");
            int nt16_int = countmoney(DateTime.Now, "16");


            // Each nt label shows the cost of one meter from today's midnight up to now, computed
            // just above with the same id order as the kWh labels.
            nt1.Text = nt1_int.ToString();
            nt2.Text = nt2_int.ToString();
            nt3.Text = nt3_int.ToString();
            nt4.Text = nt4_int.ToString();
            nt5.Text = nt5_int.ToString();
            nt6.Text = nt6_int.ToString();
            nt7.Text = nt7_int.ToString();
            nt8.Text = nt8_int.ToString();
            nt9.Text = nt9_int.ToString();
            nt10.Text = nt10_int.ToString();
            nt11.Text = nt11_int.ToString();
            nt12.Text = nt12_int.ToString();
            nt13.Text = nt13_int.ToString();
            nt14.Text = nt14_int.ToString();
            nt15.Text = nt15_int.ToString();
            nt16.Text = nt16_int.ToString();

            //計算今天到目前多花或少花

            DateTime yesday = System.DateTime.Now;
            // Yesterday is priced as a full day by passing 23:59:59: no window end is clamped and
            // every weekday guard passes, so all windows of yesterday's day type count, at
            // yesterday's season rates.
            yesday = yesday.AddDays(-1);
            // Formatting yesterday's date with a fixed time and parsing it back yields yesterday
            // at 23:59:59 local time.
            DateTime timein23 = System.DateTime.Parse(yesday.ToString("yyyy-MM-dd 23:59:59"));

            // Same ids in the same order as the nt calls, so bntN pairs with ntN in the
            // differences below.
            int bnt1_int = countmoney(timein23, "1");
            int bnt2_int = countmoney(timein23, "2");
            int bnt3_int = countmoney(timein23, "9");
            int bnt4_int = countmoney(timein23, "3");
            int bnt5_int = countmoney(timein23, "4");
            int bnt6_int = countmoney(timein23, "5");
            int bnt7_int = countmoney(timein23, "6");
            int bnt8_int = countmoney(timein23, "7");
            int bnt9_int = countmoney(timein23, "8");
            int bnt10_int = countmoney(timein23, "17");
            int bnt11_int = countmoney(timein23, "11");
            int bnt12_int = countmoney(timein23, "12");
            int bnt13_int = countmoney(timein23, "13");
            int bnt14_int = countmoney(timein23, "14");
            int bnt15_int = countmoney(timein23, "15");
            int bnt16_int = countmoney(timein23, "16");

            //今天截止目前與昨天全天的差額
            ar1.Text = getsign(nt1_int - bnt1_int) ;
            // The ar labels show only the sign of today-so-far minus all of yesterday; a
            // difference of 0 shows as '+'.
            ar2.Text = getsign(nt2_int - bnt2_int) ;
            ar3.Text = getsign(nt3_int - bnt3_int) ;
            ar4.Text = getsign(nt4_int - bnt4_int) ;
            ar5.Text = getsign(nt5_int - bnt5_int) ;
            ar6.Text = getsign(nt6_int - bnt6_int) ;
            ar7.Text = getsign(nt7_int - bnt7_int) ;
            ar8.Text = getsign(nt8_int - bnt8_int) ;
            ar9.Text = getsign(nt9_int - bnt9_int) ;
            ar10.Text = getsign(nt10_int - bnt10_int) ;
            ar11.Text = getsign(nt11_int - bnt11_int) ;
            ar12.Text = getsign(nt12_int - bnt12_int) ;
            ar13.Text = getsign(nt13_int - bnt13_int) ;
            ar14.Text = getsign(nt14_int - bnt14_int) ;
            ar15.Text = getsign(nt15_int - bnt15_int) ;
            ar16.Text = getsign(nt16_int - bnt16_int);

            // The ntl labels show the size without sign, so together with ar a cost of 120 today
            // against 150 yesterday reads as '-' and 30.
            ntl1.Text = Math.Abs(nt1_int - bnt1_int).ToString();
            ntl2.Text = Math.Abs(nt2_int - bnt2_int).ToString();
            ntl3.Text = Math.Abs(nt3_int - bnt3_int).ToString();
            ntl4.Text = Math.Abs(nt4_int - bnt4_int).ToString();
            ntl5.Text = Math.Abs(nt5_int - bnt5_int).ToString();
            ntl6.Text = Math.Abs(nt6_int - bnt6_int).ToString();
            ntl7.Text = Math.Abs(nt7_int - bnt7_int).ToString();
            ntl8.Text = Math.Abs(nt8_int - bnt8_int).ToString();
            ntl9.Text = Math.Abs(nt9_int - bnt9_int).ToString();
            ntl10.Text = Math.Abs(nt10_int - bnt10_int).ToString();
            ntl11.Text = Math.Abs(nt11_int - bnt11_int).ToString();
            ntl12.Text = Math.Abs(nt12_int - bnt12_int).ToString();
            ntl13.Text = Math.Abs(nt13_int - bnt13_int).ToString();
            ntl14.Text = Math.Abs(nt14_int - bnt14_int).ToString();
            ntl15.Text = Math.Abs(nt15_int - bnt15_int).ToString();
            ntl16.Text = Math.Abs(nt16_int - bnt16_int).ToString();
        }
        protected string getsign(int difference)
        {
            // Defaults to '+', so zero and positive differences share it and only negative ones
            // become '-'.
            string signstr = "+";
            if (difference < 0)
            {
                signstr = "-";
            }
            return signstr;

        }
        /// <summary>
        /// 取得星期 
        /// </summary>
        /// <param name="inputDT"></param>
        /// <returns></returns>
        protected string getChtWeek(DateTime inputDT)
        {
            // Switches on the DayOfWeek enum name, so each of the seven days returns its own
            // one-character string; countmoney tests only the Saturday and Sunday strings.
            switch (inputDT.DayOfWeek.ToString())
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
                // Reached only for a DayOfWeek value outside the seven defined names; countmoney
                // would then fall into its weekday windows.
                default:
                    return "";
                    
            }
        }


    }
}
