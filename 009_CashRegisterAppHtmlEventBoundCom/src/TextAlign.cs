/*
 * Three alignment choices, numbered 0, 1 and 2 by default.
 */
namespace CashRegisterApp.HtmlEventBound.Components
{
    public enum TextAlign
    {
        LEFT,
        CENTER,
        RIGHT
    }
}
