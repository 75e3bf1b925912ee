/*
 * Wraps an int result code so that a default-initialized value reads as undefined, with
 * int.MinValue standing for undefined in both conversion directions.
 */
namespace MatchWords.Client;

public struct ErrorCode
{
    public static readonly ErrorCode Undefined = int.MinValue;
    public static readonly ErrorCode Success = 0;

    private readonly bool IsDefined;
    private readonly int Value;

    private ErrorCode(int value)
    {
        Value = value;
        IsDefined = true;
    }

    public static implicit operator ErrorCode(int value)
    {
        // Mapping int.MinValue to default makes Undefined and an unset ErrorCode the same value.
        if (value == int.MinValue)
        {
            return default;
        }
        return new ErrorCode(value);
    }

    public static implicit operator int(ErrorCode result)
    {
        if (!result.IsDefined)
        {
            return int.MinValue;
        }
        return result.Value;
    }
}
