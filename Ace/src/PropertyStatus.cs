/*
 * Status values for a message property: Ok is zero, then Disabled and Invalid.
 */
namespace Ace
{
    public enum PropertyStatus : int
    {
        Ok          = 0,
        Disabled    = 1,
        Invalid     = 2,
    }
}
