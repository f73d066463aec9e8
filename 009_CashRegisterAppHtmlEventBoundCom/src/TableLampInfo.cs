/*
 * TableLampInfo holds an id and a lineValue string, both as settable properties.
 */
using System;

namespace CashRegisterApp.HtmlEventBound.Components
{
    public class TableLampInfo
    {
        public String id { set; get; }
        public String lineValue { set; get; }
    }
}
