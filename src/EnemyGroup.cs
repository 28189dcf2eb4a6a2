using UnityEngine;

/// <summary>
/// One batch of a wave: count enemies of one prefab, spawnInterval seconds apart, after
/// startDelay seconds.
/// </summary>
[System.Serializable]
public class EnemyGroup
{
    public GameObject enemyPrefab;
    public int count = 1;
    public float spawnInterval = 1f;
    public float startDelay;
}
