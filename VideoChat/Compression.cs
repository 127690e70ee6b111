/// <summary>
/// Two compression levels, with low first and as the default zero value.
/// </summary>
public enum Compression {low, high}
