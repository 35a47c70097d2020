/*
 * Holds one recognised text and its bounding rectangle for JSON output.
 */
using System.Drawing;
namespace DaltaVel
{
    public class TxtBlock
    {
        public Rectangle Rect;
        public string Text;


    }
}
