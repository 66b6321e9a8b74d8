/*
 * Political affiliation codes with fixed values; NotSet is zero, the default.
 */
namespace WP7XNASDK
{
    public enum PoliticalAffiliation
    {
        NotSet = 0,
        Republican = 1,
        Democrat = 2,
        Conservative = 3,
        Moderate = 4,
        Liberal = 5,
        Independent = 6,
        Other = 7
    }
}
