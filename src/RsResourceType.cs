/// <summary>
/// Eight members take implicit values 0 through 7 in declaration order, matching their trailing
/// comments.
/// </summary>
public enum RsResourceType
{
    NONE,              // 0
    ASSET_BUNDLE,      // 1
    IMAGE,             // 2
    MOVIE,             // 3
    TEXT_ASSET,        // 4
    AUDIO,             // 5
    NONSTREAMING_AUDIO,// 6
    XML                // 7
}
