/*
 * An operator of the formula language as the parser sees it: its symbol, how tightly it binds and
 * which way it groups.
 */
using Jalmebex.Mee.Enums;

namespace Jalmebex.Mee.Interfaces
{
    public interface IMeeOperator
    {
        string Op { get; }
        int Precedence { get; }
        Association Association { get; }
    }
}
