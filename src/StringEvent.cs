using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// A concrete subclass, so that a string event can be shown and serialized in the Inspector.
/// </summary>
public class StringEvent : UnityEvent<string> {}
