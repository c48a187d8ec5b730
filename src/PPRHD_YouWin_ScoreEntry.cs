using System.Threading;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One row reuses its objects across runs. Every play first kills tweens and resets counter,
/// slider, marker and star, so calls can repeat on the same entry. Tweens use unscaled update and
/// waits use unscaled time, so the screen runs at timeScale 0.
/// </summary>
public class PPRHD_YouWin_ScoreEntry : MonoBehaviour
{
    [SerializeField] private TMP_Text _label;
    [SerializeField] private TMP_Text _counter;
    [SerializeField] private GameObject _star;
    [SerializeField] private Image _starImage;
    [SerializeField] private Slider _slider;
    [SerializeField] private RectTransform _noStarMarker;
    [SerializeField] private ScoreEntryAnimationSettings _settings = new ScoreEntryAnimationSettings();

    private RectTransform _rt;
    private RectTransform _starRt;
    private Vector2 _starInitialAnchoredPos;
    private Vector3 _starInitialLocalEulerAngles;
    private bool _starInitialPosCached;

    private Image _sliderFillImage;
    private Tween _sliderValueTween;
    private Tween _sliderColorTween;

    private CanvasGroup _noStarMarkerCg;

    // LEP_Count: ref a LevelEndCountControl для speed_count / skip_count управления.
    // Если null — все tween'ы идут на нормальной скорости (без управления).
    private LevelEndCountControl _count;

    // No-medal полоски — смещение контента по X для всех TMP-компонентов на этой
    // записи, чтобы они заняли место медали. Кэшируется в EnsureCached, восстанавливается
    // в каждом PlayAsync перед анимацией.
    private RectTransform _labelRt;
    private RectTransform _counterRt;
    private Vector2 _labelInitialPos;
    private Vector2 _counterInitialPos;

    // Экспорты — чтобы сторонний код (NoMedal) мог читать/копировать начальное
    // состояние звезды (позиция/поворот) из скрытой IW-записи.
    public TMP_Text Label => _label;
    public TMP_Text Counter => _counter;
    public GameObject Star => _star;
    public Slider Slider => _slider;
    public bool StarInitialCached => _starInitialPosCached;
    public Vector2 StarInitialAnchoredPos => _starInitialAnchoredPos;
    public Vector3 StarInitialLocalEulerAngles => _starInitialLocalEulerAngles;

    /// <summary>
    /// Копирует позицию и поворот звезды из другой записи (используется
    /// no-medal-строкой, чтобы её звезда выступала ровно с того же места, что и у IW).
    /// </summary>
    public void CopyStarInitialFrom(PPRHD_YouWin_ScoreEntry source)
    {
        // A source that has not cached its pose is ignored. Only the cached values are copied, and
        // the star itself moves on its next reset.
        if (source == null || !source._starInitialPosCached) return;
        if (_star != null && _starRt == null)
        {
            _starRt = (RectTransform)_star.transform;
        }
        _starInitialAnchoredPos = source._starInitialAnchoredPos;
        _starInitialLocalEulerAngles = source._starInitialLocalEulerAngles;
        _starInitialPosCached = true;
    }

    public void ApplySettings(ScoreEntryAnimationSettings settings)
    {
        if (settings != null) _settings = settings;
    }

    /// <summary>
    /// Связать с ScoreSheet (LevelEndCountControl), чтобы скорость count и
    /// skip мгновенно-завершить все кат-сцен твины этой записи (включая задержки,
    /// без повреждения PlayAsync-await UniTask'ов — просто переливаем value напрямую).
    /// </summary>
    public void SetCountControl(LevelEndCountControl control) => _count = control;

    /// <summary>
    /// Without a control, speed is 1 and skip is off.
    /// </summary>
    private float CountSpeed => _count != null ? _count.Speed : 1f;
    private bool CountSkip => _count != null && _count.Skip;

    /// <summary>
    /// Ожидание на unscaled-времени с учётом скорости count; skip прерывает ожидание сразу.
    /// </summary>
    private async UniTask WaitScaledAsync(float seconds, CancellationToken ct)
    {
        // Speed scales elapsed time, so a speed of 2 halves every wait. A speed of 0 never
        // advances, leaving only skip or cancellation to end the wait.
        if (seconds <= 0f) return;
        float elapsed = 0f;
        while (elapsed < seconds)
        {
            // Skip is checked before cancellation, so a skipped wait returns normally even when ct
            // is cancelled.
            if (CountSkip) return;
            ct.ThrowIfCancellationRequested();
            elapsed += Time.unscaledDeltaTime * CountSpeed;
            await UniTask.Yield(PlayerLoopTiming.Update, ct);
        }
    }

    /// <summary>
    /// Мгновенно скрыть строку — без анимации, без активации child-элементов.
    /// Вызывается для всех записей до запуска RevealSequenceAsync, чтобы скрыть
    /// дефолтные state строк в момент спавна.
    /// </summary>
    public void PrepareHidden()
    {
        // Caching must come first, because the star pose restored below is captured there.
        EnsureCached();
        KillAllTweens();
        _rt.localScale = Vector3.one;
        if (_starRt != null)
        {
            _starRt.localScale = Vector3.one;
            _starRt.anchoredPosition = _starInitialAnchoredPos;
            _starRt.localEulerAngles = _starInitialLocalEulerAngles;
        }
        if (_star != null) _star.SetActive(false);
        ResetCounter();
        ResetSlider();
        ResetNoStarMarker();
        // The whole row stays inactive until PlayAsync or PlayTieredAsync activates it.
        gameObject.SetActive(false);
    }

    private CanvasGroup EnsureNoStarMarkerCg()
    {
        if (_noStarMarker == null) return null;
        if (_noStarMarkerCg == null)
        {
            _noStarMarkerCg = _noStarMarker.GetComponent<CanvasGroup>();
            if (_noStarMarkerCg == null)
            {
                // A CanvasGroup is added on first use if the marker lacks one, so the fade always
                // has a target.
                _noStarMarkerCg = _noStarMarker.gameObject.AddComponent<CanvasGroup>();
            }
        }
        return _noStarMarkerCg;
    }

    private void ResetNoStarMarker()
    {
        if (_noStarMarker == null) return;
        var cg = EnsureNoStarMarkerCg();
        if (cg != null)
        {
            cg.DOKill();
            // Hidden markers sit at alpha 0 and inactive. Showing one sets alpha 1 before
            // activating it.
            cg.alpha = 0f;
        }
        _noStarMarker.DOKill();
        _noStarMarker.localScale = Vector3.one;
        _noStarMarker.gameObject.SetActive(false);
    }

    /// <summary>
    /// Через delay показать маркер «отсутствия звезды» (STAR_X_Label.7) с punch+fade.
    /// Применяется путём: если строка не попала ни в одну звезду — вместо задержки
    /// под пустым гасом показываем mark, чтобы визуально объяснить игроку.
    /// </summary>
    private async UniTask PlayNoStarMarkerDelayedAsync(float delay, CancellationToken ct)
    {
        if (delay > 0f) await WaitScaledAsync(delay, ct);
        if (_noStarMarker == null) return;

        var cg = EnsureNoStarMarkerCg();
        if (cg == null) return;

        _noStarMarker.DOKill();
        cg.DOKill();
        _noStarMarker.localScale = Vector3.one;
        cg.alpha = 1f;
        _noStarMarker.gameObject.SetActive(true);
        PlaySfx(_settings.noStarSfx);

        _noStarMarker
            .DOPunchScale(
                Vector3.one * _settings.noStarPunchStrength,
                _settings.noStarPunchDuration,
                _settings.noStarPunchVibrato,
                _settings.noStarPunchElasticity)
            .SetUpdate(true);

        if (_settings.noStarFadeDuration > 0f)
        {
            // The fade runs from 1 to noStarFadeTargetAlpha and is not awaited.
            cg.DOFade(_settings.noStarFadeTargetAlpha, _settings.noStarFadeDuration).SetUpdate(true);
        }
    }

    private void ResetCounter()
    {
        if (_counter == null) return;
        _counter.transform.DOKill();
        _counter.transform.localScale = Vector3.one;
        _counter.color = _settings.counterNeutralColor;
    }

    /// <summary>
    /// Показать строку с анимацией ввода, count-up label+counter+slider, и (опционально)
    /// звездой или маркером «нет звезды» после count-up.
    /// </summary>
    /// <param name="showStar">true → store показывает звезду после count-up + delay;
    /// false → no-medal строка (звезда не спавнится вовсе).</param>
    /// <param name="allowOvershootFastFill">true → «догонный» pass для YW-категорий
    /// (empty floor): слайдер добирает до ratio=1 за count-up-дюр, делённый на
    /// (targetValue/maxValue), counter дотягивается в фоне.</param>
    public async UniTask PlayAsync(
        string labelText,
        float targetValue,
        float maxValue,
        bool inverted,
        System.Func<float, string> counterFormatter,
        bool showStar,
        CancellationToken ct = default,
        bool allowOvershootFastFill = false,
        float extraSpeedMultiplier = 1f,
        Color? finalCounterColor = null,
        System.Action onStarAppeared = null,
        bool showNoStarMarker = true,
        bool showSlider = true,
        bool starAlreadyEarned = false,
        bool noMedal = false,
        float maxCountUpDuration = 0f)
    {
        EnsureCached();

        KillAllTweens();

        // No-medal: смещаем label/counter вправо по X, чтобы их место заняла
        // медаль — бэкграунд не разъезжается, остальное выравнивается от одного
        // быстрого сдвига anchoredPosition.
        ApplyContentOffset(noMedal);

        if (_label != null) _label.SetText(labelText);
        // With no formatter the counter text is left as it was.
        if (_counter != null && counterFormatter != null) _counter.SetText(counterFormatter(0f));
        // Звезда по умолчанию скрыта — показывается только когда деление попало в звезду.
        if (_star != null) _star.SetActive(false);
        // Восстанавливаем кэшированный локальный transform UI-звезды, чтобы после
        // предыдущего показа вернуть в исходную позу.
        if (_starRt != null)
        {
            _starRt.anchoredPosition = _starInitialAnchoredPos;
        }
        ResetCounter();
        ResetSlider();
        ResetNoStarMarker();
        // noMedal-запись не имеет tier-полосы — скрываем слайдер вместе со строкой.
        if (_slider != null) _slider.gameObject.SetActive(showSlider);

        // Предыдущий проход уже выиграл звезду (IW поверх прошлой звезды) — она
        // остаётся на месте статичной, без повторной анимации появления.
        bool showEarnedStar = !showStar && starAlreadyEarned
            && _star != null && _starRt != null;
        if (showEarnedStar) ShowStarStatic();

        gameObject.SetActive(true);

        // === Появление: scale appearStartScale → 1 ===
        _rt.localScale = Vector3.one * _settings.appearStartScale;
        PlaySfx(_settings.appearSfx);
        _rt
            .DOScale(Vector3.one, _settings.appearDuration)
            .SetEase(_settings.appearEase)
            .SetUpdate(true);
        await WaitScaledAsync(_settings.appearDuration, ct);
        // Snaps the row to full scale if the wait ended early through skip or speed.
        _rt.DOComplete();

        // === Count-up: labels + counter + slider одновременно ===
        // Весь код ниже — ручной UniTask loop с Time.unscaledDeltaTime,
        // чтобы работать при timeScale=0.
        float countUpDur = ComputeCountUpDuration(targetValue);
        // A multiplier of 0 or below, or one within 0.0001 of 1, leaves the duration unchanged. A
        // multiplier of 2 halves it.
        if (extraSpeedMultiplier > 0f && Mathf.Abs(extraSpeedMultiplier - 1f) > 0.0001f)
            countUpDur /= extraSpeedMultiplier;
        // A cap of 0 means no cap.
        if (maxCountUpDuration > 0f) countUpDur = Mathf.Min(countUpDur, maxCountUpDuration);
        // «Догонный» pass: слайдер заполняется быстрее (за countUpDur / ratio),
        // counter дотягивается до targetValue в фоне.
        bool undershootFastFill = false;
        float totalCountDur = countUpDur;
        // Only a non-inverted row whose target exceeds the max takes the fast fill. Example:
        // target 300, max 200 and a 3 s count-up give a ratio of 1.5, so the bar fills in 2 s
        // while the counter keeps its 3 s.
        if (allowOvershootFastFill && !inverted && maxValue > 0f)
        {
            float targetRatio = targetValue / maxValue;
            if (targetRatio > 1.0001f)
            {
                undershootFastFill = true;
                totalCountDur = countUpDur / targetRatio;
            }
        }

        // Без слайдера тики играет сам counter.
        UniTask counterTask = AnimateCounterAsync(targetValue, counterFormatter, countUpDur, ct, emitTicks: !showSlider);
        UniTask sliderTask = showSlider
            ? AnimateSliderAsync(targetValue, maxValue, inverted, totalCountDur, ct)
            : UniTask.CompletedTask;

        // Окрашивание counter'а/звезды + запуск звезды на совпадении tier/итога по слайдеру.
        UniTask starOrNoStarTask;
        if (showStar && _star != null && _starRt != null)
            starOrNoStarTask = PlayStarDelayedAsync(totalCountDur * 0.99f, finalCounterColor, ct, onStarAppeared);
        else if (!showStar && !showEarnedStar && showNoStarMarker && _noStarMarker != null)
            starOrNoStarTask = PlayNoStarMarkerDelayedAsync(totalCountDur * 0.99f, ct);
        else
            starOrNoStarTask = ApplyFinalCounterColorDelayedAsync(totalCountDur * 0.99f, finalCounterColor, ct);

        if (undershootFastFill)
        {
            await UniTask.WhenAll(sliderTask, starOrNoStarTask);
            // The counter task is not awaited, so it can still be counting after this method
            // returns. It still stops on skip or on ct.
            counterTask.Forget();
        }
        else
        {
            await UniTask.WhenAll(counterTask, sliderTask, starOrNoStarTask);
        }

        // === Короткая пауза после count-up перед переходом к следующей строке ===
        if (_settings.afterCountDelay > 0f)
        {
            await WaitScaledAsync(_settings.afterCountDelay, ct);
        }
    }

    /// <summary>
    /// Анимация для store-режима с тиресислайдом. Один count-up на полное значение
    /// (rail'сет ноль → текущее), а слайдер идёт ступеньками — от 0 к тирешреехолду
    /// первого тира, останавливается, fade-in иконки звезды, сразу к trigger'у второго
    /// тир'а и так далее. До последнего тира или пока текущее значение не набрано.
    /// </summary>
    public async UniTask PlayTieredAsync(
        string labelText,
        float currentValue,
        float[] tierThresholds,
        Sprite[] tierStarSprites,
        System.Func<float, string> counterFormatter,
        CancellationToken ct = default,
        float extraSpeedMultiplier = 1f,
        Color? finalCounterColorNoTier = null,
        Color[] tierCounterColors = null)
    {
        EnsureCached();
        KillAllTweens();
        // Store показывает tier-полоску даже без payload'а — medal-колонка остаётся.
        ApplyContentOffset(false);

        if (_label != null) _label.SetText(labelText);
        if (_counter != null && counterFormatter != null) _counter.SetText(counterFormatter(0f));
        // Звезда скрыта до первой крепкой tier-метки — иначе она бы вставала
        // в позицию анимации целиком при первой же итерации loop'а.
        if (_star != null) _star.SetActive(false);
        if (_starRt != null)
        {
            _starRt.anchoredPosition = _starInitialAnchoredPos;
        }
        ResetCounter();
        ResetSlider();
        ResetNoStarMarker();
        if (_slider != null) _slider.gameObject.SetActive(true);

        gameObject.SetActive(true);

        _rt.localScale = Vector3.one * _settings.appearStartScale;
        PlaySfx(_settings.appearSfx);
        _rt
            .DOScale(Vector3.one, _settings.appearDuration)
            .SetEase(_settings.appearEase)
            .SetUpdate(true);
        await WaitScaledAsync(_settings.appearDuration, ct);
        _rt.DOComplete();

        // Один полностью растянутый count-up на значение, с учётом speed/cap'а.
        float totalCountUpDur = ComputeCountUpDuration(currentValue);
        if (extraSpeedMultiplier > 0f && Mathf.Abs(extraSpeedMultiplier - 1f) > 0.0001f)
            totalCountUpDur /= extraSpeedMultiplier;

        // Cached image only used for sprite assignment from the tier star.
        Image starImg = _starImage;

        // With no thresholds there is only a count-up: no star, no marker and no colour change.
        if (tierThresholds == null || tierThresholds.Length == 0)
        {
            // Никаких порогов → просто count-up counter'а и пауза.
            await AnimateCounterAsync(currentValue, counterFormatter, totalCountUpDur, ct);
            if (_settings.afterCountDelay > 0f)
            {
                await WaitScaledAsync(_settings.afterCountDelay, ct);
            }
            return;
        }

        // Tier-loop: обрабатываем каждый порог ровно один раз.
        // На каждой итерации слайдер ползёт от 0 до min(tierThreshold, currentValue),
        // counter — параллельно на его значение. Если достигли (full-reached) — показываем
        // звезду на этом пути и идём к следующему порогу; иначе — останавливаемся.
        float prevThreshold = 0f;
        float counterStart = 0f;
        bool anyTierReached = false;
        for (int i = 0; i < tierThresholds.Length; i++)
        {
            float tierThreshold = tierThresholds[i];
            float tierRange = tierThreshold - prevThreshold;
            // Thresholds must rise strictly. A threshold that does not exceed the previous one is
            // skipped and shows no star, even if reached.
            if (tierRange <= 0f) { prevThreshold = tierThreshold; continue; }

            bool reachesTier = currentValue >= tierThreshold;
            float stageTarget = reachesTier ? tierThreshold : currentValue;
            float stageDelta = Mathf.Max(0f, stageTarget - prevThreshold);
            float stageRatio = Mathf.Clamp01(stageDelta / tierRange);
            // Each stage gets time in proportion to the value it counts, so the stages add up to
            // the full duration. Example: value 100, total 5 s, thresholds 30, 80 and 150 give
            // stages of 1.5 s, 2.5 s and 1 s, and the last bar stops at (100 - 80) / 70 ≈ 0.29.
            float stageDur = currentValue > 0.0001f
                ? totalCountUpDur * (stageTarget - counterStart) / currentValue
                : 0f;

            // Сброс слайдера в начало этапа (для i>0 предыдущий этап уже дополнил).
            if (_slider != null) _slider.value = 0f;
            // Keeps the current alpha; the lines after force it to 1 for the new stage.
            SetSliderColor();
            // Восстанавливаем alpha fill image (после фринал-фейда и между этапами), будто
            // слайдер composed of multiple separately-filled bars.
            if (_sliderFillImage != null)
            {
                Color c = _sliderFillImage.color;
                c.a = 1f;
                _sliderFillImage.color = c;
            }

            // Тики больше не привязаны к перескоку порога — они идут равномерно
            // по всей полоске (см. tick-loop ниже: каждый _settings.sliderTickStep доли).
            // Поэтому здесь только init-порошок.
            float tickStep = Mathf.Max(1e-4f, _settings.sliderTickStep);
            bool tickEnabled = !string.IsNullOrEmpty(_settings.sliderTickSfx)
                && tickStep > 0f && _slider != null;
            // The tick schedule restarts each stage, so ticks are spaced by tickStep within each
            // tier's bar.
            float nextTickThreshold = tickEnabled ? tickStep : float.PositiveInfinity;

            // Słайдер и counter движем параллельно: оба линейны в этом диапазоне
            // (counter по абсолютным значениям, slider по долям в этапе).
            if (stageDur > 0f)
            {
                float stageElapsed = 0f;
                while (stageElapsed < stageDur)
                {
                    // Skip leaves the loop, and the lines after it snap the counter and bar to the
                    // stage end. Later reached tiers still pass through, each with its star
                    // snapped in at once.
                    if (CountSkip) break;
                    ct.ThrowIfCancellationRequested();
                    stageElapsed += Time.unscaledDeltaTime * CountSpeed;
                    float t = Mathf.Clamp01(stageElapsed / stageDur);
                    float v = Mathf.Lerp(counterStart, stageTarget, t);
                    if (_counter != null && counterFormatter != null) _counter.SetText(counterFormatter(v));
                    if (_slider != null) _slider.value = stageRatio * t;

                    // Тик на каждом пересечении порога (до упора первого этапа).
                    if (tickEnabled)
                    {
                        float ratio = _slider.value;
                        // Ticks stop at stageRatio, so a partial stage plays about stageRatio /
                        // tickStep ticks. Several can fire in one frame when the bar jumps.
                        while (ratio >= nextTickThreshold && nextTickThreshold <= stageRatio)
                        {
                            PlaySfx(_settings.sliderTickSfx);
                            nextTickThreshold += tickStep;
                        }
                    }

                    await UniTask.Yield(PlayerLoopTiming.Update, ct);
                }
            }
            if (_counter != null && counterFormatter != null) _counter.SetText(counterFormatter(stageTarget));
            if (_slider != null) _slider.value = stageRatio;

            counterStart = stageTarget;
            prevThreshold = tierThreshold;

            // An unreached tier is the last one shown, and later tiers are not drawn.
            if (!reachesTier) break;

            anyTierReached = true;
            // Звезда проседает In-анимацией ПОСЛЕ завершения этапа подъёма —
            // иначе оба одновременно выглядели бы как один interleaved потерянный счётчик.
            // Цвет counter'а — тоже у Reveal: до этого момента оставался
            // нейтральным (counterNeutralColor), чтобы счётчик не выделялся
            // цветом звезды пока звезда ещё не появилась.
            if (starImg != null && tierStarSprites != null
                && i < tierStarSprites.Length && tierStarSprites[i] != null)
            {
                starImg.sprite = tierStarSprites[i];
            }
            Color? counterColor = (tierCounterColors != null && i < tierCounterColors.Length)
                ? tierCounterColors[i]
                : (Color?)null;
            await RevealStarAsync(counterColor, ct);
        }

        // After the loop counterStart holds the last stage target. When every tier is reached and
        // the value lies above the last threshold, the rest is not animated. With thresholds 30
        // and 80 and a value of 100, the counter counts to 80 over 80% of the time and then the
        // text jumps to 100.
        if (!anyTierReached)
        {
            if (_noStarMarker != null)
            {
                // Ни одна tier-метка не достигнута — показываем STAR_X_Label.7 вместо пустого
                // gas + задержки, чтобы визуально объяснить «ты тут не звезда».
                await PlayNoStarMarkerDelayedAsync(0f, ct);
            }
            else if (_counter != null && finalCounterColorNoTier.HasValue)
            {
                // Fallback when no no-star marker is configured: keep legacy tint for view visibility.
                _counter.color = finalCounterColorNoTier.Value;
            }
        }
        else
        {
            // Все затраты в этой позиции уже уменьшились в прошлом — если значение
            // осталось между последним тиром и currentValue (или до первого тира было
            // ноль свободенного speed'а), дотягиваем counter до точного final.
            if (currentValue > counterStart + 1e-4f && _counter != null && counterFormatter != null)
                _counter.SetText(counterFormatter(currentValue));

            // Тween fade-вниз: оставляем только Reveal'ы мигать; после последнего
            // fade заканчивается (или без Reveal'ов — оставляем colour как есть).
            if (_sliderFillImage != null && _settings.sliderFadeDuration > 0f)
            {
                _sliderColorTween?.Kill();
                _sliderColorTween = _sliderFillImage
                    .DOFade(0f, _settings.sliderFadeDuration)
                    .SetUpdate(true);
            }
        }

        if (_settings.afterCountDelay > 0f)
        {
            await WaitScaledAsync(_settings.afterCountDelay, ct);
        }
    }

    // === Phase 3: star reveal sequence ===

    /// <summary>
    /// Одна итерация multi-tier'а: медленный in слайдера пройден — анимируем появление
    /// star image (scale + shake анкор-позиции) параллельно с punch counter'а.
    /// </summary>
    private async UniTask RevealStarAsync(Color? counterColor, CancellationToken ct)
    {
        // The counter recolours and punches even when the row has no star.
        if (_counter != null)
        {
            if (counterColor.HasValue) _counter.color = counterColor.Value;
            _counter.transform.DOKill();
            _counter.transform.localScale = Vector3.one;
            _counter.transform
                .DOPunchScale(
                    Vector3.one * _settings.counterPunchStrength,
                    _settings.counterPunchDuration,
                    _settings.counterPunchVibrato,
                    _settings.counterPunchElasticity)
                .SetUpdate(true);
        }
        if (_star == null || _starRt == null) return;

        _starRt.DOComplete();
        _starRt.anchoredPosition = _starInitialAnchoredPos;
        _starRt.localEulerAngles = _starInitialLocalEulerAngles;
        _starRt.localScale = Vector3.one * _settings.starAppearStartScale;
        _star.SetActive(true);
        PlaySfx(_settings.starSfx);

        // LayoutRebuilder Canvas.ForceUpdateCanvases(); нужен, чтобы TMP's
        // автоменную auto-fit'ающим ширину внутри layout-контейнера позволил
        // child-звезду встать сразу в её целевой slot — иначе она «уплыла»
        // к предыдущей позиции числа и занимала десяток кадров перелёта.
        Canvas.ForceUpdateCanvases();
        if (_starRt.parent is RectTransform parentRt)
        {
            LayoutRebuilder.ForceRebuildLayoutImmediate(parentRt);
        }

        // On skip the star snaps to full size and the shake never starts.
        if (CountSkip)
        {
            _starRt.localScale = Vector3.one;
            return;
        }

        var seq = DOTween.Sequence().SetUpdate(true);
        seq.Append(_starRt
            .DOScale(Vector3.one, _settings.starAppearDuration)
            .SetEase(_settings.starAppearEase));
        seq.Append(_starRt.DOShakeAnchorPos(_settings.starShakeDuration, _settings.starShakeStrength, _settings.starShakeVibrato));

        // No random tilt is applied here, so the star keeps its initial rotation. Only the
        // scale-in is awaited.
        await WaitScaledAsync(_settings.starAppearDuration, ct);
        _starRt.localScale = Vector3.one;
    }

    /// <summary>
    /// Окрашивает counter в цвет итоговой звезды после задержки (когда весь slider дополнен).
    /// Используется, когда запись попала в звезду, но не требует эффекта появления звезды
    /// (звезда уже на том же ratio/уже удержана предыдущей строкой).
    /// </summary>
    private async UniTask ApplyFinalCounterColorDelayedAsync(float delay, Color? counterColor, CancellationToken ct)
    {
        if (delay > 0f) await WaitScaledAsync(delay, ct);
        if (_counter != null && counterColor.HasValue) _counter.color = counterColor.Value;
    }

    /// <summary>Восстанавливает позу и отображает звезду без анимации</summary>
    private void ShowStarStatic()
    {
        _starRt.DOComplete();
        _starRt.anchoredPosition = _starInitialAnchoredPos;
        _starRt.localScale = Vector3.one;
        // The tilt is rolled again on every call.
        _starRt.localEulerAngles = _starInitialLocalEulerAngles + new Vector3(0f, 0f, RandomStarRotationOffset());
        _star.SetActive(true);
    }

    /// <summary>
    /// Случайная составляющая поворота звезды, ±[min..max]° относительно базового
    /// (концы интервала — starRotationMinDegrees и starRotationMaxDegrees).
    /// Генерируется заново при каждом вызове.
    /// </summary>
    private float RandomStarRotationOffset()
    {
        float minDeg = Mathf.Min(_settings.starRotationMinDegrees, _settings.starRotationMaxDegrees);
        float maxDeg = Mathf.Max(_settings.starRotationMinDegrees, _settings.starRotationMaxDegrees);
        // Min and max are ordered first, so swapped settings still work, and the sign is random.
        // Example: 5 and 15 give a value in -15..-5 or 5..15.
        float radius = Random.Range(minDeg, maxDeg);
        return Random.value < 0.5f ? radius : -radius;
    }

    private async UniTask PlayStarDelayedAsync(float delay, Color? counterColor, CancellationToken ct, System.Action onStarAppeared = null)
    {
        if (delay > 0f) await WaitScaledAsync(delay, ct);
        // Цвет counter'а — только при появлении звезды, чтобы запись, уже удержанная
        // предыдущей строкой (та же звезда), не перекрашивалась раньше времени.
        if (_counter != null)
        {
            if (counterColor.HasValue) _counter.color = counterColor.Value;
            _counter.transform.DOKill();
            _counter.transform.localScale = Vector3.one;
            _counter.transform
                .DOPunchScale(
                    Vector3.one * _settings.counterPunchStrength,
                    _settings.counterPunchDuration,
                    _settings.counterPunchVibrato,
                    _settings.counterPunchElasticity)
                .SetUpdate(true);
        }

        _starRt.DOComplete();
        _starRt.anchoredPosition = _starInitialAnchoredPos;
        _starRt.localEulerAngles = _starInitialLocalEulerAngles;
        _starRt.localScale = Vector3.one * _settings.starAppearStartScale;
        _star.SetActive(true);
        PlaySfx(_settings.starSfx);

        // FORCE: LayoutRebuilder Canvas.ForceUpdateCanvases(); нужен до чтения
        // anchoredPosition, чтобы TMPro успел отдать final layout — иначе звезда
        // спавнится в стале и «уплывает» через несколько кадров (дёрг append'а
        // при auto-fit ширины рабит от свежего text.preferredWidth).
        Canvas.ForceUpdateCanvases();
        if (_starRt.parent is RectTransform parentRt)
        {
            LayoutRebuilder.ForceRebuildLayoutImmediate(parentRt);
        }

        // Колбек «звезда появилась» — вызывается ДО tween'а scale-in, синхронно с перелётом
        // объекта к слоту. Внешний код может синхронизировать сюда свои эффекты.
        onStarAppeared?.Invoke();

        // Случайный поворот по Z — генерируется здесь же, в фазе самого появления звезды.
        Vector3 targetEuler = _starInitialLocalEulerAngles + new Vector3(0f, 0f, RandomStarRotationOffset());

        if (CountSkip)
        {
            _starRt.localScale = Vector3.one;
            _starRt.localEulerAngles = targetEuler;
            return;
        }

        var seq = DOTween.Sequence().SetUpdate(true);
        seq.Append(_starRt
            .DOScale(Vector3.one, _settings.starAppearDuration)
            .SetEase(_settings.starAppearEase));
        // Random rotation: фиксируем целевой поворот сразу после scale-in (до shake),
        // чтобы shake трясся уже с учётом поворота, а не возвращал звезду в стартовый.
        seq.AppendCallback(() =>
        {
            if (_starRt != null) _starRt.localEulerAngles = targetEuler;
        });
        // Отскок анкор-позиции — асимметричный drop&rise.
        seq.Append(_starRt.DOShakeAnchorPos(_settings.starShakeDuration, _settings.starShakeStrength, _settings.starShakeVibrato));

        // Only the scale-in is awaited, so the shake goes on after this method returns.
        await WaitScaledAsync(_settings.starAppearDuration, ct);
        _starRt.localScale = Vector3.one;
    }

    /// <summary>
    /// Duration is |value| divided by the speed times the boost. The speed is capped by
    /// maxCountUpSpeed when that cap is above 0. Example: speed 50, boost 2 and value 1000 give 10
    /// s.
    /// </summary>
    private float ComputeCountUpDuration(float targetValue)
    {
        float baseSpeed = _settings.countUpSpeed;
        if (_settings.maxCountUpSpeed > 0f)
            baseSpeed = Mathf.Min(baseSpeed, _settings.maxCountUpSpeed);
        // Speed-boost: большие значения тратят непропорционально меньше времени
        // (константа → лог). На умеренных значениях бустер ≈ 1 — лишь малые растут.
        baseSpeed *= ComputeSpeedBoost(targetValue);
        // A zero or negative speed yields 0, and the count-up becomes instant.
        if (baseSpeed <= 0f) return 0f;
        return Mathf.Abs(targetValue) / baseSpeed;
    }

    /// <summary>
    /// Бустер времени count-up по |value|, логарифмический, сглаженный через log-трансформацию:
    ///   speedFactor(v) = min( base · (|v| / threshold)^(ln2 / ln(doubleEvery)), max ).
    /// Так factor РАСТЁТ со значением (а не падает): |v| = doubleEvery·threshold → ×(2·base).
    /// На |v| ≤ threshold — ровно 1.
    /// </summary>
    private float ComputeSpeedBoost(float targetValue)
    {
        float absValue = Mathf.Abs(targetValue);
        float threshold = _settings.speedBoostThreshold;
        // A threshold of 0 or below turns the boost off.
        if (threshold <= 0f || absValue <= threshold) return 1f;
        // Clamped above 1 so the log in the exponent is positive and nonzero.
        float doubleEvery = Mathf.Max(_settings.speedBoostDoubleEvery, 1.0001f);
        float ratio = absValue / threshold;
        // Example: threshold 100, doubleEvery 10 and base 1. A value of 1000 gives ratio 10,
        // exponent ln2 / ln10 ≈ 0.301 and boost 2. A value of 10000 gives 4 before the
        // speedBoostMax cap.
        float exponent = Mathf.Log(2f) / Mathf.Log(doubleEvery);
        float boost = _settings.speedBoostBase * Mathf.Pow(ratio, exponent);
        return Mathf.Min(boost, _settings.speedBoostMax);
    }

    private async UniTask AnimateCounterAsync(
        float targetValue,
        System.Func<float, string> counterFormatter,
        float dur,
        CancellationToken ct,
        bool emitTicks = false)
    {
        if (_counter == null || counterFormatter == null) return;

        // Счётчик ticks инкрементализно: на каждой границе кратного целого
        // (1, 2, 3, …) играем slider-tick, чтобы UI-инкремент и slider писчали
        // ВМЕСТЕ — классический синхон-инкремент count-up.
        bool tickEnabled = emitTicks && !string.IsNullOrEmpty(_settings.sliderTickSfx);
        // Ticks fire on each whole number crossed upward from 0, so negative targets never tick.
        // At most one tick plays per frame, however many whole numbers that frame crossed.
        int lastTickInt = Mathf.FloorToInt(0f);

        // A zero target or zero duration skips the loop, and only the final text is set.
        if (dur > 0f && Mathf.Abs(targetValue) > 1e-4f)
        {
            float elapsed = 0f;
            while (elapsed < dur)
            {
                if (CountSkip) break;
                ct.ThrowIfCancellationRequested();
                elapsed += Time.unscaledDeltaTime * CountSpeed;
                float t = Mathf.Clamp01(elapsed / dur);
                float v = targetValue * t;
                _counter.SetText(counterFormatter(v));

                if (tickEnabled)
                {
                    int curInt = Mathf.FloorToInt(v);
                    if (curInt > lastTickInt)
                    {
                        PlaySfx(_settings.sliderTickSfx);
                        lastTickInt = curInt;
                    }
                }

                await UniTask.Yield(PlayerLoopTiming.Update, ct);
            }
        }
        _counter.SetText(counterFormatter(targetValue));

        // Финальный tick на самое конечное целое — без него последний тик мог
        // не сыграться, если конец пришёлся между inкрементами.
        if (tickEnabled && Mathf.FloorToInt(targetValue) > lastTickInt)
        {
            PlaySfx(_settings.sliderTickSfx);
        }
    }

    /// <summary>
    /// Синхронизация с счётчиком: дорожка растёт вместе с числом
    /// (value = current / max) за totalDur секунд. Reverse-direction для значений,
    /// где меньше лучше: value = max / current. Ratio ограничен 1, тики играют
    /// каждые sliderTickStep доли дорожки.
    /// </summary>
    private async UniTask AnimateSliderAsync(
        float targetValue,
        float maxValue,
        bool inverted,
        float totalDur,
        CancellationToken ct)
    {
        if (_slider == null) return;
        // With no duration or no max, the bar stays at the 0 that ResetSlider left and no fade
        // runs.
        if (totalDur <= 0f || maxValue <= 0f) return;

        float ratio;
        if (inverted)
        {
            // Inverted rows treat smaller as better. The target is floored at 0.01% of max so a
            // zero target cannot divide by zero. Example: max 60 with target 90 gives 0.67, and
            // target 30 gives 2, clamped to 1.
            ratio = maxValue / Mathf.Max(targetValue, maxValue * 1e-4f);
        }
        else
        {
            ratio = targetValue / maxValue;
        }

        // A target of 0 or below leaves the bar empty.
        if (ratio <= 0f) return;
        ratio = Mathf.Min(ratio, 1f);

        // Fade-in: слайдер проявляется (alpha 0→1) в начале count-up, чтобы тир
        // не накладывался на слайдер до момента ratio>0. Длительность — доля totalDur,
        // не меньше минимальной и не больше самого totalDur.
        if (_sliderFillImage != null)
        {
            if (_settings.sliderFadeInFraction > 0f || _settings.sliderFadeInMinDuration > 0f)
            {
                // Example: totalDur 2 s, fraction 0.1 and minimum 0.3 s give max(0.2, 0.3) = 0.3
                // s. The result is never longer than totalDur.
                float fadeInDur = Mathf.Min(
                    totalDur,
                    Mathf.Max(totalDur * _settings.sliderFadeInFraction, _settings.sliderFadeInMinDuration));
                if (fadeInDur > 0f)
                {
                    Color col = _sliderFillImage.color;
                    col.a = 0f;
                    _sliderFillImage.color = col;
                    _sliderColorTween?.Kill();
                    _sliderColorTween = _sliderFillImage
                        .DOFade(1f, fadeInDur)
                        .SetEase(Ease.Linear)
                        .SetUpdate(true);
                }
            }
        }

        SetSliderColor();
        _slider.value = 0f;
        _sliderValueTween?.Kill();
        _sliderValueTween = null;

        // Тики автоматически распределены по всей дорожке: каждый tickStep.
        // При maxValue=200 и tickStep=0.005 — ровно 200 тиков по всему счёту,
        // даже при ratio не кратном tickStep (например 100/200=0.5).
        float tickStep = Mathf.Max(1e-4f, _settings.sliderTickStep);
        bool tickEnabled = !string.IsNullOrEmpty(_settings.sliderTickSfx) && tickStep > 0f;
        float nextTickThreshold = tickEnabled ? tickStep : float.PositiveInfinity;

        float elapsed = 0f;
        while (elapsed < totalDur)
        {
            if (CountSkip) break;
            ct.ThrowIfCancellationRequested();
            elapsed += Time.unscaledDeltaTime * CountSpeed;
            float t = Mathf.Clamp01(elapsed / totalDur);
            _slider.value = ratio * t;

            if (tickEnabled)
            {
                float ratValueLocal = _slider.value;
                // Ticks end at ratio, so their count is about ratio / tickStep. At tickStep 0.005
                // a full bar gives 200 and a half bar 100, whatever maxValue is.
                while (ratValueLocal >= nextTickThreshold && nextTickThreshold <= ratio)
                {
                    PlaySfx(_settings.sliderTickSfx);
                    nextTickThreshold += tickStep;
                }
            }

            await UniTask.Yield(PlayerLoopTiming.Update, ct);
        }
        _slider.value = ratio;

        // Если count-up прервали на полпути, дорожка могла ещё не полностью проявиться —
        // force-complete tween'а, чтобы слайдер не остался полупрозрачным.
        if (_sliderFillImage != null)
        {
            // On skip the fade-in is completed first, so the fade-out starts from full alpha.
            if (CountSkip && _sliderColorTween != null) _sliderColorTween.Complete();

            // Fade-out: после полного заполнения дорожка плавно гаснет.
            if (_settings.sliderFadeDuration > 0f)
            {
                _sliderColorTween?.Kill();
                _sliderColorTween = _sliderFillImage
                    .DOFade(0f, _settings.sliderFadeDuration)
                    .SetUpdate(true);
            }
        }
    }

    private void ResetSlider()
    {
        _sliderValueTween?.Kill();
        _sliderValueTween = null;
        _sliderColorTween?.Kill();
        _sliderColorTween = null;
        if (_slider != null) _slider.value = 0f;
        if (_sliderFillImage != null)
        {
            // A reset always restores full alpha.
            Color c = _settings.sliderBaseColor;
            c.a = 1f;
            _sliderFillImage.color = c;
        }
    }

    private void SetSliderColor()
    {
        if (_sliderFillImage == null) return;
        // Backfield alpha приберегается между stage'ами: tween может ещё держать
        // alpha = 0 на конце предыдущего этапа, а следующий этап возвращает 1 явно.
        Color c = _settings.sliderBaseColor;
        // Keeps the alpha so recolouring does not undo a running fade.
        c.a = _sliderFillImage.color.a;
        _sliderFillImage.color = c;
    }

    private void KillAllTweens()
    {
        if (_rt != null) _rt.DOKill();
        // Star tweens are completed, not killed, so the star ends on its final scale and position
        // instead of mid-tween.
        if (_starRt != null) _starRt.DOComplete();
        if (_counter != null) _counter.transform.DOKill();
        if (_noStarMarker != null) _noStarMarker.DOKill();
        if (_noStarMarkerCg != null) _noStarMarkerCg.DOKill();
        _sliderValueTween?.Kill();
        _sliderValueTween = null;
        _sliderColorTween?.Kill();
        _sliderColorTween = null;
    }

    private void EnsureCached()
    {
        if (_rt == null) _rt = (RectTransform)transform;
        if (_star != null && _starRt == null)
        {
            _starRt = (RectTransform)_star.transform;
            // The pose is captured only once. CopyStarInitialFrom also sets _starRt, so calling it
            // before the first EnsureCached keeps the copied pose and this capture never runs.
            if (_starRt != null && !_starInitialPosCached)
            {
                _starInitialAnchoredPos = _starRt.anchoredPosition;
                _starInitialLocalEulerAngles = _starRt.localEulerAngles;
                _starInitialPosCached = true;
            }
        }
        if (_slider != null && _sliderFillImage == null)
        {
            // slider.fillRect → its Image (declarative in scene)
            if (_slider.fillRect != null)
                _sliderFillImage = _slider.fillRect.GetComponent<Image>();
        }
        // No-medal смещение контента используются label и counter как якоря.
        if (_label != null && _labelRt == null)
        {
            _labelRt = _label.rectTransform;
            // Captured on the first call, before any offset is applied, so
            // ApplyContentOffset(false) always returns to the layout position.
            _labelInitialPos = _labelRt.anchoredPosition;
        }
        if (_counter != null && _counterRt == null)
        {
            _counterRt = _counter.rectTransform;
            _counterInitialPos = _counterRt.anchoredPosition;
        }
    }

    /// <summary>
    /// Сдвигает TMP-элементы по X, чтобы занять место медали при no-medal режиме.
    /// Вызывается в каждом PlayAsync, чтобы текущий запуск сбрасывал прошлый
    /// чужой сдвиг (каждый def+index переиспользует один набор entry объектов).
    /// </summary>
    private void ApplyContentOffset(bool noMedal)
    {
        // Only X moves. Passing false restores the captured positions and clears a shift left by
        // an earlier run of this reused entry.
        Vector2 offset = new Vector2(noMedal ? _settings.noMedalContentOffsetX : 0f, 0f);
        if (_labelRt != null) _labelRt.anchoredPosition = _labelInitialPos + offset;
        if (_counterRt != null) _counterRt.anchoredPosition = _counterInitialPos + offset;
    }

    /// <summary>
    /// Проигрывает one-shot UI-сэмпл через GameSounds. Игнорируем вызов, если Instance
    /// не готов (например, в редакторной сцене без GameSounds) — чтобы EW-интро можно
    /// было поставить вне игровой сцены без лишних ошибок.
    /// </summary>
    private static void PlaySfx(string evt)
    {
        // An empty event name or a missing GameSounds instance makes this a no-op.
        if (string.IsNullOrEmpty(evt)) return;
        if (GameSounds.Instance == null) return;
        GameSounds.Instance.PlayOneShot(evt);
    }

    private void OnDestroy()
    {
        // Tweens started here stop with the entry, except star tweens, which are completed.
        KillAllTweens();
    }
}
