/*
 * Defines a three-way comparison result, where Before and After alias Less and Greater.
 */
using LunarBind;

namespace Lua.Bindings
{
    [LunarBindEnum("Comparison.Result")]
    internal enum CompareResult
    {
        Less = -1,
        Equal = 0,
        Greater = 1,
        Before = Less,
        After = Greater,
    }
}
