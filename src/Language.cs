/// <summary>
/// Supported text languages; Invalid is -1, so English starts at zero.
/// </summary>
public enum Language
{
    Invalid = -1,

    English = 0,
    Spanish,
    Japanese
}
