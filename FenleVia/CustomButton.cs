using System.Windows.Forms;

namespace FenleVia
{
    /// <summary>
    /// 图片按钮：不抢焦点，不画焦点框
    /// </summary>
    public class CustomButton : Button
    {
        public CustomButton()
        {
            // Not selectable, so clicking it leaves focus where it was and no focus rectangle is
            // drawn.
            SetStyle(ControlStyles.Selectable, false);
        }
    }
}
