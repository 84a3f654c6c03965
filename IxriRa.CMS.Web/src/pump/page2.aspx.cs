/*
 *2013/09/20 add 指針型電表，已經有8顆在H510
  
*/
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using IxriRa.CMS.Kernel.DataAccess;
using MySql.Data;
using MySql.Data.MySqlClient;
using System.Data.SqlTypes;

namespace IxriRa.CMS.Web.pump
{
    public partial class page2 : System.Web.UI.Page
    {
        /// <summary>
        /// In Web Forms this also runs on every Timer1, Timer2 and lbup postback, before that
        /// control's own handler, so both refresh methods run on every postback.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            /*
             * 1. 出水表組亮燈
             * 2. 東側採砂場亮燈
             * 3. 西側二號表組亮燈
             * */
            restate();
            // restate2 runs after restate, but the two set separate controls. restate sets the
            // time label, the bars, the kWh, share and cost labels and Timer1. restate2 sets only
            // the meter images. So their order does not change what either one shows.
            restate2();
                
        }

        /// <summary>
        /// Page_Load has already called restate on this same postback, so a Timer1 tick runs
        /// restate twice in one request. The second pass overwrites the labels and bars the first
        /// one set.
        /// </summary>
        protected void Timer1_Tick(object sender, EventArgs e)
        {

            // Timer1 refreshes only readings, bars and costs. The status lights follow Timer2.
            restate();
        }

        /// <summary>
        /// Timer2's Interval is never assigned in this class, unlike Timer1's. Its period is
        /// whatever the control starts with.
        /// </summary>
        protected void Timer2_Tick(object sender, EventArgs e)
        {

            // As with Timer1, Page_Load has already run restate2 on this postback, so the meter
            // images are set twice in one Timer2 request.
            restate2();
        }
        /// <summary>
        /// Sets the status lights. For each group the TB_DeviceStatus row is read: an F_Status of
        /// "1" hides the images, and any other value shows them. No row, or a failed query, hides
        /// them. Id 1 drives meter1, id 2 meter2, id 9 meter3 to meter9, and id 17 meter11 to
        /// meter17.
        /// </summary>
        protected void restate2()
        {
            // 1. 出水表組亮燈
            bool vshow1 = false;
         
            // The try covers both the query and the read. The using disposes the reader even when
            // Read or ToString throws inside it.
            try
            {
                // Only the first row for the id is read.
                using (MySqlDataReader mdr = SqlHelper.ExecuteReader("select F_Energy_Id,F_Status from TB_DeviceStatus where F_Energy_Id = 1"))
                {
                                        
                    // The query has no ORDER BY. If several rows share id 1, which one Read
                    // returns first depends on the database's row order.
                    if (mdr.Read())
                    {

                        // A DBNull F_Status turns into an empty string through ToString. That is
                        // not "1", so a null status shows meter1.
                        if (mdr["F_Status"].ToString() == "1")
                        {
                        }
                        else
                        {
                            // Only the exact text "1" hides the image. "0", "2" or " 1" with a
                            // space all land here and show it.
                            vshow1 = true;
                        }


                    }
                }
            }
            catch
            {
            }

          

            // In Web Forms a control with Visible false is not rendered at all, rather than
            // rendered and hidden by style. So a hidden meter image is missing from the page's
            // markup.
            if (vshow1)
            {
                meter1.Visible = true;
               
            }
            else
            {
                meter1.Visible = false;


            }
            // 2. 東側採砂場亮燈
            bool vshow2 = false;

       

            try
            {
                // Each group opens its own reader with its own fixed id in the query text. So one
                // restate2 call issues four separate queries, one for each of ids 1, 2, 9 and 17.
                using (MySqlDataReader mdr = SqlHelper.ExecuteReader("select F_Energy_Id,F_Status from TB_DeviceStatus where F_Energy_Id = 2"))
                {

                    if (mdr.Read())
                    {

                        if (mdr["F_Status"].ToString() == "1")
                        {
                            vshow2 = false ;
                        }
                        else
                        {
                            vshow2 = true;
                        }


                    }
                }
            }
            catch
            {
            }

     

            // Id 2's status drives only meter2, the single image of this group.
            if (vshow2)
            {
                meter2.Visible = true;
               
            }
            else
            {
                meter2.Visible = false;


            }

            // 3. 西側二號表組亮燈
            bool vshow3 = false;


          
            try
            {
                // Id 9's status decides the whole meter3 to meter9 group. The TB_DeviceStatus rows
                // for ids 3 to 8 are never read here.
                using (MySqlDataReader mdr = SqlHelper.ExecuteReader("select F_Energy_Id,F_Status from TB_DeviceStatus where F_Energy_Id = 9"))
                {

                    if (mdr.Read())
                    {

                        if (mdr["F_Status"].ToString() == "1")
                        {
                            vshow3 = false;
                        }
                        else
                        {
                            vshow3 = true;
                        }


                    }
                }
            }
            catch
            {
            }

        

            if (vshow3)
            {
                // Id 9 switches these seven images together as one group.
                meter3.Visible = true;
                meter4.Visible = true;
                meter5.Visible = true;
                meter6.Visible = true;
                meter7.Visible = true;
                meter8.Visible = true;
                meter9.Visible = true;
            }
            else
            {
                // This hide list mirrors the show list above. An image added to one list must be
                // added to the other, or it stops following id 9 in one direction.
                meter3.Visible = false;
                meter4.Visible = false;
                meter5.Visible = false;
                meter6.Visible = false;
                meter7.Visible = false;
                meter8.Visible = false;
                meter9.Visible = false;


            }
            // 4. 西側二號表組亮燈
            bool vshow4 = false;



            try
            {
                // Id 17's status drives meter11 to meter17. Neither this list nor the one for id 9
                // contains a meter10.
                using (MySqlDataReader mdr = SqlHelper.ExecuteReader("select F_Energy_Id,F_Status from TB_DeviceStatus where F_Energy_Id = 17"))
                {

                    if (mdr.Read())
                    {

                        if (mdr["F_Status"].ToString() == "1")
                        {
                            vshow4 = false ;
                        }
                        else
                        {
                            vshow4 = true;
                        }


                    }
                }
            }
            catch
            {
            }



            // Same show and hide rule as the other groups. vshow4 stays false when id 17 has no
            // row or the query fails.
            if (vshow4)
            {
                meter11.Visible = true;
                meter12.Visible = true;
                meter13.Visible = true;
                meter14.Visible = true;
                meter15.Visible = true;
                meter16.Visible = true;
                meter17.Visible = true;
            }
            else
            {
                meter11.Visible = false;
                meter12.Visible = false;
                meter13.Visible = false;
                meter14.Visible = false;
                meter15.Visible = false;
                meter16.Visible = false;
                meter17.Visible = false;


            }
        }

        /// <summary>
        /// The lbup link refreshes only readings, bars and costs here. Page_Load has already run
        /// both restate and restate2 on this postback, so restate runs twice.
        /// </summary>
        protected void lbup_click(Object sender, EventArgs e)
        {

            restate();

        }

        /// <summary>
        /// Estimates one meter's cost for vdate's day, up to vdate. The day is cut into tariff
        /// windows by weekday. Sunday is one window. Saturday and every other day have three:
        /// 07:30–22:30, 00:00–07:30 and 22:30–end. Each window's kWh times its rate from the TB_Set
        /// row with vindex '1' is rounded to an int before summing, e.g. 120.5 kWh at 2.5 gives
        /// 301. A window that fails adds 0.
        /// </summary>
        protected int countmoney(DateTime vdate,string whichone)
        {
            // vrtn stays 0 when every window fails or has no readings. On Sundays it is assigned
            // once; on other days it is built by adding the three window costs.
            int vrtn = 0;
            
            //先找到現在日期來自哪個年代
            int vyear = Convert.ToInt32(vdate.ToString("yyyy"));
            bool vbS ;
            // Both summer bounds use vdate's own year. So a January date is compared with June to
            // October of that same January's year and always falls outside summer.
            DateTime vs1 = new DateTime(vyear, 6, 1, 0, 0, 0);
            DateTime ve1= new DateTime(vyear , 10, 1, 0, 0, 0);
            // Summer runs from June 1 00:00 inclusive to October 1 00:00 exclusive, in vdate's own
            // year. So September 30 23:59 uses the txt1_ rates and October 1 00:00 uses txt2_.
            if ((vdate >= vs1) && (vdate < ve1))
            {
                vbS = true;
            }
            else
            {
                vbS = false;

            }


            //先和峰谷電度找每天最大小值
            
            string vcweek;
            // Only the results "日" and "六" pick a special branch. Any other string from getChtWeek
            // goes to the weekday branch.
            vcweek = getChtWeek(vdate);
            // vyear, vm and vd rebuild vdate's calendar day at fixed clock times. vdate's own time
            // of day only matters when the window ends are clamped to it.
            int vm=Convert.ToInt32 ( vdate.ToString("MM"));
            int vd= Convert.ToInt32(vdate.ToString("dd"));
            // Each of these first holds a window's kWh and is then overwritten with that window's
            // rounded cost. After a block that succeeds, it holds money rather than energy.
            double vtkwh1 = 0;
            double vtkwh2 =0 ;
            double vtkwh3 =0 ;

            // Sunday is charged as one window over the whole day at the _11 rate. Saturday uses
            // _8, _9 and _10, and other days _5, _6 and _7, the first of each being 07:30–22:30.
            if (vcweek == "日")
            {
                 
                // month1.
                    
                try
                {

                    DateTime vstart = new DateTime(vyear,vm,vd, 0, 0, 0);
                    // 23:59:59 is the latest bound used for any window. Readings stamped within
                    // the final second after it fall in none of the day's windows.
                    DateTime vend = new DateTime(vyear, vm, vd, 23, 59, 59);
                    // Ends the window at vdate, so for the current day only readings up to now
                    // count. A past day passed at 23:59:59 keeps its full window.
                    if (vdate < vend)
                    {
                        vend = vdate;
                    }

                    // Only whichone is passed as a parameter. The two time bounds are formatted as
                    // yyyy-MM-dd HH:mm:ss and placed in the query text, so that format must stay
                    // in step with how F_DateTime compares.
                    using (MySqlDataReader mdr = SqlHelper.ExecuteReader
                        ("   select F_Energy_Id, MAX(F_EP), MIN(F_EP) from TB_Energy where F_DateTime between  '"
                        + vstart.ToString("yyyy-MM-dd HH:mm:ss") + "' and '" + vend.ToString("yyyy-MM-dd HH:mm:ss") + "' and F_Energy_Id = @whichone", false, new MySqlParameter[] { new MySqlParameter("@whichone", whichone) }))
                    {

                        if (mdr.Read())
                        {

                            // MAX minus MIN of F_EP inside the window is taken as the energy used
                            // in it. When the window has no rows, MAX and MIN come back null, the
                            // parse throws, and the catch leaves this window at 0.
                            double p1 = double.Parse(mdr["MAX(F_EP)"].ToString());
                            double p2 = double.Parse(mdr["MIN(F_EP)"].ToString());
                            // For example, MAX 10520.4 and MIN 10400.0 give vtkwh1 = 120.4 kWh for
                            // the window. A window holding a single reading gives 0.
                            vtkwh1 = p1 - p2;
                            double vcost = 0;
                            
                            //查出每期單價
                            using (MySqlDataReader mdr1 = SqlHelper.ExecuteReader
                      (" select * from TB_Set where  vindex = '1' "))
                            {
                                // With no TB_Set row for vindex '1', the rate stays 0 and this
                                // window costs 0.
                                if (mdr1.Read())
                                {
                                    // vbS picks the txt1_ columns in summer and txt2_ otherwise.
                                    // The numeric suffix picks the window, so each window reads
                                    // two of TB_Set's rate columns.
                                    if (vbS)
                                        vcost = Convert.ToDouble (mdr1["txt1_11"].ToString());
                                    else
                                        vcost = Convert.ToDouble(mdr1["txt2_11"].ToString());
                                }
                            }
                          
                            // Sunday is a single window, so the cost is assigned rather than
                            // added.
                            vrtn = Convert.ToInt32 ( vcost * vtkwh1) ;
                        }
                    }
                }
                catch
                {
                }

               
            }
            else  if ( vcweek =="六")
            {
                  // Each of the three Saturday windows has its own try. A failure in one stops
                  // only that window's block, and the other two still run their queries.
                  try
                {

                    // Before 07:30 vend is clamped below vstart. BETWEEN then matches no rows, so
                    // this window adds 0.
                    DateTime vstart = new DateTime(vyear,vm,vd, 7, 30, 0);
                    DateTime vend = new DateTime(vyear, vm, vd, 22, 30, 0);
                    // Saturday has no started-window check like the weekday branch's. A window
                    // that has not begun gets a reversed range instead, which matches no rows.
                    if (vdate < vend)
                    {
                        vend = vdate;
                    }
                            

                    using (MySqlDataReader mdr = SqlHelper.ExecuteReader
                        ("   select F_Energy_Id, MAX(F_EP), MIN(F_EP) from TB_Energy where F_DateTime between  '"
                        + vstart.ToString("yyyy-MM-dd HH:mm:ss") + "' and '" + vend.ToString("yyyy-MM-dd HH:mm:ss") + "' and F_Energy_Id = @whichone", false, new MySqlParameter[] { new MySqlParameter("@whichone", whichone) }))
                    {

                        if (mdr.Read())
                        {

                            double p1 = double.Parse(mdr["MAX(F_EP)"].ToString());
                            double p2 = double.Parse(mdr["MIN(F_EP)"].ToString());
                            vtkwh1 = p1 - p2;
                            double vcost = 0;
                            
                            //查出每期單價
                            using (MySqlDataReader mdr1 = SqlHelper.ExecuteReader
                      (" select * from TB_Set where  vindex = '1' "))
                            {
                                if (mdr1.Read())
                                {
                                    if (vbS)
                                        vcost = double.Parse(mdr1["txt1_8"].ToString());
                                    else
                                        vcost = double.Parse(mdr1["txt2_8"].ToString());
                                }
                            }
                            
                            // Convert.ToInt32 rounds halves to even. So a window cost of 300.5
                            // becomes 300 and 301.5 becomes 302.
                            vtkwh1 = Convert.ToInt32(vcost * vtkwh1);
                        }
                    }
                }
                catch
                {
                }
                // This addition sits after the try, so it runs whether or not the window's queries
                // succeeded. vtkwh1 adds whatever value it holds at this point.
                vrtn += Convert.ToInt32 (vtkwh1);
                // month2.

                try
                {

                    DateTime vstart = new DateTime(vyear,vm,vd, 0, 0, 0);
                    // BETWEEN includes both ends, so a reading stamped exactly 07:30:00 counts in
                    // this window and in the 07:30–22:30 one.
                    DateTime vend = new DateTime(vyear, vm, vd, 7, 30, 0);
                    // Before 07:30 the clamp cuts this window to midnight through vdate, so only
                    // the morning so far counts. After 07:30 the full 00:00–07:30 range is used.
                    if (vdate < vend)
                    {
                        vend = vdate;
                    }
                            

                    using (MySqlDataReader mdr = SqlHelper.ExecuteReader
                        ("   select F_Energy_Id, MAX(F_EP), MIN(F_EP) from TB_Energy where F_DateTime between  '"
                        + vstart.ToString("yyyy-MM-dd HH:mm:ss") + "' and '" + vend.ToString("yyyy-MM-dd HH:mm:ss") + "' and F_Energy_Id = @whichone", false, new MySqlParameter[] { new MySqlParameter("@whichone", whichone) }))
                    {

                        if (mdr.Read())
                        {

                            double p1 = double.Parse(mdr["MAX(F_EP)"].ToString());
                            double p2 = double.Parse(mdr["MIN(F_EP)"].ToString());
                            vtkwh2 = p1 - p2;
                            double vcost = 0;
                            
                            //查出每期單價
                            using (MySqlDataReader mdr1 = SqlHelper.ExecuteReader
                      (" select * from TB_Set where  vindex = '1' "))
                            {
                                if (mdr1.Read())
                                {
                                    if (vbS)
                                        vcost = double.Parse(mdr1["txt1_9"].ToString());
                                    else
                                        vcost = double.Parse(mdr1["txt2_9"].ToString());
                                }
                            }
                            
                            vtkwh2 = Convert.ToInt32(vcost * vtkwh2);
                        }
                    }
                }
                catch
                {
                }
                // vtkwh2 starts at 0 and is set only inside the try. A window whose first query
                // yields no parsable row adds 0 here.
                vrtn += Convert.ToInt32(vtkwh2);
                // month3.

                try
                {

                    DateTime vstart = new DateTime(vyear,vm,vd, 22, 30, 0);
                    DateTime vend = new DateTime(vyear, vm, vd, 23, 59, 59);
                    // Before 22:30 vend is clamped below vstart. The range then runs backwards,
                    // BETWEEN matches nothing, and this window adds 0.
                    if (vdate < vend)
                    {
                        vend = vdate;
                    }
                            

                    using (MySqlDataReader mdr = SqlHelper.ExecuteReader
                        ("   select F_Energy_Id, MAX(F_EP), MIN(F_EP) from TB_Energy where F_DateTime between  '"
                        + vstart.ToString("yyyy-MM-dd HH:mm:ss") + "' and '" + vend.ToString("yyyy-MM-dd HH:mm:ss") + "' and F_Energy_Id = @whichone", false, new MySqlParameter[] { new MySqlParameter("@whichone", whichone) }))
                    {

                        if (mdr.Read())
                        {

                            double p1 = double.Parse(mdr["MAX(F_EP)"].ToString());
                            double p2 = double.Parse(mdr["MIN(F_EP)"].ToString());
                            vtkwh3 = p1 - p2;
                            double vcost = 0;
                            
                            //查出每期單價
                            using (MySqlDataReader mdr1 = SqlHelper.ExecuteReader
                      (" select * from TB_Set where  vindex = '1' "))
                            {
                                if (mdr1.Read())
                                {
                                    if (vbS)
                                        vcost = double.Parse(mdr1["txt1_10"].ToString());
                                    else
                                        vcost = double.Parse(mdr1["txt2_10"].ToString());
                                }
                            }
                           
                            // This overwrites vtkwh3's kWh with the window cost, rounded to a
                            // whole number as in the other windows.
                            vtkwh3 = Convert.ToInt32(vcost * vtkwh3);
                        }
                    }
                }
                catch
                {
                }
                // After this addition vrtn holds all three Saturday window costs, each rounded
                // separately before summing.
                vrtn += Convert.ToInt32(vtkwh3);

            }
            else // 平日
            {
                // month11.

                try 
                     {

                    DateTime vstart = new DateTime(vyear,vm,vd, 7, 30, 0);
                    DateTime vend = new DateTime(vyear, vm, vd, 22, 30, 0);
                    // The same clamp as Saturday's. Here, unlike Saturday, a reversed range is
                    // avoided by the start check just below, so no query runs for a window that
                    // has not begun.
                    if (vdate < vend)
                    {
                        vend = vdate;
                    }
                         // Skips a window that has not started yet. The test is strict, so at
                         // exactly 07:30:00 this window adds nothing.
                         if (vdate > vstart)
                         {
                            // This query matches the Saturday and Sunday ones. Only whichone is
                            // bound, and the clamped bounds are placed in the query text.
                            using (MySqlDataReader mdr = SqlHelper.ExecuteReader
                                ("   select F_Energy_Id, MAX(F_EP), MIN(F_EP) from TB_Energy where F_DateTime between  '"
                                + vstart.ToString("yyyy-MM-dd HH:mm:ss") + "' and '" + vend.ToString("yyyy-MM-dd HH:mm:ss") + "' and F_Energy_Id = @whichone", false, new MySqlParameter[] { new MySqlParameter("@whichone", whichone) }))
                            {

                                if (mdr.Read())
                                {

                                    double p1 = double.Parse(mdr["MAX(F_EP)"].ToString());
                                    double p2 = double.Parse(mdr["MIN(F_EP)"].ToString());
                                    vtkwh1 = p1 - p2;
                                    double vcost = 0;

                                    //查出每期單價
                                    using (MySqlDataReader mdr1 = SqlHelper.ExecuteReader
                              (" select * from TB_Set where  vindex = '1' "))
                                    {
                                        if (mdr1.Read())
                                        {
                                            if (vbS)
                                                vcost = double.Parse(mdr1["txt1_5"].ToString());
                                            else
                                                vcost = double.Parse(mdr1["txt2_5"].ToString());
                                        }
                                    }
                                    
                                    vtkwh1 = Convert.ToInt32(vcost * vtkwh1);
                                }
                            }
                        }
                    }
                catch(Exception )
                {
                    }

                // When the start check skips the window, vtkwh1 is still 0 and nothing is added.
                vrtn += Convert.ToInt32(vtkwh1);
                // month22.

                try
                {

                    DateTime vstart = new DateTime(vyear,vm,vd, 0, 0, 0);
                    DateTime vend = new DateTime(vyear, vm, vd, 7, 30, 0);
                    if (vdate < vend)
                    {
                        vend = vdate;
                    }
                         // vstart is midnight here, so this is false only when vdate is exactly
                         // 00:00:00, when no morning energy can have been recorded yet.
                         if (vdate > vstart)
                         {
                            using (MySqlDataReader mdr = SqlHelper.ExecuteReader
                                ("   select F_Energy_Id, MAX(F_EP), MIN(F_EP) from TB_Energy where F_DateTime between  '"
                                + vstart.ToString("yyyy-MM-dd HH:mm:ss") + "' and '" + vend.ToString("yyyy-MM-dd HH:mm:ss") + "' and F_Energy_Id = @whichone", false, new MySqlParameter[] { new MySqlParameter("@whichone", whichone) }))
                            {

                                if (mdr.Read())
                                {

                                    double p1 = double.Parse(mdr["MAX(F_EP)"].ToString());
                                    double p2 = double.Parse(mdr["MIN(F_EP)"].ToString());
                                    vtkwh2 = p1 - p2;
                                    double vcost = 0;

                                    //查出每期單價
                                    using (MySqlDataReader mdr1 = SqlHelper.ExecuteReader
                              (" select * from TB_Set where  vindex = '1' "))
                                    {
                                        if (mdr1.Read())
                                        {
                                            if (vbS)
                                                vcost = double.Parse(mdr1["txt1_6"].ToString());
                                            else
                                                vcost = double.Parse(mdr1["txt2_6"].ToString());
                                        }
                                    }
                                   
                                    // This turns the early window's kWh into its cost, priced by
                                    // the _6 column for the season.
                                    vtkwh2 = Convert.ToInt32(vcost * vtkwh2);
                                }
                            }
                        }
                    }
                catch (Exception)
                {
                    }
                vrtn += Convert.ToInt32(vtkwh2);
                // month3.

                try
                {

                    DateTime vstart = new DateTime(vyear,vm,vd, 22, 30, 0);
                    DateTime vend = new DateTime(vyear, vm, vd, 23, 59, 59);
                    if (vdate < vend)
                    {
                        vend = vdate;
                    }
                    // This is true only once vdate is past 22:30:00. Until then the late window is
                    // skipped and adds nothing.
                    if (vdate > vstart)
                    {
                        using (MySqlDataReader mdr = SqlHelper.ExecuteReader
                            ("   select F_Energy_Id, MAX(F_EP), MIN(F_EP) from TB_Energy where F_DateTime between  '"
                            + vstart.ToString("yyyy-MM-dd HH:mm:ss") + "' and '" + vend.ToString("yyyy-MM-dd HH:mm:ss") + "' and F_Energy_Id = @whichone", false, new MySqlParameter[] { new MySqlParameter("@whichone", whichone) }))
                        {

                            if (mdr.Read())
                            {

                                double p1 = double.Parse(mdr["MAX(F_EP)"].ToString());
                                double p2 = double.Parse(mdr["MIN(F_EP)"].ToString());
                                vtkwh3 = p1 - p2;
                                double vcost = 0;

                                //查出每期單價
                                using (MySqlDataReader mdr1 = SqlHelper.ExecuteReader
                          (" select * from TB_Set where  vindex = '1' "))
                                {
                                    if (mdr1.Read())
                                    {
                                        if (vbS)
                                            vcost = double.Parse(mdr1["txt1_7"].ToString());
                                        else
                                            vcost = double.Parse(mdr1["txt2_7"].ToString());
                                    }
                                }
                               
                                vtkwh3 = Convert.ToInt32(vcost * vtkwh3);
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
                // vrtn is the sum of three costs rounded one by one, so it can differ from
                // rounding the total once. For example 10.5, 10.5 and 10.5 round to 10 each and
                // give 30, while the total 31.5 would round to 32.
                vrtn += Convert.ToInt32(vtkwh3);


            }

            //峰谷6~7.5
            //半尖峰7.5~11 ，14.5~16.5
            //離峰 0~6，11~14.5，16.5~24
            return vrtn;
          
           

        }
        /// <summary>
        /// Returns the percent, 0 to 100, of the day's energy used between 07:30 and 22:30, taken
        /// over the same three windows countmoney uses. Sunday is fixed at 100 without a query.
        /// Example: 60, 25 and 15 kWh give 60 / 100 * 100 = 60.
        /// </summary>
        protected int countkwhpsn ( DateTime vdate,string whichone ) {
            int vrtn = 0;


            string vcweek;
            // This uses the same weekday test as countmoney, so a share and a cost for the same
            // meter and moment always take the same branch.
            vcweek = getChtWeek(vdate);
            int vyear = Convert.ToInt32(vdate.ToString("yyyy"));
            int vm = Convert.ToInt32(vdate.ToString("MM"));
            int vd = Convert.ToInt32(vdate.ToString("dd"));
            double vtkwh1 = 0;
            double vtkwh2 = 0;
            double vtkwh3 = 0;

            // No query runs on Sundays. restate therefore turns 100 into a full 95-pixel bar even
            // when the meter recorded nothing that day.
            if (vcweek == "日")
            {
                // month1.

                vrtn = 100;



            }
            else if (vcweek == "六")
            {
                // These are the same three Saturday windows as in countmoney, but only the kWh
                // differences are kept. No rate row is read.
                try {

                    // As in countmoney, before 07:30 this range runs backwards and matches no
                    // rows, leaving vtkwh1 at 0.
                    DateTime vstart = new DateTime(vyear, vm, vd, 7, 30, 0);
                    DateTime vend = new DateTime(vyear, vm, vd, 22, 30, 0);
                    if (vdate < vend)
                    {
                        vend = vdate;
                    }
                    
                    using (MySqlDataReader mdr = SqlHelper.ExecuteReader
                    ("   select F_Energy_Id, MAX(F_EP), MIN(F_EP) from TB_Energy where F_DateTime between  '"
                    + vstart.ToString("yyyy-MM-dd HH:mm:ss") + "' and '" + vend.ToString("yyyy-MM-dd HH:mm:ss") + "' and F_Energy_Id = @whichone", false, new MySqlParameter[] { new MySqlParameter("@whichone", whichone) }))
                    {

                        if (mdr.Read())
                        {

                            double p1 = double.Parse(mdr["MAX(F_EP)"].ToString());
                            double p2 = double.Parse(mdr["MIN(F_EP)"].ToString());
                            // This is the peak window's energy, the share's numerator. It is also
                            // part of the denominator below.
                            vtkwh1 = p1 - p2;

                        }
                    }
                }
                catch
                {
                }

                // month2.

                try
                {

                    DateTime vstart = new DateTime(vyear, vm, vd, 0, 0, 0);
                    DateTime vend = new DateTime(vyear, vm, vd, 7, 30, 0);
                    if (vdate < vend)
                    {
                        vend = vdate;
                    }
                    using (MySqlDataReader mdr = SqlHelper.ExecuteReader
                        ("   select F_Energy_Id, MAX(F_EP), MIN(F_EP) from TB_Energy where F_DateTime between  '"
                        + vstart.ToString("yyyy-MM-dd HH:mm:ss") + "' and '" + vend.ToString("yyyy-MM-dd HH:mm:ss") + "' and F_Energy_Id = @whichone", false, new MySqlParameter[] { new MySqlParameter("@whichone", whichone) }))
                    {

                        if (mdr.Read())
                        {

                            double p1 = double.Parse(mdr["MAX(F_EP)"].ToString());
                            double p2 = double.Parse(mdr["MIN(F_EP)"].ToString());
                            // This is the early window's energy. It enters only the denominator,
                            // so more night use lowers the share.
                            vtkwh2 = p1 - p2;

                        }
                    }
                }
                catch
                {
                }

                // month3.

                try
                {

                    DateTime vstart = new DateTime(vyear, vm, vd, 22, 30, 0);
                    DateTime vend = new DateTime(vyear, vm, vd, 23, 59, 59);
                    if (vdate < vend)
                    {
                        vend = vdate;
                    }
                    using (MySqlDataReader mdr = SqlHelper.ExecuteReader
                        ("   select F_Energy_Id, MAX(F_EP), MIN(F_EP) from TB_Energy where F_DateTime between  '"
                        + vstart.ToString("yyyy-MM-dd HH:mm:ss") + "' and '" + vend.ToString("yyyy-MM-dd HH:mm:ss") + "' and F_Energy_Id = @whichone", false, new MySqlParameter[] { new MySqlParameter("@whichone", whichone) }))
                    {

                        if (mdr.Read())
                        {

                            double p1 = double.Parse(mdr["MAX(F_EP)"].ToString());
                            double p2 = double.Parse(mdr["MIN(F_EP)"].ToString());
                            // This is the late window's energy, which also enters only the
                            // denominator.
                            vtkwh3 = p1 - p2;

                        }
                    }
                }
                catch
                {
                }

                int vtint =0;
                try
                {
                    // If all three windows are 0 the ratio is NaN, Convert.ToInt32 throws, and the
                    // catch gives 0. Results above 100 are capped.
                    vtint = Convert.ToInt32 (vtkwh1 / (vtkwh1 + vtkwh2 + vtkwh3) * 100);
                    // The cap matters when a window's difference is negative. For example 50, -5
                    // and 0 give 50 / 45 * 100 = 111.1, which becomes 111 and is then capped to
                    // 100.
                    if (vtint > 100)
                    {
                        vtint = 100;
                    }
                }
                catch
                {
                    // This is also reached when the ratio is too large for an int, as with a sum
                    // of the windows very close to zero.
                    vtint = 0;
                }
                
                // A negative share is not raised to 0 here. restate only draws a bar for values
                // above 0, so a negative share leaves the bar unchanged.
                vrtn = vtint;


            }
            else // 平日
            {
                // month11.

                try
                {

                    DateTime vstart = new DateTime(vyear, vm, vd, 7, 30, 0);
                    DateTime vend = new DateTime(vyear, vm, vd, 22, 30, 0);
                    if (vdate < vend)
                    {
                        vend = vdate;
                    }
                    // As in countmoney, at exactly 07:30:00 this window is skipped. vtkwh1 then
                    // stays 0 and the share is 0 even when the night windows hold data.
                    if (vdate > vstart)
                    {
                        using (MySqlDataReader mdr = SqlHelper.ExecuteReader
                            ("   select F_Energy_Id, MAX(F_EP), MIN(F_EP) from TB_Energy where F_DateTime between  '"
                            + vstart.ToString("yyyy-MM-dd HH:mm:ss") + "' and '" + vend.ToString("yyyy-MM-dd HH:mm:ss") + "' and F_Energy_Id = @whichone", false, new MySqlParameter[] { new MySqlParameter("@whichone", whichone) }))
                        {

                            if (mdr.Read())
                            {

                                double p1 = double.Parse(mdr["MAX(F_EP)"].ToString());
                                double p2 = double.Parse(mdr["MIN(F_EP)"].ToString());
                                vtkwh1 = p1 - p2;

                            }
                        }
                    }
                }
                catch (Exception)
                {
                }

                // month22.

                try
                {

                    DateTime vstart = new DateTime(vyear, vm, vd, 0, 0, 0);
                    DateTime vend = new DateTime(vyear, vm, vd, 7, 30, 0);
                    if (vdate < vend)
                    {
                        vend = vdate;
                    }
                    // This skips the window only when vdate is exactly midnight.
                    if (vdate > vstart)
                    {
                        using (MySqlDataReader mdr = SqlHelper.ExecuteReader
                            ("   select F_Energy_Id, MAX(F_EP), MIN(F_EP) from TB_Energy where F_DateTime between  '"
                            + vstart.ToString("yyyy-MM-dd HH:mm:ss") + "' and '" + vend.ToString("yyyy-MM-dd HH:mm:ss") + "' and F_Energy_Id = @whichone", false, new MySqlParameter[] { new MySqlParameter("@whichone", whichone) }))
                        {

                            if (mdr.Read())
                            {

                                double p1 = double.Parse(mdr["MAX(F_EP)"].ToString());
                                double p2 = double.Parse(mdr["MIN(F_EP)"].ToString());
                                vtkwh2 = p1 - p2;

                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
                // month3.

                try
                {

                    DateTime vstart = new DateTime(vyear, vm, vd, 22, 30, 0);
                    DateTime vend = new DateTime(vyear, vm, vd, 23, 59, 59);
                    if (vdate < vend)
                    {
                        vend = vdate;
                    }
                    // Before 22:30 the late window is skipped, so on weekday afternoons the share
                    // compares the peak window with the early morning only.
                    if (vdate > vstart)
                    {
                        using (MySqlDataReader mdr = SqlHelper.ExecuteReader
                            ("   select F_Energy_Id, MAX(F_EP), MIN(F_EP) from TB_Energy where F_DateTime between  '"
                            + vstart.ToString("yyyy-MM-dd HH:mm:ss") + "' and '" + vend.ToString("yyyy-MM-dd HH:mm:ss") + "' and F_Energy_Id = @whichone", false, new MySqlParameter[] { new MySqlParameter("@whichone", whichone) }))
                        {

                            if (mdr.Read())
                            {

                                double p1 = double.Parse(mdr["MAX(F_EP)"].ToString());
                                double p2 = double.Parse(mdr["MIN(F_EP)"].ToString());
                                vtkwh3 = p1 - p2;

                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
                int vtint = 0;
                try
                {
                    // The formula, the rounding and the cap of 100 are the same as in the Saturday
                    // branch. The catch likewise turns an all-zero day into 0.
                    vtint = Convert.ToInt32(vtkwh1 / (vtkwh1 + vtkwh2 + vtkwh3) * 100);
                    if (vtint > 100)
                    {
                        vtint = 100;
                    }
                }
                catch
                {
                    vtint = 0;
                }

                // On weekdays vrtn is only the capped, rounded share, from 0 up to 100 unless a
                // window is negative.
                vrtn = vtint;

            }

            //峰谷6~7.5
            //半尖峰7.5~11 ，14.5~16.5
            //離峰 0~6，11~14.5，16.5~24
            return vrtn;



        }
        /// <summary>
        /// Refreshes the update time, the peak-share bars for today and yesterday, each meter's kWh
        /// today, the three branch shares and each meter's estimated cost. Runs on load, on Timer1
        /// ticks and from the lbup link.
        /// </summary>
        protected void restate()
        {

            //step1 : 更新時間
            Labelupdt.Text = DateTime.Now.ToString("yyyy-MM-dd: HH:mm");
            // Set on every refresh. 900000 ms is 15 minutes between Timer1 ticks.
            Timer1.Interval = 900000;

            //setp 2 : 更新比例補償
            //2013/08/19 add，比例補償計算，算今日
            try
            {
                // Today's share is measured up to the current moment, because every window end is
                // clamped to DateTime.Now. Meter id 1 is the one whose peak share is drawn, and it
                // is also the total in step 3.
                int vpsn = countkwhpsn(DateTime.Now, "1");
                
                //2013/08/29 昨天
                
                DateTime vydate = DateTime.Now;
                // AddDays keeps the current time of day. The next line replaces that time with
                // 23:59:59.
                vydate =vydate.AddDays(-1);
                // Yesterday is passed at 23:59:59 so the clamps to vdate in countkwhpsn keep whole
                // windows, and every weekday window counts as started.
                DateTime vymodef = DateTime.Parse (vydate.ToString("yyyy-MM-dd 23:59:59"));
                // Yesterday's date is passed back through a string, which rebuilds it from its own
                // year, month and day. The time part then comes only from the format.
                int vpsn1 = countkwhpsn(vymodef, "1");

                // This block only ever shows the bars. A share of 0 leaves them as they were.
                if (vpsn > 0)
                {
                    todaypsnbar.Visible = true  ;
                     // The product is worked out in int before reaching the double. 100 gives 95
                     // pixels, and 61 gives 5795 / 100 = 57.
                     double vuint = vpsn * 95 / 100;
                //2013/09/13 背景修改了，所以長度由95縮小為85
                //2013/09/16 又改回95
                    todaypsnbar.Width = Convert.ToInt32(vuint) ;
                    // The height is fixed at 24 pixels whatever the share. Only the width carries
                    // the value, up to 95 pixels at 100 percent.
                    todaypsnbar.Height = 24 ;
                }
                // A yesterday share of 0 or below, as after an all-zero day, leaves yesdpsnbar
                // with the width and visibility it already had.
                if (vpsn1 > 0)
                {
                    yesdpsnbar.Visible = true  ;
                     double vuint = vpsn1 * 95 / 100;
                    yesdpsnbar.Width = Convert.ToInt32(vuint) ;
                    yesdpsnbar.Height = 24 ;
                }

            }
            catch (Exception)
            {

                
            }
            
            //step3 : 各表勢
           //2013/08/15昨天已經知道每台電表的前一天和本日，各分了上下半部計價和發電過去一天的比例
           //2013/08/19昨天，今天發電比例算出來微調了
            //2013/09/12:12號融合後，計價會因為抓到16號的區域電表無表勢，而產生出0的情況，故加判，比較嚴謹表勢抓法
           try {
               // vall is meter 1's kWh today, the divisor for all three shares. It stays 0 when
               // meter 1 has no reading since midnight.
               double vall = 0;
               double vv2 = 0;
               double vv1 = 0 ;
               double vv3 = 0;
               // Returns one row per meter id with today's MAX and MIN of F_EP from midnight to
               // now. An id with no readings today has no row, and its label keeps its old text.
               // The loop sits in one try, so a row that fails to parse stops the remaining rows
               // and the shares.
               using (MySqlDataReader mdr = SqlHelper.ExecuteReader
                        ("   select F_Energy_Id, MAX(F_EP), MIN(F_EP) from TB_Energy where F_DateTime between  '"
                        + DateTime.Now.ToString("yyyy-MM-dd ") + "00:00:00' and '"
                        + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "' group by F_Energy_Id "))
                {

                    while (mdr.Read())
                    {

                        // p1 - p2 is the meter counter's growth since its first reading today. For
                        // example 5230.75 and 5200.50 give 30.25, shown as 30.25 by the F2 format.
                        double p1 = double.Parse(mdr["MAX(F_EP)"].ToString());
                        double p2 = double.Parse(mdr["MIN(F_EP)"].ToString());
                        // Meter 1 is the total the shares divide by. Meters 2, 9 and 17 feed psn1,
                        // psn2 and psn3.
                        if (mdr["F_Energy_Id"].ToString() == "1")
                        {
                            tkwh1.Text = (p1 - p2).ToString("F2");
                            vall = p1 - p2;
                        
                        }
                        if (mdr["F_Energy_Id"].ToString() == "2")
                        {
                            tkwh2.Text = (p1 - p2).ToString("F2");
                            vv1 = p1 - p2 ;
                        }
                        // Ids 3 to 8 only fill their labels. They take no part in the shares
                        // below.
                        if (mdr["F_Energy_Id"].ToString() == "3")
                            tkwh3.Text = (p1 - p2).ToString("F2");
                        if (mdr["F_Energy_Id"].ToString() == "4")
                            tkwh4.Text = (p1 - p2).ToString("F2");
                        if (mdr["F_Energy_Id"].ToString() == "5")
                            tkwh5.Text = (p1 - p2).ToString("F2");
                        if (mdr["F_Energy_Id"].ToString() == "6")
                            tkwh6.Text = (p1 - p2).ToString("F2");
                        if (mdr["F_Energy_Id"].ToString() == "7")
                            tkwh7.Text = (p1 - p2).ToString("F2");
                        if (mdr["F_Energy_Id"].ToString() == "8")
                            tkwh8.Text = (p1 - p2).ToString("F2");
                        if (mdr["F_Energy_Id"].ToString() == "9")
                        {
                            tkwh9.Text = (p1 - p2).ToString("F2");
                            vv2 =  p1 - p2 ;

                        }
                        // From id 11 on, label numbers run one below the meter id: id 11 fills
                        // tkwh10 and id 17 fills tkwh16. No id 10 is read here.
                        if (mdr["F_Energy_Id"].ToString() == "11")
                            tkwh10.Text = (p1 - p2).ToString("F2");
                        if (mdr["F_Energy_Id"].ToString() == "12")
                            tkwh11.Text = (p1 - p2).ToString("F2");
                        if (mdr["F_Energy_Id"].ToString() == "13")
                            tkwh12.Text = (p1 - p2).ToString("F2");
                        if (mdr["F_Energy_Id"].ToString() == "14")
                            tkwh13.Text = (p1 - p2).ToString("F2");
                        if (mdr["F_Energy_Id"].ToString() == "15")
                            tkwh14.Text = (p1 - p2).ToString("F2");
                        if (mdr["F_Energy_Id"].ToString() == "16")
                            tkwh15.Text = (p1 - p2).ToString("F2");
                        if (mdr["F_Energy_Id"].ToString() == "17")
                        {
                            tkwh16.Text = (p1 - p2).ToString("F2");
                            vv3 = p1 - p2 ; 
                        }
                        
                    }
                  
                

                }
                // With vall at 0 this is a double division by zero, which gives NaN or infinity
                // instead of throwing. The text of that result is what the label receives.
                try
                {
                    // Share of meter 1's energy today, e.g. 30 kWh of 120 kWh shows 25.00.
                    psn1.Text = (vv1 / vall * 100).ToString("F2");
                }
                catch
                {
                    psn1.Text = "0" ;
                 }
                try {

                    // The share for meter 9 uses the same divisor. For example 48 kWh out of 120
                    // kWh shows 40.00.
                    psn2.Text = (vv2 / vall * 100).ToString("F2");
                }
                catch
                {
                    psn2.Text ="0";
                 }
                try {

                    // The share for meter 17 uses the same divisor. The three shares need not add
                    // up to 100, since they are read from separate meters.
                    psn3.Text = (vv3 / vall * 100).ToString("F2");
                }
                catch
                {
                    psn3.Text = "0";
                }

            }
            catch (Exception)
            {
            }

            //step 4
                //2013/08/21 add，M-bus 電表D/A 轉換為金額
                //峰谷6~7.5
                //半尖峰7.5~11 ，14.5~16.5
                //離峰 0~6，11~14.5，16.5~24
          
            nt1.Text =countmoney ( DateTime.Now,"1").ToString (); 
            // Each call reads its own DateTime.Now and runs its own window and rate queries. The
            // cost labels can therefore reflect moments a little apart within one refresh.
            nt2.Text = countmoney(DateTime.Now, "2").ToString() ;
            nt3.Text = countmoney(DateTime.Now, "3").ToString() ;
            nt4.Text = countmoney(DateTime.Now, "4").ToString() ;
            nt5.Text =countmoney ( DateTime.Now,"5").ToString() ;           
            nt6.Text = countmoney ( DateTime.Now,"6").ToString() ;
            nt7.Text = countmoney ( DateTime.Now,"7").ToString() ;
            nt8.Text = countmoney ( DateTime.Now,"8").ToString () ;
            // Id 9's cost goes to nt9, which is the last label whose number matches the meter id.
            nt9.Text = countmoney ( DateTime.Now,"9").ToString () ;
            // Same offset as the kWh labels: ids 11 to 17 fill nt10 to nt16. Each call runs its
            // own queries, up to six per meter, so a refresh issues close to a hundred.
            nt10.Text =countmoney ( DateTime.Now,"11").ToString() ;
            nt11.Text = countmoney ( DateTime.Now,"12").ToString() ;
            nt12.Text = countmoney ( DateTime.Now,"13").ToString() ;
            nt13.Text = countmoney ( DateTime.Now,"14").ToString() ;
            nt14.Text = countmoney ( DateTime.Now,"15").ToString() ;
            nt15.Text = countmoney ( DateTime.Now,"16").ToString() ;
            nt16.Text = countmoney ( DateTime.Now,"17").ToString() ;



         }
        
        //將英文weekday轉為中文星期幾
        protected string getChtWeek(DateTime inputDT)
        {
            // DayOfWeek names are the enum's own English names whatever the culture, so these
            // matches hold. Callers test only for "日" and "六". Every other result, including the
            // default, is taken as a weekday.
            switch (inputDT.DayOfWeek.ToString())
            {
                case "Monday": return "一";
                case "Tuesday": return "二";
                case "Wednesday": return "三";
                case "Thursday": return "四";
                case "Friday": return "五";
                case "Saturday": return "六";
                case "Sunday": return "日";
                // DayOfWeek has only seven values, each matched above, so this default is not
                // reached for a DateTime. If it were, the empty string would send callers down the
                // weekday branch.
                default: return "";
            }
        }

    }
}
