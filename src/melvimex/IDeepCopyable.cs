/*
 * Marker interface with no members; implementing it only tags a type.
 */
namespace melvimex
{
    public interface IDeepCopyable
    {
    }
}
