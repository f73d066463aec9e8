/*
 * One item inside a package line. Raw state lives in public fields (_goodsok, _goodswait,
 * _goodsurge, _wakeup), and dishHasFinish and dishHasHurried derive string codes from them on
 * every read. Their setters discard whatever is assigned, so to change a code you must change the
 * fields.
 */
namespace CashRegisterApp.MealClusterService.Components.TransData
{
    public class PkgOptionGoods
    {
        public string _remarks;
        public bool _goodsok;
        public bool _goodswait;
        public int _goodsurge;
        public bool _wakeup;
        public string dishFinishTm;

        public string dishHasFinish
        {
            // _goodsok true gives "1", false gives "0".
            get { return _goodsok ? "1" : "0"; }
            set { }
        }

        public string dishHasHurried
        {
            // Checks in a fixed order and returns at the first match: waiting gives "2", an urge
            // count above zero gives "1", wakeup gives "4", and otherwise "0". Example: _goodswait
            // false, _goodsurge 3 and _wakeup true give "1", because the urge check comes before
            // wakeup; a negative count counts as no urge.
            get
            {
                if (_goodswait)
                    return "2";
                if (_goodsurge > 0)
                    return "1";
                if (_wakeup)
                    return "4";
                return "0";
            }
            set { }
        }

        public string goodsId { set; get; }
        public string goodsPkgeRelateId { set; get; }
        /// <summary>
        /// An int, while goodsPrice and cashierDisPrice are strings.
        /// </summary>
        public int pkgGoodsExtraPrice { set; get; }
        public string pkgGoodsCopies { set; get; }
        public OptionSpec[] optionSpecList { set; get; }
        public string thirdDetailNo { set; get; }
        public string sendThirdDetailNo { set; get; }
        public string detailNo { set; get; }
        public string goodsNumber { set; get; }
        public string completeCount { set; get; }
        public string packageNumber { set; get; }
        public string replaced { set; get; }
        public string specGoodsName { set; get; }
        public string goodsUnit { set; get; }
        public string stockZhUnit { set; get; }
        public string dishCrtTm { set; get; }
        public string dishHurriedTm { set; get; }
        public string dishServedTm { set; get; }
        public string dishTransferTm { set; get; }
        public string dishState { set; get; }
        public string id { set; get; }
        public string name { set; get; }
        public string goodsName { set; get; }
        public string goodsPrice { set; get; }
        public string cashierDisPrice { set; get; }
        public string markPrint { set; get; }
        public string packageDishMemo { set; get; }
        public string tmSerialNo { set; get; }
        public string detailCallTm { set; get; } = "";
    }
}
