/// <summary>
/// Echo cancellation switch; off is first, so the default value means off.
/// </summary>
public enum EchoCancellation {off, on}
