using UnityEngine;

/// <summary>
/// Anything that takes damage: colonies and enemies. source is the GameObject that dealt it.
/// </summary>
public interface IDamageable
{
    void TakeDamage(float amount, GameObject source = null);
}
