/*
 * Holds the player's biomass as one integer and reports every change through BiomassChangedEvent
 * with the new total and the signed delta. Start sets the configured starting amount. After the
 * first TutorialCompletedEvent, a one-second loop adds income from the colony count and one
 * mutation. Other code adds biomass directly or calls TrySpendBiomass, which either deducts the
 * cost or raises the not-enough event and an optional sound.
 */
using Core.Audio;
using Core.Events;
using Cysharp.Threading.Tasks;
using System.Threading;
using UnityEngine;

public class BiomassManager : MonoBehaviour
{
    public static BiomassManager Instance { get; private set; }

    [SerializeField] private GameConfig _config;

    private int _currentBiomass;
    private CancellationTokenSource _passiveIncomeCTS;
    private IEventBinding<TutorialCompletedEvent> _tutorialBinding;

    public int CurrentBiomass => _currentBiomass;

    private void Awake()
    {
        // A second instance removes only its own component, not its GameObject, and leaves the
        // existing Instance in place.
        if (Instance != null && Instance != this)
        {
            Destroy(this);
            return;
        }
        Instance = this;
    }

    private void Start()
    {
        // Raises a change event with a delta of 0, so listeners can show the starting value.
        SetBiomass(_config.startingBiomass);
    }
    
    private void OnEnable()
    {
        _tutorialBinding = EventBus<TutorialCompletedEvent>.Bind(OnTutorialCompleted);
    }

    private void OnDisable()
    {
        _tutorialBinding?.Unbind();
        _tutorialBinding = null;
    }

    private void OnDestroy()
    {
        // Cancelling the token stops the pending one-second delay, so the income loop ends with
        // the object.
        _passiveIncomeCTS?.Cancel();
        _passiveIncomeCTS?.Dispose();
    }

    private void StartPassiveIncome()
    {
        _passiveIncomeCTS = new CancellationTokenSource();
        PassiveIncomeLoop(_passiveIncomeCTS.Token).Forget();
    }

    private void OnTutorialCompleted(TutorialCompletedEvent evt)
    {
        // The token source doubles as a started flag, so a repeated tutorial event never starts a
        // second loop.
        if (_passiveIncomeCTS != null) return;
        StartPassiveIncome();
    }

    private async UniTaskVoid PassiveIncomeLoop(CancellationToken token)
    {
        while (!token.IsCancellationRequested)
        {
            await UniTask.Delay(1000, cancellationToken: token);

            // Example: three colonies plus the photosynthesis mutation give 3 + 2 = 5 biomass each
            // second; with no colonies and no mutation nothing is added and no event is raised.
            int income = 0;

            if (ColonyManager.Instance != null)
            {
                income += ColonyManager.Instance.ColonyCount;
            }

            if (MutationManager.Instance != null && MutationManager.Instance.HasMutation("mutation.photosynthesis"))
            {
                income += 2;
            }

            if (income > 0)
            {
                AddBiomass(income);
            }
        }
    }

    /// <summary>
    /// There is no range check, so a negative amount lowers the total.
    /// </summary>
    public void AddBiomass(int amount)
    {
        _currentBiomass += amount;
        EventBus<BiomassChangedEvent>.Raise(new BiomassChangedEvent(_currentBiomass, amount));
    }

    public bool HasEnough(int amount)
    {
        return _currentBiomass >= amount;
    }

    public bool TrySpendBiomass(int amount)
    {
        // Spending the exact balance is allowed and leaves 0; the event carries the negated amount
        // as its delta.
        if (_currentBiomass >= amount)
        {
            _currentBiomass -= amount;
            EventBus<BiomassChangedEvent>.Raise(new BiomassChangedEvent(_currentBiomass, -amount));
            return true;
        }
        
        EventBus<NotEnoughBiomassEvent>.Raise(new NotEnoughBiomassEvent());

        if (_config != null && _config.notEnoughBiomassSound != null)
        {
            EventBus<PlaySFXEvent>.Raise(new PlaySFXEvent(_config.notEnoughBiomassSound, null, _config.notEnoughBiomassVolume));
        }

        return false;
    }

    private void SetBiomass(int value)
    {
        _currentBiomass = value;
        EventBus<BiomassChangedEvent>.Raise(new BiomassChangedEvent(_currentBiomass, 0));
    }
}
