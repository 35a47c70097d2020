using System.Collections.Generic;
using System.Threading.Tasks;

namespace FenleVia.ICommunication
{
    /// <summary>
    /// PACS 驱动：读取检查信息，回写报告。
    /// </summary>
    public abstract class DataProviderBase
    {
        /// <summary>
        /// 不读取 PACS 的驱动返回与其他驱动相同的占位检查，报告窗口照常打开。
        /// </summary>
        public virtual Task<List<PacsInfo>> GetPacsInfoAsync()
        {
            // Always exactly one entry with fixed values and an empty Age. Drivers that read PACS
            // override this.
            return Task.FromResult(new List<PacsInfo>
            {
                new PacsInfo { Name = "无信息", Gender = "男", ExamDesc = "颅脑CT平扫", ExamId = "DFT00001", PatientId = "DFT00001", Age = "" }
            });
        }

        /// <summary>
        /// Every driver must implement writing the report back.
        /// </summary>
        public abstract void SetReport(string info);
    }
}
