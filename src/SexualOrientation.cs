/*
 * Orientation codes with explicit values; zero means NotSet, the enum's default.
 */
namespace WP7XNASDK
{
    public enum SexualOrientation
    {
        NotSet = 0,
        Straight = 1,
        NotSure = 2,
        Bisexual = 3,
        Gay = 4
    }
}
