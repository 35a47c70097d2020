/*
 * Holds process-wide settings and flags as static fields, so any code can read or change them
 * without an instance; the shown code only declares them with their starting values.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows;

namespace RayAgent
{
    public class AppContext
    {
        public static bool HasTool = false;
        public static bool HasToolBar = false;
        public static bool IsAutoCopying = false;
        /// <summary>
        /// Stays null until some code assigns it, unlike the other fields, which all start with a
        /// value.
        /// </summary>
        public static List<System.Drawing.Rectangle> Locations;
        public static bool OCR = false;
        public static bool OcrNewFlag = false;
        public static string ComType = "1";
        public static string Dfe = "";
        public static string Dce = "";
        public static string ServerUrl = "http://localhost:8080/";
        public static string RndStr = "";
        public static double Dpi = 1.0;
        public static bool IsFix;
        public AppContext()
        {
        }
    }
}
