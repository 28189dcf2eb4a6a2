using UnityEngine;

/// <summary>
/// The spawn points of one stage. A struct, so a lookup that finds no stage gives null
/// spawnPoints instead of throwing.
/// </summary>
[System.Serializable]
public struct StageSpawnGroup
{
    public StageConfig stage;
    public Transform[] spawnPoints;
}
