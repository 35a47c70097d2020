/*
 * Fetches patient exam records from a local WebSocket service and sends finished reports back to
 * it. The constructor connects in the background and announces the client once the socket opens.
 * GetPacsInfoAsync sends a query and then polls a shared flag that one of two threads sets: the
 * message handler when a JSON array arrives, or a 2500 ms timer that supplies one placeholder
 * record. SetReport reads report fields from incoming JSON and sends them as a set_report request.
 */
using System;
using System.Net.Http;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using FenleVia.ICommunication;
using FenleVia.Model;
using System.Collections.Generic;
using Newtonsoft.Json;
using WebSocketSharp;
using System.Threading.Tasks;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Text.Encodings.Web;
using System.Text.Unicode;

namespace FenleVia.Communication
{
    public class WSSPacsProvider : DataProviderBase
    {

        /// <summary>
        /// Written by the socket and timer callbacks and polled by GetPacsInfoAsync; it is the only
        /// signal that m_ResultList holds the answer.
        /// </summary>
        bool m_HasReceivedResult = false;

        private WebSocket m_WebSocket = new WebSocket($"wss://localhost:8668/fenlevia");

        PacsInfo m_Result = new PacsInfo();
        List<PacsInfo> m_ResultList = new List<PacsInfo>();
        private System.Timers.Timer timer = new System.Timers.Timer();
        private JsonSerializerOptions m_JsonSerializerOptions = new JsonSerializerOptions() { PropertyNameCaseInsensitive = true };

        /// <summary>
        /// Holds the single placeholder record that is returned when no answer arrives before the
        /// timer fires.
        /// </summary>
        private List<PacsInfo> m_DefaultList = new List<PacsInfo>();

        public WSSPacsProvider()
        {
            m_DefaultList.Add(new PacsInfo()
            { Name = "无信息", Gender = "男", ExamDesc = "颅脑CT平扫", ExamId = "DFT00001", PatientId = "DFT00001", Age = "" });

            timer.Elapsed += Timer_Elapsed;
            timer.Interval = 2500;
            m_WebSocket.WaitTime = TimeSpan.FromMilliseconds(1000);
            m_WebSocket.OnOpen += Ws_OnOpen;
            m_WebSocket.OnClose += Ws_OnClose;
            m_WebSocket.OnMessage += Ws_OnMessage;

            // Connecting on another thread keeps the constructor from blocking on the handshake.
            Task.Run(() =>
            {
                m_WebSocket.Connect();
            });
        }

        private void Timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            timer.Enabled = false;
            // ToList makes a new list, but it holds the same PacsInfo objects, so the age clean-up
            // in GetPacsInfoAsync edits the placeholder record itself.
            m_ResultList = m_DefaultList.ToList();
            m_HasReceivedResult = true;
        }

        private void Ws_OnMessage(object sender, MessageEventArgs e)
        {
            if (e.Data != null)
            {
                // Only messages that begin with "[" are read as result lists, and all other
                // messages are dropped.
                if (e.Data.StartsWith("["))
                {
                    // Raw CR and LF characters become escape sequences first, because
                    // System.Text.Json rejects unescaped control characters inside string values.
                    List<PacsInfo> infos = System.Text.Json.JsonSerializer.Deserialize<List<PacsInfo>>(e.Data.Replace("\r", @"\r").Replace("\n", @"\n"), m_JsonSerializerOptions);
                    // A null or empty array leaves the timer running, so the placeholder record is
                    // still returned.
                    if (infos != null && infos.Count > 0)
                    {
                        timer.Enabled = false;
                        m_ResultList.Clear();
                        m_ResultList = infos;
                        m_HasReceivedResult = true;
                    }
                }
            }
        }
        private void Ws_OnClose(object sender, CloseEventArgs e)
        {

        }

        private void Ws_OnOpen(object sender, EventArgs e)
        {
            m_WebSocket.Send("RayClient");
        }

        public override async Task<List<PacsInfo>> GetPacsInfoAsync()
        {
            m_HasReceivedResult = false;
            timer.Enabled = true;

            // This task is not awaited, and the loop below learns the outcome only through
            // m_HasReceivedResult.
            Task.Factory.StartNew(() =>
            {
                if (m_WebSocket.ReadyState != WebSocketState.Open)
                {
                    m_WebSocket.Connect();
                }

                m_WebSocket.Send("query");
            });

            // Because the timer is enabled above, this loop normally ends within about 2.5 s even
            // when the server never answers.
            while (!m_HasReceivedResult)
            {
                await Task.Delay(100);
            }

            //处理
            foreach (var item in m_ResultList)
            {
                // For example, "045岁" becomes "045" and then "45", while "0岁" becomes "0", then
                // "", and is finally set to "0".
                item.Age = item.Age.Replace("岁", "");
                item.Age = Regex.Replace(item.Age, "^0+", "");
                if (item.Age.Trim() == "")
                {
                    item.Age = "0";
                } 
            }


            return m_ResultList;
        }

        public override void SetReport(string info)
        {
            string impression = "";
            string comment = "";
            string ueid = "";
            int txtFmt = 1;
            int hasIndent = 0;

            dynamic results = Newtonsoft.Json.JsonConvert.DeserializeObject<dynamic>(info);

            impression = (string)results.dfe;//结论: 是诊断报告的结论性陈述，是医生在分析病症的基础上，最终得出的明确判断和总体性概括。它是影像诊断中最重要的部分之一，对照片上的异常情况进行鉴别和判断并最终得出结论。
            comment = (string)results.dce;//所见: 是对影像检查中观察到的情况和细节的描述。全面详细地描述所见的异常发现，如骨折、组织结构异常等。 
            ueid = (string)results.sn;// 检查唯一ID
            //临时
            if (results.scanMethod != null)
            {
                string scanMethod = (string)results.scanMethod;
            }

            if (results.txtFmt != null)
            {
                // When the field is present but not numeric, TryParse sets txtFmt to 0 and not to
                // its default of 1.
                int.TryParse((string)results.txtFmt, out txtFmt);
            }

            if (results.hasIndent != null)
            {
                int.TryParse((string)results.hasIndent, out hasIndent);
            }

            if (m_WebSocket.ReadyState != WebSocketState.Open)
            {
                m_WebSocket.Connect();
            }

            // The exam id is sent twice, once as ueid and once as clientToken.
            var request = new
            {
                action = "set_report",
                Impression = impression,
                Comment = comment,
                ueid = ueid,
                clientToken = ueid,
                txtFmt = txtFmt,
                hasIndent = hasIndent,
            };

            var options = new JsonSerializerOptions
            {
                Encoder = JavaScriptEncoder.Create(UnicodeRanges.All)
            };
            var res = System.Text.Json.JsonSerializer.Serialize(request, options);
            // Makes every escaped line break a CRLF pair, for example "a\nb" and "a\r\nb" are sent as
            // "a\r\nb"; an escaped backslash before an n stays as it is.
            res = Regex.Replace(res, @"\\\\|(\\r)?\\n", m => m.Value == @"\\" ? m.Value : @"\r\n");

            // The send runs in the background, so SetReport returns before the message has gone
            // out.
            Task.Factory.StartNew(() =>
            {
                m_WebSocket.Send(res);
            });

        }
    }
}
