/*
 * The numbers 0 to 12 are each used once, out of line order; reorder the lines freely, but never
 * renumber.
 */
namespace Beltato.Hub
{
    public enum ColorSchemeID
    {
        MAIN_BACKGROUND = 0,
        MAIN_OUTLINE = 1,
        MAIN_TEXT = 2,
        MAIN_BUTTON_TEXT = 9,
        SECONDARY_BACKGROUND = 6,
        SECONDARY_OUTLINE = 8,
        SECONDARY_TEXT = 5,
        SECONDARY_FADED_TEXT = 7,
        GREEN_TEXT = 3,
        LOCKED_TEXT = 4,
        HEADER = 10,
        ALT_TEXT = 11,
        SUBSCRIPTION_BT_TEXT = 12
    }
}
