/*
 * Runs a user-editable JavaScript file beside the executable to read patient and exam records from
 * another application and to write a report back into it. The file holds two scripts divided by a
 * marker line: GetPacsInfoAsync runs the first part and SetReport runs the second. Each run uses a
 * fresh Jint engine with the UtilsProxy helpers exposed as global functions. The find script
 * returns results either as a JSON array in rList.Res or by filling the fields of p;
 * GetPacsInfoAsync prefers the JSON list, then p, then a fixed default record. Script errors are
 * appended to log.txt; the find path swallows them, while SetReport rethrows them.
 */
using FlaUI.Core.AutomationElements;
using Jint;
using Jint.Runtime;
using Newtonsoft.Json;
using FenleVia.ICommunication;
using FenleVia.Model;
using FenleVia.Proxies;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace FenleVia.Communication
{
    public class JsPacsProvider : DataProviderBase
    {
        /// <summary>
        /// Set once in the constructor, but both script getters reread this file on every call, so
        /// edits to the script take effect on the next lookup without a restart.
        /// </summary>
        private string jsPath;
        /// <summary>
        /// Captured once when the provider is constructed; every delegate handed to either script
        /// is bound to this single instance.
        /// </summary>
        UtilsProxy utilsProxy = ProxyManager.UtilsProxy;
        /// <summary>
        /// Text before the first occurrence is the find script and text after it is the set script.
        /// If the file has no marker, both getters return an empty string and neither script runs.
        /// </summary>
        private string strSeparator = "//------";
        /// <summary>
        /// Static, so all instances append to the same file beside the executable; this class never
        /// truncates it.
        /// </summary>
        private static string m_LogFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "log.txt");

        /// <summary>
        /// Returned when the find script yields neither a list nor a patient name. The same list
        /// object is returned each time, so a caller that modifies it changes what later calls
        /// return.
        /// </summary>
        List<PacsInfo> m_DefaultList = new List<PacsInfo>();

        public JsPacsProvider()
        {
            jsPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "pacs-provider.js");

            m_DefaultList.Add(new PacsInfo()
            {
                Name = "无信息",
                Gender = "男",
                ExamDesc = "颅脑CT平扫",
                ExamId = "DFT00001",
                PatientId = "DFT00001",
                Age = "0"
            });
        }

        /// <summary>
        /// The result is chosen in order. If the script sets rList.Res to
        /// '[{"Name":"A"},{"Name":"B"}]', two records are returned. If Res is "[]" or invalid JSON,
        /// the code falls through to p: p.Name "X" gives [p], and an empty name gives the default
        /// list. The work runs synchronously and a completed task is returned.
        /// </summary>
        public override Task<List<PacsInfo>> GetPacsInfoAsync()
        {
            var patInfo = new PacsInfo();
            var resInfo = new ResInfo();
            // Despite its name, this is a ResInfo; the script hands back a JSON array of records
            // through its Res property.
            var rList = new ResInfo();
            List<PacsInfo> list = new List<PacsInfo>();

            try
            {
                // An empty string here means the file is missing, is empty or lacks the marker,
                // and the engine is never created.
                var findCode = GetFindCode();
                if (findCode.Length > 0)
                {
                    // A new engine per call means no script globals survive between lookups.
                    // session and xeguid are copied in from WebApi as they stand at the moment of
                    // this call.
                    new Engine()
                        .SetValue("p", patInfo)
                        .SetValue("r", resInfo)
                        .SetValue("rlog", new System.Action<string>(utilsProxy.Log))
                        .SetValue("showMainWin", new System.Action(utilsProxy.ShowMainWin))
                        .SetValue("hiddenMainWin", new System.Action(utilsProxy.HiddenMainWin))
                        .SetValue("hiddenReportWin", new System.Action(utilsProxy.HiddenReportWin))
                        .SetValue("showReportWin", new System.Action(utilsProxy.ShowReportWin))
                        .SetValue("setClipboardText", new System.Action<string>(utilsProxy.SetClipboardText))
                        .SetValue("getClipboardText", new System.Func<string>(utilsProxy.GetClipboardText))
                        .SetValue("getWindows", new System.Func<string, bool>(utilsProxy.GetWindows))
                        .SetValue("getWindowsByTitle", new System.Func<string, bool>(utilsProxy.GetWindowsByTitle))
                        .SetValue("getWindowsByWords", new System.Func<string, bool, bool>(utilsProxy.GetWindowsByWords))
                        .SetValue("switchWindow", new System.Func<int, bool>(utilsProxy.SwitchWindow))
                        .SetValue("switchWindow0", new System.Func<int, bool>(utilsProxy.SwitchWindow0))
                        .SetValue("getWinCount", new System.Func<int>(utilsProxy.GetWinCount))
                        .SetValue("rList", rList)
                        .SetValue("getWindow", new System.Func<string, string, bool>(utilsProxy.GetWindow))
                        .SetValue("getWindowEx", new System.Func<string, string, bool>(utilsProxy.GetWindowEx))
                        .SetValue("getWindow0", new System.Func<string, string, bool>(utilsProxy.GetWindow0))
                        .SetValue("getText", new System.Func<string, string, string>(utilsProxy.GetText))
                        .SetValue("click", new System.Func<string, string, string>(utilsProxy.Click))
                        .SetValue("setText", new System.Func<string, string, string, bool>(utilsProxy.SetText))
                        .SetValue("setTextAll", new System.Action<string, string, string, string, string, string, string>(utilsProxy.SetTextAll))
                        .SetValue("delay", new System.Action<string>(utilsProxy.Delay))
                        .SetValue("getTextAll", new System.Func<string, string, string, string, string>(utilsProxy.GetTextAll))
                        .SetValue("getEleText", new System.Func<string, string>(utilsProxy.GetEleText))
                        .SetValue("getEleText0", new System.Func<string, string>(utilsProxy.GetEleText0))
                        .SetValue("getEleText0_0", new System.Func<string, string>(utilsProxy.GetEleText0_0))
                        .SetValue("getEleText0_2", new System.Func<string, string>(utilsProxy.GetEleText0_2))
                        .SetValue("getEleText2", new System.Func<string, string>(utilsProxy.GetEleText2))

                        .SetValue("getLastRect", new System.Func<string>(utilsProxy.GetLastRect))
                        .SetValue("getEle0", new System.Func<string, string>(utilsProxy.GetEle0))
                        .SetValue("getEle", new System.Func<string, string, AutomationElement>(utilsProxy.GetEle))
                        .SetValue("setEleId", new System.Action<string>(utilsProxy.SetEleId))
                        .SetValue("getEleById", new System.Action<string>(utilsProxy.GetEleById))
                        .SetValue("setEleText0", new System.Func<string, string, bool>(utilsProxy.SetEleText0))
                        .SetValue("setEleText0_2", new System.Action<string, string>(utilsProxy.SetEleText0_2))
                        .SetValue("getEleTextByPos", new System.Func<string, string>(utilsProxy.GetEleTextByPos))
                        .SetValue("setEleTextByPos", new System.Action<string, string>(utilsProxy.SetEleTextByPos))
                        .SetValue("findImg", new System.Func<string, string, string>(utilsProxy.FindImg))
                        .SetValue("findImgBySurf", new System.Func<string, string, string>(utilsProxy.FindImgBySurf))
                        .SetValue("setEleText", new System.Action<string, string>(utilsProxy.SetEleText))
                        .SetValue("setEleText2", new System.Action<string, string>(utilsProxy.SetEleText2))
                        .SetValue("reqOCR", new System.Func<string>(utilsProxy.ReqOCR))
                        .SetValue("reqOCRH", new System.Func<string, string>(utilsProxy.ReqOCRH))
                        .SetValue("reqOCRWithRect", new System.Func<string, string, string>(utilsProxy.ReqOCRWithRect))
                        .SetValue("reqOCRHasPos", new System.Func<string, string, string>(utilsProxy.ReqOCRHasPos))
                        .SetValue("post", new System.Func<string, string, string>(utilsProxy.Post))
                        .SetValue("session", WebApi.Session)
                        .SetValue("xeguid", WebApi.Xeguid)
                        .Execute(findCode);
                }
            }
            catch (Jint.Runtime.JavaScriptException e)
            {
                // The JavaScript stack trace is logged so the failing script line can be located.
                // The exception is swallowed, and the fallbacks below still see whatever the
                // script set on p or rList before it failed.
                string str = e.Message + "\n"
                    + e.JavaScriptStackTrace + "\n";
                File.AppendAllText(m_LogFile, str);
            }
            catch (System.Exception e)
            {
                // Any other failure is logged by message only and is likewise swallowed, so a
                // lookup still returns the default or partial result.
                string str = e.Message + "\n";
                File.AppendAllText(m_LogFile, str);
            }

            // A Res made only of whitespace counts as no result, so the code moves on to the
            // single-record path.
            if (rList != null
                && rList.Res != null
                && rList.Res.Trim().Length > 0)
            {
                try
                {
                    // Expects an array of objects whose property names match PacsInfo. The literal
                    // "null" deserializes to a null list, which the check below treats the same as
                    // an empty one.
                    list = JsonConvert.DeserializeObject<List<PacsInfo>>(rList.Res);
                }
                catch
                {
                    // Malformed JSON does not fail the lookup; with an empty list, control falls
                    // through to the p-based results.
                    list = new List<PacsInfo>();
                }

                if (list != null && list.Count > 0)
                {
                    return Task.FromResult(list);
                }
            }

            // An empty name means the script did not identify a patient, so the fixed default
            // record is returned instead.
            if (string.IsNullOrEmpty(patInfo.Name))
                return Task.FromResult(m_DefaultList);

            // A script sets p.Name to this exact value to get an empty list rather than the
            // default record.
            if (patInfo.Name == "Ray Esc")
                return Task.FromResult(new List<PacsInfo>());

            return Task.FromResult(new List<PacsInfo>() { patInfo });
        }

        /// <summary>
        /// info is a JSON object with dfe, dce and sn, and optionally scanMethod, txtFmt and
        /// hasIndent. For example, {"dfe":"a","dce":"b","sn":"1","txtFmt":"2"} runs the script with
        /// txtFmt 2, hasIndent 0 and scanMethod "". Parsing happens before the try block, so
        /// malformed info throws without being logged.
        /// </summary>
        public override void SetReport(string info)
        {
            string dfe = "";
            string dce = "";
            string sn = "";
            string scanMethod = "";
            int txtFmt = 1;
            int hasIndent = 0;

            // Through dynamic, a missing dfe, dce or sn property casts to a null string, not an
            // empty one, before it reaches the script.
            dynamic obj = JsonConvert.DeserializeObject<dynamic>(info);
            dfe = (string)obj.dfe;
            dce = (string)obj.dce;
            sn = (string)obj.sn;
            if (obj.scanMethod != null)
            {
                scanMethod = (string)obj.scanMethod;
            }

            if (obj.txtFmt != null)
            {
                // A value that does not parse makes TryParse write 0, not the default 1. So "abc"
                // gives txtFmt 0, while a numeric JSON 2 casts to "2" and gives 2.
                int.TryParse((string)obj.txtFmt, out txtFmt);
            }

            if (obj.hasIndent != null)
            {
                int.TryParse((string)obj.hasIndent, out hasIndent);
            }

            try
            {
                // With no set script, the method returns quietly and writes nothing back.
                var setCode = GetSetCode();
                if (setCode.Length > 0)
                {
                    // This engine exposes the report fields as globals and adds setDfe and setDce.
                    // It does not expose p, r, rList or the getEleText0_2, getEleText2 and getEle0
                    // helpers that the find engine offers.
                    new Engine()
                        .SetValue("rlog", new System.Action<string>(utilsProxy.Log))
                        .SetValue("showMainWin", new System.Action(utilsProxy.ShowMainWin))
                        .SetValue("hiddenMainWin", new System.Action(utilsProxy.HiddenMainWin))
                        .SetValue("hiddenReportWin", new System.Action(utilsProxy.HiddenReportWin))
                        .SetValue("showReportWin", new System.Action(utilsProxy.ShowReportWin))
                        .SetValue("setClipboardText", new System.Action<string>(utilsProxy.SetClipboardText))
                        .SetValue("getClipboardText", new System.Func<string>(utilsProxy.GetClipboardText))
                        .SetValue("getWindows", new System.Func<string, bool>(utilsProxy.GetWindows))
                        .SetValue("getWindowsByTitle", new System.Func<string, bool>(utilsProxy.GetWindowsByTitle))
                        .SetValue("getWindowsByWords", new System.Func<string, bool, bool>(utilsProxy.GetWindowsByWords))
                        .SetValue("switchWindow", new System.Func<int, bool>(utilsProxy.SwitchWindow))
                        .SetValue("switchWindow0", new System.Func<int, bool>(utilsProxy.SwitchWindow0))
                        .SetValue("getWinCount", new System.Func<int>(utilsProxy.GetWinCount))
                        .SetValue("getWindow", new System.Func<string, string, bool>(utilsProxy.GetWindow))
                        .SetValue("getWindowEx", new System.Func<string, string, bool>(utilsProxy.GetWindowEx))
                        .SetValue("getWindow0", new System.Func<string, string, bool>(utilsProxy.GetWindow0))
                        .SetValue("getText", new System.Func<string, string, string>(utilsProxy.GetText))
                        .SetValue("click", new System.Func<string, string, string>(utilsProxy.Click))
                        .SetValue("setText", new System.Func<string, string, string, bool>(utilsProxy.SetText))
                        .SetValue("setTextAll", new System.Action<string, string, string, string, string, string, string>(utilsProxy.SetTextAll))
                        .SetValue("delay", new System.Action<string>(utilsProxy.Delay))
                        .SetValue("getTextAll", new System.Func<string, string, string, string, string>(utilsProxy.GetTextAll))
                        .SetValue("getEleText", new System.Func<string, string>(utilsProxy.GetEleText))
                        .SetValue("getEleText0", new System.Func<string, string>(utilsProxy.GetEleText0))
                        .SetValue("getEleText0_0", new System.Func<string, string>(utilsProxy.GetEleText0_0))
                        .SetValue("getEle", new System.Func<string, string, AutomationElement>(utilsProxy.GetEle))
                        .SetValue("setEleId", new System.Action<string>(utilsProxy.SetEleId))
                        .SetValue("getEleById", new System.Action<string>(utilsProxy.GetEleById))
                        .SetValue("setEleText0", new System.Func<string, string, bool>(utilsProxy.SetEleText0))
                        .SetValue("setEleText0_2", new System.Action<string, string>(utilsProxy.SetEleText0_2))
                        .SetValue("getLastRect", new System.Func<string>(utilsProxy.GetLastRect))
                        .SetValue("setEleText", new System.Action<string, string>(utilsProxy.SetEleText))
                        .SetValue("setEleText2", new System.Action<string, string>(utilsProxy.SetEleText2))
                        .SetValue("reqOCR", new System.Func<string>(utilsProxy.ReqOCR))
                        .SetValue("reqOCRH", new System.Func<string, string>(utilsProxy.ReqOCRH))
                        .SetValue("reqOCRWithRect", new System.Func<string, string, string>(utilsProxy.ReqOCRWithRect))
                        .SetValue("reqOCRHasPos", new System.Func<string, string, string>(utilsProxy.ReqOCRHasPos))
                        .SetValue("setDfe", new System.Action<string>(utilsProxy.SetDfe))
                        .SetValue("setDce", new System.Action<string>(utilsProxy.SetDce))
                        .SetValue("dfe", dfe)
                        .SetValue("dce", dce)
                        .SetValue("sn", sn)
                        .SetValue("scanMethod", scanMethod)
                        .SetValue("txtFmt", txtFmt)
                        .SetValue("hasIndent", hasIndent)
                        .SetValue("post", new System.Func<string, string, string>(utilsProxy.Post))
                        .SetValue("session", WebApi.Session)
                        .SetValue("xeguid", WebApi.Xeguid)

                        .SetValue("getEleTextByPos", new System.Func<string, string>(utilsProxy.GetEleTextByPos))
                        .SetValue("setEleTextByPos", new System.Action<string, string>(utilsProxy.SetEleTextByPos))
                        .SetValue("findImg", new System.Func<string, string, string>(utilsProxy.FindImg))
                        .SetValue("findImgBySurf", new System.Func<string, string, string>(utilsProxy.FindImgBySurf))
                        .Execute(setCode);
                }
            }
            catch (Jint.Runtime.JavaScriptException e)
            {
                // Failures are logged and passed on, so the caller learns that the report was not
                // written back.
                string str = e.Message + "\n"
                    + e.JavaScriptStackTrace + "\n";
                File.AppendAllText(m_LogFile, str);
                // A bare throw keeps the original stack trace for the caller.
                throw;
            }
            catch (System.Exception e)
            {
                string str = e.Message + "\n";
                File.AppendAllText(m_LogFile, str);
                throw;
            }
        }

        /// <summary>
        /// Returns the text before the first marker, trimmed. For "A\n//------\nB" the result is
        /// "A"; for "A" with no marker the result is "", which means no find script runs.
        /// </summary>
        private string GetFindCode()
        {
            string findCode = "";
            if (File.Exists(jsPath))
            {
                string str = File.ReadAllText(jsPath);
                if (!string.IsNullOrEmpty(str))
                {
                    string[] arr = str.Split(strSeparator, System.StringSplitOptions.None);
                    if (arr.Length > 1)
                    {
                        findCode = arr[0].Trim();
                    }
                }
            }

            return findCode;
        }

        /// <summary>
        /// Returns the trimmed text between the first and second markers. For "A//------B//------C"
        /// the result is "B", so text after a second marker never runs.
        /// </summary>
        private string GetSetCode()
        {
            string setCode = "";
            if (File.Exists(jsPath))
            {
                string str = File.ReadAllText(jsPath);
                if (!string.IsNullOrEmpty(str))
                {
                    string[] arr = str.Split(strSeparator, System.StringSplitOptions.None);
                    if (arr.Length > 1)
                    {
                        setCode = arr[1].Trim();
                    }
                }
            }

            return setCode;
        }
    }
}
