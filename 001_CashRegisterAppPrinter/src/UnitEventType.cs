namespace CashRegisterAppPrinter
{
    /// <summary>
    /// What a template row (UCPrintUnit) reports to the editor: Actived selects the row, Add
    /// inserts a custom text after it, Hide and Show switch it off and on the paper, Update
    /// changes its text.
    /// </summary>
    public enum UnitEventType
    {
        Actived,
        Add,
        Hide,
        Show,
        Update
    }
}
