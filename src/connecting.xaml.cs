/*
 * Runs the connection steps off the UI thread after the page loads, then hands control to the
 * parent window. The worker calls five steps on the shared operatedevice.instance in order and
 * reports 1 to 5 after each one so the label can change. It then gives every dic entry display
 * defaults and, if the parent window allows, overwrites them with channel details fetched over
 * HTTP. Whether dic has any entries decides the next parent screen. ParentForm must be set before
 * loading, since both handlers use it.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using Newtonsoft.Json.Linq;

namespace obrovik
{
    /// <summary>
    /// connecting.xaml 的交互逻辑
    /// </summary>
    /// 
    public partial class connecting : Page
    {
        BackgroundWorker backgroundWorker;
        MainWindow parentform;
        public connecting()
        {
            InitializeComponent();
            // Starting on Loaded instead of here leaves room to set ParentForm after construction;
            // Loaded fires again whenever the page is reloaded, which builds and starts another
            // worker.
            this.Loaded += new RoutedEventHandler(donext);
        }


        private void donext(object sender, RoutedEventArgs e)
        {
          
            backgroundWorker = new BackgroundWorker();
            backgroundWorker.DoWork += backgroundWorker_DoWork;
            backgroundWorker.RunWorkerCompleted += backgroundWorker_RunWorkerCompleted;
            //允许报告进度更新
            backgroundWorker.WorkerReportsProgress = true;
            backgroundWorker.ProgressChanged += backgroundWorker_ProgressChanged;
            // 允许取消操作
            backgroundWorker.WorkerSupportsCancellation = true;
            // Under WPF's dispatcher, ProgressChanged and RunWorkerCompleted are raised back on
            // the UI thread, which lets them touch label and parentform.
            backgroundWorker.RunWorkerAsync();
        }


        /// <summary>
        /// Runs on a pool thread, so it must not touch controls. If any step throws, the rest is
        /// skipped and RunWorkerCompleted still runs, choosing the next screen from dic.Count
        /// alone.
        /// </summary>
        private void backgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            operatedevice.instance.initsp();
            backgroundWorker.ReportProgress(1);
            operatedevice.instance.checkPort();
            backgroundWorker.ReportProgress(2);
            operatedevice.instance.getwifi();
            backgroundWorker.ReportProgress(3);
            operatedevice.instance.checkerror();
            backgroundWorker.ReportProgress(4);
            operatedevice.instance.getwifilist();
            backgroundWorker.ReportProgress(5);

            // Keys is a live view of the outer dictionary; both loops change only the inner
            // dictionaries, so enumerating it twice stays valid.
            Dictionary<string, Dictionary<string, string>>.KeyCollection keys = operatedevice.instance.dic.Keys;
            // Defaults are set for every device, online or not, so a device that is offline, skipped
            // or whose lookup fails still has these keys with blank or zero values.
            foreach (string k in keys)
            {
                operatedevice.instance.dic[k]["pname"] = "";
                operatedevice.instance.dic[k]["lasttime"] = "";
                operatedevice.instance.dic[k]["usage"] = "0";
                operatedevice.instance.dic[k]["traffic_out"] = "0";
                operatedevice.instance.dic[k]["channel_icon"] = "";
            }

            // Only when isconnectnet is "1" are the cloud channel details fetched.
            if ("1".Equals(parentform.isconnectnet))
            {
                foreach (string k in keys)
                {
                    // ReadProduct holds a JSON string; a missing CHANNEL_ID casts to null and is
                    // skipped by the check below.
                    string channelidtxt = ((string)JObject.Parse(operatedevice.instance.dic[k]["ReadProduct"])["CHANNEL_ID"]);
                    if(string.IsNullOrEmpty(channelidtxt))
                    {
                        continue;
                    }
                    // An id containing '?' is skipped, because it would be spliced into the URL
                    // ahead of the token query.
                    if(channelidtxt.IndexOf('?')!=-1){

                        continue;
                    }
                    // For id 42 the request goes to domainstr + "channels/42?token_id=" + tokenid.
                    String channelinfotxt = httptool.httptool.httpget(httptool.httptool.domainstr + "channels/" + channelidtxt + "?token_id=" + parentform.tokenid, "");
                    JObject obj = JObject.Parse(channelinfotxt);
                    String result = (string)obj["result"];
                    
                    // Any other result, or none, leaves the defaults set above; field1 to field10
                    // get no default, so they are written only here.
                    if ("success".Equals(result))
                    {
                        operatedevice.instance.dic[k]["pname"] = (string)obj["channel"]["name"];
                        operatedevice.instance.dic[k]["lasttime"] = (string)obj["channel"]["last_entry_date"];
                        operatedevice.instance.dic[k]["usage"] = (string)obj["channel"]["usage"];
                        operatedevice.instance.dic[k]["traffic_out"] = (string)obj["channel"]["traffic_out"];
                        // ToString keeps the JSON text of whatever token channel_icon holds,
                        // unlike the string casts around it.
                        operatedevice.instance.dic[k]["channel_icon"] = obj["channel"]["channel_icon"].ToString();
                        operatedevice.instance.dic[k]["field1"] = (string)obj["channel"]["field1"];
                        operatedevice.instance.dic[k]["field2"] = (string)obj["channel"]["field2"];
                        operatedevice.instance.dic[k]["field3"] = (string)obj["channel"]["field3"];
                        operatedevice.instance.dic[k]["field4"] = (string)obj["channel"]["field4"];
                        operatedevice.instance.dic[k]["field5"] = (string)obj["channel"]["field5"];
                        operatedevice.instance.dic[k]["field6"] = (string)obj["channel"]["field6"];
                        operatedevice.instance.dic[k]["field7"] = (string)obj["channel"]["field7"];
                        operatedevice.instance.dic[k]["field8"] = (string)obj["channel"]["field8"];
                        operatedevice.instance.dic[k]["field9"] = (string)obj["channel"]["field9"];
                        operatedevice.instance.dic[k]["field10"] = (string)obj["channel"]["field10"];
                    }
                }
                
            }

        }

        void backgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Steps 1 to 5 map to resources connecting3 to connecting7. A missing key or a
            // non-string resource yields null, which clears the label, and other numbers are
            // ignored.
            if (e.ProgressPercentage == 1)
            {

                label.Text=this.TryFindResource("connecting3") as string;


            }
            else if (e.ProgressPercentage == 2)
            {

                label.Text = this.TryFindResource("connecting4") as string;

            }
            else if (e.ProgressPercentage == 3)
            {

                label.Text = this.TryFindResource("connecting5") as string;

            }
            else if (e.ProgressPercentage == 4)
            {

                label.Text = this.TryFindResource("connecting6") as string;

            }
            else if (e.ProgressPercentage == 5)
            {

                label.Text = this.TryFindResource("connecting7") as string;

            }
        }
        void backgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // One or more entries in dic lead to showconnectyes, an empty dic to showconnectno.
            if (operatedevice.instance.dic.Count >= 1)
            {
                parentform.showconnectyes();
            }
            else
            {
                parentform.showconnectno();
            }
        }


        private void cmdCancel_Click(object sender, RoutedEventArgs e)
        {
            // This needs WorkerSupportsCancellation set to true, or it throws; it only raises
            // CancellationPending and does not interrupt a step already running.
            backgroundWorker.CancelAsync();

        }

        /// <summary>
        /// Write-only; it must be assigned before the page loads.
        /// </summary>
        public MainWindow ParentForm
        {
            set   //属性的set方法   ,其中value是系统内置的。
            {
                this.parentform = value;
            }
        }

    }

}
