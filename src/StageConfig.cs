/*
 * A stage data asset holding the stage name, background prefab, music and volume, the main colony
 * prefab, and the ordered list of waves. GetWeakestEnemyReward scans every enemy group of every
 * wave for the smallest EnemyUnit biomassReward.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "NewStageConfig", menuName = "Parasite/Stage Config")]
public class StageConfig : ScriptableObject
{
    [Header("General")]
    public string stageName;
    public GameObject environmentPrefab; // Оставляем GameObject, т.к. это фон сцены (Parallax / Tilemaps)
    public AudioClip stageMusic;
    [SerializeField] private GameObject _colonyPrefab; // Prefab for Main Colony (Flesh Colony)
    public GameObject ColonyPrefab => _colonyPrefab;
    [Range(0f, 1f)] public float stageMusicVolume = 0.5f;

    [Header("Waves")]
    public List<WaveData> waves;

    /// <summary>
    /// Подсчитывает наименьшую награду за убийство врага в конфигурации.
    /// </summary>
    public int GetWeakestEnemyReward()
    {
        // int.MaxValue marks that nothing has been found yet. If no group has an EnemyUnit prefab,
        // the method returns 0, the same result as a null wave list.
        int weakest = int.MaxValue;
        if (waves == null) return 0;
        
        foreach (var wave in waves)
        {
            if (wave == null || wave.enemyGroups == null) continue;
            foreach (var group in wave.enemyGroups)
            {
                if (group.enemyPrefab == null) continue;
                EnemyUnit unit = group.enemyPrefab.GetComponent<EnemyUnit>();
                if (unit != null)
                {
                    // For example, groups rewarding 5, 3 and 8 give 3.
                    int reward = unit.biomassReward;
                    if (reward < weakest) 
                        weakest = reward;
                }
            }
        }
        
        return weakest == int.MaxValue ? 0 : weakest;
    }
}
