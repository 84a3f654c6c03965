/*
 * Checks the pump pages over HTTP against rows the tests put into TB_Energy, TB_ALARM,
 * TB_DeviceStatus, pumplog and copdata. The constructor calls Dispose first, so every test starts
 * and ends with the days it uses cleared from those tables. Values are read in three ways: from
 * labels in the rendered HTML (Label), from the page methods the charts call (Rows), or from CSV
 * exports. Exports are reached by posting the page back with its hidden state and an event target
 * (PostBack).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Web.Script.Serialization;
using Xunit;

namespace IxriRa.CMS.Tests
{
    /// <summary>The pump pages over HTTP, on meter, alarm, heat-pump and COP rows each test inserts (and removes).</summary>
    public class PumpTests : IDisposable
    {
        /// <summary>
        /// Both are fixed when the class loads, and every insert and expected value is built from
        /// them.
        /// </summary>
        static readonly DateTime Today = DateTime.Today, Yesterday = DateTime.Today.AddDays(-1);
        /// <summary>
        /// Name/value pairs for the range drop-downs. Lists 1 to 5 hold the start (year, month,
        /// day, hour, minute) and 6 to 10 the end, two days later.
        /// </summary>
        static readonly string[] Range = { "DropDownList1", "2020", "DropDownList2", "1", "DropDownList3", "6", "DropDownList4", "0", "DropDownList5", "0",
                                           "DropDownList6", "2020", "DropDownList7", "1", "DropDownList8", "8", "DropDownList9", "0", "DropDownList10", "0" };

        public PumpTests() { Dispose(); }
        public void Dispose()
        {
            // Removes the recent days the tests insert into, plus the fixed older days that the
            // range and weekday tests use.
            Db.Exec("Delete From TB_Energy Where F_DateTime >= @p0 Or F_DateTime Between '2024-03-01' And '2024-03-31'", Today.AddMonths(-3));
            // Alarm rows are found by the pumptest prefix every test gives its checker name.
            Db.Exec("Delete From TB_ALARM Where F_CHECKUser Like 'pumptest%'");
            // Only the meters whose status the page2 test sets are cleared.
            Db.Exec("Delete From TB_DeviceStatus Where F_Energy_Id In (1,2,9,17)");
            Db.Exec("Delete From pumplog Where logdatetime >= @p0 Or Year(logdatetime) = 2020", Yesterday);
            Db.Exec("Delete From copdata Where wdatetime >= @p0 Or Year(wdatetime) = 2020", Today.AddDays(-3));
        }

        static void Energy(int id, DateTime t, double ep, double power = 0)
        {
            Db.Exec("Insert Into TB_Energy (F_Energy_Id,F_DateTime,F_EP,F_Power) Values (@p0,@p1,@p2,@p3)", id, t, ep, power);
        }
        static void Log(DateTime t, double hot, double cold, double outc, double water = 0, double ckw4 = 0)
        {
            // outc goes into both outc1 and outc2, and wateradd is always 1.
            Db.Exec("Insert Into pumplog (logdatetime,hotoutc1,coldoutc1,outc1,outc2,watermeter,ckw4,wateradd) Values (@p0,@p1,@p2,@p3,@p3,@p4,@p5,1)", t, hot, cold, outc, water, ckw4);
        }
        /// <summary>
        /// One daily COP row for the page7 tests.
        /// </summary>
        static void Cop(DateTime day, double cop) { Db.Exec("Insert Into copdata (wdatetime,cop) Values (@p0,@p1)", day, cop); }

        /// <summary>The rate of the 00:00-07:30 window of day d (Sunday: the whole day), from TB_Set row vindex '1'.</summary>
        static double NightRate(DateTime d)
        {
            // Months 6 to 9 read the txt1_ columns and other months txt2_. The suffix is 11 on
            // Sunday, 9 on Saturday and 6 on other days.
            string col = (d.Month >= 6 && d.Month <= 9 ? "txt1_" : "txt2_") + (d.DayOfWeek == DayOfWeek.Sunday ? "11" : d.DayOfWeek == DayOfWeek.Saturday ? "9" : "6");
            return Convert.ToDouble(Db.Scalar("Select " + col + " From TB_Set Where vindex = '1'"));
        }

        /// <summary>
        /// Text of the first element carrying that id, up to the next '&lt;'. It is empty when the
        /// id isn't on the page.
        /// </summary>
        static string Label(string html, string id) { return Regex.Match(html, "id=\"" + id + "\"[^>]*>([^<]*)<").Groups[1].Value; }

        /// <summary>Posts the page's form back (its hidden state fields) with the event target and the given name/value pairs.</summary>
        static string PostBack(Site site, string path, string html, string target, params string[] fields)
        {
            var form = new Dictionary<string, string>();
            // Collects the hidden __-prefixed fields (view state and the like), HTML-decoded, as
            // the browser would send them back.
            foreach (Match m in Regex.Matches(html, "<input type=\"hidden\" name=\"(__\\w+)\"[^>]*value=\"([^\"]*)\""))
                form[m.Groups[1].Value] = WebUtility.HtmlDecode(m.Groups[2].Value);
            form["__EVENTTARGET"] = target;
            form["__EVENTARGUMENT"] = "";
            // fields are name/value pairs. Later ones replace earlier ones, so a test can override
            // a range field.
            for (int i = 0; i < fields.Length; i += 2) form[fields[i]] = fields[i + 1];
            return site.Post(path, form);
        }

        /// <summary>Calls a page method as the page's script does; returns the rows after the blank header row.</summary>
        static object[][] Rows(HttpClient http, string page, string method)
        {
            // Page methods take an empty JSON body, as the page's script sends it.
            var answer = http.PostAsync(Env.SiteUrl + "/pump/" + page + "/" + method, new StringContent("{}", Encoding.UTF8, "application/json")).Result;
            var json = (Dictionary<string, object>)new JavaScriptSerializer().DeserializeObject(answer.Content.ReadAsStringAsync().Result);
            // The answer sits under "d", and its first row is the blank header, which is skipped.
            return ((object[])json["d"]).Skip(1).Cast<object[]>().ToArray();
        }
        static double[] Column(object[][] rows, int c) { return rows.Select(r => Convert.ToDouble(r[c])).ToArray(); }
        /// <summary>
        /// The BOM is removed, and splitting on both '\r' and '\n' with empty entries dropped
        /// yields one element per line.
        /// </summary>
        static string[] CsvLines(string csv) { return csv.TrimStart('\uFEFF').Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries); }

        [Fact]
        public void Page1_shows_todays_kwh_and_cost_of_a_meter_and_the_newest_alarm()
        {
            // Readings of 100 and 110.5 give 10.5 kWh used so far today.
            Energy(5, Today.AddMinutes(1), 100);
            Energy(5, Today.AddMinutes(2), 110.5);
            Db.Exec("Insert Into TB_ALARM Values (@p0,@p1,'pumptest old')", DateTime.Now.AddMinutes(-1), DateTime.Now);
            Db.Exec("Insert Into TB_ALARM Values (@p0,@p1,'pumptest new')", DateTime.Now.AddMinutes(1), DateTime.Now);
            using (var site = new Site())
            {
                string page = site.Get("/pump/page1.aspx");
                // Expected cost is 10.5 kWh times today's night rate. Convert.ToInt32 rounds
                // halves to even.
                int cost = Convert.ToInt32(10.5 * NightRate(Today));
                Assert.Equal("10.50", Label(page, "tkwh6"));   // meter 5 is the 6th row
                Assert.Equal(cost.ToString(), Label(page, "nt6"));
                // Alarms are listed newest first by their first time, so the one a minute ahead
                // comes first.
                Assert.Equal("pumptest new", Label(page, "checker1"));
                Assert.Equal("異常", Label(page, "state1"));
                Assert.Equal("pumptest old", Label(page, "checker2"));
            }
        }

        [Fact]
        public void Page1_shows_how_far_todays_cost_so_far_is_below_all_of_yesterday()
        {
            Energy(5, Yesterday.AddMinutes(1), 50);
            Energy(5, Yesterday.AddMinutes(2), 70);
            Energy(5, Today.AddMinutes(1), 100);
            Energy(5, Today.AddMinutes(2), 110.5);
            using (var site = new Site())
            {
                string page = site.Get("/pump/page1.aspx");
                // Yesterday used 70 − 50 = 20 kWh. The sign is '-' when today's cost so far is
                // lower than yesterday's, and ntl6 shows the size of the gap.
                int today = Convert.ToInt32(10.5 * NightRate(Today)), yesterday = Convert.ToInt32(20 * NightRate(Yesterday));
                Assert.Equal(today < yesterday ? "-" : "+", Label(page, "ar6"));
                Assert.Equal(Math.Abs(today - yesterday).ToString(), Label(page, "ntl6"));
            }
        }

        [Fact]
        public void Page2_lights_the_groups_whose_status_is_not_1_and_shows_the_shares_of_the_total_meter()
        {
            // Meter 1 has status 0 and meter 17 has status 1; meters 2 and 9 get no status row.
            Db.Exec("Insert Into TB_DeviceStatus Values (1,0),(17,1)");
            foreach (var m in new[] { new { id = 1, kwh = 100.0 }, new { id = 2, kwh = 25.0 }, new { id = 9, kwh = 50.0 }, new { id = 17, kwh = 20.0 } })
            {
                Energy(m.id, Today.AddMinutes(1), 1000);
                // Each meter's two readings differ by its kWh.
                Energy(m.id, Today.AddMinutes(2), 1000 + m.kwh);
            }
            using (var site = new Site())
            {
                string page = site.Get("/pump/page2.aspx");
                Assert.Contains("id=\"meter1\"", page);
                Assert.DoesNotContain("id=\"meter2\"", page);    // no status row
                Assert.DoesNotContain("id=\"meter11\"", page);   // status 1
                Assert.Equal("100.00", Label(page, "tkwh1"));
                // With a total of 100 kWh, each share's number equals its kWh, so the labels read
                // 25.00, 50.00 and 20.00.
                Assert.Equal(new[] { "25.00", "50.00", "20.00" }, new[] { Label(page, "psn1"), Label(page, "psn2"), Label(page, "psn3") });
            }
        }

        [Fact]
        public void Page3_charts_yesterdays_tariff_bands_of_every_meter()
        {
            Energy(3, Yesterday.AddHours(8), 100);
            // Meter 3 uses 30 kWh between 08:00 and 20:00 yesterday.
            Energy(3, Yesterday.AddHours(20), 130);
            using (var site = new Site())
            {
                site.Get("/pump/page3.aspx");
                var rows = Rows(site.Http, "page3.aspx", "GetChartData2");
                // Sixteen meter rows after the header; meter 3 is row 2, labelled 1F.
                Assert.Equal(16, rows.Length);
                Assert.Equal("1F", rows[2][0]);
                // Yesterday's daytime use falls in the first band, except on a Saturday, when it
                // falls in the second.
                Assert.Equal(Yesterday.DayOfWeek == DayOfWeek.Saturday ? new double[] { 0, 30, 0 } : new double[] { 30, 0, 0 },
                             rows[2].Skip(1).Select(Convert.ToDouble));
            }
        }

        [Theory]
        [InlineData("2024-03-06", 30, 0, 5)]   // Wednesday: 07:30-22:30, the rest of the day
        [InlineData("2024-03-09", 0, 30, 5)]   // Saturday: 07:30-22:30 in the second band
        [InlineData("2024-03-10", 35, 0, 0)]   // Sunday: one band
        public void Page3_splits_a_day_into_bands_by_its_weekday(string day, double b1, double b2, double b3)
        {
            DateTime d = DateTime.Parse(day);
            Energy(3, d.AddHours(7), 100);
            Energy(3, d.AddHours(7.5), 103);
            // Readings split the day as 3 kWh from 07:00 to 07:30, 30 kWh from 07:30 to 22:30, and
            // 2 kWh from 22:30 to 23:00.
            Energy(3, d.AddHours(22.5), 133);
            Energy(3, d.AddHours(23), 135);
            // Cookies are off in the handler, so the hand-written Cookie header goes out as
            // written. It chooses the charted day instead of yesterday.
            using (var http = new HttpClient(new HttpClientHandler { UseCookies = false }))
            {
                http.DefaultRequestHeaders.Add("Cookie", "page3Labeldate=" + day + " 12:00:00");
                Assert.Equal(new[] { b1, b2, b3 }, Rows(http, "page3.aspx", "GetChartData2")[2].Skip(1).Select(Convert.ToDouble));
            }
        }

        [Fact]
        public void Page3_charts_the_hours_of_yesterday_for_the_checked_meter()
        {
            Energy(1, Yesterday.AddHours(8), 100);
            Energy(1, Yesterday.AddHours(8.5), 104);
            Energy(1, Yesterday.AddHours(9), 105);
            Energy(1, Yesterday.AddHours(9.75), 110);
            Energy(1, Today, 200);   // the next day's first reading is not an hour of the day
            using (var site = new Site())
            {
                string page = site.Get("/pump/page3.aspx");
                // Ticking CheckBox1 on postback chooses meter 1, the first of the seven value
                // columns.
                PostBack(site, "/pump/page3.aspx", page, "CheckBox1", "CheckBox1", "on");
                var rows = Rows(site.Http, "page3.aspx", "GetChartData3");
                Assert.Equal(new[] { "08:00:00", "09:00:00" }, rows.Select(r => (string)r[0]));
                // An hour's use runs from its first reading to its last: hour 8 gives 104 − 100 =
                // 4. The 09:00 reading starts hour 9, which gives 110 − 105 = 5.
                Assert.Equal(new double[] { 4, 0, 0, 0, 0, 0, 0 }, rows[0].Skip(1).Select(Convert.ToDouble));
                Assert.Equal(5, Convert.ToDouble(rows[1][1]));
            }
        }

        [Fact]
        public void Page3_exports_the_daily_use_of_the_month_up_to_the_chosen_day()
        {
            Energy(1, Yesterday.AddHours(1), 100);
            Energy(1, Yesterday.AddHours(10), 112.5);
            Energy(1, Yesterday.AddMonths(-2), 50);
            Energy(1, Yesterday.AddMonths(-2).AddHours(1), 57.75);
            Energy(3, Yesterday.AddHours(1), 10);   // meter 2 has no reading: its column stays blank
            Energy(3, Yesterday.AddHours(10), 12);
            using (var site = new Site())
            {
                string page = site.Get("/pump/page3.aspx");
                // The export is started by posting lbexport with "export" set to the daily option.
                var lines = CsvLines(PostBack(site, "/pump/page3.aspx", page, "lbexport", "export", "optday"));
                Assert.StartsWith("統計報表（每日）", lines[0]);
                Assert.Contains("\t電燈電錶4F用電(kwh),", lines[1]);
                // Meter 1 used 112.5 − 100 = 12.5 and meter 3 used 12 − 10 = 2. The readings two
                // months back are in another month and are not exported.
                Assert.Equal(new[] { Yesterday.ToString("yyyy-MM-dd") + ",12.5, ,2," }, lines.Skip(2));
            }
        }

        [Fact]
        public void Page3_exports_the_power_of_each_reading_of_the_seven_days_up_to_the_chosen_day()
        {
            Energy(1, Yesterday.AddHours(10), 100, 3.5);
            Energy(3, Yesterday.AddHours(10), 100, 1.25);
            Energy(1, Yesterday.AddDays(-8), 90, 9.75);
            using (var site = new Site())
            {
                string page = site.Get("/pump/page3.aspx");
                // The same export with "minute" lists the power of each reading over the seven
                // days up to the chosen day.
                var lines = CsvLines(PostBack(site, "/pump/page3.aspx", page, "lbexport", "export", "minute"));
                Assert.StartsWith("統計報表（每分）", lines[0]);
                Assert.Single(lines.Skip(2));
                // Meters 1 and 3 read at the same time share one line, and the reading eight days
                // back falls outside the seven days.
                Assert.EndsWith(",3.5, ,1.25,", lines[2]);
                // Without the date cookie the page comes back, with nothing exported.
                using (var fresh = new Site())
                    Assert.Contains("id=\"Labeldate\"", PostBack(fresh, "/pump/page3.aspx", page, "lbexport", "export", "minute"));
            }
        }

        /// <summary>Yesterday: ΔT 10, 1000 l, 5 kWh; today: ΔT 5, 1000 l, 5 kWh; the latest row 50/45/20.5 °C.</summary>
        static void CopRows()
        {
            // Water goes 0 → 1000 l and ckw4 0 → 5 kWh yesterday, with ΔT 10. Today repeats the
            // litres and kWh with ΔT 5, so today's COP is half of yesterday's: 1.16 against 2.33.
            Log(Yesterday.AddHours(10), 60, 50, 18, 0, 0);
            Log(Yesterday.AddHours(11), 60, 50, 18, 1000, 5);
            Log(Today.AddMinutes(1), 50, 45, 20, 1000, 5);
            Log(Today.AddMinutes(2), 50, 45, 20.5, 2000, 10);
        }
        // This month: ΔT 7.5 over 2000 l and 10 kWh when yesterday is in it, else today alone.
        static readonly string ThisMonth = Yesterday.Month == Today.Month ? "1.74" : "1.16";

        [Fact]
        public void Page6_shows_the_cop_figures_and_latest_temperatures_and_stores_yesterdays_cop()
        {
            CopRows();
            using (var site = new Site())
            {
                string page = site.Get("/pump/page6.aspx");
                Assert.Equal(new[] { "1.16", "2.33", ThisMonth }, new[] { Label(page, "coptoday"), Label(page, "copysday"), Label(page, "copthism") });
                // Temperatures come from the newest row and are shown with one decimal.
                Assert.Equal(new[] { "50.0", "45.0", "20.5" }, new[] { Label(page, "hwc1"), Label(page, "bwc1"), Label(page, "bucketc1") });
                // Loading the page stores yesterday's COP in copdata.
                Assert.Equal(2.33, Convert.ToDouble(Db.Scalar("Select cop From copdata Where wdatetime = @p0", Yesterday)));
            }
        }

        /// <summary>The range 2020-01-06 00:00 to 2020-01-08 00:00 holds the rows of 40, 41, 45 and 42 °C.</summary>
        static void RangeRows()
        {
            // The 23:00 row before the start and the 00:01 row after the end fall outside. The row
            // exactly at the end time is kept.
            Log(new DateTime(2020, 1, 5, 23, 0, 0), 39, 29, 5);
            Log(new DateTime(2020, 1, 6, 10, 0, 0), 40, 30, 5, 100);
            Log(new DateTime(2020, 1, 7, 10, 0, 0), 41, 31, 5, 200);
            Log(new DateTime(2020, 1, 7, 11, 0, 0), 45, 35, 5, 260);
            Log(new DateTime(2020, 1, 8, 0, 0, 0), 42, 32, 5, 300);
            Log(new DateTime(2020, 1, 8, 0, 1, 0), 43, 33, 5, 310);
        }

        [Fact]
        public void Page6_range_view_charts_and_exports_every_row_of_the_range_oldest_first()
        {
            RangeRows();
            using (var site = new Site())
            {
                // An image-button click is sent as its x/y coordinates. ss1 with the range fields
                // picks the range view.
                string page = PostBack(site, "/pump/page6.aspx", site.Get("/pump/page6.aspx"), "", Range.Concat(new[] { "ss1.x", "1", "ss1.y", "1" }).ToArray());
                Assert.Equal(new double[] { 40, 41, 45, 42 }, Column(Rows(site.Http, "page6.aspx", "GetChartData2"), 1));
                var lines = CsvLines(PostBack(site, "/pump/page6.aspx", page, "lbexport"));
                Assert.Equal("時間,出水溫度(°C),入水溫度(°C),外氣溫度(°C)", lines[0]);
                Assert.Equal(new[] { "\"2020-01-06 10:00:00\",\"40\",\"30\",\"5\"", "\"2020-01-07 10:00:00\",\"41\",\"31\",\"5\"",
                                     "\"2020-01-07 11:00:00\",\"45\",\"35\",\"5\"", "\"2020-01-08 00:00:00\",\"42\",\"32\",\"5\"" }, lines.Skip(1));
            }
        }

        [Fact]
        public void Page6_daily_view_charts_and_exports_the_days_of_the_range()
        {
            RangeRows();
            using (var site = new Site())
            {
                // ss3 picks the daily view of the same range.
                string page = PostBack(site, "/pump/page6.aspx", site.Get("/pump/page6.aspx"), "", Range.Concat(new[] { "ss3.x", "1", "ss3.y", "1" }).ToArray());
                var rows = Rows(site.Http, "page6.aspx", "GetChartData2");
                Assert.Equal(new[] { "2020-01-06", "2020-01-07", "2020-01-08" }, rows.Select(r => (string)r[0]));
                // The 7th shows 43, the mean of its 41 and 45 °C rows.
                Assert.Equal(new double[] { 40, 43, 42 }, Column(rows, 1));
                var lines = CsvLines(PostBack(site, "/pump/page6.aspx", page, "lbexport"));
                // The range appears in the export header with unpadded month, day, hour and
                // minute.
                Assert.StartsWith("統計報表（每日）,2020-1-6 0:0:00 - 2020-1-8 0:0:00,", lines[0]);
                Assert.Equal(new[] { "\"2020-01-06\"", "\"2020-01-07\"", "\"2020-01-08\"" }, lines.Skip(2).Select(l => l.Split(',')[0]));
                // Water used on the 7th is the day's last meter reading minus its first: 260 − 200
                // = 60.
                Assert.Equal("\"60.00\"", lines[3].Split(',')[5]);   // water used on the 7th
            }
        }

        [Fact]
        public void Page6_and_page7_show_yesterdays_cop_before_any_reading_today()
        {
            Log(Yesterday.AddHours(10), 60, 50, 18, 0, 0);
            Log(Yesterday.AddHours(11), 60, 50, 18, 1000, 5);
            using (var site = new Site())
                foreach (string page in new[] { site.Get("/pump/page6.aspx"), site.Get("/pump/page7.aspx") })
                    Assert.Equal(new[] { "0.0", "2.33" }, new[] { Label(page, "coptoday"), Label(page, "copysday") });
        }

        [Fact]
        public void Page6_live_view_charts_and_exports_the_rows_it_has()
        {
            CopRows();
            using (var site = new Site())
            {
                string page = site.Get("/pump/page6.aspx");
                var rows = Rows(site.Http, "page6.aspx", "GetChartData2");   // the two 60/50/18 rows of minute 0 are one
                // The first column is a running index rather than the reading time.
                Assert.Equal(new[] { "0", "1", "2" }, rows.Select(r => (string)r[0]));
                Assert.Equal(new double[] { 50, 45, 20.5 }, rows[2].Skip(1).Select(Convert.ToDouble));
                var lines = CsvLines(PostBack(site, "/pump/page6.aspx", page, "lbexport"));
                // The export lists rows newest first; five lines are the header plus the four
                // rows.
                Assert.Equal("\"" + Today.AddMinutes(2).ToString("yyyy-MM-dd HH:mm:ss") + "\",\"50\",\"45\",\"20.5\"", lines[1]);
                Assert.Equal(5, lines.Length);
            }
        }

        [Fact]
        public void Page6_live_view_charts_the_60_newest_rows_ending_with_the_newest()
        {
            // Sixty readings a minute apart, with each value rising by 1 per minute.
            for (int i = 0; i < 60; i++) Log(Yesterday.AddHours(12).AddMinutes(i), 40 + i, 30 + i, i);
            using (var site = new Site())
            {
                site.Get("/pump/page6.aspx");
                var rows = Rows(site.Http, "page6.aspx", "GetChartData2");
                Assert.Equal(60, rows.Length);
                Assert.Equal("59", rows[59][0]);
                // The last chart row is the newest reading: 40 + 59, 30 + 59 and 59.
                Assert.Equal(new double[] { 99, 89, 59 }, rows[59].Skip(1).Select(Convert.ToDouble));
            }
        }

        [Fact]
        public void Page6_range_view_without_a_start_charts_61_zero_rows()
        {
            using (var http = new HttpClient(new HttpClientHandler { UseCookies = false }))
            {
                // Empty start and end cookies put the page in range view with no start.
                http.DefaultRequestHeaders.Add("Cookie", "page6=page6; p6day=; p6eday=");
                var rows = Rows(http, "page6.aspx", "GetChartData2");
                Assert.Equal(Enumerable.Range(0, 61).Select(i => i.ToString()), rows.Select(r => (string)r[0]));
                Assert.All(rows, r => Assert.Equal(new double[] { 0, 0, 0 }, r.Skip(1).Select(Convert.ToDouble)));
            }
        }

        [Fact]
        public void Page7_shows_the_cop_figures()
        {
            CopRows();
            using (var site = new Site())
            {
                string page = site.Get("/pump/page7.aspx");
                Assert.Equal(new[] { "1.16", "2.33", ThisMonth }, new[] { Label(page, "coptoday"), Label(page, "copysday"), Label(page, "copthism") });
            }
        }

        [Fact]
        public void Page7_latest_view_charts_and_exports_the_newest_daily_cops()
        {
            Cop(Today.AddDays(-3), 1.5);
            Cop(Today.AddDays(-2), 2.5);
            Cop(Today.AddDays(-1), 3.5);
            using (var site = new Site())
            {
                string page = site.Get("/pump/page7.aspx");
                var cops = Column(Rows(site.Http, "page7.aspx", "GetChartData2"), 1);
                // The chart ends with the three newest days, oldest first.
                Assert.Equal(new[] { 1.5, 2.5, 3.5 }, cops.Skip(cops.Length - 3));
                var lines = CsvLines(PostBack(site, "/pump/page7.aspx", page, "lbexport"));
                // The export lists the newest day first.
                Assert.Equal(new[] { "時間,COP", "\"" + Today.AddDays(-1).ToString("yyyy-MM-dd") + "\",\"3.5\"" }, lines.Take(2));
            }
        }

        [Fact]
        public void Page7_range_view_charts_and_exports_the_days_of_the_range()
        {
            // Days 5 to 9 get COPs 0.5 to 4.5; the range of the 6th to the 8th keeps 1.5, 2.5 and
            // 3.5.
            for (int day = 5; day <= 9; day++) Cop(new DateTime(2020, 1, day), day - 4.5);
            using (var site = new Site())
            {
                string page = PostBack(site, "/pump/page7.aspx", site.Get("/pump/page7.aspx"), "", Range.Concat(new[] { "ss1.x", "1", "ss1.y", "1" }).ToArray());
                Assert.Equal(new[] { 1.5, 2.5, 3.5 }, Column(Rows(site.Http, "page7.aspx", "GetChartData2"), 1));
                var lines = CsvLines(PostBack(site, "/pump/page7.aspx", page, "lbexport"));
                Assert.Equal(new[] { "\"2020-01-06\",\"1.5\"", "\"2020-01-07\",\"2.5\"", "\"2020-01-08\",\"3.5\"" }, lines.Skip(1));
            }
        }

        [Fact]
        public void Page7_range_view_of_days_without_cop_charts_61_zero_rows_of_two_columns()
        {
            using (var site = new Site())
            {
                // Changing the months of both ends picks days that hold no COP rows.
                PostBack(site, "/pump/page7.aspx", site.Get("/pump/page7.aspx"), "", Range.Concat(new[] { "ss1.x", "1", "ss1.y", "1", "DropDownList2", "2", "DropDownList7", "2" }).ToArray());
                var rows = Rows(site.Http, "page7.aspx", "GetChartData2");
                Assert.Equal(61, rows.Length);
                Assert.All(rows, r => Assert.Equal(2, r.Length));
            }
        }
    }
}
