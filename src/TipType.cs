/*
 * Message kinds for UI_MessageBox; Warm selects the warning caption.
 */
namespace ZenviNo
{
    public enum TipType
    {
        Warm
    }
}
