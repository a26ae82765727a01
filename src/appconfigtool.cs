/*
 * Stores string settings in the appSettings section of the executable's .config file: reads turn a
 * missing key into an empty string, and writes add or overwrite the key, then save.
 */
using System.Configuration;

namespace obrovik
{
    /// <summary>
    /// Reads and writes the appSettings of the program's .config file beside the exe.
    /// </summary>
    class appconfigtool
    {
        //读取设置，没有这个键时返回""
        public static string GetSettingString(string key)
        {
            // Dropping the cached section makes this read see what UpdateSettingString last saved,
            // not a copy cached before the file changed.
            ConfigurationManager.RefreshSection("appSettings");
            return ConfigurationManager.AppSettings[key] ?? "";
        }
        //写入设置，保存到配置文件
        public static void UpdateSettingString(string key, string value)
        {
            Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            if (config.AppSettings.Settings[key] == null)
            {
                config.AppSettings.Settings.Add(key, value);
            }
            else
            {
                config.AppSettings.Settings[key].Value = value;
            }
            config.Save(ConfigurationSaveMode.Modified);
            ConfigurationManager.RefreshSection("appSettings");
        }
    }
}
