/*
 * On every request, including postbacks, builds three strings for the settings page. The first is
 * a comma-joined list of JSON area objects whose set depends on the SystemLanguage setting. The
 * second is the stored area setting for that same language. The third is a comma-joined list of
 * JSON objects, one for each IPv4 address on the machine's Ethernet and Wi-Fi adapters. The list
 * strings carry no enclosing brackets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Web;
using System.Web.Configuration;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace IxriRa.CMS.Web.Common.SystemAdmin.Setting
{
    public partial class Main : Base.PageBase
    {
        /// <summary>
        /// Set in the constructor, so the flag is already in place before any page event runs.
        /// </summary>
        public Main() { this.UsingExtjs = true; }

        /// <summary>
        /// Comma-separated area objects, each holding an "abbr" key and a display "name".
        /// </summary>
        protected string areaItems = "";
        /// <summary>
        /// Raw text of the area setting for the active language, taken straight from
        /// system_setting.
        /// </summary>
        protected string areaValue = "";
        /// <summary>
        /// Comma-separated adapter objects in the same abbr/name shape as areaItems.
        /// </summary>
        protected string IPItems = "";

        protected void Page_Load(object sender, EventArgs e)
        {
            // Compared as raw text, so a missing key yields null.
            string systemLanguage = WebConfigurationManager.AppSettings["SystemLanguage"];

            List<string> areaList = new List<string>();

            // Only the exact string "0" picks this list. Any other value, or no value at all,
            // falls to the else branch.
            if (systemLanguage == "0") //台湾
            {
                // Each entry is a hand-written JSON object literal. The order of the Add calls is
                // the order the entries appear in areaItems.
                areaList.Add("{ \"abbr\": \"keelung\", \"name\": \"基隆\" }");
                areaList.Add("{ \"abbr\": \"taipei\", \"name\": \"臺北\" }");
                areaList.Add("{ \"abbr\": \"banciao\", \"name\": \"新北\" }");
                areaList.Add("{ \"abbr\": \"taoyuan\", \"name\": \"桃園\" }");
                areaList.Add("{ \"abbr\": \"hsinchu\", \"name\": \"新竹\" }");
                areaList.Add("{ \"abbr\": \"miaoli\", \"name\": \"苗栗\" }");
                areaList.Add("{ \"abbr\": \"taichung\", \"name\": \"臺中\" }");
                areaList.Add("{ \"abbr\": \"changhua\", \"name\": \"彰化\" }");
                areaList.Add("{ \"abbr\": \"nantou\", \"name\": \"南投\" }");
                areaList.Add("{ \"abbr\": \"douliou\", \"name\": \"雲林\" }");
                areaList.Add("{ \"abbr\": \"chiayi\", \"name\": \"嘉義\" }");
                areaList.Add("{ \"abbr\": \"tainan\", \"name\": \"臺南\" }");
                areaList.Add("{ \"abbr\": \"kaohsiung\", \"name\": \"高雄\" }");
                areaList.Add("{ \"abbr\": \"pingtung\", \"name\": \"屏東\" }");
                areaList.Add("{ \"abbr\": \"taitung\", \"name\": \"臺東\" }");
                areaList.Add("{ \"abbr\": \"hualien\", \"name\": \"花蓮\" }");
                areaList.Add("{ \"abbr\": \"yilan\", \"name\": \"宜蘭\" }");
                areaList.Add("{ \"abbr\": \"magong\", \"name\": \"澎湖\" }");
                areaList.Add("{ \"abbr\": \"kinmen\", \"name\": \"金門\" }");

                // The setting name's suffix pairs the stored value with this list. A selection
                // saved under one language is not read under the other.
                areaValue = IxriRa.CMS.Kernel.DataAccess.SqlHelper.ExecuteScalar("Select Value From system_setting Where Name='Area@ZH'",false).ToString();
            }
            else //大陸
            {
                areaList.Add("{ \"abbr\": \"sanya\", \"name\": \"三亚\" }");
                areaList.Add("{ \"abbr\": \"shanghai\", \"name\": \"上海\" }");
                areaList.Add("{ \"abbr\": \"dalian\", \"name\": \"大连\" }");
                areaList.Add("{ \"abbr\": \"guangzhou\", \"name\": \"广州\" }");
                areaList.Add("{ \"abbr\": \"zhongshan\", \"name\": \"中山\" }");
                areaList.Add("{ \"abbr\": \"tianjin\", \"name\": \"天津\" }");
                areaList.Add("{ \"abbr\": \"taiyuan\", \"name\": \"太原\" }");
                areaList.Add("{ \"abbr\": \"wuxi\", \"name\": \"无锡\" }");
                areaList.Add("{ \"abbr\": \"dongguan\", \"name\": \"东莞\" }");
                areaList.Add("{ \"abbr\": \"beijing\", \"name\": \"北京\" }");
                areaList.Add("{ \"abbr\": \"beihai\", \"name\": \"北海\" }");
                areaList.Add("{ \"abbr\": \"taizhou\", \"name\": \"台州\" }");
                areaList.Add("{ \"abbr\": \"ningbo\", \"name\": \"宁波\" }");
                areaList.Add("{ \"abbr\": \"shijiazhuang\", \"name\": \"石家庄\" }");
                areaList.Add("{ \"abbr\": \"changsha\", \"name\": \"长沙\" }");
                areaList.Add("{ \"abbr\": \"changchun\", \"name\": \"长春\" }");
                areaList.Add("{ \"abbr\": \"hefei\", \"name\": \"合肥\" }");
                areaList.Add("{ \"abbr\": \"chengdu\", \"name\": \"成都\" }");
                areaList.Add("{ \"abbr\": \"shantou\", \"name\": \"汕头\" }");
                areaList.Add("{ \"abbr\": \"jiangmen\", \"name\": \"江门\" }");
                areaList.Add("{ \"abbr\": \"xining\", \"name\": \"西宁\" }");
                areaList.Add("{ \"abbr\": \"xian\", \"name\": \"西安\" }");
                areaList.Add("{ \"abbr\": \"foshan\", \"name\": \"佛山\" }");
                areaList.Add("{ \"abbr\": \"shenyang\", \"name\": \"沈阳\" }");
                areaList.Add("{ \"abbr\": \"huhehaote\", \"name\": \"呼和浩特\" }");
                areaList.Add("{ \"abbr\": \"lhasa\", \"name\": \"拉萨\" }");
                areaList.Add("{ \"abbr\": \"kunming\", \"name\": \"昆明\" }");
                areaList.Add("{ \"abbr\": \"hangzhou\", \"name\": \"杭州\" }");
                areaList.Add("{ \"abbr\": \"wuhan\", \"name\": \"武汉\" }");
                areaList.Add("{ \"abbr\": \"jinhua\", \"name\": \"金华\" }");
                areaList.Add("{ \"abbr\": \"qingdao\", \"name\": \"青岛\" }");
                areaList.Add("{ \"abbr\": \"nanning\", \"name\": \"南宁\" }");
                areaList.Add("{ \"abbr\": \"nanjing\", \"name\": \"南京\" }");
                areaList.Add("{ \"abbr\": \"nanchang\", \"name\": \"南昌\" }");
                areaList.Add("{ \"abbr\": \"nantong\", \"name\": \"南通\" }");
                areaList.Add("{ \"abbr\": \"haerbin\", \"name\": \"哈尔滨\" }");
                areaList.Add("{ \"abbr\": \"weihai\", \"name\": \"威海\" }");
                areaList.Add("{ \"abbr\": \"quanzhou\", \"name\": \"泉州\" }");
                areaList.Add("{ \"abbr\": \"jinan\", \"name\": \"济南\" }");
                areaList.Add("{ \"abbr\": \"chongqing\", \"name\": \"重庆\" }");
                areaList.Add("{ \"abbr\": \"hongkong\", \"name\": \"香港\" }");
                areaList.Add("{ \"abbr\": \"tangshan\", \"name\": \"唐山\" }");
                areaList.Add("{ \"abbr\": \"xuzhou\", \"name\": \"徐州\" }");
                areaList.Add("{ \"abbr\": \"guilin\", \"name\": \"桂林\" }");
                areaList.Add("{ \"abbr\": \"haikou\", \"name\": \"海口\" }");
                areaList.Add("{ \"abbr\": \"yantai\", \"name\": \"烟台\" }");
                areaList.Add("{ \"abbr\": \"zhuhai\", \"name\": \"珠海\" }");
                areaList.Add("{ \"abbr\": \"qinhuangdao\", \"name\": \"秦皇岛\" }");
                areaList.Add("{ \"abbr\": \"suzhou\", \"name\": \"苏州\" }");
                areaList.Add("{ \"abbr\": \"changzhou\", \"name\": \"常州\" }");
                areaList.Add("{ \"abbr\": \"zibo\", \"name\": \"淄博\" }");
                areaList.Add("{ \"abbr\": \"shenzhen\", \"name\": \"深圳\" }");
                areaList.Add("{ \"abbr\": \"yinchuan\", \"name\": \"银川\" }");
                areaList.Add("{ \"abbr\": \"xiamen\", \"name\": \"厦门\" }");
                areaList.Add("{ \"abbr\": \"huizhou\", \"name\": \"惠州\" }");
                areaList.Add("{ \"abbr\": \"wenzhou\", \"name\": \"温州\" }");
                areaList.Add("{ \"abbr\": \"zhanjiang\", \"name\": \"湛江\" }");
                areaList.Add("{ \"abbr\": \"jiaxing\", \"name\": \"嘉兴\" }");
                areaList.Add("{ \"abbr\": \"fuzhou\", \"name\": \"福州\" }");
                areaList.Add("{ \"abbr\": \"zhenjiang\", \"name\": \"镇江\" }");
                areaList.Add("{ \"abbr\": \"macau\", \"name\": \"澳门\" }");
                areaList.Add("{ \"abbr\": \"wulumuqi\", \"name\": \"乌鲁木齐\" }");
                areaList.Add("{ \"abbr\": \"lanzhou\", \"name\": \"兰州\" }");
                areaList.Add("{ \"abbr\": \"shaoxing\", \"name\": \"绍兴\" }");
                areaList.Add("{ \"abbr\": \"guiyang\", \"name\": \"贵阳\" }");
                areaList.Add("{ \"abbr\": \"lianyungang\", \"name\": \"连云港\" }");
                areaList.Add("{ \"abbr\": \"zhengzhou\", \"name\": \"郑州\" }");

                // Reads the separate per-language setting that matches this list.
                areaValue = IxriRa.CMS.Kernel.DataAccess.SqlHelper.ExecuteScalar("Select Value From system_setting Where Name='Area@CN'", false).ToString();
            }

            // For example, two entries give {...},{...}. No brackets are added, so the string is a
            // JSON array body rather than a full array.
            areaItems = string.Join(",",areaList);

            List<string> ip = new List<string>();

            // The adapter's operational status is not checked, so adapters that are down but hold
            // an address are listed too.
            foreach (NetworkInterface networkInterface in NetworkInterface.GetAllNetworkInterfaces())
            {
                // Only Wi-Fi and Ethernet adapters qualify. Loopback, tunnel and other types are
                // skipped.
                if ((networkInterface.NetworkInterfaceType == NetworkInterfaceType.Wireless80211) ||
                    (networkInterface.NetworkInterfaceType == NetworkInterfaceType.Ethernet))
                {
                    // An adapter with several IPv4 addresses yields one entry per address. All of
                    // those entries share the same abbr, because abbr comes from the adapter, not
                    // the address.
                    foreach (UnicastIPAddressInformation ipAddressInfo in networkInterface.GetIPProperties().UnicastAddresses)
                    {
                        // IPv6 addresses are dropped, leaving only InterNetwork (IPv4).
                        if (ipAddressInfo.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                        {
                            ip.Add("{ \"abbr\": \"" + IPAddress.HostToNetworkOrder(networkInterface.GetIPProperties().GetIPv4Properties().Index) + "\", \"name\": \"" + networkInterface.Name +" ("+ ipAddressInfo.Address + ")\" }");
                        }
                    }
                }
            }

            // Becomes an empty string when no qualifying adapter has an IPv4 address.
            IPItems = string.Join(",", ip);
        }
    }
}
