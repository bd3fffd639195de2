/*
 * Says which way a chain of operators of equal precedence groups: Left makes a - b - c mean
 * (a - b) - c, Right makes a ^ b ^ c mean a ^ (b ^ c).
 */
namespace Jalmebex.Mee.Enums
{
    public enum Association
    {
        Left,
        Right
    }
}
