/*
 * Cut-slip template data as two string lists, each starting empty rather than null.
 */
using System.Collections.Generic;

namespace CashRegisterApp.Common.Entity
{
    /// <summary>
    /// 切小票模板数据
    /// </summary>
    public class CutSlipTemplateDto
    {
        public List<string> list { get; set; } = new List<string>();

        public List<string> typeList { get; set; } = new List<string>();
    }
}
