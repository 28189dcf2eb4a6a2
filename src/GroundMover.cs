using UnityEngine;

public class GroundMover : MonoBehaviour
{
    [Header("Avoidance Settings")]
    public float detectionRadius = 1.5f; // The "Whisker" length
    public float bodyRadius = 0.3f;      // Size of the unit for raycasts
    public LayerMask obstacleLayer;      // Layers to avoid (Terrain, Base)
    public LayerMask ignoreLayer;        // Layers to IGNORE (Tether, other Enemies)

    // Artificial angles to 'feel' around corners
    private readonly float[] _rayAngles = { 0, 20, -20, 45, -45, 70, -70, 90, -90, 110, -110, 135, -135 };

    /// <summary>
    /// Evaluates target and returns the best direction to move immediately.
    /// EnemyUnit uses this result to move its Rigidbody.
    /// </summary>
    public Vector2 GetSmartDirection(Vector2 targetPos)
    {
        Vector2 currentPos = transform.position;
        Vector2 toTarget = (targetPos - currentPos).normalized;
        
        // Cast rays in all directions to find a clear path
        foreach (float angle in _rayAngles)
        {
            Vector2 dir = Quaternion.Euler(0, 0, angle) * toTarget;
            if (IsPathFree(currentPos, dir))
            {
                Debug.DrawRay(currentPos, dir * detectionRadius, Color.green);
                return dir;
            }
        }

        // If no path found, fallback to direct direction (pushes against wall)
        return toTarget;
    }

    private bool IsPathFree(Vector2 origin, Vector2 dir)
    {
        // Combine layers: include obstacles, exclude specific ignore layers
        int finalMask = obstacleLayer.value & ~ignoreLayer.value;
        
        // The circle cast checks a corridor as wide as the body, not a thin line, over
        // detectionRadius.
        RaycastHit2D hit = Physics2D.CircleCast(origin, bodyRadius, dir, detectionRadius, finalMask);
        return hit.collider == null; // True if the "body path" is clear
    }
}
