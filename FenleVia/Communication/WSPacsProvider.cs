/*
 * Fetches a list of PacsInfo records from a local WebSocket service, with a placeholder list as
 * the fallback. GetPacsInfoAsync sends "query", then polls a shared flag that either Ws_OnMessage
 * or the 1500 ms timer sets. Whichever sets the flag first decides what m_ResultList holds when
 * the method returns. SetReport reads fields from a JSON string and sends them as a set_report
 * message.
 */
using FenleVia.ICommunication;
using FenleVia.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using WebSocketSharp;

namespace FenleVia.Communication
{
    public class WSPacsProvider : DataProviderBase
    {
        /// <summary>
        /// Cleared by GetPacsInfoAsync before each query and set by whichever of the reply handler
        /// or the timer fires first; the polling loop waits on it.
        /// </summary>
        private bool m_HasReceivedResult;
        private WebSocket m_WebSocket = new WebSocket("ws://localhost:8666/fenlevia");
        private PacsInfo m_Result = new PacsInfo();
        private List<PacsInfo> m_ResultList = new List<PacsInfo>();
        /// <summary>
        /// The timeout for a query: if no usable reply arrives within 1500 ms, Timer_Elapsed
        /// supplies m_DefaultList instead.
        /// </summary>
        private System.Timers.Timer timer = new System.Timers.Timer();
        private JsonSerializerOptions m_JsonSerializerOptions = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
        private List<PacsInfo> m_DefaultList = new List<PacsInfo>();

        public WSPacsProvider()
        {
            m_DefaultList.Add(new PacsInfo
            {
                Name = "无信息",
                Gender = "男",
                ExamDesc = "颅脑CT平扫",
                ExamId = "DFT00001",
                PatientId = "DFT00001",
                Age = ""
            });
            timer.Elapsed += Timer_Elapsed;
            timer.Interval = 1500;
            m_WebSocket.WaitTime = TimeSpan.FromMilliseconds(1000);
            m_WebSocket.OnOpen += Ws_OnOpen;
            m_WebSocket.OnClose += Ws_OnClose;
            m_WebSocket.OnMessage += Ws_OnMessage;
            // Connects on a background task so the constructor returns without waiting for the
            // socket.
            Task.Run(() =>
            {
                m_WebSocket.Connect();
            });
        }

        private void Timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            timer.Enabled = false;
            // ToList hands back a new list, so a caller that changes the result does not change
            // m_DefaultList.
            m_ResultList = m_DefaultList.ToList();
            m_HasReceivedResult = true;
        }

        private void Ws_OnMessage(object sender, MessageEventArgs e)
        {
            // Only text that starts with "[" is parsed. Other messages and empty arrays are
            // ignored, so the timer can still fire and supply the defaults.
            if (e.Data != null && e.Data.StartsWith("["))
            {
                List<PacsInfo> rev_result = JsonSerializer.Deserialize<List<PacsInfo>>(e.Data, m_JsonSerializerOptions);
                if (rev_result != null && rev_result.Count > 0)
                {
                    // The timer is stopped first so it cannot later replace the server's list with
                    // the defaults.
                    timer.Enabled = false;
                    m_ResultList = rev_result;
                    m_HasReceivedResult = true;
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
            // Clearing the flag before starting the timer means a result left from an earlier call
            // cannot end this wait early.
            m_HasReceivedResult = false;
            timer.Enabled = true;
            Task.Factory.StartNew(() =>
            {
                if (m_WebSocket.ReadyState != WebSocketState.Open)
                {
                    m_WebSocket.Connect();
                }
                this.m_WebSocket.Send("query");
            });
            // Checks every 100 ms. With no reply, this returns the single placeholder record after
            // about 1.5 s.
            while (!m_HasReceivedResult)
            {
                await Task.Delay(100);
            }
            return m_ResultList;
        }

        public override void SetReport(string info)
        {
            string dfe = "";
            string dce = "";
            string sn = "";
            int txtFmt = 1;
            int hasIndent = 0;

            dynamic data= Newtonsoft.Json.JsonConvert.DeserializeObject<dynamic>(info);
            dfe = (string)data.dfe;
            dce = (string)data.dce;
            sn = (string)data.sn;
            // When the key is absent, txtFmt stays 1 and hasIndent stays 0.
            if (data.txtFmt!=null)
            {
                int.TryParse((string)data.txtFmt, out txtFmt);
            }

            if (data.hasIndent!=null)
            {
                int.TryParse((string)data.hasIndent, out hasIndent);
            }


            if (m_WebSocket.ReadyState != WebSocketState.Open)
            {
                m_WebSocket.Connect();
            }

            // Only dfe, dce and sn are sent, under the service's keys samples_pid, order_id and
            // status; txtFmt and hasIndent are parsed but not included.
            var message = new { type = "set_report", samples_pid = dfe, order_id = dce, status = sn };
            // The send runs on a background task, so SetReport returns without waiting for it.
            Task.Factory.StartNew(() =>
            {


                this.m_WebSocket.Send(JsonSerializer.Serialize(message));
            });
        }
    }
}
