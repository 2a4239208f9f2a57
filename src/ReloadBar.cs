/*
 * Shows reload progress for the parent pawn's gun. On equip it subscribes to the gun's reloading
 * event. When a reload starts, the bar fades in and a coroutine fills it each frame from elapsed
 * reload time. When the reload ends, the bar fades out and the slider resets once the fade is
 * done.
 */
using Desynched.Weapons;
using DG.Tweening;
using Mirror;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ReloadBar : MonoBehaviour
{

    [SerializeField] private CanvasGroup _canvasGroup;

    [SerializeField] Slider reloadSlider;

    // Pawn
    Desynched.Units.Pawn _pawn;

    // Weapon
    Weapon_Base _weaponBase;

    void Awake()
    {
        // Needs a Pawn on a parent object; the slider is taken from the first child slider,
        // replacing any inspector value.
        _pawn = GetComponentInParent<Desynched.Units.Pawn>();
        _pawn.OnWeaponEquip += OnEquippingWeapon;
        reloadSlider = GetComponentInChildren<Slider>();
    }

    /// <summary>
    /// Waits for delay seconds, then fades the group to fully shown or hidden over time seconds.
    /// </summary>
    void FadeUI(bool show, float time, float delay)
    {
        Sequence mySequence = DOTween.Sequence();
        mySequence.AppendInterval(delay);
        mySequence.Append(_canvasGroup.DOFade(show ? 1 : 0, time));
    }

    private void ActivateReloadBar(bool isReloading)
    {
        if (isReloading)
        {
            FadeUI(true, 0.2f, 0);
            StartCoroutine(ChangeSliderValue());
        }

        else
        {
            FadeUI(false, 0.2f, 0);
            Sequence mySequence = DOTween.Sequence();
            mySequence.AppendInterval(0.2f);
            mySequence.AppendCallback(() =>
            {
                // Runs after the 0.2 s fade, so the bar empties while it is invisible.
                reloadSlider.value = 0;
            });
            
           
        }
    }

    IEnumerator ChangeSliderValue()

    {
        Gun_Base gunbase = _weaponBase as Gun_Base;

        while (gunbase.Magazine_RemainingReloadDuration > 0)
        {
            // Progress is elapsed over total time: a duration of 2 with 0.5 remaining gives 0.75.
            // The loop ends once the remaining time reaches 0.
            reloadSlider.value = (gunbase.Magazine_ReloadDuration - gunbase.Magazine_RemainingReloadDuration) / gunbase.Magazine_ReloadDuration;
            yield return null;
        }
    }

    private void OnEquippingWeapon(Weapon_Base weap)

    {
        // The cast needs the equipped weapon to be a Gun_Base, or subscribing fails.
        weap.TryGetComponent(out _weaponBase);
        (_weaponBase as Gun_Base).OnReloading += ActivateReloadBar;
    }
}
