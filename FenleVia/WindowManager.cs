/*
 * Static fields through which the application's windows are reached from anywhere. Each field is
 * null until something assigns it, as TreeTipWindow's constructor does for its own.
 */
namespace FenleVia
{
    public class WindowManager
    {
        public static MainWindow MainWindow;
        public static ReportWindow ReportWindow;
        public static SettingWindow SettingWindow;
        public static ReferenceWindow RefWindow;
        public static EditorWindow EditorWindow;
        public static AgentWindow AgentWindow;
        public static BrowserForm BrowserWin;
        public static TreeTipWindow TreeTipWindow;
        public static TnmWindow TnmWin;
        public static TnmRefWindow TnmRefWin;
    }
}
