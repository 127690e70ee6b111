using System;
using System.Collections.Generic;

/// <summary>
/// Passes the game's events from whoever raises them to every handler subscribed to that type.
/// </summary>
public class GameEventManager
{
    public static readonly GameEventManager Instance = new GameEventManager();

    private readonly Dictionary<GameEventType, List<Action<object, GameEventArgs>>> _handlers = new Dictionary<GameEventType, List<Action<object, GameEventArgs>>>();

    public void Subscribe(GameEventType type, Action<object, GameEventArgs> handler)
    {
        if (!_handlers.ContainsKey(type))
        {
            _handlers[type] = new List<Action<object, GameEventArgs>>();
        }
        _handlers[type].Add(handler);
    }

    public void Unsubscribe(GameEventType type, Action<object, GameEventArgs> handler)
    {
        if (_handlers.ContainsKey(type))
        {
            _handlers[type].Remove(handler);
        }
    }

    public void RaiseEvent(GameEventType type, object sender, GameEventArgs args)
    {
        if (!_handlers.ContainsKey(type))
        {
            return;
        }
        // A handler may unsubscribe while the event runs, so the list is copied first.
        foreach (var handler in _handlers[type].ToArray())
        {
            handler(sender, args);
        }
    }
}
