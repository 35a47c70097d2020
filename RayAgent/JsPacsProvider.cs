/*
 * Fetches patient and exam data and writes a report by running user-editable JavaScript from
 * pacs-provider.js with the Jint engine. The file holds two scripts divided by a marker line: the
 * first finds data, the second sets the report. GetPacsInfoAsync runs the first script against a
 * fresh PacsInfo and turns what it filled into a list, and SetReport runs the second with the
 * report fields as globals. Both reread the file and build a new engine on every call, so edits to
 * the script take effect on the next call, and both expose helpers from the shared UtilsProxy plus
 * post and the WebApi session values.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Jint;
using System.Windows;
using FlaUI.Core.AutomationElements;
using System.Runtime.CompilerServices;


namespace RayAgent
{
    public class JsPacsProvider
    {
        
        /// <summary>
        /// Captured once from the static ProxyManager field, so every provider calls into the same
        /// helper object.
        /// </summary>
        UtilsProxy utilsProxy = ProxyManager.UtilsProxy;
        string jsPath;
        /// <summary>
        /// Single-entry fallback list returned whenever the find script yields no name; the same
        /// instance is handed out each time, so a caller that changes it changes later results.
        /// </summary>
        List<PacsInfo> m_DefaultList = new List<PacsInfo>();

        /// <summary>
        /// Text before the first occurrence of this marker is the find script, and text between the
        /// first and second occurrence is the set script.
        /// </summary>
        string strSeparator = "//------";
        public JsPacsProvider()
        {
            // Resolved against the application base directory, so the lookup does not depend on
            // the current working directory.
            jsPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory,  "pacs-provider.js");
            // Fixed placeholder record; its Dfe and Dce stay null.
            RayAgent.PacsInfo pi = new RayAgent.PacsInfo();
            pi.Name = "无信息";
            pi.Gender = "男";
            pi.ExamDesc = "颅脑CT平扫";
            pi.ExamId = "DFT00001";
            pi.PatientId = "DFT00001";
            pi.Age = "0";
            m_DefaultList.Add(pi);
        }

        /// <summary>
        /// 获取检查列表和检查信息
        /// </summary>
        public Task<List<PacsInfo>> GetPacsInfoAsync()
        {
            // The script fills this object through the global p, and its Name afterwards decides
            // which of the three results below is returned.
            RayAgent.PacsInfo patInfo = new PacsInfo();
            ResInfo resinfo = new ResInfo();
            try
            {
                // An empty find script (missing file, empty file or no marker) skips execution and
                // leads to the fallback list.
                String findCode = GetFindCode();
                if (findCode.Length > 0)
                {
                    // A new engine per call keeps globals from one run out of the next; session
                    // and xeguid are read from WebApi at this moment, so the script sees their
                    // current values.
                    new Jint.Engine()
                        .SetValue("p", patInfo)
                        .SetValue("r", resinfo)
                        .SetValue("rlog", new Action<string>(utilsProxy.Log))
                        .SetValue("setClipboardText", new Action<string>(utilsProxy.SetClipboardText))
                        .SetValue("getClipboardText", new Func<string>(utilsProxy.GetClipboardText))
                        .SetValue("getWindows", new Func<string, bool>(utilsProxy.GetWindows))
                        .SetValue("getWindowsByTitle", new Func<string, bool>(utilsProxy.GetWindowsByTitle))
                        .SetValue("getWindowsByWords", new Func<string, bool, bool>(utilsProxy.GetWindowsByWords))
                        .SetValue("switchWindow", new Func<int, bool>(utilsProxy.SwitchWindow))
                        .SetValue("getWinCount", new Func<int>(utilsProxy.GetWinCount))
                        .SetValue("getWindow", new Func<string, string, bool>(utilsProxy.GetWindow))
                        .SetValue("getWindowEx", new Func<string, string, bool>(utilsProxy.GetWindowEx))
                        .SetValue("getWindow0", new Func<string, string, bool>(utilsProxy.GetWindow0))
                        .SetValue("getEleText", new Func<string, string>(utilsProxy.GetEleText))
                        .SetValue("getEleText0", new Func<string, string>(utilsProxy.GetEleText0))
                        .SetValue("getLastRect", new Func<string>(utilsProxy.GetLastRect))
                        .SetValue("getEle0", new Func<string, string>(utilsProxy.GetEle0))
                        .SetValue("getEle", new Func<string, string,AutomationElement>(utilsProxy.GetEle))
                        .SetValue("setEleId", new Action<string>(utilsProxy.SetEleId))
                        .SetValue("getEleById", new Action<string>(utilsProxy.GetEleById))
                        .SetValue("setEleText0", new Func<string, string,bool>(utilsProxy.SetEleText0))
                        .SetValue("setEleText", new Action<string, string>(utilsProxy.SetEleText))
                        .SetValue("setEleText2", new Action<string, string>(utilsProxy.SetEleText2))
                        .SetValue("post", new Func<string,string,string>(utilsProxy.Post))
                        .SetValue("session", WebApi.Session)
                        .SetValue("xeguid", WebApi.Xeguid)
                        .Execute(findCode);
                }
            }
            catch (Exception)
            {
            }
            // A null or empty Name, whether from no script, a failed one or a script that set
            // nothing, gives the placeholder list; a script that sets Name and then throws still
            // returns its partly filled record below.
            if (patInfo.Name == null || patInfo.Name.Length<=0)
            {
                return Task.FromResult(m_DefaultList);
            }

            // The exact name Ray Esc lets the script ask for an empty list instead of the
            // placeholder.
            if (patInfo.Name == "Ray Esc")
            {
                return Task.FromResult(new List<PacsInfo>());
            }    
            // All work is already done, so the returned Task is complete and the script ran on the
            // caller's thread.
            return Task.FromResult(new List<PacsInfo>() { patInfo });

        }

        /// <summary>
        /// Expects a JSON object with dfe, dce, sn and optional txtFmt and hasIndent. Parsing and
        /// field access sit outside the try; errors there and script errors reach the caller.
        /// </summary>
        public void SetReport(string info)
        {
            string strDfe = "";
            string strDce = "";
            string strSn = "";
            // These defaults hold only when the field is absent from the JSON; see the parsing
            // below.
            int txtFmt = 1;
            int hasIndent = 0;
            // jobj is dynamic over the parsed JSON, so a missing dfe, dce or sn reads as null and
            // is passed to the script as such.
            dynamic jobj = JsonConvert.DeserializeObject(info);


            strDfe = (string)jobj.dfe;
            strDce = (string)jobj.dce;
            strSn = (string)jobj.sn;

            // TryParse writes 0 on failure, so a present but non-numeric value gives 0, not the
            // default: txtFmt "2" becomes 2, "abc" becomes 0, and an absent txtFmt stays 1.
            if (jobj.txtFmt != null) { int.TryParse((string)jobj.txtFmt, out txtFmt); }
            if (jobj.hasIndent != null) { int.TryParse((string)jobj.hasIndent, out hasIndent); }

            try
            {
                // Same file and rules as the find script but taking the second section; with no
                // marker nothing runs and the call returns silently.
                String setCode = GetSetCode();
                if (setCode.Length > 0)
                {
                    // Gets the same helpers as the find script apart from getEle0, has no p or r,
                    // and adds the report values as plain globals.
                    new Jint.Engine()
                        .SetValue("rlog", new Action<string>(utilsProxy.Log))
                        .SetValue("setClipboardText", new Action<string>(utilsProxy.SetClipboardText))
                        .SetValue("getClipboardText", new Func<string>(utilsProxy.GetClipboardText))
                        .SetValue("getWindows", new Func<string, bool>(utilsProxy.GetWindows))
                        .SetValue("getWindowsByTitle", new Func<string, bool>(utilsProxy.GetWindowsByTitle))
                        .SetValue("getWindowsByWords", new Func<string, bool, bool>(utilsProxy.GetWindowsByWords))
                        .SetValue("switchWindow", new Func<int, bool>(utilsProxy.SwitchWindow))
                        .SetValue("getWinCount", new Func<int>(utilsProxy.GetWinCount))
                        .SetValue("getWindow", new Func<string, string, bool>(utilsProxy.GetWindow))
                        .SetValue("getWindowEx", new Func<string, string, bool>(utilsProxy.GetWindowEx))
                        .SetValue("getWindow0", new Func<string, string, bool>(utilsProxy.GetWindow0))
                        .SetValue("getEleText", new Func<string, string>(utilsProxy.GetEleText))
                        .SetValue("getEleText0", new Func<string, string>(utilsProxy.GetEleText0))
                        
                        .SetValue("getEle", new Func<string, string, AutomationElement>(utilsProxy.GetEle))
                        .SetValue("setEleId", new Action<string>(utilsProxy.SetEleId))
                        .SetValue("getEleById", new Action<string>(utilsProxy.GetEleById))
                        .SetValue("setEleText0", new Func<string, string, bool>(utilsProxy.SetEleText0))
                        .SetValue("getLastRect", new Func<string>(utilsProxy.GetLastRect))
                        .SetValue("setEleText", new Action<string, string>(utilsProxy.SetEleText))
                        .SetValue("setEleText2", new Action<string, string>(utilsProxy.SetEleText2))
                        .SetValue("dfe", strDfe)
                        .SetValue("dce", strDce)
                        .SetValue("sn", strSn)
                        .SetValue("txtFmt", txtFmt)
                        .SetValue("hasIndent", hasIndent)
                        .SetValue("post", new Func<string, string, string>(utilsProxy.Post))
                        .SetValue("session", WebApi.Session)
                        .SetValue("xeguid", WebApi.Xeguid)
                        .Execute(setCode);
                }
            }
            catch (Exception)
            {
                // Rethrown with its original stack, so script errors reach the caller, unlike in
                // GetPacsInfoAsync.
                throw;
            }

        }

        /// <summary>
        /// Returns the trimmed text before the first marker, or empty when the file is missing,
        /// empty or has no marker; for A//------B//------C this gives A.
        /// </summary>
        string GetFindCode()
        {
            string text = string.Empty;
            if (File.Exists(jsPath))
            {
                string fullText = File.ReadAllText(jsPath);
                if (!string.IsNullOrEmpty(fullText))
                {
                    // Splitting with None keeps empty parts, so a file that starts with the marker
                    // gives an empty find script while the set script still runs.
                    string[] split = fullText.Split(new[] { this.strSeparator }, StringSplitOptions.None);
                    if (split.Length > 1)
                    {
                        return split[0].Trim();
                    }
                }
            }
            return text;
        }

        /// <summary>
        /// Returns the trimmed section between the first and second marker; for A//------B//------C
        /// this gives B, and C is never run.
        /// </summary>
        string GetSetCode()
        {
            string text = string.Empty;
            if (File.Exists(jsPath))
            {
                string fullText = File.ReadAllText(jsPath);
                if (!string.IsNullOrEmpty(fullText))
                {
                    string[] split = fullText.Split(new[] { this.strSeparator }, StringSplitOptions.None);
                    // A file with a single marker still splits into two parts, so both scripts are
                    // found.
                    if (split.Length > 1)
                    {
                        return split[1].Trim();
                    }
                }
            }
            return text;
        }
    }




}
