/*
 * Shows the connected devices held in operatedevice.instance.dic and fills a right-hand panel for
 * the one picked in listBox: Wi-Fi networks, product and firmware, storage and traffic bars, and
 * last-error times. Every handler finds the selected device as devicestr[listBox.SelectedIndex],
 * so list rows are taken to line up with devicestr positions in the order ncrefresh added them.
 * Buttons send commands to that device through operatedevice.instance: write Wi-Fi, export CSV,
 * read data, clear data and write activation data. The public methods completeexpcsv,
 * completesetwifi and openchartwindow report results, and each runs its UI work through
 * Dispatcher.Invoke so any thread can call it. ParentForm must be set before the page loads,
 * because ncload and most handlers read parentform.
 */
using MahApps.Metro.Controls;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Text.RegularExpressions;
using System.Data;
using Newtonsoft.Json;

namespace obrovik
{
    /// <summary>
    /// Newconsole.xaml 的交互逻辑
    /// </summary>
    public partial class newconsole : Page
    {
        /// <summary>
        /// Hosting window, set through ParentForm. It supplies the user name, avatar, network flag
        /// ("1" means online), token, flyouts and language state.
        /// </summary>
        private MainWindow parentform;
        /// <summary>
        /// 2 means the selected device's last-error entry has no data-post time, so its row stays
        /// hidden when the details are expanded. Set anew on every device selection.
        /// </summary>
        private int expfsdsta = 0;
        /// <summary>
        /// Same meaning as expfsdsta, for the c_srv_flr time. When it is 2, Button_Click leaves
        /// expcsf hidden.
        /// </summary>
        private int expcsfsta = 0;
        /// <summary>
        /// Same meaning as expfsdsta, for the c_wf_flr time. When it is 2, Button_Click leaves
        /// wferror and c_wf_flr hidden.
        /// </summary>
        private int expwfesta = 0;
        /// <summary>
        /// Last index picked in listBox that was not -1. It stays -1 until the first selection.
        /// openchartwindow uses it, not the live selection, to read the field names.
        /// </summary>
        private int currentselectindex = -1;
        /// <summary>
        /// true means the detail rows are collapsed, so the next Button_Click expands them.
        /// </summary>
        private bool expsta = true;
        /// <summary>
        /// true means the plain-text box wifipd is the visible password editor. false means the
        /// PasswordBox wifipdpd is. Code that reads the password copies from whichever one is
        /// visible.
        /// </summary>
        private bool wifipdeye = true;
        /// <summary>
        /// 构造函数
        /// </summary>
        public newconsole()
        {
            InitializeComponent();
            // ncload runs on every Loaded event, so the name, avatar and device list are rebuilt
            // each time the page enters the visual tree.
            this.Loaded += new RoutedEventHandler(ncload);
            

        }
        /// <summary>
        /// 加载事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ncload(object sender, RoutedEventArgs e)
        {

            // An empty name held by the parent window falls back to the value saved in settings.
            // The avatar on the next lines follows the same rule.
            string usernametext = "".Equals(parentform.username) ? appconfigtool.GetSettingString("username") : parentform.username;
            username.Text = usernametext;
            string avatarurl = "".Equals(parentform.avatar) ? appconfigtool.GetSettingString("avatar") : parentform.avatar;

            // The avatar is fetched only when a URL exists and parentform.isconnectnet is "1".
            // Otherwise the image stays as it is.
            if (!"".Equals(avatarurl) && "1".Equals(parentform.isconnectnet))
            {
                try
                {
                    // The stored URL has no scheme, so "http:" is put in front. A value that
                    // starts with "//" becomes a full http URL. A malformed URI throws here, the
                    // empty catch takes it, and the old image stays.
                    touxiang.ImageSource = new BitmapImage(new Uri("http:" + avatarurl));
                }
                catch (Exception ie)
                {

                }
            }

            // The device list and right panel are rebuilt only after the header is filled.
            ncrefresh();
        }
        /// <summary>
        /// WIFI选择切换事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void wifissidchange(object sender, SelectionChangedEventArgs e)
        {
            string currentssid = "";
            // The cast fails when the combo is bound to clrright's empty table or has no
            // selection. In that case the handler returns without touching the password boxes.
            try
            {
                currentssid = (String)(((DataRowView)wifissid.SelectedItem).Row.ItemArray[0]);
            }
            catch (Exception ee)
            {
                return;
            }
            // Row 0 is always the current network built from ReadWifi, so only that row brings
            // back the stored password. A scanned network clears both boxes for the user to type.
            if (wifissid.SelectedIndex == 0)
            {
                JObject wifijson = JObject.Parse(operatedevice.instance.dic[operatedevice.instance.devicestr[listBox.SelectedIndex]]["ReadWifi"]);
                // An empty password, or one containing '?', counts as not set, the same test used
                // for SSID and CHANNEL_ID.
                if ("".Equals((String)wifijson["password"]) || ((String)wifijson["password"]).IndexOf('?') != -1)
                {
                    wifipd.Text = "";
                    wifipdpd.Password = "";
                }
                else
                {
                    wifipd.Text = (String)wifijson["password"];
                    wifipdpd.Password = (String)wifijson["password"];
                }
            }
            else
            {
                wifipd.Text = "";
                wifipdpd.Password = "";
            }
        }
        /// <summary>
        /// ListBox切换事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void myListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            
            // SelectedIndex becomes -1 when ncrefresh clears the list, so this handler does
            // nothing then.
            if (listBox.SelectedIndex == -1)
            {
                return;
            }
            // Saved before any step that can return early, so openchartwindow still names its
            // series after this device.
            currentselectindex = listBox.SelectedIndex;
            // The panel is cleared first, so an early return below leaves blanks and not the
            // previous device's values.
            clrright();
            string scanwifilist = null;
            try 
            {
                 // A device with no entry, or no ScanWifiList key, throws here. The user gets the
                 // newconsole19 message and the panel stays cleared.
                 scanwifilist = operatedevice.instance.dic[operatedevice.instance.devicestr[listBox.SelectedIndex]]["ScanWifiList"];
            }
            catch (Exception ee)
            {
                MessageBox.Show((this.TryFindResource("newconsole19")) as string);
                return;
            }
            // An empty scan list only warns and carries on. At the parse below, "" becomes "[]",
            // so no scanned rows are added.
            if ("".Equals(scanwifilist))
            {
                MessageBox.Show((this.TryFindResource("newconsole19")) as string);
            }

            JObject productjson = JObject.Parse(operatedevice.instance.dic[operatedevice.instance.devicestr[listBox.SelectedIndex]]["ReadProduct"]);
            String channelid = (String)productjson["CHANNEL_ID"];
            // Second flyout of the parent window. With no usable channel id, each selection
            // toggles it, so picking two such devices in a row closes it again. With a channel id,
            // it is closed. If the cast gives null, the handler returns before the Wi-Fi and info
            // fields are filled.
            var activateflyout = this.parentform.Flyouts.Items[1] as Flyout;
            if (string.IsNullOrEmpty(channelid) || channelid.IndexOf('?') != -1)
            {
                if (activateflyout == null)
                {
                    return;
                }
                activateflyout.IsOpen = !activateflyout.IsOpen;
            }
            else
            {
                activateflyout.IsOpen = false;
            }

            JObject wifijson = JObject.Parse(operatedevice.instance.dic[operatedevice.instance.devicestr[listBox.SelectedIndex]]["ReadWifi"]);
            
            // "name" is the text shown in the combo. "value" holds the bare SSID that
            // writewifiinfo sends and completesetwifi copies.
            DataTable dt = new DataTable();
            dt.Columns.Add("name");
            dt.Columns.Add("value");
            DataRow r = dt.NewRow();
            // With no usable SSID, row 0 becomes a placeholder with an empty value. It still takes
            // index 0, which writewifiinfo refuses to write.
            if ("".Equals((String)wifijson["SSID"]) || ((String)wifijson["SSID"]).IndexOf('?') != -1)
            {
                r[0] = (this.TryFindResource("newconsole14")) as string;
                r[1] = "";
                wifipd.Text = "";
                wifipdpd.Password = "";
            }
            else
            {
                // For example, SSID "Home" and type "WPA" give "Home | " + the localized "current"
                // text + " | WPA".
                r[0] = (String)wifijson["SSID"] + " | " + this.TryFindResource("current") + " | " + (String)wifijson["type"];
                r[1] = (String)wifijson["SSID"];
                wifipd.Text = (String)wifijson["password"];
                wifipdpd.Password = (String)wifijson["password"];
            }
            dt.Rows.Add(r);
            // Each item's text is split on ':' and the part after the first colon, trimmed, is
            // compared with the stored type. The loop does not break, so the last match wins. With
            // no match, the index stays at 0, as set by clrright.
            for (int i = 0; i < wifitype.Items.Count; i++)
            {
                String[] tempstr = wifitype.Items[i].ToString().Split(':');
                if ( ((String)wifijson["type"]).Equals(tempstr[1].Trim()))
                {
                    wifitype.SelectedIndex = i;
                }
            }
            // The scan list holds JSON objects placed one after another. Putting a comma after
            // each '}', trimming the last comma and wrapping the result in brackets turns it into
            // an array. For example, {"SSID":"a"}{"SSID":"b"} becomes [{"SSID":"a"},{"SSID":"b"}].
            foreach (JToken network in (JArray)JsonConvert.DeserializeObject("[" + scanwifilist.Replace("}", "},").TrimEnd(',') + "]"))
            {
                r = dt.NewRow();
                // The percent shown is -(rssi - 10). For example, rssi -60 gives -(-70) = 70,
                // shown as "70%". The numeric type code is turned into a name by getwifitype.
                r[0] = network["SSID"] + " | " + (-(Convert.ToDouble(network["rssi"]) - 10)) + "% | " + getwifitype(Convert.ToString(network["type"]));
                r[1] = network["SSID"];
                dt.Rows.Add(r);
            }
            wifissid.ItemsSource = dt.DefaultView;
            wifissid.DisplayMemberPath = "name";
            wifissid.SelectedValuePath = "value";
            // Setting index 0 raises wifissidchange. That handler loads ReadWifi's password again
            // for the current-network row.
            wifissid.SelectedIndex = 0;
            
            proid.Content = (String)productjson["ProductID"];
            devicename.Content = operatedevice.instance.dic[operatedevice.instance.devicestr[listBox.SelectedIndex]]["pname"];
            // The firmware field is optional. Without it the label is blanked, not left with "()".
            if (productjson.Property("firmware") != null)
            {
                firmware.Content = "(" + productjson["firmware"] + ")";
            }
            else
            {
                firmware.Content ="";
            }
            lastesttime.Content = operatedevice.instance.dic[operatedevice.instance.devicestr[listBox.SelectedIndex]]["lasttime"];
            // Bytes are scaled to percent of a 20 GiB bar, as the labels say, e.g. 1073741824 bytes
            // gives 5.
            storagechart.Value = Convert.ToDouble(operatedevice.instance.dic[operatedevice.instance.devicestr[listBox.SelectedIndex]]["usage"]) * 100 / 1024 / 1024 / 1024 / 20;
            downloadschart.Value = Convert.ToDouble(operatedevice.instance.dic[operatedevice.instance.devicestr[listBox.SelectedIndex]]["traffic_out"]) * 100 / 1024 / 1024 / 1024 / 20;
            // The text uses humanReadableByteCount against the same 20G cap as the bars. For
            // example, 1073741824 bytes gives "1.0GB/20G".
            storagelabel.Content = humanReadableByteCount(Convert.ToInt64(operatedevice.instance.dic[operatedevice.instance.devicestr[listBox.SelectedIndex]]["usage"])) + "/20G";
            downloadslabel.Content = humanReadableByteCount(Convert.ToInt64(operatedevice.instance.dic[operatedevice.instance.devicestr[listBox.SelectedIndex]]["traffic_out"])) + "/20G";
            // Holds the three failure times as strings of seconds since the epoch, which
            // GetNormalTime converts.
            JObject lasterrorjson = JObject.Parse(operatedevice.instance.dic[operatedevice.instance.devicestr[listBox.SelectedIndex]]["GetLastError"]);
            // A missing error field still formats, as the Unix epoch in local time (see
            // GetNormalTime). The checks below then hide that row.
            c_wf_flr.Content = GetNormalTime((String)lasterrorjson["c_wf_flr"]).ToString();
            pt_dt_flr.Content = GetNormalTime((String)lasterrorjson["pt_dt_flr"]).ToString();
            c_srv_flr.Content = GetNormalTime((String)lasterrorjson["c_srv_flr"]).ToString();
            // Flags are set for this device alone, so a row hidden for one device shows for the next
            // device that has the time.
            expwfesta = 0;
            expfsdsta = 0;
            expcsfsta = 0;
            if(lasterrorjson["c_wf_flr"]==null){
                 expwfesta = 2;
            }
            if(lasterrorjson["pt_dt_flr"]==null){
                 expfsdsta = 2;
            }
            if(lasterrorjson["c_srv_flr"]==null){
                 expcsfsta = 2;
            }
        }
        /// <summary>
        /// 存储大小工具
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        public static string humanReadableByteCount(long bytes)
        {
            int unit = 1024;
            // Values under 1024, including zero and negatives, are returned as a plain byte count
            // such as "512 B".
            if (bytes < unit) { return bytes + " B"; }

            // exp is the whole number of 1024 steps in the value: floor(log(bytes) / log(1024)).
            // For 1536 it is 1, so 1536 / 1024 = 1.5 and "KMGTPE"[0] gives "1.5KB". The number is
            // formatted with the current culture's decimal separator.
            int exp = (int)(Math.Log(bytes) / Math.Log(unit));
            return string.Format("{0:F1}{1}B", bytes / Math.Pow(unit, exp), "KMGTPE"[exp - 1]);
        }
        /// <summary>
        /// 错误时间格式转换
        /// </summary>
        /// <param name="now"></param>
        /// <returns></returns>
        private DateTime GetNormalTime(string now)
        {
            // Midnight of 1970-01-01 is converted to local time once. Every result is an offset
            // from that local epoch.
            System.DateTime startTime = TimeZone.CurrentTimeZone.ToLocalTime(new System.DateTime(1970, 1, 1)); // 当地时区
            // Seven zeros are appended, which multiplies the seconds by 10^7 to get 100-nanosecond
            // ticks. For example, "60" becomes 600000000 ticks, which is 60 seconds. A null or
            // empty string becomes "0000000", which is zero. A non-numeric string throws
            // FormatException.
            long lTime = long.Parse(now + "0000000");
            TimeSpan toNow = new TimeSpan(lTime); 
            return startTime.Add(toNow);
        }
        /// <summary>
        /// 写入WIFI事件触发
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void writewifiinfo(object sender, RoutedEventArgs e)
        {
            if (listBox.SelectedIndex == -1)
            {
                MessageBox.Show((this.TryFindResource("newconsole1")) as string);
                return;
            }
            // Index 0 is the current network, or the no-network placeholder, and -1 means nothing
            // is chosen. So only a scanned network can be written.
            if (wifissid.SelectedIndex <= 0)
            {
                MessageBox.Show((this.TryFindResource("newconsole2")) as string);
                return;
            }
            // The visible editor holds what the user typed. It is copied to the hidden one, so
            // wifipd.Text is current whichever mode is shown.
            if (wifipdeye)
            {
                wifipdpd.Password = wifipd.Text;
            }
            else
            {
                wifipd.Text = wifipdpd.Password;
            }
            // An empty password is refused for every type, including the open type.
            if ("".Equals(wifipd.Text))
            {
                MessageBox.Show((this.TryFindResource("newconsole3")) as string);
                return;
            }
            // The type name is the text after the first ':' of the chosen item, the same split
            // used when a device is selected.
            String[] wifitypetemp = wifitype.SelectedItem.ToString().Split(':');
            // The device is sent the SSID from the row's value column, not its display text.
            operatedevice.instance.writeWIFI(((DataRowView)wifissid.SelectedItem).Row["value"].ToString(), wifipd.Text, wifitypetemp[1].Trim(), operatedevice.instance.devicestr[listBox.SelectedIndex]);
            // The message shows as soon as writeWIFI returns, before any reply from the device is
            // parsed here.
            MessageBox.Show((this.TryFindResource("newconsole4")) as string);
        }
        /// <summary>
        /// 选择导出路径
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void folderchoice(object sender, RoutedEventArgs e)
        {
            if (listBox.SelectedIndex == -1)
            {
                MessageBox.Show((this.TryFindResource("newconsole1")) as string);
                return;
            }
            // The WinForms folder dialog is used from WPF. Cancel stops before any status text or
            // export starts.
            var dialog = new System.Windows.Forms.FolderBrowserDialog();
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.Cancel)
                return;
            string foldPath = dialog.SelectedPath.Trim();
            // The status shows the chosen folder followed by the in-progress text.
            textBlock.Text = foldPath + (this.TryFindResource("newconsole6"));
            // The export finishes later and reports back through completeexpcsv. false means the
            // device's port could not be opened, so nothing will report back.
            if (!operatedevice.instance.exportcsv(foldPath, operatedevice.instance.devicestr[listBox.SelectedIndex]))
            {
                textBlock.Text = (this.TryFindResource("newconsole23")) as string;
            }
        }
        /// <summary>
        /// 导出完成回调
        /// </summary>
        public void completeexpcsv()
        {
            // Invoke is synchronous, so the calling thread waits until the status text has been
            // set on the UI thread.
            this.textBlock.Dispatcher.Invoke(
            new Action(
            delegate
            {
                this.textBlock.Text = (this.TryFindResource("newconsole7")) as string;
            }
            ));
        }
        /// <summary>
        /// 设置WIFI卡回调
        /// </summary>
        /// <param name="wifiRet"></param>
        public void completesetwifi(string wifiRet)
        {
            // The JSON reply is parsed and the widgets are changed on the UI thread. The caller
            // blocks until that work is done.
            this.textBlock.Dispatcher.Invoke(
          new Action(
          delegate
          {
              // An empty reply counts as failure and shows the same message as a non-zero code.
              if (!"".Equals(wifiRet))
              {
                  JObject wifi = JObject.Parse(wifiRet);
                  String code = (String)wifi["code"];
                  // Only the code "0" means success. After it, row 0 and the cached ReadWifi are
                  // rewritten to the network just written.
                  if ("0".Equals(code))
                  {
                      MessageBox.Show((this.TryFindResource("newconsole20")) as string);
                      // The selected row, password box and type are read at callback time. Row 0
                      // then shows the new network as current, and a later wifissidchange on row 0
                      // brings back the new password.
                      String[] wifitypetemp = wifitype.SelectedItem.ToString().Split(':');
                      ((DataRowView)wifissid.Items[0]).Row["name"] = ((DataRowView)wifissid.SelectedItem).Row["value"].ToString() + " | " + this.TryFindResource("current") + " | " + wifitypetemp[1].Trim();
                      ((DataRowView)wifissid.Items[0]).Row["value"] = ((DataRowView)wifissid.SelectedItem).Row["value"].ToString();
                      // Each value is written as a JSON string, so a quote or backslash in the SSID
                      // or password is escaped and JObject.Parse reads it back.
                      operatedevice.instance.dic[operatedevice.instance.devicestr[listBox.SelectedIndex]]["ReadWifi"] = "{\"SSID\":" + JsonConvert.ToString(((DataRowView)wifissid.SelectedItem).Row["value"].ToString()) + ",\"password\":" + JsonConvert.ToString(wifipd.Text) + ",\"type\":" + JsonConvert.ToString(wifitypetemp[1].Trim()) + "}";
                  }
                  else
                  {
                      MessageBox.Show((this.TryFindResource("newconsole21")) as string);
                  }
              }
              else
              {
                  MessageBox.Show((this.TryFindResource("newconsole21")) as string);
              }
          }
          ));
        }
        /// <summary>
        /// WIFI格式转换
        /// </summary>
        /// <param name="inttype"></param>
        /// <returns></returns>
        private String getwifitype(String inttype)
        {
            // Codes "2" and "3" both display as WPA. A code not listed here, including the empty
            // string Convert.ToString gives for a missing field, shows as "".
            switch (inttype)
            {
                case "3":
                    return "WPA";
                case "2":
                    return "WPA";
                case "1":
                    return "WEP";
                case "0":
                    return "OPEN";
            }
            return "";
        }
        /// <summary>
        /// 清空右侧所有
        /// </summary>
        private void clrright()
        {
            // Binding a table with no columns drops the old rows. This raises wifissidchange,
            // which fails its cast and returns.
            DataTable emptydt = new DataTable();
            wifissid.ItemsSource = emptydt.DefaultView;
            wifipd.Text = "";
            wifipdpd.Password = "";
            // The type goes back to the first entry. The selection handler moves it to the
            // device's type if one matches.
            wifitype.SelectedIndex = 0;
            proid.Content = "";
            activecode.Content = "";
            devicename.Content = "";
            firmware.Content = "";
            storagechart.Value = 0;
            storagelabel.Content = "";
            downloadschart.Value = 0;
            downloadslabel.Content = "";
            // The three error times get the localized placeholder. Visibility, expsta and the
            // exp*sta flags are left alone, and the selection handler resets the flags.
            c_wf_flr.Content = (this.TryFindResource("nothing")) as string;
            pt_dt_flr.Content = (this.TryFindResource("nothing")) as string;
            c_srv_flr.Content = (this.TryFindResource("nothing")) as string;
            textBlock.Text = "";
            lastesttime.Content = "";
        }
        /// <summary>
        /// 刷新设备列表
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void dvrefresh(object sender, RoutedEventArgs e)
        {
            // The parent window does the rescan. This page only rebuilds its list when ncload or
            // changelanguage call ncrefresh.
            this.parentform.showusbplus();
        }
        /// <summary>
        /// 加载刷新
        /// </summary>
        private void ncrefresh()
        {
            // Any exception while building a row ends the rebuild without a message. Rows added
            // before it stay in the list.
            try
            {
                clrright();
                // Clearing sets SelectedIndex to -1, and myListBox_SelectionChanged ignores that.
                listBox.Items.Clear();
                foreach (KeyValuePair<String, Dictionary<String, String>> pair in operatedevice.instance.dic)
                {
                    // One device without ReadProduct stops the whole rebuild with a message.
                    // Devices after it in dic are not listed.
                    if (!pair.Value.ContainsKey("ReadProduct"))
                    {
                        MessageBox.Show((this.TryFindResource("newconsole9")) as string);
                        return;
                    }
                    JObject json = JObject.Parse(pair.Value["ReadProduct"]);
                    ListBoxItem li = new ListBoxItem();
                    Image img = new Image();
                    img.Width = 24;
                    img.Height = 24;
                    // Reading channel_icon throws if the key is absent, and the outer catch then
                    // ends the rebuild. An icon is loaded only when online, with the same "http:"
                    // prefix as the avatar.
                    if (!"".Equals(pair.Value["channel_icon"]) && "1".Equals(parentform.isconnectnet))
                    {
                        try
                        {
                            img.Source = new BitmapImage(new Uri("http:" + pair.Value["channel_icon"]));
                        }
                        catch (Exception ie)
                        {

                        }
                    }
                    Label serialnumberlabel = new Label();
                    serialnumberlabel.Content = (this.TryFindResource("serialnumber") as string) + (String)json["SeriesNumber"];
                    serialnumberlabel.FontSize = 14;
                    WrapPanel serialnumberpanel = new WrapPanel();
                    serialnumberpanel.Margin = new Thickness
                    {
                        Left = 20
                    };
                    serialnumberpanel.Children.Add(img);
                    serialnumberpanel.Children.Add(serialnumberlabel);

                    Label channelid = new Label();
                    channelid.FontSize = 14;
                    // 44 = the 20 margin of the serial row + the 24-pixel icon width. This lines
                    // the channel text up under the serial label.
                    channelid.Margin = new Thickness
                    {
                        Left = 44
                    };
                    // An empty channel id, or one containing '?', means the device has no channel
                    // yet. The newconsole13 text is shown instead.
                    if (string.IsNullOrEmpty((String)json["CHANNEL_ID"]) || ((String)json["CHANNEL_ID"]).IndexOf('?') != -1)
                    {
                        channelid.Content = (this.TryFindResource("newconsole13")) as string;
                    }
                    else
                    {
                        channelid.Content = (this.TryFindResource("channelnumber") as string) + (String)json["CHANNEL_ID"];
                    }

                    ProgressBar probar = new ProgressBar();
                    probar.Width = 120;
                    // USAGE is a percent string. For example, "35%" sets the bar to 35. A value
                    // that cannot be parsed throws, and the outer catch ends the rebuild.
                    probar.Value = Convert.ToDouble(((String)json["USAGE"]).Replace("%", ""));
                    Label usagelabel = new Label();
                    usagelabel.Content = (String)json["USAGE"];
                    WrapPanel usagepanel = new WrapPanel();
                    usagepanel.Margin = new Thickness
                    {
                        Left = 20
                    };
                    usagepanel.Children.Add(probar);
                    usagepanel.Children.Add(usagelabel);
                    StackPanel sp = new StackPanel();
                    sp.Children.Add(serialnumberpanel);
                    sp.Children.Add(channelid);
                    sp.Children.Add(usagepanel);
                    li.Content = sp;
                    listBox.Items.Add(li);
                }
            }
            catch(Exception e)
            {

            }
        }
        /// <summary>
        /// 注销事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void logout(object sender, RoutedEventArgs e)
        {
            // Auto-login is cleared before the parent shows the login view.
            appconfigtool.UpdateSettingString("isautologin", "");
            parentform.showlogin();
        }
        /// <summary>
        /// 公共对象设置
        /// </summary>
        public MainWindow ParentForm
        {
            // This property can only be set. It must be assigned before Loaded fires, because
            // ncload reads parentform at once.
            set
            {
                parentform = value;
            }
        }
        /// <summary>
        /// 切换语言事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void changelanguage(object sender, RoutedEventArgs e)
        {
            ResourceDictionary languagedictionary = new ResourceDictionary();
            // The language toggles. "ZH" switches to EN, and any other current value switches to
            // ZH. The choice is saved to settings and to the parent, and the matching guide image
            // is loaded.
            if (parentform._currentLan == "ZH")
            {
                languagedictionary.Source = new Uri("Resources\\Language\\EN.xaml", UriKind.Relative);
                appconfigtool.UpdateSettingString("language", "EN");
                parentform._currentLan = "EN";
                parentform.fobg.ImageSource = new BitmapImage(new Uri("pack://application:,,,/Resources/guideEN.png"));
            }
            else
            {
                languagedictionary.Source = new Uri("Resources\\Language\\ZH.xaml", UriKind.Relative);
                appconfigtool.UpdateSettingString("language", "ZH");
                parentform._currentLan = "ZH";
                parentform.fobg.ImageSource = new BitmapImage(new Uri("pack://application:,,,/Resources/guide.png"));
            }
            // This replaces the first merged dictionary, so the language dictionary must sit at
            // index 0. Texts set in code through TryFindResource do not update by themselves, so
            // ncrefresh rebuilds them. That also clears the right panel.
            Application.Current.Resources.MergedDictionaries[0] = languagedictionary;
            ncrefresh();
        }
        /// <summary>
        /// 展开下一级菜单
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Click(object sender, RoutedEventArgs e)
        {

            if (listBox.SelectedIndex == -1)
            {
                MessageBox.Show((this.TryFindResource("newconsole1")) as string);
                return;
            }
            // Expanding shows only the rows whose flag is not 2. Collapsing hides all of them
            // whatever the flags are.
            if (expsta)
            {
                if (expfsdsta != 2)
                {
                    expfsd.Visibility = Visibility.Visible;
                }
                if (expcsfsta != 2)
                {
                    expcsf.Visibility = Visibility.Visible;
                }
                if (expwfesta != 2)
                {
                    wferror.Visibility = Visibility.Visible;
                    c_wf_flr.Visibility = Visibility.Visible;
                }
                expsta = false;
                expimg.Source = new BitmapImage(new Uri("pack://application:,,,/Resources/arrowup.png"));
            }
            else
            {
                expfsd.Visibility = Visibility.Collapsed;
                expcsf.Visibility = Visibility.Collapsed;
                wferror.Visibility = Visibility.Collapsed;
                c_wf_flr.Visibility = Visibility.Collapsed;
                expsta = true;
                expimg.Source = new BitmapImage(new Uri("pack://application:,,,/Resources/arrowdown.png"));
            }
            
        }
        /// <summary>
        /// 密码框切换密码与切换按钮事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void wifipdclick(object sender, RoutedEventArgs e)
        {
            if (listBox.SelectedIndex == -1)
            {
                MessageBox.Show((this.TryFindResource("newconsole1")) as string);
                return;
            }
            // The value is copied to the editor about to appear before the swap, so switching
            // modes keeps what was typed.
            if (wifipdeye)
            {
                wifipdpd.Password = wifipd.Text;
                wifipd.Visibility = Visibility.Collapsed;
                wifipdpd.Visibility = Visibility.Visible;
                wifipdeye = false;
                eyeimg.Source = new BitmapImage(new Uri("pack://application:,,,/Resources/eyeclose.png"));
            }
            else
            {
                wifipd.Text = wifipdpd.Password;
                wifipd.Visibility = Visibility.Visible;
                wifipdpd.Visibility = Visibility.Collapsed;
                wifipdeye = true;
                eyeimg.Source = new BitmapImage(new Uri("pack://application:,,,/Resources/eyeopen.png"));
            }
            
        }
        /// <summary>
        /// 重新读取数据事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            if (listBox.SelectedIndex == -1)
            {
                MessageBox.Show((this.TryFindResource("newconsole1")) as string);
                return;
            }
            // The in-progress text is cleared by openchartwindow when the chart opens.
            dataseetip.Content = (this.TryFindResource("newconsole6")) as string;
            // The reply is gathered in operatedevice.instance.sb, which openchartwindow parses.
            // false means the device's port could not be opened.
            if (!operatedevice.instance.readdata(operatedevice.instance.devicestr[listBox.SelectedIndex]))
            {
                dataseetip.Content = (this.TryFindResource("newconsole23")) as string;
            }
        }
        /// <summary>
        /// 清除设备数据事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            if (listBox.SelectedIndex == -1)
            {
                MessageBox.Show((this.TryFindResource("newconsole1")) as string);
                return;
            }
            // No confirmation is asked and no result is shown here.
            operatedevice.instance.clearData(operatedevice.instance.devicestr[listBox.SelectedIndex]);
        }
        /// <summary>
        /// 打开折线图窗口
        /// </summary>
        public void openchartwindow()
        {
            // Ten series are gathered, one per field number. Each has its points, first and last
            // time, min, max and count. A field with no points keeps the default times, zeros and
            // count 0.
            List<KeyValuePair<DateTime, double>> valueList1 = new List<KeyValuePair<DateTime, double>>();
            DateTime start1 = new DateTime();
            DateTime end1 = new DateTime();
            Double min1 = 0;
            Double max1 = 0;
            List<KeyValuePair<DateTime, double>> valueList2 = new List<KeyValuePair<DateTime, double>>();
            DateTime start2 = new DateTime();
            DateTime end2 = new DateTime();
            Double min2 = 0;
            Double max2 = 0;
            List<KeyValuePair<DateTime, double>> valueList3 = new List<KeyValuePair<DateTime, double>>();
            DateTime start3 = new DateTime();
            DateTime end3 = new DateTime();
            Double min3 = 0;
            Double max3 = 0;
            List<KeyValuePair<DateTime, double>> valueList4 = new List<KeyValuePair<DateTime, double>>();
            DateTime start4 = new DateTime();
            DateTime end4 = new DateTime();
            Double min4 = 0;
            Double max4 = 0;
            List<KeyValuePair<DateTime, double>> valueList5 = new List<KeyValuePair<DateTime, double>>();
            DateTime start5 = new DateTime();
            DateTime end5 = new DateTime();
            Double min5 = 0;
            Double max5 = 0;
            List<KeyValuePair<DateTime, double>> valueList6 = new List<KeyValuePair<DateTime, double>>();
            DateTime start6 = new DateTime();
            DateTime end6 = new DateTime();
            Double min6 = 0;
            Double max6 = 0;
            List<KeyValuePair<DateTime, double>> valueList7 = new List<KeyValuePair<DateTime, double>>();
            DateTime start7 = new DateTime();
            DateTime end7 = new DateTime();
            Double min7 = 0;
            Double max7 = 0;
            List<KeyValuePair<DateTime, double>> valueList8 = new List<KeyValuePair<DateTime, double>>();
            DateTime start8 = new DateTime();
            DateTime end8 = new DateTime();
            Double min8 = 0;
            Double max8 = 0;
            List<KeyValuePair<DateTime, double>> valueList9 = new List<KeyValuePair<DateTime, double>>();
            DateTime start9 = new DateTime();
            DateTime end9 = new DateTime();
            Double min9 = 0;
            Double max9 = 0;
            List<KeyValuePair<DateTime, double>> valueList10 = new List<KeyValuePair<DateTime, double>>();
            DateTime start10 = new DateTime();
            DateTime end10 = new DateTime();
            Double min10 = 0;
            Double max10 = 0;
            int count1 = 0;
            int count2 = 0;
            int count3 = 0;
            int count4 = 0;
            int count5 = 0;
            int count6 = 0;
            int count7 = 0;
            int count8 = 0;
            int count9 = 0;
            int count10 = 0;
            // The raw reply is cut at each '}' so that each piece holds one record.
            String[] records = operatedevice.instance.sb.ToString().Split('}');
            foreach (String rawrecord in records)
            {
                // Braces, quotes, carriage returns, line feeds and tabs are removed. What is left
                // is "prefix+time,fieldN:value". Pieces that are empty, such as the text after the
                // last '}', are skipped.
                String record = Regex.Replace(rawrecord.Trim(), "[{\"\r\n\t]", "");
                if ("".Equals(record))
                {
                    continue;
                }
                String[] parts = record.Split(',');
                // Only the second comma part is split on ':', so the colons inside the time in the
                // first part do not matter. For example, "field3:21.5" gives ["field3", "21.5"].
                String[] fieldpair = parts[1].Split(':');
                // The first five characters are dropped. For example, "field3" gives 3.
                int fieldindex = Convert.ToInt32(fieldpair[0].Substring(5));
                // The first 11 characters of the first part are skipped as a fixed-width prefix
                // before the timestamp.
                // 'T' and 'Z' become spaces so Convert.ToDateTime accepts the ISO form, and the
                // time is shifted forward 8 hours. Unparsable dates skip the record.
                String timestr = (Regex.Replace(parts[0].Substring(11), "[TZ]", " ")).TrimEnd(' ');
                DateTime dt = new DateTime();
                try
                {
                    dt = Convert.ToDateTime(timestr).AddHours(8);
                }
                catch (Exception e)
                {
                    continue;
                }
                double value = Double.Parse(fieldpair[1]);
                KeyValuePair<DateTime, double> point = new KeyValuePair<DateTime, double>(dt, value);
                // Field numbers outside 1–10 match no case, so those points are dropped.
                switch (fieldindex)
                {
                    case 1:
                        {
                            valueList1.Add(point);
                            // The first point of a field sets its start, min and max. end moves to
                            // each new point, so start and end are the first and last times in
                            // input order, not the earliest and latest.
                            if (count1 == 0)
                            {
                                start1 = dt;
                                min1 = value;
                                max1 = value;
                            }
                            end1 = dt;
                            if (value < min1)
                            {
                                min1 = value;
                            }
                            if (value > max1)
                            {
                                max1 = value;
                            }
                            count1++;
                            break;
                        }
                    case 2:
                        {
                            valueList2.Add(point);
                            if (count2 == 0)
                            {
                                start2 = dt;
                                min2 = value;
                                max2 = value;
                            }
                            end2 = dt;
                            if (value < min2)
                            {
                                min2 = value;
                            }
                            if (value > max2)
                            {
                                max2 = value;
                            }
                            count2++;
                            break;
                        }
                    case 3:
                        {
                            valueList3.Add(point);
                            if (count3 == 0)
                            {
                                start3 = dt;
                                min3 = value;
                                max3 = value;
                            }
                            end3 = dt;
                            if (value < min3)
                            {
                                min3 = value;
                            }
                            if (value > max3)
                            {
                                max3 = value;
                            }
                            count3++;
                            break;
                        }
                    case 4:
                        {
                            valueList4.Add(point);
                            if (count4 == 0)
                            {
                                start4 = dt;
                                min4 = value;
                                max4 = value;
                            }
                            end4 = dt;
                            if (value < min4)
                            {
                                min4 = value;
                            }
                            if (value > max4)
                            {
                                max4 = value;
                            }
                            count4++;
                            break;
                        }
                    case 5:
                        {
                            valueList5.Add(point);
                            if (count5 == 0)
                            {
                                start5 = dt;
                                min5 = value;
                                max5 = value;
                            }
                            end5 = dt;
                            if (value < min5)
                            {
                                min5 = value;
                            }
                            if (value > max5)
                            {
                                max5 = value;
                            }
                            count5++;
                            break;
                        }
                    case 6:
                        {
                            valueList6.Add(point);
                            if (count6 == 0)
                            {
                                start6 = dt;
                                min6 = value;
                                max6 = value;
                            }
                            end6 = dt;
                            if (value < min6)
                            {
                                min6 = value;
                            }
                            if (value > max6)
                            {
                                max6 = value;
                            }
                            count6++;
                            break;
                        }
                    case 7:
                        {
                            valueList7.Add(point);
                            if (count7 == 0)
                            {
                                start7 = dt;
                                min7 = value;
                                max7 = value;
                            }
                            end7 = dt;
                            if (value < min7)
                            {
                                min7 = value;
                            }
                            if (value > max7)
                            {
                                max7 = value;
                            }
                            count7++;
                            break;
                        }
                    case 8:
                        {
                            valueList8.Add(point);
                            if (count8 == 0)
                            {
                                start8 = dt;
                                min8 = value;
                                max8 = value;
                            }
                            end8 = dt;
                            if (value < min8)
                            {
                                min8 = value;
                            }
                            if (value > max8)
                            {
                                max8 = value;
                            }
                            count8++;
                            break;
                        }
                    case 9:
                        {
                            valueList9.Add(point);
                            if (count9 == 0)
                            {
                                start9 = dt;
                                min9 = value;
                                max9 = value;
                            }
                            end9 = dt;
                            if (value < min9)
                            {
                                min9 = value;
                            }
                            if (value > max9)
                            {
                                max9 = value;
                            }
                            count9++;
                            break;
                        }
                    case 10:
                        {
                            valueList10.Add(point);
                            if (count10 == 0)
                            {
                                start10 = dt;
                                min10 = value;
                                max10 = value;
                            }
                            end10 = dt;
                            if (value < min10)
                            {
                                min10 = value;
                            }
                            if (value > max10)
                            {
                                max10 = value;
                            }
                            count10++;
                            break;
                        }
                }
            }
            // The dialog is built and shown on the UI thread. Invoke with a modal ShowDialog keeps
            // the calling thread waiting until the chart window closes.
            this.Dispatcher.Invoke(new Action(() =>
            {
                datasee ds = null;
                try
                {
                    dataseetip.Content = "";
                    ds = new datasee();
                    // Each series is labelled with the matching field name of the device at
                    // currentselectindex. A missing key throws, and the catch below closes the
                    // window.
                    ds.setChart1(valueList1, start1, end1, min1, max1, count1, operatedevice.instance.dic[operatedevice.instance.devicestr[currentselectindex]]["field1"]);
                    ds.setChart2(valueList2, start2, end2, min2, max2, count2, operatedevice.instance.dic[operatedevice.instance.devicestr[currentselectindex]]["field2"]);
                    ds.setChart3(valueList3, start3, end3, min3, max3, count3, operatedevice.instance.dic[operatedevice.instance.devicestr[currentselectindex]]["field3"]);
                    ds.setChart4(valueList4, start4, end4, min4, max4, count4, operatedevice.instance.dic[operatedevice.instance.devicestr[currentselectindex]]["field4"]);
                    ds.setChart5(valueList5, start5, end5, min5, max5, count5, operatedevice.instance.dic[operatedevice.instance.devicestr[currentselectindex]]["field5"]);
                    ds.setChart6(valueList6, start6, end6, min6, max6, count6, operatedevice.instance.dic[operatedevice.instance.devicestr[currentselectindex]]["field6"]);
                    ds.setChart7(valueList7, start7, end7, min7, max7, count7, operatedevice.instance.dic[operatedevice.instance.devicestr[currentselectindex]]["field7"]);
                    ds.setChart8(valueList8, start8, end8, min8, max8, count8, operatedevice.instance.dic[operatedevice.instance.devicestr[currentselectindex]]["field8"]);
                    ds.setChart9(valueList9, start9, end9, min9, max9, count9, operatedevice.instance.dic[operatedevice.instance.devicestr[currentselectindex]]["field9"]);
                    ds.setChart10(valueList10, start10, end10, min10, max10, count10, operatedevice.instance.dic[operatedevice.instance.devicestr[currentselectindex]]["field10"]);
                    ds.ShowDialog();
                }
                catch (Exception ee)
                {
                    // Any failure while filling the charts closes the window that was partly
                    // built. No message is shown.
                    if (ds != null)
                    {
                        ds.Close();
                        ds = null;
                    }
                }
            }
            ));
        }
        /// <summary>
        /// UBIBOT云平台激活按钮事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void chartbtn2_Click(object sender, RoutedEventArgs e)
        {
            // Any failure in the network calls, JSON parsing or device write ends at the catch,
            // which shows newconsole22.
            try
            {
                if (listBox.SelectedIndex == -1)
                {
                    MessageBox.Show((this.TryFindResource("newconsole1")) as string);
                    return;
                }
                // Activation needs the online flag. Without it the user gets newconsole10 and no
                // request is sent.
                if (!"1".Equals(parentform.isconnectnet))
                {
                    MessageBox.Show((this.TryFindResource("newconsole10")) as string);
                    return;
                }
                JObject productjson = JObject.Parse(operatedevice.instance.dic[operatedevice.instance.devicestr[listBox.SelectedIndex]]["ReadProduct"]);
                String channelid = (String)productjson["CHANNEL_ID"];
                // Both the attach and activate requests go to the product/device path with the
                // parent's token id. Both replies must report "success" before anything is written
                // to the device.
                String attachjson = httptool.httptool.httpget(httptool.httptool.domainstr + "products/" + (String)productjson["ProductID"] + "/devices/" + (String)productjson["SeriesNumber"] + "/attach?token_id=" + parentform.tokenid, "");
                JObject postactivejson = JObject.Parse(httptool.httptool.httpget(httptool.httptool.domainstr + "products/" + (String)productjson["ProductID"] + "/devices/" + (String)productjson["SeriesNumber"] + "/activate?token_id=" + parentform.tokenid, ""));
                JObject attachobj = JObject.Parse(attachjson);
                if ("success".Equals((String)postactivejson["result"]) && "success".Equals((String)attachobj["result"]))
                {
                    ((JObject)postactivejson["channel"]).Remove("metadata");
                    // The indented JSON is joined onto one line. Then each double quote gets a
                    // backslash, so {"a":1} becomes {\"a\":1} before it is passed to
                    // writeActivateData.
                    string activatedata = Regex.Replace(postactivejson.ToString(), "[\r\n\t]", "");
                    activatedata = Regex.Replace(activatedata, @"[""]", "\\\"");
                    string activeret = operatedevice.instance.writeActivateData(activatedata, operatedevice.instance.devicestr[listBox.SelectedIndex]);
                    // An empty reply from the device shows no message at all.
                    if (!"".Equals(activeret))
                    {
                        String activecoderet = (String)JObject.Parse(activeret)["code"];
                        // Code "0" means the device accepted the data. The parent then rescans
                        // devices, so the new channel id shows up.
                        if ("0".Equals(activecoderet))
                        {
                            MessageBox.Show((this.TryFindResource("newconsole11")) as string);
                            this.parentform.showusbplus();
                        }
                        else
                        {
                            MessageBox.Show((this.TryFindResource("newconsole12")) as string);
                        }
                    }
                }
                else
                {
                    MessageBox.Show((this.TryFindResource("newconsole12")) as string);
                }
            }
            catch (Exception ee)
            {
                MessageBox.Show((this.TryFindResource("newconsole22")) as string);
            }
        }
    }
}
