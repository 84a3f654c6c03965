/*
 * Loads and saves the group-1 system settings (captcha, password rules, SMTP) for the settings
 * form. GetData maps each known row to a form field name and value. SetData deletes every group-1
 * row and inserts one row per field from the post, then updates the network address and forecast
 * area rows in place. After saving it sends the UpdateWeatherInfo command through Tools and
 * ignores any failure to do so. Both actions reply in the same success and msg JSON form, with
 * exceptions caught and reported as success false.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Web;
using System.Web.Configuration;
using MySql.Data.MySqlClient;

using IxriRa.CMS.Kernel.Common;
using IxriRa.CMS.Web.Common.Base;
using IxriRa.CMS.Kernel.DataAccess;

namespace IxriRa.CMS.Web.Common.SystemAdmin.Setting
{
    public class Handler : HandlerBase
    {
        public override void ProcessRequest(HttpContext context)
        {
            string action = context.Request["action"];
            try
            {
                switch (action)
                {
                    case "GetData":
                        {
                            List<string> items = new List<string>();

                            // Only GroupType 1 rows are read; these are exactly the rows SetData
                            // deletes and rewrites.
                            using (MySqlDataReader reader = SqlHelper.ExecuteReader("Select * From system_setting Where GroupType=1", false))
                            {
                                while (reader.Read())
                                {
                                    // Unlisted names are skipped. Each key written is the same
                                    // form field name SetData reads, so the form round-trips.
                                    switch (reader["Name"].ToString())
                                    {
                                        case "EnableCaptch":
                                            {
                                                // A stored 1 becomes on and anything else an empty
                                                // string, matching the value SetData tests for. A
                                                // non-integer Value throws, and the whole request
                                                // then answers success false.
                                                items.Add("'enable_captch':'" + ( int.Parse(reader["Value"].ToString()) == 1 ? "on" : "" ) +"'");
                                                break;
                                            }
                                        case "CheckPWD":
                                            {
                                                items.Add("'check_pwd-checkbox':'" + (int.Parse(reader["Value"].ToString()) == 1 ? "on" : "") + "'");
                                                break;
                                            }
                                        case "PWDLength":
                                            {
                                                // Text values sit inside single-quoted literals, so
                                                // they are escaped first; JavaScriptStringEncode
                                                // escapes both quote characters.
                                                items.Add("'pwd_length':'" + HttpUtility.JavaScriptStringEncode(reader["Value"].ToString()) + "'");
                                                break;
                                            }
                                        case "PWDMIX":
                                            {
                                                items.Add("'pwd_mix':'" + (int.Parse(reader["Value"].ToString()) == 1 ? "on" : "") + "'");
                                                break;
                                            }
                                        case "SMTPIP":
                                            {
                                                items.Add("'smtp_ip':'" + HttpUtility.JavaScriptStringEncode(reader["Value"].ToString()) + "'");
                                                break;
                                            }
                                        case "SMTPPort":
                                            {
                                                items.Add("'smtp_port':'" + HttpUtility.JavaScriptStringEncode(reader["Value"].ToString()) + "'");
                                                break;
                                            }
                                        case "SMTPAuth":
                                            {
                                                items.Add("'smtp_auth-checkbox':'" + (int.Parse(reader["Value"].ToString()) == 1 ? "on" : "") + "'");
                                                break;
                                            }
                                        case "SMTPId":
                                            {
                                                items.Add("'smtp_id':'" + HttpUtility.JavaScriptStringEncode(reader["Value"].ToString()) + "'");
                                                break;
                                            }
                                        case "SMTPPWD":
                                            {
                                                items.Add("'smtp_pwd':'" + HttpUtility.JavaScriptStringEncode(reader["Value"].ToString()) + "'");
                                                break;
                                            }
                                    }
                                }

                                // The pairs are joined by commas inside data, and with no matching
                                // group-1 rows data is an empty object.
                                context.Response.Write("{ \"success\": true, \"data\":{" + string.Join(",", items) + "}}");
                            }
                            break;
                        }
                    case "SetData":
                        {
                            // An unchecked checkbox is not posted, so a missing field counts as 0,
                            // like any value other than on.
                            int isEnableCaptcha = ( context.Request["enable_captch"] == "on" ) ? 1 : 0;
                            int isCheckPWD = (context.Request["check_pwd-checkbox"] == "on") ? 1 : 0;
                            string pwdLength = context.Request["pwd_length"];
                            int isPWDMix = (context.Request["pwd_mix"] == "on") ? 1 : 0;
                            string smtp_ip = context.Request["smtp_ip"];
                            string smtp_port = context.Request["smtp_port"];
                            int isSmtpAuth = (context.Request["smtp_auth-checkbox"] == "on") ? 1 : 0;
                            string smtp_id = context.Request["smtp_id"];
                            string smtp_pwd = context.Request["smtp_pwd"];
                            // system_area and system_ip are not group-1 rows; they update existing
                            // rows further down instead.
                            string forecastArea = context.Request["system_area"];
                            string systemIP = context.Request["system_ip"];

                            //先刪除原設定
                            SqlHelper.ExecuteNonQuery("Delete From system_setting Where GroupType=1", true);

                            //存入新設定
                            SqlHelper.ExecuteNonQuery("Insert Into system_setting (Name,Value,GroupType) Values('EnableCaptch','" + isEnableCaptcha + "',1)", true);
                            // The 0 or 1 flags are concatenated as integers, while text values go
                            // in as parameters with null turned into an empty string. Each call,
                            // like the delete above, passes trans true, but SqlHelper opens a
                            // separate connection and transaction per call. Every statement
                            // therefore commits on its own, and an exception stops the sequence
                            // with the earlier statements already saved.
                            SqlHelper.ExecuteNonQuery("Insert Into system_setting (Name,Value,GroupType) Values('CheckPWD','" + isCheckPWD + "',1)", true);
                            SqlHelper.ExecuteNonQuery("Insert Into system_setting (Name,Value,GroupType) Values('PWDLength',@Value,1)", true, new MySqlParameter("@Value", pwdLength ?? ""));
                            SqlHelper.ExecuteNonQuery("Insert Into system_setting (Name,Value,GroupType) Values('PWDMIX','" + isPWDMix + "',1)", true);
                            SqlHelper.ExecuteNonQuery("Insert Into system_setting (Name,Value,GroupType) Values('SMTPIP',@Value,1)", true, new MySqlParameter("@Value", smtp_ip ?? ""));
                            SqlHelper.ExecuteNonQuery("Insert Into system_setting (Name,Value,GroupType) Values('SMTPPort',@Value,1)", true, new MySqlParameter("@Value", smtp_port ?? ""));
                            SqlHelper.ExecuteNonQuery("Insert Into system_setting (Name,Value,GroupType) Values('SMTPAuth','" + isSmtpAuth + "',1)", true);
                            SqlHelper.ExecuteNonQuery("Insert Into system_setting (Name,Value,GroupType) Values('SMTPId',@Value,1)", true, new MySqlParameter("@Value", smtp_id ?? ""));
                            SqlHelper.ExecuteNonQuery("Insert Into system_setting (Name,Value,GroupType) Values('SMTPPWD',@Value,1)", true, new MySqlParameter("@Value", smtp_pwd ?? ""));
                            // CMSNW is updated in place, so if no such row exists nothing is saved
                            // for it.
                            SqlHelper.ExecuteNonQuery("Update system_setting Set Value=@Value Where Name='CMSNW'", true, new MySqlParameter("@Value", systemIP ?? ""));

                            string systemLanguage = WebConfigurationManager.AppSettings["SystemLanguage"];

                            // Any SystemLanguage other than 0, including a missing setting, writes
                            // Area@CN.
                            if (systemLanguage == "0") //台湾
                            {
                                SqlHelper.ExecuteNonQuery("Update system_setting Set Value=@Value Where Name='Area@ZH'", true, new MySqlParameter("@Value", forecastArea ?? ""));
                            }
                            else
                            {
                                SqlHelper.ExecuteNonQuery("Update system_setting Set Value=@Value Where Name='Area@CN'", true, new MySqlParameter("@Value", forecastArea ?? ""));
                            }

                            // The settings are already saved, so a failure to send
                            // UpdateWeatherInfo is swallowed and the reply still reports success.
                            try
                            {
                                Tools.SendCommandToService("UpdateWeatherInfo", 0);
                            }
                            catch( Exception )
                            {

                            }

                            context.Response.Write("{ \"success\": true }");

                            break;
                        }
                }
            }
            catch (Exception ex)
            {
                context.Response.Write("{ \"success\": false, \"msg\":\"" + HttpUtility.JavaScriptStringEncode(ex.Message) + "\"}");
            }
            
        }
    }
}
