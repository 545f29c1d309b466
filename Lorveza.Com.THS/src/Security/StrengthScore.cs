/*
 * Ordered strength scale from None at 0 to VeryStrong at 6.
 */
namespace Lorveza.Com.THS.Security
{
    public enum StrengthScore
    {
        None = 0,
        Useless = 1,
        VeryWeak = 2,
        Weak = 3,
        Medium = 4,
        Strong = 5,
        VeryStrong = 6
    }
}
