/*
 * Defines three text alignments; the lowercase and textAlign names are aliases with identical
 * values.
 */
namespace CashRegisterApp.PrintModelService.Components
{
    public enum PrintTextAlign
    {
        /// <summary>
        /// Left is 0, so an unset alignment field defaults to left.
        /// </summary>
        Left,
        Center,
        Right,
        // 009 的写法
        left = Left, center = Center, right = Right,
        textAlignLeft = Left, textAlignCenter = Center
    }
}
