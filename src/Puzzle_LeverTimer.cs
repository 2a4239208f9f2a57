/*
 * Runs a countdown started by a lever. LeverActive sets time to TimeToReach, a coroutine lowers it
 * each frame and raises OnConditionReached at zero, and LeverInactive stops and resets it.
 * OnTimeChanged reports every change.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class Puzzle_LeverTimer : MonoBehaviour
{
    public UnityEvent OnConditionReached;
    public int TimeToReach;
    public float time;
    public event Action<float> OnTimeChanged;

    
    Coroutine _countDown;
    public void LeverActive()
    {
        time = TimeToReach;
        OnTimeChanged?.Invoke(time);
        // Activating again while the countdown runs only resets time; ??= keeps a single
        // coroutine.
        _countDown ??= StartCoroutine(CountDown());
    }


    private IEnumerator CountDown()
    {
        while(time > 0)
        {
            time -= Time.deltaTime;
            OnTimeChanged?.Invoke(time);
            Debug.Log(time);
            yield return null;
        }
        OnConditionReached?.Invoke();
        _countDown = null;

    }

    public void LeverInactive()
    {
        // Stops the countdown and resets the shown time.
        if (_countDown != null) StopCoroutine(_countDown);
        _countDown = null;
        time = TimeToReach;
        OnTimeChanged?.Invoke(time);
    }
}
