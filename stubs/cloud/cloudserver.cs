// Stand-in for the cloud API server that obrovik signs in to, reads channels from and activates
// devices with. The real server can't be had here: this one keeps its accounts and products in a
// JSON file and its tokens, attached devices and channels in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;

namespace cloud
{
    public class cloudserver
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly JsonObject data;
        private readonly Dictionary<string, string> tokens = new Dictionary<string, string>();
        private readonly Dictionary<string, string> owners = new Dictionary<string, string>();
        private readonly Dictionary<string, string> devicechannels = new Dictionary<string, string>();
        private readonly Dictionary<string, JsonObject> channels = new Dictionary<string, JsonObject>();
        private readonly Dictionary<string, string> channelowners = new Dictionary<string, string>();

        // prefix is the root address to listen on, like http://127.0.0.1:8080/
        public cloudserver(string prefix, string datafile)
        {
            data = JsonNode.Parse(File.ReadAllText(datafile)).AsObject();
            listener.Prefixes.Add(prefix);
        }

        public void start()
        {
            listener.Start();
            new Thread(serve) { IsBackground = true }.Start();
        }

        public void stop()
        {
            listener.Close();
        }

        private void serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                int status = 200;
                JsonObject reply;
                try
                {
                    reply = answer(context.Request, ref status);
                }
                catch (Exception ex)
                {
                    reply = error(ref status, 500, "server_error");
                    Console.Error.WriteLine(ex);
                }
                byte[] body = Encoding.UTF8.GetBytes(reply.ToJsonString());
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json; charset=utf-8";
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        private static JsonObject error(ref int status, int code, string errorcode)
        {
            status = code;
            return new JsonObject { ["result"] = "error", ["errorCode"] = errorcode };
        }

        private JsonObject answer(HttpListenerRequest request, ref int status)
        {
            string[] path = request.Url.AbsolutePath.Trim('/').Split('/');
            if (path.Length == 2 && path[0] == "accounts" && path[1] == "login")
            {
                return login(request.QueryString["username"], request.QueryString["password"], ref status);
            }
            string user;
            if (!tokens.TryGetValue(request.QueryString["token_id"] ?? "", out user))
            {
                return error(ref status, 403, "permission_denied");
            }
            if (path.Length == 2 && path[0] == "channels")
            {
                JsonObject channel;
                if (!channels.TryGetValue(path[1], out channel))
                {
                    return error(ref status, 404, "not_found");
                }
                if (channelowners[path[1]] != user)
                {
                    return error(ref status, 403, "permission_denied");
                }
                return new JsonObject { ["result"] = "success", ["channel"] = channel.DeepClone() };
            }
            if (path.Length == 5 && path[0] == "products" && path[2] == "devices")
            {
                JsonObject product = findproduct(path[1]);
                if (product == null)
                {
                    return error(ref status, 404, "not_found");
                }
                string device = path[1] + "/" + path[3];
                string owner;
                owners.TryGetValue(device, out owner);
                if (path[4] == "attach")
                {
                    if (owner != null && owner != user)
                    {
                        return error(ref status, 403, "permission_denied");
                    }
                    owners[device] = user;
                    return new JsonObject { ["result"] = "success" };
                }
                if (path[4] == "activate")
                {
                    if (owner != user)
                    {
                        return error(ref status, 403, "permission_denied");
                    }
                    return new JsonObject { ["result"] = "success", ["channel"] = activate(product, path[3], device, user).DeepClone() };
                }
            }
            return error(ref status, 404, "not_found");
        }

        // Checks the name and password and hands out a new token.
        private JsonObject login(string username, string password, ref int status)
        {
            if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password))
            {
                return error(ref status, 400, "missing_data");
            }
            foreach (JsonNode account in data["accounts"].AsArray())
            {
                if ((string)account["username"] != username)
                {
                    continue;
                }
                if ((string)account["password"] != password)
                {
                    break;
                }
                if (!(bool)account["verified"])
                {
                    return error(ref status, 403, "account_require_verify");
                }
                string token = Guid.NewGuid().ToString("N");
                tokens[token] = username;
                return new JsonObject
                {
                    ["result"] = "success",
                    ["token_id"] = token,
                    ["account"] = new JsonObject { ["username"] = username, ["avatar"] = (string)account["avatar"] }
                };
            }
            return error(ref status, 403, "permission_denied");
        }

        private JsonObject findproduct(string productid)
        {
            foreach (JsonNode product in data["products"].AsArray())
            {
                if ((string)product["product_id"] == productid)
                {
                    return product.AsObject();
                }
            }
            return null;
        }

        // The device's channel, made on its first activation: named after the device, with the
        // product's field names. Flat but for metadata, which the program drops.
        private JsonObject activate(JsonObject product, string serial, string device, string user)
        {
            string id;
            if (devicechannels.TryGetValue(device, out id))
            {
                return channels[id];
            }
            id = (channels.Count + 1).ToString();
            JsonObject channel = new JsonObject
            {
                ["channel_id"] = id,
                ["name"] = serial,
                ["product_id"] = (string)product["product_id"],
                ["last_entry_date"] = null,
                ["usage"] = "0",
                ["traffic_out"] = "0",
                ["channel_icon"] = ""
            };
            JsonArray fields = product["fields"].AsArray();
            for (int i = 0; i < fields.Count && i < 10; i++)
            {
                channel["field" + (i + 1)] = (string)fields[i];
            }
            channel["metadata"] = new JsonObject { ["serial"] = serial, ["activated_at"] = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ") };
            channels[id] = channel;
            channelowners[id] = user;
            devicechannels[device] = id;
            return channel;
        }
    }
}
