/*
 * Fixed numeric codes for education level; NotSet is zero, the enum's default value.
 */
namespace WP7XNASDK
{
    public enum EducationLevel
    {
        NotSet = 0,
        HighSchool = 1,
        SomeCollege = 2,
        Associate = 3,
        Bachelor = 4,
        Masters = 5
    }
}
