/// <summary>
/// Two audio quality levels, with low first and as the default zero value.
/// </summary>
public enum AudioQuality { low, high}
