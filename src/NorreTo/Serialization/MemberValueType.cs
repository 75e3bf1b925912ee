/*
 * Member value kinds numbered from one; zero matches no member.
 */
namespace NorreTo.Serialization
{
    public enum MemberValueType
    {
        Object = 1,
        Array = 2,
        Primitive = 3
    }
}
