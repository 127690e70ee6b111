/*
 * Three speaker choices; Remote is value zero and the default, not None.
 */
using UnityEngine;

public enum Speaker {Remote, Local, None}
