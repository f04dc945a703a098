/*
 * Chooses whether the digits dropped from a time round it up or are truncated.
 */
namespace BRARETEC.SportTime
{
    public enum Rounding
    {
        RoundUp,
        Truncate
    }
}
