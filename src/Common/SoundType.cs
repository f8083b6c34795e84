/// <summary>
/// The sounds a SoundClipLookup maps to clips, chosen in the inspector; the code names none of
/// them.
/// </summary>
public enum SoundType
{
}
