/*
 * A serializable wave entry holding a name, its enemy groups and the pause before the next wave.
 */
using System.Collections.Generic;
using UnityEngine;
using Core;

[System.Serializable]
public class WaveData
{
    public string waveName = "Wave";
    public List<EnemyGroup> enemyGroups;

    [Tooltip("Время отдыха после завершения волны перед следующей")]
    public float timeAfterWave = 3.0f;
}
