/// <summary>
/// Four video quality levels in rising order, low through super, numbered zero to three.
/// </summary>
public enum VideoQuality { low, mid, high, super}
