/*
 * Base response type whose constructor presets success: resultCode 0000, four digits unlike the
 * KDS envelopes' 000000, and resultMsg 成功.
 */
using System.Xml.Serialization;

namespace CashRegisterApp.Common.TransData.MealCluster.ReqAndRspDatas
{
    public class RspBase
    {
        public RspBase()
        {
            this.resultCode = "0000";
            this.resultMsg = "成功";
        }

        public string resultCode { get; set; }

        public string resultMsg { get; set; }
    }
}
