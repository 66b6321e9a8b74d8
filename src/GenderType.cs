/*
 * Gender codes; Unknown (three) is a separate value from NotSet (zero, the default).
 */
namespace WP7XNASDK
{
    public enum GenderType
    {
        NotSet = 0,
        Male = 1,
        Female = 2,
        Unknown = 3
    }
}
