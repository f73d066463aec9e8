/*
 * Base request type; each derived constructor sets action to name its operation.
 */
using System.Xml.Serialization;

namespace CashRegisterApp.Common.TransData.MealCluster.ReqAndRspDatas
{
    public class ReqBase
    {
        public string action { get; set; }
    }
}
