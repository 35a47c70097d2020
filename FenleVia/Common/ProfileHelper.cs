using FenleVia.Model;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Windows.Forms;

namespace FenleVia.Common
{
    public class ProfileHelper
    {
        private static readonly string m_ProfileFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "profile.json");

        public static ProfileInfo GetProfile()
        {
            if (!File.Exists(m_ProfileFile))
            {
                return new ProfileInfo();
            }
            // Properties missing from the file keep their initializer defaults. Malformed JSON
            // throws.
            return JsonConvert.DeserializeObject<ProfileInfo>(File.ReadAllText(m_ProfileFile));
        }

        public static void SaveProfile(ProfileInfo profile)
        {
            // Rewrites the whole file each time.
            File.WriteAllText(m_ProfileFile, JsonConvert.SerializeObject(profile, Formatting.Indented));
        }

        /// <summary>
        /// 开机自启动：当前用户的 Run 项
        /// </summary>
        public static void SetAutoStart(bool autoStart)
        {
            // CreateSubKey opens the key if it exists and creates it otherwise.
            using (RegistryKey run = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run"))
            {
                if (autoStart)
                {
                    // Stores the current executable path, so auto-start points at the old path if
                    // the program moves until this is set again.
                    run.SetValue("FenleVia", Application.ExecutablePath);
                }
                else
                {
                    // false: no exception when the value is already absent.
                    run.DeleteValue("FenleVia", false);
                }
            }
        }
    }
}
