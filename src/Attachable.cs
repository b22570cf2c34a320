/*
 * Abstract component that caches its required sibling GameUnit in Awake and carries a PlayerItem
 * reference.
 */
using UnityEngine;

[RequireComponent(typeof(GameUnit))]
public abstract class Attachable : TNBehaviour
{
    [System.NonSerialized] public PlayerItem item;
    [System.NonSerialized] protected GameUnit mUnit;

    public GameUnit unit { get { return mUnit; } }

    protected virtual void Awake() { mUnit = GetComponent<GameUnit>(); }
}
