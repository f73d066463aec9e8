namespace CashRegisterApp.PrintModelService.Components
{
    /// <summary>
    /// Horizontal placement of a line of text on a printout.
    /// </summary>
    public enum PrintTextAlign
    {
        /// <summary>
        /// Text starts at the left edge.
        /// </summary>
        Left,
        Center,
        /// <summary>
        /// Text ends at the right edge.
        /// </summary>
        Right
    }
}
