/*
 * A single HUD instance that survives scene loads and shows time mode, time scale, both players'
 * desync sliders, health and time power. Events from TimeManager and the network manager drive the
 * time displays through subscriptions made in OnEnable. The static entry points reach the HUD
 * through I, so the singleton must already exist. Health and time power both use a trailing
 * feedback bar. The new value shows at once, and the trailing bar holds for one second, then
 * shrinks by one unit per second in a coroutine until it meets the current value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Desynched.Network;
using Desynched.Time;
using Desynched.Units;
using DG.Tweening;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PlayerUI : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance in Awake; any later instance destroys its GameObject.
    /// </summary>
    public static PlayerUI I;

    [Header("References")]
    [SerializeField] private TMP_Text TimeModeText;
    [SerializeField] private Image TimeModeImage;
    [SerializeField] private TMP_Text TimeScaleText;
    [SerializeField] private Slider Player1_DesyncSlider;
    [SerializeField] private Slider Player2_DesyncSlider;
    [SerializeField] private GameObject ClockGameObj;
    [SerializeField] private Slider PlayerHealthSlider;
    [SerializeField] private Slider PlayerHealthSlider_Damaged;

    [Header("TimeBar")]
    [SerializeField] private Image TimeBarCircle;
    [SerializeField] private Image TimeBarCircle_Feedback;
    [SerializeField] private Image TimeBarBar;
    [SerializeField] private Image TimeBarBar_Feedback;
    [SerializeField] private Animation Anim_NotEnoughTimePower;

    [Header("UIElements")]
    [SerializeField] private GameObject PlayerHealth;
    [SerializeField] private GameObject Time;

    private Animator[] ClockAnims;

    [Header("Prefabs")]
    [SerializeField] private Sprite SyncImage;
    [SerializeField] private Sprite DesyncImage;



    // Health UI Vars
    Coroutine _coroutine_healthDamagedEffect = null;
    float _healthDamagedDelay_remaining;
    const float _healthDamagedDelay = 1f;
    float _damagedSliderVal;

    // TimePower UI Vars
    Coroutine _coroutine_timePowerFeedbackEffect = null;
    float _timePowerFeedbackDelay_remaining;
    const float _timePowerFeedbackDelay = 1f;
    float _timePowerFeedbackVal;
    float _timePowerVal;

    /// <summary>
    /// Keeps OnEnable from adding the handlers a second time before OnDisable has removed them.
    /// </summary>
    private bool _eventsSubscribed = false;

    //Called when the level starts
    private void Awake()
    {
        // Setup singleton
        if (I && I != this)
        { 
            Destroy(gameObject);
            Debug.LogWarning("Duplicate PlayerUI destroyed with facts and logic.");
            return;
        }
        else 
        {
            I = this;

            DontDestroyOnLoad(this);

            // Setup Clock Animators
            ClockAnims = ClockGameObj.GetComponentsInChildren<Animator>();

            // to prevent bugs with DesynchedNetworkManager singleton
            // being called at the wrong time
            SetUIElementsActive(false, PlayerData.New);
        }
    }

    private void Start()
    {
        Desynched.Menu.PauseMenu.SetActive(false);
    }

    private void OnEnable()
    {
        if (!_eventsSubscribed)
        {
            TimeManager.OnLocalPlayerTimeScaleChanged += OnTimeScaleChanged;
            TimeManager.OnPlayerTimeDiffChanged += OnPlayerTimeDifferenceChanged;
            DesynchedNetworkManager.OnBeforeClientChangeScene += SceneCleanup;
            DesynchedNetworkManager.OnBeforeServerChangeScene += SceneCleanup;
        }
        _eventsSubscribed = true;
    }

    private void OnDisable()
    {
        if (_eventsSubscribed)
        {
            TimeManager.OnLocalPlayerTimeScaleChanged -= OnTimeScaleChanged;
            TimeManager.OnPlayerTimeDiffChanged -= OnPlayerTimeDifferenceChanged;
            DesynchedNetworkManager.OnBeforeClientChangeScene -= SceneCleanup;
            DesynchedNetworkManager.OnBeforeServerChangeScene -= SceneCleanup;
            _eventsSubscribed = false;
        }
    }

    public void ChangeTimeMode(TimeMode timeMode)
    {
        switch (timeMode)
        {
            case TimeMode.Synch:
                TimeModeText.SetText("SYNCHED");
                TimeModeImage.sprite = SyncImage;
                break;
            case TimeMode.Desynch:
                TimeModeText.SetText("DESYNCHED");
                TimeModeImage.sprite = DesyncImage;
                break;
        }
    }

    /// <summary>
    /// Resets the displays to zero time difference, scale 1 and Synch before a scene change.
    /// </summary>
    public static void SceneCleanup()
    {
        I.OnPlayerTimeDifferenceChanged(0, 0);
        I.OnTimeScaleChanged(1f);
        I.ChangeTimeMode(TimeMode.Synch);
    }

    /// <summary>
    /// Sliders are inverted, so a larger time difference empties the slider.
    /// </summary>
    private void OnPlayerTimeDifferenceChanged(float player1Diff, float player2Diff)
    {
        float sliderVal1 = SliderValueFromTimeDiff(player1Diff);
        float sliderVal2 = SliderValueFromTimeDiff(player2Diff);

        Player1_DesyncSlider.value = 1f - sliderVal1;
        Player2_DesyncSlider.value = 1f - sliderVal2;
    }

    /// <summary>
    /// Maps a time difference to 0..1, rounded to steps of 0.02. Up to 5 it is linear, so 3 gives
    /// 0.3. Above 5 it equals 1 - 5/(2·diff), so 10 gives 1 - 0.25 = 0.75. Both branches give 0.5
    /// at 5.
    /// </summary>
    private float SliderValueFromTimeDiff(float timeDiff)
    {
        timeDiff = timeDiff <= 5 ? timeDiff / 10 : 1 - ((2 * timeDiff + 5) / (2 * timeDiff) - 1);
        return (float)Math.Round(timeDiff * 50f) / 50f;
    }

    public void OnTimeScaleChanged(float value)
    { 
        // One decimal place, e.g. 0.5 shows as "x0.5".
        TimeScaleText.SetText(string.Format("x{0:0.0}", value));

        // Set clock animator speed
        foreach (Animator anim in ClockAnims)
        {
            anim.speed = value;
        }
    }

    /// <summary>
    /// Rewinding before Play restarts the warning from its start even while it is already playing.
    /// </summary>
    public static void OnNotEnoughTimePower()
    {
        I.Anim_NotEnoughTimePower.Rewind();
        I.Anim_NotEnoughTimePower.Play();
    }
    #region TimeBarFeedback

    /// <summary>
    /// Health is split into 20 bars rounded up, so 0.51 gives 11 bars. Each bar adds 0.043 to a
    /// base of 0.15, so 11 bars give 0.15 + 0.473 = 0.623. The damaged bar never drops below the
    /// new value here. Each call resets the one-second hold, and a new coroutine starts only when
    /// none is running.
    /// </summary>
    public static void UpdatePlayerHealth(float percentHealth, float delta)
    {
        // because I override the slider fill in a complicated way,
        // I can't use the slider functions
        int nBars = Mathf.CeilToInt(percentHealth * 20);
        float val = 0.15f + 0.086f * nBars / 2;

        I.PlayerHealthSlider.SetValueWithoutNotify(val);

        // Healthbar damaged logic
        I._damagedSliderVal = Math.Max(val, I.PlayerHealthSlider_Damaged.value);
        I.PlayerHealthSlider_Damaged.SetValueWithoutNotify(I._damagedSliderVal);
        I._healthDamagedDelay_remaining = _healthDamagedDelay;

        if (I._coroutine_healthDamagedEffect == null)
            I._coroutine_healthDamagedEffect = I.StartCoroutine(I.HealthDamagedEffect());
    }

    /// <summary>
    /// Runs while the damaged bar is above health: it waits out the remaining hold, then lowers the
    /// bar by deltaTime each frame, clamped at the health value. Clearing the handle on exit lets
    /// the next hit start a new run.
    /// </summary>
    IEnumerator HealthDamagedEffect()
    {
        while (_damagedSliderVal > I.PlayerHealthSlider.value)
        {
            float deltaTime = UnityEngine.Time.deltaTime;

            if (_healthDamagedDelay_remaining > 0)
            {
                _healthDamagedDelay_remaining -= deltaTime;

            }
            else
            {
                _damagedSliderVal = Math.Max(I.PlayerHealthSlider.value, _damagedSliderVal - deltaTime);
                I.PlayerHealthSlider_Damaged.SetValueWithoutNotify(_damagedSliderVal);
            }

            yield return null;
        }

        _coroutine_healthDamagedEffect = null;
    }

    /// <summary>
    /// Same hold-then-shrink loop as the health effect, with the value split between circle and bar
    /// through ConvertToCircleBar.
    /// </summary>
    IEnumerator TimePowerFeedbackEffect()
    {
        while (_timePowerFeedbackVal > I._timePowerVal)
        {
            float deltaTime = UnityEngine.Time.deltaTime;

            if (_timePowerFeedbackDelay_remaining > 0)
            {
                _timePowerFeedbackDelay_remaining -= deltaTime;

            }
            else
            {
                _timePowerFeedbackVal = Math.Max(I._timePowerVal, _timePowerFeedbackVal - deltaTime);
                (I.TimeBarCircle_Feedback.fillAmount, I.TimeBarBar_Feedback.fillAmount) = ConvertToCircleBar(_timePowerFeedbackVal);
            }

            yield return null;
        }

        _coroutine_timePowerFeedbackEffect = null;
    }

    #endregion TimeBarFeedback

    #region UIElementHandling

    /// <summary>
    /// Hiding with no singleton returns early. Showing needs I, and playerData is only read when
    /// active is true.
    /// </summary>
    public static void SetUIElementsActive(bool active, PlayerData playerData)
    {
        if (!active && I == null) { return; }
        
        I.PlayerHealth.SetActive(active);
        bool timePowerUnlocked = active && (playerData.HasUnlocked(PlayerData.Unlocks.BulletTime) || playerData.HasUnlocked(PlayerData.Unlocks.TimeJump));
        I.Time.SetActive(timePowerUnlocked);
        I.Time.SetActive(active);
    }

    /// <summary>
    /// The main fill updates at once; the feedback value is never set below the new amount.
    /// </summary>
    public static void UpdateTimeBar(float percentAmount)
    {
        I._timePowerVal = percentAmount;
        (I.TimeBarCircle.fillAmount, I.TimeBarBar.fillAmount) = ConvertToCircleBar(percentAmount);

        // Feedback
        I._timePowerFeedbackDelay_remaining = _timePowerFeedbackDelay;
        I._timePowerFeedbackVal = Mathf.Max(percentAmount, I._timePowerFeedbackVal);
        (I.TimeBarCircle_Feedback.fillAmount, I.TimeBarBar_Feedback.fillAmount) = ConvertToCircleBar(I._timePowerFeedbackVal);

        if (I._coroutine_timePowerFeedbackEffect == null)
            I._coroutine_timePowerFeedbackEffect = I.StartCoroutine(I.TimePowerFeedbackEffect());
    }

    /// <summary>
    /// The threshold is 0.75. Up to it, the circle fills amount·4/3 and the bar stays empty, so 0.3
    /// gives a circle of 0.4. Above it, the circle is full and the bar is (amount - 0.75)·4, so 1.0
    /// gives a bar of 1. At exactly 0.75 the circle is 1 and the bar is 0.
    /// </summary>
    private static (float, float) ConvertToCircleBar(float percentAmount)
    {
        float circle_maxbar = 4;
        float barMaxBar = 3;
        float maxOf_percentAmount = 0.25f * barMaxBar;

        float circleOut = percentAmount > maxOf_percentAmount ? 1 : percentAmount / barMaxBar * circle_maxbar;
        float barOut = percentAmount < maxOf_percentAmount ? 0 : (percentAmount - maxOf_percentAmount) * circle_maxbar;

        return (circleOut, barOut);
    }

    #endregion UIElementHandling
}
