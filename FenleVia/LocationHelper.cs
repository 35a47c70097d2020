using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;

namespace FenleVia
{
    /// <summary>
    /// 窗口位置，每行一个 "x,y,width,height"：第 0 行主窗口，第 1 行报告窗口。
    /// </summary>
    public class LocationHelper
    {
        private static readonly string m_LocationFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "location.txt");

        /// <summary>
        /// 没有保存过位置时返回 null
        /// </summary>
        public static List<Rectangle> GetInfo()
        {
            if (!File.Exists(m_LocationFile))
            {
                return null;
            }
            var list = new List<Rectangle>();
            foreach (var line in File.ReadAllLines(m_LocationFile))
            {
                // Any non-integer field throws, and so does a blank line, because "" fails
                // int.Parse.
                var v = line.Split(',').Select(int.Parse).ToArray();
                // Fewer than four fields throws. For example, "100,50,800,600" gives X 100, Y 50,
                // width 800, height 600.
                list.Add(new Rectangle(v[0], v[1], v[2], v[3]));
            }
            return list;
        }

        public static void SaveInfo(List<Rectangle> list)
        {
            // Line order is the window index that GetInfo readers rely on.
            File.WriteAllLines(m_LocationFile, list.Select(r => $"{r.X},{r.Y},{r.Width},{r.Height}"));
        }

        public static void Clean()
        {
            // No exception if the file is already gone.
            File.Delete(m_LocationFile);
        }
    }
}
