/*
 * Holds the tunable data that gameplay scripts share as one asset: layer masks, prefabs, sound
 * clips with their volumes, tentacle stats, costs and spacing. Tentacles copy their stats from it
 * when they launch, and upgrade multipliers scale those copied values without replacing them.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "GameConfig", menuName = "Parasite/GameConfig")]
public class GameConfig : ScriptableObject
{
    /// <summary>
    /// Tentacles are despawned when they touch a collider on this mask. A new colony is refused if
    /// any collider on this mask lies within minColonySpacing of the target point.
    /// </summary>
    public LayerMask obstructionLayer;
    
    [Header("Combat Settings")]
    public LayerMask enemyLayer;
    
    [Header("Visual Effects (VFX)")]
    public GameObject tentacleImpactVFX;
    public GameObject enemyDeathVFX;

    [Header("Colony Prefabs")]
    public GameObject droneColonyPrefab; // Prefab for regular expansion drones

    [Header("VFX")]
    public GameObject colonyDeathVFX; // Flesh Colony death visual effect

    [Header("Mutation Prefabs")]
    public GameObject slimeProjectilePrefab;
    public GameObject colonyExplosionVFX; // Exploding Colony VFX
    [Header("Audio SFX")]
    public AudioClip tentacleShootSound;
    public AudioClip tentacleHitSound;
    public AudioClip enemyDeathSound;
    public AudioClip colonySpawnSound;
    public AudioClip colonyDeathSound;
    public AudioClip notEnoughBiomassSound;
    public AudioClip uiClickSound;
    public AudioClip upgradeBuySound;
    public AudioClip victorySound;
    public AudioClip defeatSound;
    public AudioClip mainMenuMusic; // Main menu background music pad
    
    [Header("Tentacle Stats")]
    public float tentacleSpeed = 20f;
    public float tentacleDamage = 10f;
    /// <summary>
    /// This is the maximum reach for both attack and expansion tentacles, scaled by the upgrade
    /// range multiplier. For example, 15 with a multiplier of 1.2 clamps targets to 18 units from
    /// the source.
    /// </summary>
    public float expandDistanceLimit = 15f;

    [Header("Economy")]
    public int startingBiomass = 50;
    public int tentacleCost = 2;
    public int newColonyBaseCost = 100;

    [Header("Upgrade Bases")]
    public int upgradeBaseDamage = 25;
    public int upgradeBaseSpeed = 20;
    public int upgradeBaseRange = 30;
    public int upgradeBaseWidth = 10;
    public int upgradeBaseHealth = 10;
    [Header("Building Rules")]
    public float minColonySpacing = 2f;

    [Header("Visuals")]
    public float tentacleWidth = 0.2f;
    public Color attackColor = Color.red;
    public Color expandColor = Color.green;
    
    public float autoShootRange = 5f; // Дальность стрельбы автоколонии
    public float autoShootDamage = 5f; // Урон от автоколонии

    public float lastGiftDamage = 500f; // Урон смертельного дара
    public float lastGiftRadius = 3f;   // Радиус взрыва того самого дара

    [Range(0f, 1f)] public float tentacleShootVolume = 0.6f;
    [Range(0f, 1f)] public float tentacleHitVolume = 0.6f;
    [Range(0f, 1f)] public float enemyDeathVolume = 0.6f;
    [Range(0f, 1f)] public float colonySpawnVolume = 0.6f;
    [Range(0f, 1f)] public float notEnoughBiomassVolume = 0.6f;
    [Range(0f, 1f)] public float uiClickVolume = 0.6f;
    [Range(0f, 1f)] public float upgradeBuyVolume = 0.6f;
    [Range(0f, 1f)] public float victoryVolume = 0.6f;
    [Range(0f, 1f)] public float defeatVolume = 0.6f;
    [Range(0f, 1f)] public float mainMenuMusicVolume = 0.5f;
}
