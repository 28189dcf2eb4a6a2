/*
 * Keeps the HUD texts for biomass, stage, wave and colony cost in step with EventBus events, and
 * shows the end-game panels. OnEnable hides both panels and binds six events. It then reads
 * biomass and colony cost directly, because events raised while the HUD was disabled were missed.
 * OnDisable unbinds the same six handles. Each change plays a DOTween animation, and any earlier
 * tweens on the same target are killed first so repeated events don't stack. On game over it shows
 * the matching panel and raises a PlaySFXEvent. The defeat sound is guarded so it plays only once
 * per round.
 */
using UnityEngine;
using UnityEngine.UI; // На случай если будет Image/Slider, но TMP лежит в Unity.TextMeshPro
using TMPro;
using Core.Events;
using Core.Audio;
using Core.Upgrades;
using DG.Tweening;

namespace UI
{
    public class GameHUDController : MonoBehaviour
    {
        [Header("Configuration")]
        [SerializeField] private GameConfig _config;

        [Header("Text References")]
        [Tooltip("Перетяни сюда TMP текст значения биомассы из Panel_HUD")]
        [SerializeField] private TextMeshProUGUI _biomassValueText;
        
        [Tooltip("Перетяни сюда TMP текст названия этапа (значение)")]
        [SerializeField] private TextMeshProUGUI _stageValueText;

        [Tooltip("Перетяни сюда TMP текст волны (формат 'X / Y')")]
        [SerializeField] private TextMeshProUGUI _waveValueText;

        [Tooltip("Текст для отображения стоимости следующей колонии")]
        [SerializeField] private TextMeshProUGUI _colonyCostValueText;

        [Header("End Game Panels")]
        [Tooltip("Создай эти панели внутри Panel_HUD или рядом, но выключи их по умолчанию")]
        [SerializeField] private GameObject _victoryPanel;
        [SerializeField] private GameObject _gameOverPanel;

        [Header("Canvas Group")]
        [Tooltip("CanvasGroup for the HUD root. Allows fading / blocking without deactivating the GameObject.")]
        [SerializeField] private CanvasGroup _canvasGroup;
        
        /// <summary>
        /// Bind returns these handles, and OnDisable unbinds exactly these handlers through them.
        /// They are null before the first OnEnable, which is why the unbind calls use "?.".
        /// </summary>
        private IEventBinding<BiomassChangedEvent> _biomassBinding;
        private IEventBinding<NotEnoughBiomassEvent> _notEnoughBinding;
        private IEventBinding<StageStartedEvent> _stageBinding;
        private IEventBinding<WaveChangedEvent> _waveBinding;
        private IEventBinding<GameOverEvent> _gameOverBinding;
        private IEventBinding<ColonyCountChangedEvent> _colonyCountBinding;

        /// <summary>
        /// Set after the first defeat sound so repeated defeat events stay silent. ResetPanels and
        /// OnEnable clear it for the next round.
        /// </summary>
        private bool _defeatSoundPlayed = false;

        // Храним оригинальные цвета для возврата после анимации
        private Color _defaultWaveColor;
        private Color _defaultStageColor;

        /// <summary>
        /// The colours are captured before any tween runs. This lets the wave and stage animations
        /// fade back to the inspector colours rather than to a mid-animation tint.
        /// </summary>
        private void Awake()
        {
            if (_waveValueText != null) _defaultWaveColor = _waveValueText.color;
            if (_stageValueText != null) _defaultStageColor = _stageValueText.color;
        }
        
        private void OnEnable()
        {
            Debug.Log($"[GameHUD] OnEnable. victoryAssigned={(_victoryPanel != null)}, gameOverAssigned={(_gameOverPanel != null)}");
            // Hiding the panels first means a re-enabled HUD never shows the previous round's
            // result.
            ResetPanels();
            _biomassBinding = EventBus<BiomassChangedEvent>.Bind(OnBiomassChanged);
            Debug.Log("[GameHUD] Bound BiomassChangedEvent");
            _notEnoughBinding = EventBus<NotEnoughBiomassEvent>.Bind(OnNotEnoughBiomass);
            Debug.Log("[GameHUD] Bound NotEnoughBiomassEvent");
            _stageBinding = EventBus<StageStartedEvent>.Bind(OnStageStarted);
            Debug.Log("[GameHUD] Bound StageStartedEvent");
            _waveBinding = EventBus<WaveChangedEvent>.Bind(OnWaveChanged);
            Debug.Log("[GameHUD] Bound WaveChangedEvent");
            _gameOverBinding = EventBus<GameOverEvent>.Bind(OnGameOver);
            _colonyCountBinding = EventBus<ColonyCountChangedEvent>.Bind(OnColonyCountChanged);
            Debug.Log("[GameHUD] Bound GameOverEvent and ColonyCountChangedEvent");
            RefreshValues();
            UpdateColonyCostDisplay();

            if (_canvasGroup != null)
            {
                _canvasGroup.alpha = 1f;
                _canvasGroup.interactable = true;
                _canvasGroup.blocksRaycasts = true;
            }
            Debug.Log("[GameHUD] OnEnable complete.");

            _defeatSoundPlayed = false;
        }
        
        private void OnDisable()
        {
            Debug.Log("[GameHUD] OnDisable - unbinding events");
            _biomassBinding?.Unbind();
            _notEnoughBinding?.Unbind();
            _stageBinding?.Unbind();
            _waveBinding?.Unbind();
            _gameOverBinding?.Unbind();
            _colonyCountBinding?.Unbind();
        }
        
        private void RefreshValues()
        {
            if (BiomassManager.Instance != null && _biomassValueText != null)
            {
                // Only biomass is read directly. The stage and wave texts keep their scene values
                // until the next StageStartedEvent or WaveChangedEvent.
                _biomassValueText.text = BiomassManager.Instance.CurrentBiomass.ToString();
                Debug.Log($"[GameHUD] RefreshValues currentBiomass={BiomassManager.Instance.CurrentBiomass}");
            }
            // Обновляем стоимость колонии при инициализации
            UpdateColonyCostDisplay();
        }
        
        private void OnBiomassChanged(BiomassChangedEvent evt)
        {
            if (_biomassValueText != null)
            {
                _biomassValueText.text = evt.CurrentValue.ToString();
                
                // Полный сброс состояния перед анимацией, чтобы цифра не исчезала
                _biomassValueText.transform.DOKill(true);
                _biomassValueText.transform.localScale = Vector3.one; 
                // DOKill(true) above completes any running punch, and the scale is then forced
                // back to one. Without these steps, rapid changes would start each punch from a
                // mid-punch scale and drift. This punch peaks near 1.2x and settles over 0.2 s.
                _biomassValueText.transform.DOPunchScale(Vector3.one * 0.2f, 0.2f, 10, 1);
            }
            
            // Обновляем стоимость колонии при каждом изменении биомассы
            UpdateColonyCostDisplay();
        }

        private void OnNotEnoughBiomass(NotEnoughBiomassEvent evt)
        {
            if (_biomassValueText != null)
            {
                // Убиваем анимацию цвета и позиции, чтобы не перекрывались
                _biomassValueText.DOKill();
                // Tweens are killed on both the text (its colour) and its transform (its
                // position). Completing the old shake returns the text to its origin before the
                // new shake starts, so the offsets don't pile up.
                _biomassValueText.transform.DOKill(true);
                
                // Мигаем красным и трясемся
                _biomassValueText.color = Color.white; // На всякий случай сброс
                // The text turns red over 0.1 s and then back to white over 0.3 s, about 0.4 s in
                // all. It always returns to white, not to a stored original colour.
                _biomassValueText.DOColor(Color.red, 0.1f).OnComplete(() => 
                    _biomassValueText.DOColor(Color.white, 0.3f));
                
                // Shakes sideways by up to 10 units for 0.3 s.
                _biomassValueText.transform.DOPunchPosition(Vector3.right * 10f, 0.3f, 10, 1);
            }
        }

        private void OnStageStarted(StageStartedEvent evt)
        {
            // A new stage hides any end panel and restores the canvas group. This lets a new round
            // in the same scene bring the HUD back without re-enabling it.
            ResetPanels();

            if (_stageValueText != null)
            {
                // Only the stage number is shown.
                _stageValueText.text = evt.StageNumber.ToString();
                AnimateStageChange();
            }

            if (_canvasGroup != null)
            {
                _canvasGroup.alpha = 1f;
                _canvasGroup.interactable = true;
                _canvasGroup.blocksRaycasts = true;
            }

            // Волна управляется событием WaveChangedEvent
        }

        private void ResetPanels()
        {
            if (_victoryPanel != null)
            {
                _victoryPanel.SetActive(false);
            }

            if (_gameOverPanel != null)
            {
                _gameOverPanel.SetActive(false);
            }

            _defeatSoundPlayed = false;

            if (_canvasGroup != null)
            {
                _canvasGroup.alpha = 1f;
                _canvasGroup.interactable = true;
                _canvasGroup.blocksRaycasts = true;
            }
        }

        private void OnWaveChanged(WaveChangedEvent evt)
        {
            if (_waveValueText != null)
            {
                // For example, CurrentWave 2 and TotalWaves 5 give "2 / 5".
                _waveValueText.text = $"{evt.CurrentWave} / {evt.TotalWaves}";
                AnimateWaveChange();
            }
        }

        private void AnimateWaveChange()
        {
            if (_waveValueText == null) return;

            // Полный сброс состояния
            _waveValueText.transform.DOKill();
            _waveValueText.DOKill(); // Останавливаем и анимацию цвета
            _waveValueText.transform.localScale = Vector3.one;

            _waveValueText.transform.DOPunchScale(Vector3.one * 0.3f, 0.2f, 10, 1);
            // Flashes to white over 0.1 s, then fades back to the colour captured in Awake over
            // 0.25 s. The scale punch of up to 1.3x runs at the same time.
            _waveValueText.DOColor(Color.white, 0.1f).OnComplete(() => 
                _waveValueText.DOColor(_defaultWaveColor, 0.25f));
        }

        private void AnimateStageChange()
        {
            if (_stageValueText == null) return;

            // Полный сброс состояния
            _stageValueText.transform.DOKill();
            _stageValueText.DOKill(); // Останавливаем и анимацию цвета
            _stageValueText.transform.localScale = Vector3.one;

            // The sequence runs 0.75 s in total. For 0.3 s the text grows to 1.5x with OutBack and
            // turns yellow (Join runs alongside the previous Append). It then holds for 0.2 s.
            // Finally it shrinks to 1x with InBack over 0.25 s and returns to the default colour.
            Sequence seq = DOTween.Sequence();
            seq.Append(_stageValueText.transform.DOScale(1.5f, 0.3f).SetEase(Ease.OutBack));
            seq.Join(_stageValueText.DOColor(Color.yellow, 0.3f));
            seq.AppendInterval(0.2f);
            seq.Append(_stageValueText.transform.DOScale(1f, 0.25f).SetEase(Ease.InBack));
            seq.Join(_stageValueText.DOColor(_defaultStageColor, 0.25f));
        }

        private void OnGameOver(GameOverEvent evt)
        {
            Debug.Log($"[GameHUD] OnGameOver received. IsVictory={evt.IsVictory}, _victoryPanelAssigned={(_victoryPanel != null)}, _gameOverPanelAssigned={(_gameOverPanel != null)}");

            if (evt.IsVictory)
            {
                // The implicit bool test on a GameObject is false for both null and destroyed
                // objects.
                if (_victoryPanel) _victoryPanel.SetActive(true);
                else Debug.LogWarning("[GameHUD] Victory panel is not assigned in the inspector.");

                // Unlike defeat, victory has no once-only guard, so every victory event raises the
                // sound.
                if (_config != null && _config.victorySound != null)
                {
                    EventBus<PlaySFXEvent>.Raise(new PlaySFXEvent(_config.victorySound, null, _config.victoryVolume));
                }
            }
            else
            {
                if (_gameOverPanel) _gameOverPanel.SetActive(true);
                else Debug.LogWarning("[GameHUD] GameOver panel is not assigned in the inspector.");

                // A second defeat event still re-activates the panel, but it does not raise the
                // sound again.
                if (!_defeatSoundPlayed)
                {
                    if (_config != null && _config.defeatSound != null)
                    {
                        EventBus<PlaySFXEvent>.Raise(new PlaySFXEvent(_config.defeatSound, null, _config.defeatVolume));
                    }
                    _defeatSoundPlayed = true;
                }
            }
        }

        private void OnColonyCountChanged(ColonyCountChangedEvent evt)
        {
            UpdateColonyCostDisplay();
    
            // Дополнительная отладка
            var upgradeManager = Core.Upgrades.UpgradeManager.Instance;
            // The cost is worked out here only for the log. It falls back to the config base cost,
            // then to 0 when no config is assigned.
            int cost = upgradeManager != null 
                ? upgradeManager.GetNextColonyCost() 
                : (_config != null ? _config.newColonyBaseCost : 0);
    
            Debug.Log("[GameHUD] Received ColonyCountChanged. New display should be: " + cost);
        }

        // Метод для обновления текста стоимости колонии
        private void UpdateColonyCostDisplay()
        {
            if (_colonyCostValueText == null) return;
            
            // -1 stands for a missing ColonyManager and is used only in the log line.
            int currentColonies = ColonyManager.Instance != null ? ColonyManager.Instance.ColonyCount : -1;
            Debug.Log($"[GameHUD] Redrawing cost based on {currentColonies} colonies.");

            // Get cost from UpgradeManager
            int colonyCost = Gameplay.Upgrades.UpgradeManager.Instance != null 
                ? Gameplay.Upgrades.UpgradeManager.Instance.GetNextColonyCost() 
                : (_config != null ? _config.newColonyBaseCost : 0);
                
            // The text shows the next colony cost from UpgradeManager when it exists. Otherwise it
            // shows the config's newColonyBaseCost, or 0 when no config is assigned.
            _colonyCostValueText.text = colonyCost.ToString();
            
            Debug.Log($"[GameHUD] Updated colony cost display: {colonyCost}");
        }
    }
}
