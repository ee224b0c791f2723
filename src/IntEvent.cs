using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// A concrete subclass, so that an int event can be shown and serialized in the Inspector.
/// </summary>
public class IntEvent : UnityEvent<int> {}
