/*
 * Gives the number of decimal places of a seconds value, from 0 (whole seconds) to 7. Several
 * aliases share each value, so they compare equal and convert to the same integer, and calling
 * ToString on such a value may return any one of its aliases.
 */
namespace BRARETEC.SportTime
{
    public enum Precision
    {
        s            = 0,
        second       = 0,
        p1_1         = 0,

        t            = 1,
        tenth        = 1,
        decisecond   = 1,
        p1_10        = 1,

        h            = 2,
        hundreth     = 2,
        centisecond  = 2,
        p1_100       = 2,

        th           = 3,
        thousandth   = 3,
        millisecond  = 3,
        ms           = 3,
        p1_1000      = 3,

        tenthousandth = 4,
        p1_10000      = 4,

        p1_100000     = 5,

        p1_1000000   = 6,

        p1_10000000  = 7
    }
}
