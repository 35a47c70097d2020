namespace FenleVia.Model
{
    /// <summary>
    /// 用户设置，保存在程序目录的 profile.json。热键格式为 "Ctrl+Alt+R"。
    /// </summary>
    public class ProfileInfo
    {
        /// <summary>
        /// The bools default to false when absent from profile.json.
        /// </summary>
        public bool IsTopMost { get; set; }
        public bool IsAutoStart { get; set; }
        public bool IsUpdateConfirm { get; set; }
        /// <summary>
        /// Applies only when the JSON lacks the property.
        /// </summary>
        public string AddReportHotKey { get; set; } = "Ctrl+Alt+R";
        public string AddReportNewHotKey { get; set; } = "Ctrl+Alt+N";
        public string ShowWindowHotKey { get; set; } = "Ctrl+Alt+S";
    }
}
