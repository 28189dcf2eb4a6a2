/*
 * Drives the upgrade shop panel: it shows level and price for four stat upgrades (damage, speed,
 * range, health) and one mutation offer per slot reference, and turns off any buy button the
 * current biomass cannot cover. Buy buttons forward to UpgradeManager, and the event bus brings
 * the view back in sync: a biomass change runs UpdateUI, and an applied upgrade or purchased
 * mutation runs RefreshAll. Prices come from UpgradeManager.GetStatPrice with base values from
 * GameConfig, and the balance from BiomassManager, so both singletons must exist for the panel to
 * show live data. Entrance effects are two DOTween sequences held in fields; PrepareForEntrance
 * sets the start poses that PlayEntranceAnimation tweens away from, and KillAnimations ends either
 * sequence early.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Gameplay.Upgrades;
using Core.Events;
using UI;

public class UpgradeUIController : MonoBehaviour
{
    /// <summary>
    /// Set in Awake; if several controllers exist, the last one to run Awake wins and the others
    /// are only logged.
    /// </summary>
    public static UpgradeUIController Instance { get; private set; }

    /// <summary>
    /// Found in Awake on this object or else on the main panel, and looked up again lazily by
    /// SetInteractable if still missing.
    /// </summary>
    private CanvasGroup _mainCanvasGroup;


    [Header("References")]
    [SerializeField] private GameConfig config;

    [Header("Damage UI")]
    [SerializeField] private TextMeshProUGUI _damageLevelValueText;
    [SerializeField] private TextMeshProUGUI _damagePriceText;
    [SerializeField] private Button _damageBuyButton;

    [Header("Speed UI")]
    [SerializeField] private TextMeshProUGUI _speedLevelValueText;
    [SerializeField] private TextMeshProUGUI _speedPriceText;
    [SerializeField] private Button _speedBuyButton;

    [Header("Range UI")]
    [SerializeField] private TextMeshProUGUI _rangeLevelValueText;
    [SerializeField] private TextMeshProUGUI _rangePriceText;
    [SerializeField] private Button _rangeBuyButton;

    [Header("Health UI")]
    [SerializeField] private TextMeshProUGUI _healthLevelValueText;
    [SerializeField] private TextMeshProUGUI _healthPriceText;
    [SerializeField] private Button _healthBuyButton;

    [Header("Button Colors")]
    [SerializeField] private Color affordableColor = new Color(0.2f, 0.8f, 0.2f, 1f);
    [SerializeField] private Color unaffordableColor = new Color(0.5f, 0.5f, 0.5f, 1f);

    [Header("Mutation Slots")]
    [SerializeField] private MutationSlotReference[] mutationSlots = new MutationSlotReference[2]; // Exactly 2 slots

    /// <summary>
    /// Inspector-bound widgets for one mutation offer; any field may be left null, and every use
    /// below checks it before writing.
    /// </summary>
    [System.Serializable]
    public class MutationSlotReference
    {
        public GameObject container; // Entire slot container
        public Image iconImage;
        public UI.Localization.LocalizedText nameLocalizer;
        public TextMeshProUGUI priceText;
        public Button buyButton;
    }

    [Header("Animations (DOTween)")]
    [SerializeField] private RectTransform _mainPanelRect;
    /// <summary>
    /// Each element starts at alpha 0 and scale 0.8 after PrepareForEntrance and is faded and
    /// scaled to 1 by PlayEntranceAnimation.
    /// </summary>
    [SerializeField] private CanvasGroup[] _elementsToAnimate; // List of elements to pop-in
    /// <summary>
    /// Holds both mutation slots; hidden with Y scale 0 before the entrance, and either tweened
    /// open by PlayMutationEntranceAnimation or snapped open by ShowMutationsImmediate.
    /// </summary>
    [SerializeField] private CanvasGroup _mutationSectionGroup;
    
    /// <summary>
    /// Both sequences are killed with completion and set to null by KillAnimations, so a new
    /// animation never runs on top of an older one.
    /// </summary>
    private Sequence _enterSeq;
    private Sequence _mutationSeq;

    private Vector2 _mainPanelOriginalPos;

    /// <summary>
    /// Bus handlers are bound here and unbound in OnDisable, so a disabled panel receives no
    /// refresh events.
    /// </summary>
    private void OnEnable()
    {
        // Подписка на события шины
        EventBus<BiomassChangedEvent>.Bind(OnBiomassChanged);
        EventBus<UpgradeAppliedEvent>.Bind(OnUpgradeApplied);
        EventBus<MutationPurchasedEvent>.Bind(OnMutationPurchased);

        // Programmatically bind upgrade buttons.
        if (_damageBuyButton != null && _damageBuyButton.onClick.GetPersistentEventCount() == 0)
        {
            _damageBuyButton.onClick.RemoveAllListeners();
            _damageBuyButton.onClick.AddListener(BuyDamage);
        }
        if (_speedBuyButton != null && _speedBuyButton.onClick.GetPersistentEventCount() == 0)
        {
            _speedBuyButton.onClick.RemoveAllListeners();
            _speedBuyButton.onClick.AddListener(BuySpeed);
        }
        if (_rangeBuyButton != null && _rangeBuyButton.onClick.GetPersistentEventCount() == 0)
        {
            _rangeBuyButton.onClick.RemoveAllListeners();
            _rangeBuyButton.onClick.AddListener(BuyRange);
        }
        if (_healthBuyButton != null && _healthBuyButton.onClick.GetPersistentEventCount() == 0)
        {
            _healthBuyButton.onClick.RemoveAllListeners();
            _healthBuyButton.onClick.AddListener(BuyHealth);
        }

        // The refresh is deferred by one player-loop yield and not awaited, so OnEnable returns
        // first and the panel fills in on a later frame.
        DelayedRefresh().Forget();
    }

    private async UniTaskVoid DelayedRefresh()
    {
        await UniTask.Yield();
        RefreshAll();
    }

    private void Awake()
    {
        // Every loaded controller is counted, so a duplicate is reported even when it has not run
        // Awake yet.
        var all = UnityEngine.Object.FindObjectsByType<UpgradeUIController>(FindObjectsSortMode.None);
        if (all != null && all.Length > 1)
        {
            Debug.LogError("[UpgradeUIController] Найдено несколько экземпляров контроллера!");
        }

        if (Instance != null && Instance != this)
        {
            Debug.LogWarning("[UpgradeUIController] Multiple instances detected, overriding Instance.");
        }

        Instance = this;

        _mainCanvasGroup = GetComponent<CanvasGroup>();
        if (_mainCanvasGroup == null && _mainPanelRect != null)
        {
            _mainCanvasGroup = _mainPanelRect.GetComponent<CanvasGroup>();
        }
    }

    private void OnDisable()
    {
        EventBus<BiomassChangedEvent>.Unbind(OnBiomassChanged);
        EventBus<UpgradeAppliedEvent>.Unbind(OnUpgradeApplied);
        EventBus<MutationPurchasedEvent>.Unbind(OnMutationPurchased);

        _damageBuyButton?.onClick.RemoveAllListeners();
        _speedBuyButton?.onClick.RemoveAllListeners();
        _rangeBuyButton?.onClick.RemoveAllListeners();
        _healthBuyButton?.onClick.RemoveAllListeners();

        if (mutationSlots != null)
        {
            foreach (var slot in mutationSlots)
            {
                slot?.buyButton?.onClick.RemoveAllListeners();
            }
        }

        KillAnimations();
    }

    /// <summary>
    /// A balance change only affects affordability, but UpdateUI also rereads levels, prices and
    /// slot contents.
    /// </summary>
    private void OnBiomassChanged(BiomassChangedEvent evt)
    {
        UpdateUI();
    }

    /// <summary>
    /// An upgrade or purchase changes levels, prices or the offered mutations, so the full refresh
    /// runs, including the mutation section's visibility.
    /// </summary>
    private void OnUpgradeApplied(UpgradeAppliedEvent evt)
    {
        RefreshAll();
    }

    private void OnMutationPurchased(MutationPurchasedEvent evt)
    {
        RefreshAll();
    }

    /// <summary>
    /// Stats run first; their UpdateInteractable pass also sets the mutation buttons, and
    /// RefreshMutationsUI then binds the slot data and shows or hides the section.
    /// </summary>
    public void RefreshAll()
    {
        RefreshStatsUI();
        RefreshMutationsUI();
    }

    /// <summary>
    /// Unlike RefreshAll, this logs an error when UpgradeManager is missing, and it leaves the
    /// mutation section group untouched, changing only the individual slots.
    /// </summary>
    public void UpdateUI()
    {
        if (UpgradeManager.Instance == null)
        {
            Debug.LogError("[UpgradeUIController] UpgradeManager.Instance is null in UpdateUI");
            return;
        }

        // Обновление уровней и цен базовых улучшений
        RefreshStatsUI();

        // Обработка доступных мутаций
        var manager = UpgradeManager.Instance;
        var activeMutations = manager.GetActiveMutations();
        // A missing BiomassManager counts as a balance of 0, so every upgrade priced above 0
        // becomes unaffordable.
        int currentBalance = BiomassManager.Instance?.CurrentBiomass ?? 0;

        // Обновление состояния кнопок через bool check interactability
        if (manager != null && config != null)
        {
            int damagePrice = manager.GetStatPrice(config.upgradeBaseDamage, manager.DamageLevel);
            int speedPrice = manager.GetStatPrice(config.upgradeBaseSpeed, manager.SpeedLevel);
            int rangePrice = manager.GetStatPrice(config.upgradeBaseRange, manager.RangeLevel);
            int healthPrice = manager.GetStatPrice(config.upgradeBaseHealth, manager.HealthLevel);

            // Affordability is balance greater than or equal to price. With a balance of 100 and a
            // damage price of 120, canBuyDamage is false, so the damage button is disabled and
            // gets unaffordableColor; at a price of exactly 100 it stays enabled.
            bool canBuyDamage = currentBalance >= damagePrice;
            bool canBuySpeed = currentBalance >= speedPrice;
            bool canBuyRange = currentBalance >= rangePrice;
            bool canBuyHealth = currentBalance >= healthPrice;

            if (_damageBuyButton != null)
            {
                _damageBuyButton.interactable = canBuyDamage;
                var img = _damageBuyButton.image;
                if (img != null) img.color = canBuyDamage ? affordableColor : unaffordableColor;
            }

            if (_speedBuyButton != null)
            {
                _speedBuyButton.interactable = canBuySpeed;
                var img = _speedBuyButton.image;
                if (img != null) img.color = canBuySpeed ? affordableColor : unaffordableColor;
            }

            if (_rangeBuyButton != null)
            {
                _rangeBuyButton.interactable = canBuyRange;
                var img = _rangeBuyButton.image;
                if (img != null) img.color = canBuyRange ? affordableColor : unaffordableColor;
            }

            if (_healthBuyButton != null)
            {
                _healthBuyButton.interactable = canBuyHealth;
                var img = _healthBuyButton.image;
                if (img != null) img.color = canBuyHealth ? affordableColor : unaffordableColor;
            }
        }

        if (mutationSlots != null)
        {
            for (int i = 0; i < mutationSlots.Length; i++)
            {
                var slotRef = mutationSlots[i];
                // Slots beyond the end of the active mutation array get null, which hides their
                // container below.
                MutationConfig mutation = (activeMutations != null && i < activeMutations.Length) ? activeMutations[i] : null;

                bool hasMutation = mutation != null;

                if (slotRef != null)
                {
                    if (slotRef.container != null)
                        slotRef.container.SetActive(hasMutation);

                    if (hasMutation)
                    {
                        if (slotRef.priceText != null)
                            slotRef.priceText.text = mutation.price.ToString();

                        if (slotRef.nameLocalizer != null)
                            slotRef.nameLocalizer.LocalizationKey = mutation.titleKey;

                        if (slotRef.iconImage != null && mutation.icon != null)
                            slotRef.iconImage.sprite = mutation.icon;

                        // The same rule as for the stat buttons: a runtime listener is added only
                        // where none is set in the inspector, and the existing ones are cleared
                        // first so each refresh leaves exactly one.
                        if (slotRef.buyButton != null && slotRef.buyButton.onClick.GetPersistentEventCount() == 0)
                        {
                            slotRef.buyButton.onClick.RemoveAllListeners();
                            // The for-loop variable is shared by every closure created in the
                            // loop, so without this copy each button would read its final value.
                            // With two slots, both would call BuyMutation(2).
                            int capturedIndex = i;
                            slotRef.buyButton.onClick.AddListener(() => BuyMutation(capturedIndex));
                        }

                        // Interactivity
                        if (slotRef.buyButton != null)
                        {
                            // Unlike the stat buttons, a missing BiomassManager disables the
                            // mutation button outright instead of comparing the price against 0.
                            bool canBuy = BiomassManager.Instance != null && BiomassManager.Instance.CurrentBiomass >= mutation.price;
                            slotRef.buyButton.interactable = canBuy;
                            var img = slotRef.buyButton.image;
                            if (img != null) img.color = canBuy ? affordableColor : unaffordableColor;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Вызывается перед отображением экрана, чтобы элементы не прыгали
    /// </summary>
    public void PrepareForEntrance()
    {
        // Sequences are completed before being killed, so any running entrance snaps to its end
        // state before the start poses below overwrite it.
        KillAnimations();
        if (_mainPanelRect != null)
        {
            // Shifts the panel right by its own width, so it starts out of view beside its resting
            // spot; PlayEntranceAnimation slides it back to (0, 0). For a panel 800 units wide, it
            // starts at (800, 0).
            _mainPanelRect.anchoredPosition = new Vector2(_mainPanelRect.rect.width, 0);
        }
        if (_mutationSectionGroup != null)
        {
            _mutationSectionGroup.alpha = 0f;
            _mutationSectionGroup.interactable = false;
            _mutationSectionGroup.blocksRaycasts = false;
            _mutationSectionGroup.transform.localScale = new Vector3(1f, 0f, 1f); // Flattened on Y
            // The section is also deactivated, so it takes no layout space until a mutation
            // animation or ShowMutationsImmediate turns it back on.
            _mutationSectionGroup.gameObject.SetActive(false);
        }
        if (_elementsToAnimate != null)
        {
            foreach (var elem in _elementsToAnimate)
            {
                if (elem == null) continue;
                elem.alpha = 0f;
                elem.transform.localScale = Vector3.one * 0.8f;
            }
        }
    }

    /// <summary>
    /// The view is not refreshed here; it only changes when a bound bus event arrives or a refresh
    /// method is called.
    /// </summary>
    public void BuyDamage()
    {
        Debug.Log($"[UpgradeUIController] Нажата кнопка BuyDamage на объекте {gameObject.GetInstanceID()}");
        var manager = UpgradeManager.Instance;
        if (manager == null) { Debug.LogWarning("[UpgradeUIController] UpgradeManager.Instance is null"); return; }
        // The stat index follows the button order: 0 damage, 1 speed, 2 range, 3 health.
        manager.TryUpgradeStat(0);
    }

    public void BuySpeed()
    {
        Debug.Log($"[UpgradeUIController] Нажата кнопка BuySpeed на объекте {gameObject.GetInstanceID()}");
        var manager = UpgradeManager.Instance;
        if (manager == null) { Debug.LogWarning("[UpgradeUIController] UpgradeManager.Instance is null"); return; }
        manager.TryUpgradeStat(1);
    }

    public void BuyRange()
    {
        Debug.Log($"[UpgradeUIController] Нажата кнопка BuyRange на объекте {gameObject.GetInstanceID()}");
        var manager = UpgradeManager.Instance;
        if (manager == null) { Debug.LogWarning("[UpgradeUIController] UpgradeManager.Instance is null"); return; }
        manager.TryUpgradeStat(2);
    }

    public void BuyHealth()
    {
        Debug.Log($"[UpgradeUIController] Нажата кнопка BuyHealth на объекте {gameObject.GetInstanceID()}");
        var manager = UpgradeManager.Instance;
        if (manager == null) { Debug.LogWarning("[UpgradeUIController] UpgradeManager.Instance is null"); return; }
        manager.TryUpgradeStat(3);
    }

    public void BuyMutation(int slotIndex)
    {
        // The slot index is passed straight through and matches the position in
        // GetActiveMutations(); nothing happens without a manager.
        UpgradeManager.Instance?.TryUpgradeMutation(slotIndex);
    }

    private void RefreshStatsUI()
    {
        // Leaves every text and button as it was when the config or the manager is missing, rather
        // than showing zeros.
        if (config == null || UpgradeManager.Instance == null)
        {
            return;
        }

        var m = UpgradeManager.Instance;
        int dmgLvl = m.DamageLevel;
        int spdLvl = m.SpeedLevel;
        int rngLvl = m.RangeLevel;
        int hpLvl = m.HealthLevel;

        int dmgPrice = m.GetStatPrice(config.upgradeBaseDamage, dmgLvl);
        int spdPrice = m.GetStatPrice(config.upgradeBaseSpeed, spdLvl);
        int rngPrice = m.GetStatPrice(config.upgradeBaseRange, rngLvl);
        int hpPrice = m.GetStatPrice(config.upgradeBaseHealth, hpLvl);

        _damageLevelValueText.text = dmgLvl.ToString();
        _speedLevelValueText.text = spdLvl.ToString();
        _rangeLevelValueText.text = rngLvl.ToString();
        _healthLevelValueText.text = hpLvl.ToString();

        _damagePriceText.text = dmgPrice.ToString();
        _speedPriceText.text = spdPrice.ToString();
        _rangePriceText.text = rngPrice.ToString();
        _healthPriceText.text = hpPrice.ToString();

        // Button states are set against the same prices written to the texts just above.
        UpdateInteractable(BiomassManager.Instance?.CurrentBiomass ?? 0);
    }

    private void RefreshMutationsUI()
    {
        var manager = UpgradeManager.Instance;
        if (manager == null) return;

        var activeMutations = manager.GetActiveMutations();
        
        // Show/Hide Mutation Section (Slot 0 and 1)
        if (activeMutations == null || activeMutations.Length == 0)
        {
            if (_mutationSectionGroup != null)
            {
                _mutationSectionGroup.alpha = 0f;
                _mutationSectionGroup.interactable = false;
                _mutationSectionGroup.blocksRaycasts = false;
                _mutationSectionGroup.gameObject.SetActive(false);
            }
        }
        else
        {
            if (_mutationSectionGroup != null)
            {
                _mutationSectionGroup.gameObject.SetActive(true);
                // The section is shown at full alpha immediately, so a refresh during a running
                // mutation animation overrides its fade.
                _mutationSectionGroup.alpha = 1f;
                _mutationSectionGroup.interactable = true;
                _mutationSectionGroup.blocksRaycasts = true;
            }
        }

        // Bind data to slot references
        if (mutationSlots != null)
        {
            for (int i = 0; i < mutationSlots.Length; i++)
            {
                var slotRef = mutationSlots[i];
                MutationConfig mutation = (activeMutations != null && i < activeMutations.Length) ? activeMutations[i] : null;
                
                bool hasMutation = mutation != null;

                if (slotRef != null)
                {
                    if (slotRef.container != null)
                        slotRef.container.SetActive(hasMutation);

                    if (hasMutation)
                    {
                        if (slotRef.iconImage != null && mutation.icon != null)
                            slotRef.iconImage.sprite = mutation.icon;

                        if (slotRef.nameLocalizer != null)
                            slotRef.nameLocalizer.LocalizationKey = mutation.titleKey;

                        if (slotRef.priceText != null)
                            slotRef.priceText.text = mutation.price.ToString();

                        // The slot's buy button state is not set here; the UpdateInteractable pass
                        // in RefreshStatsUI has already set it.
                        if (slotRef.buyButton != null && slotRef.buyButton.onClick.GetPersistentEventCount() == 0)
                        {
                            slotRef.buyButton.onClick.RemoveAllListeners();
                            int capturedIndex = i;
                            slotRef.buyButton.onClick.AddListener(() => BuyMutation(capturedIndex));
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Shares one balance value across all eight buttons, so the stats and the mutations are judged
    /// against the same snapshot.
    /// </summary>
    private void UpdateInteractable(int currentBiomass)
    {
        var m = UpgradeManager.Instance;
        if (config == null || m == null) return;

        int dmgPrice = m.GetStatPrice(config.upgradeBaseDamage, m.DamageLevel);
        int spdPrice = m.GetStatPrice(config.upgradeBaseSpeed, m.SpeedLevel);
        int rngPrice = m.GetStatPrice(config.upgradeBaseRange, m.RangeLevel);
        int hpPrice = m.GetStatPrice(config.upgradeBaseHealth, m.HealthLevel);

        SetButtonState(_damageBuyButton, currentBiomass >= dmgPrice);
        SetButtonState(_speedBuyButton, currentBiomass >= spdPrice);
        SetButtonState(_rangeBuyButton, currentBiomass >= rngPrice);
        SetButtonState(_healthBuyButton, currentBiomass >= hpPrice);

        var activeMutations = m.GetActiveMutations();
        if (mutationSlots != null)
        {
            for (int i = 0; i < mutationSlots.Length; i++)
            {
                var slotRef = mutationSlots[i];
                MutationConfig mut = (activeMutations != null && i < activeMutations.Length) ? activeMutations[i] : null;
                
                if (slotRef != null && slotRef.buyButton != null)
                {
                    // A slot with no mutation on offer is always disabled, whatever the balance.
                    SetButtonState(slotRef.buyButton, mut != null && currentBiomass >= mut.price);
                }
            }
        }
    }

    /// <summary>
    /// The interactable flag and the color always change together, so a button never looks
    /// affordable while it is disabled, or the other way round.
    /// </summary>
    private void SetButtonState(Button btn, bool interactable)
    {
        if (btn == null) return;
        btn.interactable = interactable;
        var img = btn.image;
        if (img != null)
        {
            img.color = interactable ? affordableColor : unaffordableColor;
        }
    }

    private void KillAnimations()
    {
        if (_enterSeq != null && _enterSeq.IsActive())
        {
            // Kill(true) completes the sequence first, leaving its tweened targets at their final
            // values instead of frozen midway.
            _enterSeq.Kill(true);
            _enterSeq = null;
        }
        if (_mutationSeq != null && _mutationSeq.IsActive())
        {
            _mutationSeq.Kill(true);
            _mutationSeq = null;
        }
    }

    [ContextMenu("Debug/Play Entrance Animation")]
    public void Debug_TriggerAnimation()
    {
        // Tweens and UniTask timing need the player loop, so the context-menu entry refuses to run
        // in edit mode.
        if (!Application.isPlaying)
        {
            Debug.LogWarning("[UpgradeUIController] Cannot play entrance animation in edit mode. Enter Play mode to test.");
            return;
        }
        PlayEntranceAnimation().Forget();
    }

    public async UniTask PlayEntranceAnimation()
    {
        // Only the mutation section is reset here; the panel and elements keep whatever pose they
        // had, so PrepareForEntrance should run before this for a clean slide-in.
        KillAnimations();
        if (_mutationSectionGroup != null)
        {
            _mutationSectionGroup.alpha = 0f;
            _mutationSectionGroup.interactable = false;
            _mutationSectionGroup.blocksRaycasts = false;
            var scale = _mutationSectionGroup.transform.localScale;
            _mutationSectionGroup.transform.localScale = new Vector3(scale.x, 0f, scale.z);
            _mutationSectionGroup.gameObject.SetActive(false);
        }
        // With no panel, the mutation section has already been hidden and the method ends without
        // building a sequence.
        if (_mainPanelRect == null) return;

        // Ждем немного, чтобы Canvas успел обновиться
        await UniTask.Yield(PlayerLoopTiming.LastPostLateUpdate);
        Canvas.ForceUpdateCanvases();
        LayoutRebuilder.ForceRebuildLayoutImmediate(_mainPanelRect);
        
        _enterSeq = DOTween.Sequence();

        // Makes sure the GameObject is active once the sequence actually begins playing.
        _enterSeq.OnStart(() => {
            gameObject.SetActive(true);
        });

        // Выезжание панели
        _enterSeq.Append(_mainPanelRect.DOAnchorPos(Vector2.zero, 0.5f).SetEase(Ease.OutBack));
        
        // Появление элементов
        if (_elementsToAnimate != null)
        {
            float delayBetweenElements = 0.05f;
            for (int i = 0; i < _elementsToAnimate.Length; i++)
            {
                var elem = _elementsToAnimate[i];
                if (elem == null) continue;

                var elemTransform = elem.transform;
                // Join places the fade and the scale at the start time of the interval just
                // appended, and the next AppendInterval goes to the end of the sequence so far, so
                // the elements pop in one after another after the panel slide.
                _enterSeq.AppendInterval(delayBetweenElements);
                var fadeTween = elem.DOFade(1f, 0.3f);
                var scaleTween = elemTransform.DOScale(1f, 0.4f).SetEase(Ease.OutBack);
                _enterSeq.Join(fadeTween);
                _enterSeq.Join(scaleTween);
            }
        }

        // The returned task completes here once the sequence starts; callers awaiting it do not
        // wait for the animation to finish.
        _enterSeq.Play();
    }

    public async UniTask PlayMutationEntranceAnimation()
    {
        // Runs first so that slot containers are shown only for slots with a mutation on offer;
        // the loop below relies on that active state.
        UpdateUI(); // ← обновляем данные – теперь мутации получены
        if (_mutationSectionGroup == null || _mainPanelRect == null) return;

        // Only the mutation sequence is stopped, so a running panel entrance keeps playing
        // alongside this one.
        if (_mutationSeq != null && _mutationSeq.IsActive())
        {
            _mutationSeq.Kill(true);
            _mutationSeq = null;
        }

        // ✅ КРИТИЧЕСКИ: перестраиваем весь Canvas (и мутации, и улучшения, которые могли измениться вразвесе)
        LayoutRebuilder.ForceRebuildLayoutImmediate(_mainPanelRect);

        // Активируем секцию
        _mutationSectionGroup.gameObject.SetActive(true);
        _mutationSectionGroup.alpha = 0f;
        _mutationSectionGroup.interactable = false;
        _mutationSectionGroup.blocksRaycasts = false;

        // The cast yields null for a plain Transform, in which case the section only fades and
        // skips the Y stretch.
        var sectionRect = _mutationSectionGroup.transform as RectTransform;
        if (sectionRect != null)
        {
            sectionRect.localScale = new Vector3(
                sectionRect.localScale.x, 0f, sectionRect.localScale.z);
        }

        // Подготавливаем слоты (скрытые)
        CanvasGroup[] slotGroups = null;
        if (mutationSlots != null && mutationSlots.Length > 0)
        {
            // Entries stay null for skipped slots, and both the tween loop and the completion
            // callback skip nulls.
            slotGroups = new CanvasGroup[mutationSlots.Length];
            for (int i = 0; i < mutationSlots.Length; i++)
            {
                var slotRef = mutationSlots[i];
                // Slots that UpdateUI just hid have no mutation on offer and stay hidden.
                if (slotRef == null || slotRef.container == null || !slotRef.container.activeSelf) continue;

                slotRef.container.SetActive(true);
                var slotGroup = slotRef.container.GetComponent<CanvasGroup>();
                if (slotGroup == null)
                    slotGroup = slotRef.container.AddComponent<CanvasGroup>();

                slotGroup.alpha = 0f;
                slotGroup.interactable = false;
                slotGroup.blocksRaycasts = false;
                slotGroups[i] = slotGroup;
            }
        }

        _mutationSeq = DOTween.Sequence();

        // Всплытие
        _mutationSeq.Append(_mutationSectionGroup.DOFade(1f, 0.35f));

        // Деформация
        if (sectionRect != null)
        {
            _mutationSeq.Join(sectionRect.DOScaleY(1f, 0.5f).SetEase(Ease.OutBack));
        }

        // Слоты по одному
        if (slotGroups != null)
        {
            float delay = 0.08f;
            for (int i = 0; i < slotGroups.Length; i++)
            {
                var sg = slotGroups[i];
                if (sg == null) continue;

                _mutationSeq.AppendInterval(delay);
                _mutationSeq.Append(sg.DOFade(1f, 0.25f));
            }
        }

        // Input stays blocked on the section and the slots until the whole sequence has played, so
        // nothing can be bought mid-animation.
        _mutationSeq.OnComplete(() =>
        {
            _mutationSectionGroup.interactable = true;
            _mutationSectionGroup.blocksRaycasts = true;
            if (slotGroups != null)
            {
                for (int i = 0; i < slotGroups.Length; i++)
                {
                    if (slotGroups[i] != null)
                    {
                        slotGroups[i].interactable = true;
                        slotGroups[i].blocksRaycasts = true;
                    }
                }
            }
        });

        _mutationSeq.Play();

        // The sequence is started but not awaited; the task completes right away.
        await UniTask.CompletedTask;
    }

    /// <summary>
    /// Toggling blocksRaycasts together with interactable also stops clicks from reaching anything
    /// under the panel while it is disabled.
    /// </summary>
    public void SetInteractable(bool isInteractable)
    {
        if (_mainCanvasGroup == null)
        {
            _mainCanvasGroup = GetComponent<CanvasGroup>();
            if (_mainCanvasGroup == null && _mainPanelRect != null)
            {
                _mainCanvasGroup = _mainPanelRect.GetComponent<CanvasGroup>();
            }
        }
        
        // Without any CanvasGroup, the call does nothing.
        if (_mainCanvasGroup == null) return;

        _mainCanvasGroup.interactable = isInteractable;
        _mainCanvasGroup.blocksRaycasts = isInteractable;
    }

    /// <summary>
    /// Produces the same end state as PlayMutationEntranceAnimation without tweens, but it does not
    /// run UpdateUI first, so it relies on the slot containers' current active flags.
    /// </summary>
    public void ShowMutationsImmediate()
    {
        if (_mutationSectionGroup == null) return;

        _mutationSectionGroup.gameObject.SetActive(true);
        _mutationSectionGroup.alpha = 1f;
        _mutationSectionGroup.interactable = true;
        _mutationSectionGroup.blocksRaycasts = true;

        var sectionRect = _mutationSectionGroup.transform as RectTransform;
        if (sectionRect != null)
        {
            sectionRect.localScale = new Vector3(
                sectionRect.localScale.x, 1f, sectionRect.localScale.z);
        }

        if (mutationSlots != null)
        {
            for (int i = 0; i < mutationSlots.Length; i++)
            {
                var slotRef = mutationSlots[i];
                // A slot hidden by the last refresh has no mutation on offer and stays hidden.
                if (slotRef == null || slotRef.container == null || !slotRef.container.activeSelf) continue;

                slotRef.container.SetActive(true);
                var slotGroup = slotRef.container.GetComponent<CanvasGroup>();
                if (slotGroup == null)
                    slotGroup = slotRef.container.AddComponent<CanvasGroup>();

                slotGroup.alpha = 1f;
                slotGroup.interactable = true;
                slotGroup.blocksRaycasts = true;
            }
        }
    }
}
