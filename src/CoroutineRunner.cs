/*
 * Lets static code run a coroutine by creating a persistent host GameObject that carries this
 * component. The host steps the given enumerator through a wrapper and destroys itself once the
 * enumerator finishes.
 */
using UnityEngine;

public class CoroutineRunner : MonoBehaviour
{
    public static void RunCoroutine(System.Collections.IEnumerator coroutine)
    {
        GameObject runnerGameObject = new GameObject("runner");
        DontDestroyOnLoad(runnerGameObject);
        CoroutineRunner coroutineRunner = runnerGameObject.AddComponent<CoroutineRunner>();
        coroutineRunner.StartCoroutine(coroutineRunner.MonitorRunning(coroutine));
    }

    /// <summary>
    /// Handles routine disposal
    /// </summary>
    private System.Collections.IEnumerator MonitorRunning(System.Collections.IEnumerator coroutine)
    {
        while(coroutine.MoveNext())
        {
            yield return coroutine.Current;
        }

        Destroy(gameObject);
    }
}
