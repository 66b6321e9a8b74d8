/*
 * Marital status codes with explicit values; NotSet is zero, the enum's default.
 */
namespace WP7XNASDK
{
    public enum MaritalStatus
    {
        NotSet = 0,
        Single = 1,
        Married = 2,
        Divorced = 3,
        Engaged = 4,
        Relationship = 5,
        Swinger = 6
    }
}
