/*
 * Fixed numeric codes for ethnic group; NotSet is zero, so an unassigned field reads as NotSet.
 */
namespace WP7XNASDK
{
    public enum EthnicGroup
    {
        NotSet = 0,
        Hispanic = 1,
        AfricanAmerican = 2,
        Asian = 3,
        Indian = 4,
        MiddleEastern = 5,
        NativeAmerican = 6,
        PacificIslander = 7,
        White = 8,
        Other = 9
    }
}
