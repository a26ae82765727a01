/*
 * Talks to devices over serial ports with newline-terminated JSON commands and reassembles their
 * replies in one DataReceived handler. A single shared instance holds all the state. Public
 * methods set commandtype, open a port and write a command, and sp_DataReceived, running on the
 * port's event thread, counts closing braces to decide which parts of a reply to drop, keep or
 * buffer. Scans depend on initsp having loaded the port names; they try each port in turn and file
 * the replies into dic by port and command. Single-port commands report completion through
 * parentform.newconsolepage, so ParentForm must be set first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace obrovik
{
    /// <summary>
    /// Kept as a singleton so that one SerialPort, with its handler attached once in the
    /// constructor, shares the parse state below across every call.
    /// </summary>
    class operatedevice
    {
        /// <summary>
        /// One port object reused for every port name; PortName is switched only while it is
        /// closed.
        /// </summary>
        private SerialPort sp = new SerialPort(); //创建串口
        /// <summary>
        /// Port names captured by initsp. The handler reads this.str[portindex] to name the port a
        /// reply came from, so scans only see ports that existed when initsp last ran.
        /// </summary>
        public string[] str;  //用str字符串数组全局量来存储最终过滤出来的字符串。
        /// <summary>
        /// Parallel with projsonlist: entry i of each is a port name and the JSON kept from its
        /// reply, and setdic depends on that alignment.
        /// </summary>
        public List<string> devicestr = new List<string>();
        public List<string> projsonlist = new List<string>();
        /// <summary>
        /// Index into str of the port being scanned. Single-port commands set it to -1, so the
        /// handler stores the reply without adding a port name.
        /// </summary>
        private int portindex;
        /// <summary>
        /// Running count of '}' characters received for the current reply; every handler branch
        /// decides what to keep from this count alone.
        /// </summary>
        private int returnsplitindex;
        /// <summary>
        /// Accumulates the one reply object that is kept, starting after the dropped leading part
        /// or parts.
        /// </summary>
        private string returnjsonstr = "";
        /// <summary>
        /// Selects the handler branch: 0 scan replies, 1 wifi list, 2 csv export, 3 data read, 4
        /// activation, 5 wifi setup, 100 ignored.
        /// </summary>
        private int commandtype = 0;
        /// <summary>
        /// Replies keyed by port name, then by command name. tmpinit leaves this untouched, so
        /// results of different scans accumulate until initsp replaces it.
        /// </summary>
        public Dictionary<string, Dictionary<string, string>> dic = new Dictionary<string, Dictionary<string, string>>();
        /// <summary>
        /// Total '}' expected for list replies: the count from the header object plus 2 for the two
        /// leading objects. 0 means the count is not known yet.
        /// </summary>
        private int totalcount = 0;
        /// <summary>
        /// Collects everything after the header object for list replies. releasesp does not clear
        /// it, so the records remain after a read completes.
        /// </summary>
        public StringBuilder sb = new StringBuilder();
        /// <summary>
        /// Folder and port remembered by exportcsv, because the CSV is only written later inside
        /// the handler.
        /// </summary>
        private string odpathstr = "";
        private string expportstr = "";


        private MainWindow parentform;
        public MainWindow ParentForm
        {
            set
            {
                this.parentform = value;
            }
        }
        /// <summary>
        /// The constructor is private, so every caller shares this instance's port and state.
        /// </summary>
        public static readonly operatedevice instance = new operatedevice();
        private operatedevice()
        {
            initinfo();
        }

        /// <summary>
        /// Per-port reset for list replies, so one port's count and buffer never carry over into
        /// the next.
        /// </summary>
        private void clrwifilist()
        {
            totalcount = 0;
            sb.Clear();
        }
        private void releasesp() //关闭串口，复位命令状态（应答收完、命令没等到应答或应答无法解析时）
        {
            // Only the framing state is reset here; totalcount, sb, dic and the result lists keep
            // their contents.
            sp.Close();
            commandtype = 0;
            returnjsonstr = "";
            returnsplitindex = 0;
        }
        public void initsp() //初始化参数
        {
            sp.Close(); //上一条命令没有应答时串口还开着
            // New collections rather than Clear, so any list or dictionary obtained earlier keeps
            // its old contents.
            devicestr = new List<string>();
            projsonlist = new List<string>();
            portindex = 0;
            returnsplitindex = 0;
            returnjsonstr = "";
            commandtype = 0;
            dic = new Dictionary<string, Dictionary<string, string>>();
            totalcount = 0;
            sb = new StringBuilder();
            sp.BaudRate = 115200;//设置波特率115200
            sp.DataBits = 8;//设置数据位8
            sp.StopBits = StopBits.One; //设置停止位1
            sp.Parity = Parity.None; //设置校验位无奇偶校验。
            sp.DtrEnable = true;
            sp.RtsEnable = true;
            // The scan methods return false while this array is null or empty, so this must run
            // before any scan.
            str = SerialPort.GetPortNames();
            dic.Clear();
        }
        private void initinfo()
        {
            // Attached once for the lifetime of the singleton; every chunk from any port goes
            // through this one handler.
            sp.DataReceived += new SerialDataReceivedEventHandler(sp_DataReceived);
        }
        private void tmpinit()
        {
            // Clears only the per-scan lists; dic is kept so that setdic adds to or overwrites
            // earlier results.
            devicestr.Clear();
            projsonlist.Clear();
        }
        private static string jsonescape(string value)
        {
            // Backslash is escaped before the quote, so a"b becomes a\"b without the inserted
            // backslash being doubled; null passes through.
            if (value == null)
            {
                return value;
            }
            return value.Replace("\\", "\\\\").Replace("\"", "\\\"");
        }
        /// <summary>
        /// Copies the parallel lists into dic under the given command. A new port gets a new inner
        /// dictionary, and an existing one gets the entry added or replaced. If a port appears
        /// twice in devicestr, its later reply wins.
        /// </summary>
        private void setdic(string command)
        {
            for (int i = 0; i < devicestr.Count; i++)
            {
                if (!dic.ContainsKey(devicestr[i]))
                {
                    Dictionary<string, string> tmpdic = new Dictionary<string, string>();
                    tmpdic.Add(command, projsonlist[i]);
                    dic.Add(devicestr[i], tmpdic);
                }
                else if (!dic[devicestr[i]].ContainsKey(command))
                {
                    dic[devicestr[i]].Add(command, projsonlist[i]);
                }
                else
                {
                    dic[devicestr[i]][command] = projsonlist[i];
                }
            }
        }
        /// <summary>
        /// Sends ReadProduct to each port and gives it one second to answer before closing it; the
        /// handler fills the lists meanwhile. Returns false when there are no port names or no port
        /// answered.
        /// </summary>
        public bool checkPort()
        {
            try
            {
                tmpinit();
                sp.ReadTimeout = 1000;
                if (str == null || str.Length == 0)
                {
                    return false;
                }
                portindex = 0;
                while (portindex < str.Length)
                {
                    sp.PortName = str[portindex];
                    try
                    {
                        sp.Open();
                        sp.WriteLine("{\"command\":\"ReadProduct\"}");  //写入要操作的命令//
                        System.Threading.Thread.Sleep(1000); //线程睡眠1000毫秒,只有睡眠完成之后，数据才能送达给recv保存在缓存中。
                    }
                    catch (Exception)
                    {
                        //串口被占用或无法访问时跳过它，继续扫描下一个串口
                    }
                    sp.Close();//关闭串口，当数据收到之后，就直接关闭串口，避免串口打开时间过长。
                    // Reset per port so that a half-received reply from this port is not continued
                    // by the next port's data.
                    returnjsonstr = "";
                    returnsplitindex = 0;
                    portindex++;
                }
                // Runs after every port has been closed, so the lists are complete before they are
                // copied into dic.
                setdic("ReadProduct");
                if (devicestr == null || devicestr.Count == 0)
                {
                    return false;
                }

            }
            catch (Exception ex)
            {

            }
            return true;
        }
        /// <summary>
        /// Same per-port scan as checkPort, but with GetLastError; the replies are filed under that
        /// command name.
        /// </summary>
        public bool checkerror()
        {
            try
            {
                tmpinit();
                sp.ReadTimeout = 1000;
                if (str == null || str.Length == 0)
                {
                    return false;
                }
                portindex = 0;
                while (portindex < str.Length)
                {
                    sp.PortName = str[portindex];
                    try
                    {
                        sp.Open();
                        sp.WriteLine("{\"command\":\"GetLastError\"}\r\n");  //写入要操作的命令//
                        System.Threading.Thread.Sleep(1000); //线程睡眠1000毫秒,只有睡眠完成之后，数据才能送达给recv保存在缓存中。
                    }
                    catch (Exception)
                    {
                        //串口被占用或无法访问时跳过它，继续扫描下一个串口
                    }
                    sp.Close();//关闭串口，当数据收到之后，就直接关闭串口，避免串口打开时间过长。
                    returnjsonstr = "";
                    returnsplitindex = 0;
                    portindex++;
                }
                setdic("GetLastError");
                if (devicestr == null || devicestr.Count == 0)
                {
                    return false;
                }

            }
            catch (Exception ex)
            {

            }
            return true;
        }
        /// <summary>
        /// Same per-port scan with ReadWifi; the replies are filed under that command name.
        /// </summary>
        public bool getwifi()
        {
            try
            {
                tmpinit();
                sp.ReadTimeout = 1000;
                if (str == null || str.Length == 0)
                {
                    return false;
                }
                portindex = 0;
                while (portindex < str.Length)
                {
                    sp.PortName = str[portindex];
                    try
                    {
                        sp.Open();
                        sp.WriteLine("{\"command\":\"ReadWifi\"}\r\n");  //写入要操作的命令//
                        System.Threading.Thread.Sleep(1000); //线程睡眠1000毫秒,只有睡眠完成之后，数据才能送达给recv保存在缓存中。
                    }
                    catch (Exception)
                    {
                        //串口被占用或无法访问时跳过它，继续扫描下一个串口
                    }
                    sp.Close();//关闭串口，当数据收到之后，就直接关闭串口，避免串口打开时间过长。
                    returnjsonstr = "";
                    returnsplitindex = 0;
                    portindex++;
                }
                setdic("ReadWifi");
                if (devicestr == null || devicestr.Count == 0)
                {
                    return false;
                }

            }
            catch (Exception ex)
            {

            }
            return true;
        }
        public bool getwifilist() //扫描设备周围wifi列表
        {
            try
            {
                // Set before the scan so every chunk goes to the list parser, and reset to 0 at
                // the end. The timeout and the sleep are five seconds here, unlike the one-second
                // scans.
                commandtype = 1;
                tmpinit();
                sp.ReadTimeout = 5000;
                if (str == null || str.Length == 0)
                {
                    return false;
                }
                portindex = 0;
                while (portindex < str.Length)
                {
                    clrwifilist(); //每个串口的wifi列表单独收集
                    sp.PortName = str[portindex];
                    try
                    {
                        sp.Open();
                        sp.WriteLine("{\"command\":\"ScanWifiList\"}\r\n");  //写入要操作的命令//
                        System.Threading.Thread.Sleep(5000); //线程睡眠5000毫秒,只有睡眠完成之后，数据才能送达给recv保存在缓存中。
                    }
                    catch (Exception)
                    {
                        //串口被占用或无法访问时跳过它，继续扫描下一个串口
                    }
                    sp.Close();//关闭串口，当数据收到之后，就直接关闭串口，避免串口打开时间过长。
                    // Covers replies the handler does not complete itself. totalcount 2 means the
                    // header reported zero networks; index 2 with totalcount 0 means the header
                    // arrived but its count could not be read. Such ports are recorded with an
                    // empty list.
                    if ((returnsplitindex == 2 && totalcount == 0) || totalcount == 2) //设备周围没有wifi时也记下这个设备
                    {
                        devicestr.Add(str[portindex]);
                        projsonlist.Add("");
                    }
                    returnjsonstr = "";
                    returnsplitindex = 0;
                    portindex++;
                }
                setdic("ScanWifiList");
                commandtype = 0;
                if (devicestr == null || devicestr.Count == 0)
                {
                    return false;
                }

            }
            catch (Exception ex)
            {

            }
            return true;
        }
        /// <summary>
        /// Returns right after writing and leaves the port open. The handler later reports the
        /// reply through completesetwifi, or reports an empty string if the reply cannot be parsed.
        /// </summary>
        public void writeWIFI(string ssid, string password, string type, string portstr)//设置设备网络
        {
            // Closes a port still open from an earlier unanswered command, since PortName cannot
            // be changed while the port is open.
            releasesp();
            commandtype = 5;
            projsonlist.Clear();
            // -1 tells the handler not to add a port name, which leaves this reply at
            // projsonlist[0].
            portindex = -1;
            sp.PortName = portstr;
            sp.Open();
            sp.WriteLine("{\"command\":\"SetupWifi\",\"SSID\":\"" + jsonescape(ssid) + "\",\"password\":\"" + jsonescape(password) + "\",\"type\":\"" + jsonescape(type) + "\"}" + "\r\n");
        }
        /// <summary>
        /// Blocks for one second, then returns projsonlist[0]. If the four-brace reply has not
        /// fully arrived by then, the list is empty and indexing it throws to the caller.
        /// </summary>
        public string writeActivateData(string data, string portstr) //设置设备激活数据
        {
            releasesp();
            commandtype = 4;
            projsonlist.Clear();
            portindex = -1;
            sp.PortName = portstr;
            sp.Open();
            sp.WriteLine("{\"command\":\"DeviceActivate\",\"ActivateData\":\"" + data + "\"}" + "\r\n");
            System.Threading.Thread.Sleep(1000); //线程睡眠1000毫秒,只有睡眠完成之后，数据才能送达给recv保存在缓存中。
            sp.Close();
            commandtype = 0;
            return projsonlist[0];
        }
        /// <summary>
        /// The port is closed right after the write, and commandtype 100 makes the handler ignore
        /// any reply, so nothing is reported back.
        /// </summary>
        public void clearData(string portstr )//擦除设备数据
        {
            releasesp();
            commandtype = 100;
            projsonlist.Clear();
            portindex = -1;
            sp.PortName = portstr;
            sp.Open();
            sp.WriteLine("{\"command\":\"ClearData\"}\r\n");
            sp.Close();
            commandtype = 0;
        }
        /// <summary>
        /// Only starts the transfer: true means the command was written. The handler writes the
        /// file later and then calls completeexpcsv.
        /// </summary>
        public bool exportcsv(string pathstr, string portstr) //导出csv
        {
            try
            {
                releasesp();
                commandtype = 2;
                clrwifilist();
                sp.ReadTimeout = 1000;
                sp.PortName = portstr;
                expportstr = portstr;
                sp.Open();
                odpathstr = pathstr;
                sp.WriteLine("{\"command\":\"ReadData\"}\r\n");  //写入要操作的命令//

            }
            catch (Exception ex)
            {
                return false; //串口打不开，不会有导出
            }
            return true;
        }
        /// <summary>
        /// Starts a data read. Once the handler has collected save_data_sum records in sb, it
        /// closes the port and calls openchartwindow.
        /// </summary>
        public bool readdata(string portstr) //读取数据
        {
            try
            {
                releasesp();
                commandtype = 3;
                clrwifilist();
                sp.ReadTimeout = 1000;
                sp.PortName = portstr;
                sp.Open();
                sp.WriteLine("{\"command\":\"ReadData\"}\r\n");  //写入要操作的命令//
            }
            catch (Exception ex)
            {
                return false; //串口打不开，不会有数据
            }
            return true;
        }

        #region  //回调
        /// <summary>
        /// Runs for each chunk the port delivers, on a thread other than the caller's. Every parser
        /// treats a reply as a sequence of brace-terminated parts and tracks progress only by
        /// counting '}', so a brace inside a string value shifts every count.
        /// </summary>
        private void sp_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                // This local shadows the port-name field, which is why the field is written
                // this.str below.
                string str = sp.ReadExisting();   //保存单次数据
                if (commandtype == 1)
                {
                    // Number of '}' in this chunk; for example, x}y}z has length 5, or 3 once the
                    // braces are removed, giving 2.
                    int curcount = str.Length - str.Replace("}", "").Length;
                    returnsplitindex += curcount;
                    // Past the header, every chunk belongs to the list and goes into sb until the
                    // count reaches totalcount. With WiFi_List_Sum 3, totalcount is 5, and the
                    // port is recorded once the fifth '}' arrives.
                    if ((returnsplitindex) > 2) //如果拼接大于2次
                    {
                        sb.Append(str);
                        if (returnsplitindex == totalcount)
                        {
                            devicestr.Add(this.str[portindex]);
                            // Tabs and line breaks are stripped so the stored list is a single
                            // line.
                            projsonlist.Add(Regex.Replace(sb.ToString(),"[\r\n\t]",""));
                            returnjsonstr = "";
                            returnsplitindex = 0;
                        }
                    }
                    else if ((returnsplitindex) == 2) //如果拼接第2次
                    {
                        // Index 2 with no brace in this chunk means the header closed in an
                        // earlier chunk, so this text is the start of the list.
                        if (str.IndexOf('}') == -1)
                        {
                            sb.Append(str);
                        }
                        else if (curcount == 2)//如果字符串刚好有2个}号
                        {
                            // Both leading parts closed in this chunk, so the pieces are dropped
                            // part, header body and rest: strarr[1] plus '}' rebuilds the header,
                            // and strarr[2] starts the list.
                            string[] strarr = str.Split(new char[] { '}' });
                            returnjsonstr += strarr[1];
                            returnjsonstr += "}";
                            if (strarr.Length == 3)
                            {
                                sb.Append(strarr[2]);
                            }

                            JObject jo = JObject.Parse(returnjsonstr);   //合并字符串
                            try
                            {
                                // A missing or non-numeric count leaves totalcount at 0, and
                                // getwifilist then records the port with an empty list.
                                totalcount = (Int32)jo["WiFi_List_Sum"] + 2;
                            }
                            catch (Exception ex)
                            {

                            }
                            // Zero networks: nothing more will arrive, so the framing is reset
                            // here and getwifilist records the port after closing it.
                            if (totalcount == 2)
                            {
                                returnjsonstr = "";
                                returnsplitindex = 0;
                            }

                        }
                        else
                        {
                            // Reached from index 1 with one brace in this chunk. returnjsonstr
                            // already holds the start of the header, strarr[0] is its end, and
                            // strarr[1] begins the list.
                            string[] strarr = str.Split(new char[] { '}' });
                            returnjsonstr += strarr[0];
                            returnjsonstr += "}";
                            if (strarr.Length == 2)
                            {
                                sb.Append(strarr[1]);
                            }

                            JObject jo = JObject.Parse(returnjsonstr);   //合并字符串
                            try
                            {
                                totalcount = (Int32)jo["WiFi_List_Sum"] + 2;
                            }
                            catch (Exception ex)
                            {

                            }
                            if (totalcount == 2)
                            {
                                returnjsonstr = "";
                                returnsplitindex = 0;
                            }
                        }
                    }
                    else if ((returnsplitindex) == 1) //如果拼接第1次
                    {

                        if (str.IndexOf('}') == -1)  //字符串中不包含},说明这个json字符串大于256字节，继续拼接
                        {
                            returnjsonstr += str;
                        }
                        else  //这个返回的字符串小于256字节，就直接解析。
                        {
                            string[] strarr = str.Split(new char[] { '}' }); //这里分割了之后会分割成两个字符串，
                            // strarr[1] is the text after the first '}', the start of the header;
                            // everything before it is dropped.
                            returnjsonstr += strarr[1];
                        }
                    }
                }
                else if (commandtype == 2)
                {
                    // Export uses the same framing as the wifi list, with save_data_sum as the
                    // record count.
                    int curcount = str.Length - str.Replace("}", "").Length;
                    returnsplitindex += curcount;
                    if ((returnsplitindex) > 2) //如果拼接大于2次
                    {
                        sb.Append(str);
                        if (returnsplitindex == totalcount)
                        {
                            // The name carries a millisecond timestamp; the writer overwrites any
                            // existing file and uses UTF-8.
                            string exportstr = "dataexport" + System.DateTime.Now.ToString("yyyyMMddHHmmssfff") + ".csv";
                            StreamWriter mySw = new StreamWriter(System.IO.Path.Combine(odpathstr, exportstr), false, System.Text.Encoding.UTF8);
                            try
                            {
                                // The column titles come from dic[expportstr] keys field1 to
                                // field10. If any key is absent the lookup throws, the finally
                                // closes the file, and the outer catch releases the port.
                                string fieldtitle = "时间," + dic[expportstr]["field1"] + "," + dic[expportstr]["field2"] + "," + dic[expportstr]["field3"] + "," + dic[expportstr]["field4"] + "," + dic[expportstr]["field5"] + "," + dic[expportstr]["field6"] + "," + dic[expportstr]["field7"] + "," + dic[expportstr]["field8"] + "," + dic[expportstr]["field9"] + "," + dic[expportstr]["field10"];
                                mySw.WriteLine(fieldtitle);
                                // Each record ends at a '}'. After braces, quotes, tabs and line
                                // breaks are stripped, it is split on commas into the time and one
                                // fieldN:value pair.
                                foreach (string rawrecord in sb.ToString().Split(new char[] { '}' }))
                                {
                                    string linestr = "";
                                    string record = Regex.Replace(rawrecord.Trim(), "[{\"\r\n\t]", "");
                                    if (!"".Equals(record))
                                    {
                                        string[] parts = record.Split(',');
                                        // Drops the first 11 characters and turns T and Z into
                                        // spaces, so a value ending T10:00:00Z ends in 10:00:00
                                        // after trimming.
                                        string timestr = Regex.Replace(parts[0].Substring(11), "[TZ]", " ").TrimEnd(' ');
                                        DateTime dt = new DateTime();
                                        try
                                        {
                                            // Adds 8 hours, so 10:00:00 becomes 18:00:00. An
                                            // unparseable time leaves dt at DateTime.MinValue, and
                                            // the row is still written.
                                            dt = Convert.ToDateTime(timestr).AddHours(8);
                                        }
                                        catch (Exception)
                                        {
                                        }
                                        linestr = linestr + dt + ",";
                                        string[] fieldpair = parts[1].Split(':');
                                        // Skips five characters, so field3:21.5 gives 3, and 21.5
                                        // lands in the third of ten columns, making the row end
                                        // ,,21.5,,,,,,, after the time. An index outside 1 to 10
                                        // throws.
                                        int fieldindex = Convert.ToInt32(fieldpair[0].Substring(5));
                                        string[] fieldvalues = new string[10];
                                        fieldvalues[fieldindex - 1] = fieldpair[1];
                                        linestr += string.Join(",", fieldvalues);
                                        mySw.WriteLine(linestr);
                                    }
                                }
                            }
                            finally
                            {
                                mySw.Close(); //写入出错时也关闭文件
                            }
                            // The port is closed and the framing reset before the page is told the
                            // export finished.
                            releasesp();
                            this.parentform.newconsolepage.completeexpcsv();
                        }
                    }
                    else if ((returnsplitindex) == 2) //如果拼接第2次
                    {

                        if (str.IndexOf('}') == -1)
                        {
                            sb.Append(str);
                        }
                        else if (curcount == 2)//如果字符串刚好有2个}号
                        {
                            string[] strarr = str.Split(new char[] { '}' });
                            returnjsonstr += strarr[1];
                            returnjsonstr += "}";
                            if (strarr.Length == 3)
                            {
                                sb.Append(strarr[2]);
                            }

                            JObject jo = JObject.Parse(returnjsonstr);   //合并字符串
                            // There is no inner try here: a missing count throws, and the outer
                            // catch releases the port without calling completeexpcsv.
                            totalcount = (Int32)jo["save_data_sum"] + 2;
                            // Zero records: the export ends at once and no file is created.
                            if (totalcount == 2)
                            {
                                releasesp();
                                this.parentform.newconsolepage.completeexpcsv();
                            }

                        }
                        else
                        {
                            string[] strarr = str.Split(new char[] { '}' });
                            returnjsonstr += strarr[0];
                            returnjsonstr += "}";
                            if (strarr.Length == 2)
                            {
                                sb.Append(strarr[1]);
                            }

                            JObject jo = JObject.Parse(returnjsonstr);   //合并字符串
                            totalcount = (Int32)jo["save_data_sum"] + 2;
                            if (totalcount == 2)
                            {
                                releasesp();
                                this.parentform.newconsolepage.completeexpcsv();
                            }
                        }
                    }
                    else if ((returnsplitindex) == 1) //如果拼接第1次
                    {

                        if (str.IndexOf('}') == -1)  //字符串中不包含},说明这个json字符串大于256字节，继续拼接
                        {
                            returnjsonstr += str;
                        }
                        else  //这个返回的字符串小于256字节，就直接解析。
                        {
                            string[] strarr = str.Split(new char[] { '}' }); //这里分割了之后会分割成两个字符串，
                            returnjsonstr += strarr[1];
                        }
                    }
                }
                else if (commandtype == 3)
                {
                    // Same framing as export; the records simply stay in sb instead of being
                    // written to a file.
                    int curcount = str.Length - str.Replace("}", "").Length;
                    returnsplitindex += curcount;
                    if ((returnsplitindex) > 2) //如果拼接大于2次
                    {
                        sb.Append(str);
                        if (returnsplitindex == totalcount)
                        {
                            // releasesp does not clear sb, so the collected records remain in it
                            // when openchartwindow runs.
                            releasesp();
                            parentform.newconsolepage.openchartwindow();
                        }
                    }
                    else if ((returnsplitindex) == 2) //如果拼接第2次
                    {

                        if (str.IndexOf('}') == -1)
                        {
                            sb.Append(str);
                        }
                        else if (curcount == 2)//如果字符串刚好有2个}号
                        {
                            string[] strarr = str.Split(new char[] { '}' });
                            returnjsonstr += strarr[1];
                            returnjsonstr += "}";
                            if (strarr.Length == 3)
                            {
                                sb.Append(strarr[2]);
                            }

                            JObject jo = JObject.Parse(returnjsonstr);   //合并字符串
                            totalcount = (Int32)jo["save_data_sum"] + 2;
                            if (totalcount == 2)
                            {
                                releasesp();
                                parentform.newconsolepage.openchartwindow();
                            }

                        }
                        else
                        {
                            string[] strarr = str.Split(new char[] { '}' });
                            returnjsonstr += strarr[0];
                            returnjsonstr += "}";
                            if (strarr.Length == 2)
                            {
                                sb.Append(strarr[1]);
                            }

                            JObject jo = JObject.Parse(returnjsonstr);   //合并字符串
                            totalcount = (Int32)jo["save_data_sum"] + 2;
                            if (totalcount == 2)
                            {
                                releasesp();
                                parentform.newconsolepage.openchartwindow();
                            }
                        }
                    }
                    else if ((returnsplitindex) == 1) //如果拼接第1次
                    {

                        if (str.IndexOf('}') == -1)  //字符串中不包含},说明这个json字符串大于256字节，继续拼接
                        {
                            returnjsonstr += str;
                        }
                        else  //这个返回的字符串小于256字节，就直接解析。
                        {
                            string[] strarr = str.Split(new char[] { '}' }); //这里分割了之后会分割成两个字符串，
                            returnjsonstr += strarr[1];
                        }
                    }
                }
                else if (commandtype == 4)
                {
                    // Activation reply: three brace-terminated parts are dropped and the fourth is
                    // kept. At the third '}', the text after it starts the kept object.
                    int curcount = str.Length - str.Replace("}", "").Length;
                    returnsplitindex += curcount;
                    if ((returnsplitindex) == 3) //如果拼接第3次
                    {
                        if (str.IndexOf('}') == -1)  //字符串中不包含},说明这个json字符串大于256字节，继续拼接
                        {
                            returnjsonstr += str;
                        }
                        else  //这个返回的字符串小于256字节，就直接解析。
                        {
                            string[] strarr = str.Split(new char[] { '}' }); //这里分割了之后会分割成两个字符串，
                            returnjsonstr += strarr[strarr.Length - 1];
                        }
                    }
                    else if ((returnsplitindex) == 4) //如果拼接第4次
                    {
                        // With two or more braces, the kept object is the piece between the last
                        // two '}' and is closed here. With exactly one brace, the whole chunk is
                        // its tail.
                        if (curcount != 1)//如果字符串里没有2个}号
                        {
                            string[] strarr = str.Split(new char[] { '}' });
                            returnjsonstr += strarr[strarr.Length - 2];
                            returnjsonstr += "}";
                        }
                        else
                        {
                            returnjsonstr += str;

                        }
                        // -1 for single-port commands, so only projsonlist grows and
                        // writeActivateData reads index 0.
                        if (portindex != -1)
                        {
                            devicestr.Add(this.str[portindex]);
                        }
                        projsonlist.Add(returnjsonstr);

                        // The framing is reset but the port stays open; writeActivateData closes
                        // it after its sleep.
                        returnjsonstr = "";
                        returnsplitindex = 0;
                    }
                }
                else if (commandtype == 5)
                {
                    // Wifi setup reply: two parts are dropped and the third is kept, handled like
                    // activation one brace earlier.
                    int curcount = str.Length - str.Replace("}", "").Length;
                    returnsplitindex += curcount;
                    if ((returnsplitindex) == 2) //如果拼接第2次
                    {
                        if (str.IndexOf('}') == -1)  //字符串中不包含},说明这个json字符串大于256字节，继续拼接
                        {
                            returnjsonstr += str;
                        }
                        else  //这个返回的字符串小于256字节，就直接解析。
                        {
                            string[] strarr = str.Split(new char[] { '}' }); //这里分割了之后会分割成两个字符串，
                            returnjsonstr += strarr[strarr.Length - 1];
                        }
                    }
                    else if ((returnsplitindex) == 3) //如果拼接第3次
                    {
                        if (curcount != 1)//如果字符串里没有2个}号
                        {
                            string[] strarr = str.Split(new char[] { '}' });
                            returnjsonstr += strarr[strarr.Length - 2];
                            returnjsonstr += "}";
                        }
                        else
                        {
                            returnjsonstr += str;

                        }
                        if (portindex != -1)
                        {
                            devicestr.Add(this.str[portindex]);
                        }
                        projsonlist.Add(returnjsonstr);
                        // Completes the command on the handler thread: the port is closed and the
                        // page receives the kept JSON.
                        releasesp();
                        this.parentform.newconsolepage.completesetwifi(projsonlist[0]);
                    }
                }
                else if (commandtype == 100)
                {

                }
                else
                {
                    // Scan replies: the first brace-terminated part is dropped and the second
                    // kept. One chunk {"x":1}{"y":2} jumps straight to index 2, and strarr[1] plus
                    // '}' gives {"y":2}. Split as {"x":1}{"y": and 2}, index 1 keeps {"y":, and
                    // index 2 appends the whole second chunk.
                    int curcount = str.Length - str.Replace("}", "").Length;
                    returnsplitindex += curcount;

                    if ((returnsplitindex) == 1) //如果拼接第1次
                    {
                        if (str.IndexOf('}') == -1)  //字符串中不包含},说明这个json字符串大于256字节，继续拼接
                        {
                            returnjsonstr += str;
                        }
                        else  //这个返回的字符串小于256字节，就直接解析。
                        {
                            string[] strarr = str.Split(new char[] { '}' });
                            returnjsonstr += strarr[1];
                        }
                    }
                    else if ((returnsplitindex) == 2) //如果拼接第2次
                    {
                        if (curcount == 2)//如果字符串刚好有2个}号
                        {
                            string[] strarr = str.Split(new char[] { '}' });
                            returnjsonstr += strarr[1];
                            returnjsonstr += "}";

                        }
                        else
                        {
                            returnjsonstr += str;

                        }
                        // Scans set a real index, so a port name and a reply are added in step;
                        // commands that use -1 add only the reply.
                        if (portindex != -1)
                        {
                            devicestr.Add(this.str[portindex]);
                        }
                        projsonlist.Add(returnjsonstr);


                        // Reset so that the next reply starts again at index 0.
                        returnjsonstr = "";
                        returnsplitindex = 0;
                    }

                }
            }
            catch (Exception ex)
            {
                //应答不完整或无法解析：释放等待应答的命令，设置wifi按失败回调
                if (commandtype == 5)
                {
                    releasesp();
                    this.parentform.newconsolepage.completesetwifi("");
                }
                else if (commandtype == 2 || commandtype == 3)
                {
                    // Export and read failures release the port but notify no page; other command
                    // types keep their state until the next command or initsp resets it.
                    releasesp();
                }
            }
        }
        #endregion
    }
}
