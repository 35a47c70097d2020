/*
 * Holds process-wide settings and state as mutable static fields with defaults, shared by the
 * other classes. ServerUrl and RndStr build page and update URLs, and Profile supplies the
 * top-most flag.
 */
using CefSharp;
using FenleVia.ICommunication;
using FenleVia.Model;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace FenleVia
{
    public class AppContext
    {
        public static bool HasTool = false;
        public static bool HasToolBar = false;
        public static bool IsAutoCopying = false;
        public static bool OCR= false;
        public static bool OcrNewFlag = false;
        public static string ComType = "1";
        public static string Dfe = "";
        public static string Dce = "";
        /// <summary>
        /// The trailing slash matters: AgentWindow appends to ServerUrl directly, while AutoUpdate
        /// trims the slash off before it adds paths.
        /// </summary>
        public static string ServerUrl = "http://localhost:8080/";
        public static string OcrHost = "http://localhost";
        public static bool ForceOcrSvr = false;
        public static string RndStr = "";
        public static double Dpi = 1;
        public static string PacsUrl = "";
        public static DataProviderBase PacsDriver;
        public static List<Rectangle> Locations;
        public static bool IsFix;
        public static ProfileInfo Profile;
    }
}
