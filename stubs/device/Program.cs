// Stand-in for the serial sensor device that obrovik reads (the real one can't be had here).
// It answers one JSON command a line on the serial port named on its command line, from the state
// in a JSON file: it echoes the command, then writes each reply object on its own, with a pause
// between writes so that each arrives as its own chunk. ClearData alone is answered with nothing.
using System;
using System.IO;
using System.IO.Ports;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;

namespace device
{
    class Program
    {
        static SerialPort port;
        static JsonObject state;

        static void Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: device PORT STATEFILE   (e.g. device /dev/pts/3 device.json, or COM5 device.json)");
                Environment.Exit(2);
            }
            state = JsonNode.Parse(File.ReadAllText(args[1])).AsObject();
            port = new SerialPort(args[0], 115200, Parity.None, 8, StopBits.One);
            port.NewLine = "\n";
            port.Open();
            Console.WriteLine("device stand-in on " + args[0]);
            while (true)
            {
                string line = port.ReadLine().Trim();
                if (line.Length > 0)
                {
                    answer(line);
                }
            }
        }

        static void send(string text)
        {
            port.Write(text + "\r\n");
            Thread.Sleep(50);
        }

        static void send(JsonNode reply)
        {
            send(reply.ToJsonString());
        }

        // A count object, then each item on its own.
        static void sendall(string countname, JsonArray items)
        {
            send(new JsonObject { [countname] = items.Count });
            foreach (JsonNode item in items)
            {
                send(item);
            }
        }

        static void answer(string line)
        {
            JsonObject command;
            try
            {
                command = JsonNode.Parse(line).AsObject();
            }
            catch (JsonException)
            {
                send(line);
                return;
            }
            Console.WriteLine(line);
            // The program closes the port right after ClearData and reads no answer, so none is
            // written, not even the echo: it would be read as the start of the next reply.
            if ((string)command["command"] == "ClearData")
            {
                state["readings"] = new JsonArray();
                return;
            }
            send(line);
            switch ((string)command["command"])
            {
                case "ReadProduct":
                    send(new JsonObject
                    {
                        ["ProductID"] = (string)state["ProductID"],
                        ["SeriesNumber"] = (string)state["SeriesNumber"],
                        ["CHANNEL_ID"] = (string)state["CHANNEL_ID"],
                        ["USAGE"] = (string)state["USAGE"],
                        ["firmware"] = (string)state["firmware"]
                    });
                    break;
                case "ReadWifi":
                    send(state["wifi"]);
                    break;
                case "GetLastError":
                    send(state["errors"]);
                    break;
                case "ScanWifiList":
                    sendall("WiFi_List_Sum", state["networks"].AsArray());
                    break;
                case "ReadData":
                    sendall("save_data_sum", state["readings"].AsArray());
                    break;
                case "SetupWifi":
                    send(new JsonObject { ["ack"] = "SetupWifi" });
                    string type = (string)command["type"];
                    if (string.IsNullOrEmpty((string)command["SSID"]) || (type != "OPEN" && type != "WEP" && type != "WPA"))
                    {
                        send(new JsonObject { ["code"] = "1" });
                        break;
                    }
                    state["wifi"] = new JsonObject
                    {
                        ["SSID"] = (string)command["SSID"],
                        ["password"] = (string)command["password"] ?? "",
                        ["type"] = type
                    };
                    send(new JsonObject { ["code"] = "0" });
                    break;
                case "DeviceActivate":
                    send(new JsonObject { ["code"] = activate((string)command["ActivateData"]) ? "0" : "1" });
                    break;
            }
        }

        // Takes the channel id from the cloud's activate reply.
        static bool activate(string data)
        {
            try
            {
                string id = (string)JsonNode.Parse(data)["channel"]["channel_id"];
                if (string.IsNullOrEmpty(id))
                {
                    return false;
                }
                state["CHANNEL_ID"] = id;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
