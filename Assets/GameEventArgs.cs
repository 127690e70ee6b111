/*
 * Event data passed by GameEventManager; a received punch carries its x and y in it.
 */
using System;

public class GameEventArgs : EventArgs
{
    public float X;
    public float Y;
}
