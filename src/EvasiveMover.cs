using UnityEngine;

public class EvasiveMover : MonoBehaviour
{
    [Header("Evasive Settings")]
    public float waveFrequency = 5f; // Speed of wiggles
    public float waveMagnitude = 1f; // Strength of wiggles

    /// <summary>
    /// Applies a wave lateral offset to the direction and returns it.
    /// EnemyUnit uses this to steer its Rigidbody dynamically.
    /// </summary>
    public Vector2 ApplyEvadeOffset(Vector2 baseDirection)
    {
        // A zero direction stays zero, so a unit with nowhere to go does not start wiggling.
        if (baseDirection == Vector2.zero) return Vector2.zero;

        // Calculate perpendicular vector for lateral movement (wiggling)
        Vector2 perpendicular = new Vector2(-baseDirection.y, baseDirection.x);
        
        // Add simple sine wave offset to the direction
        float wave = Mathf.Sin(Time.time * waveFrequency) * waveMagnitude;
        return (baseDirection + (perpendicular * wave)).normalized;
    }
}
