/*
 * TransDataResult pairs resultCode and resultMsg with an object-typed data that readers must cast;
 * TransData has no members.
 */
namespace CashRegisterApp.Common.TransData
{
    public class TransData
    {
    }

    public class TransDataResult
    {
        public string resultCode { set; get; }
        public string resultMsg { set; get; }
        public object data { set; get; }
    }
}
