using UnityEngine;

namespace Core.Events
{
    // Gameplay events raised through EventBus<T>.

    public struct BiomassChangedEvent
    {
        public int CurrentValue { get; }
        public int Delta { get; }

        public BiomassChangedEvent(int current, int delta)
        {
            CurrentValue = current;
            Delta = delta;
        }
    }

    public struct NotEnoughBiomassEvent
    {
    }

    public struct ColonyCountChangedEvent
    {
        public int Count { get; }

        public ColonyCountChangedEvent(int count)
        {
            Count = count;
        }
    }

    public struct StageStartedEvent
    {
        /// <summary>1-based.</summary>
        public int StageNumber { get; }
        public StageConfig Config { get; }

        public StageStartedEvent(int stageNumber, StageConfig config)
        {
            StageNumber = stageNumber;
            Config = config;
        }
    }

    public struct WaveChangedEvent
    {
        /// <summary>1-based.</summary>
        public int CurrentWave { get; }
        public int TotalWaves { get; }

        public WaveChangedEvent(int current, int total)
        {
            CurrentWave = current;
            TotalWaves = total;
        }
    }

    public struct GameOverEvent
    {
        public bool IsVictory { get; }

        public GameOverEvent(bool isVictory)
        {
            IsVictory = isVictory;
        }
    }

    public struct MotherColonyDiedEvent
    {
        public Vector3 Position { get; }

        public MotherColonyDiedEvent(Vector3 position)
        {
            Position = position;
        }
    }

    public struct MotherExplosionFinishedEvent
    {
    }

    public struct DamageTakenEvent
    {
        public Vector3 position;
        public float amount;
        /// <summary>True when a colony was hit, false for an enemy.</summary>
        public bool isColony;
        /// <summary>Instance ID of the damaged GameObject.</summary>
        public int targetId;

        public DamageTakenEvent(Vector3 position, float amount, bool isColonyTarget, int targetId)
        {
            this.position = position;
            this.amount = amount;
            isColony = isColonyTarget;
            this.targetId = targetId;
        }
    }

    public struct EnemyDiedEvent
    {
        public Vector3 Position { get; }
        public float MaxHealth { get; }

        public EnemyDiedEvent(Vector3 position, float maxHealth)
        {
            Position = position;
            MaxHealth = maxHealth;
        }
    }

    public struct MutationPurchasedEvent
    {
        public string MutationId { get; }

        public MutationPurchasedEvent(string mutationId)
        {
            MutationId = mutationId;
        }
    }

    /// <summary>A stat upgrade was bought.</summary>
    public struct UpgradeAppliedEvent
    {
    }

    public struct TutorialCompletedEvent
    {
    }
}
