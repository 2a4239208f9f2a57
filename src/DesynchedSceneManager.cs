/*
 * Loads scenes through a single persistent instance, and the static LoadScene starts a coroutine
 * on that instance. With a load screen, the LoadScreen scene first replaces everything and the
 * target scene is then added on top of it. Load progress goes to LoadScreen each frame, and the
 * async operation is kept in NetworkManager.loadingSceneAsync. SceneLoadFinished removes the load
 * screen afterwards.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Mirror;

public class DesynchedSceneManager : MonoBehaviour
{
    private static DesynchedSceneManager I;

    private void Awake()
    {
        if(I) { Destroy(gameObject); return; }

        I = this;
        DontDestroyOnLoad(this);
    }

    public static void LoadScene(string sceneName, bool loadScreen, LoadSceneMode loadSceneMode = LoadSceneMode.Single)
    {
        I.StartCoroutine(I.LoadSceneRoutine(sceneName, loadScreen, loadSceneMode));
    }

    public static void SceneLoadFinished(string sceneName)
    {
        LoadScreen.Disable();
    }

    private IEnumerator LoadSceneRoutine(string sceneName, bool loadScreen, LoadSceneMode loadSceneMode)
    {
        Scene currentScene = SceneManager.GetActiveScene();

        if (loadScreen)
        {
            SceneManager.LoadScene("LoadScreen", LoadSceneMode.Single);
            // Additive mode keeps the load screen scene alive underneath the target scene.
            loadSceneMode = LoadSceneMode.Additive;
        }


        Debug.Log("Loading scene " + sceneName + " " + (loadScreen ? "with LoadScreen" : "without LoadScreen") + " ");

        yield return null;
        NetworkManager.loadingSceneAsync = SceneManager.LoadSceneAsync(sceneName, loadSceneMode);
        
        while (!NetworkManager.loadingSceneAsync.isDone)
        {
            LoadScreen.SetProgress(NetworkManager.loadingSceneAsync.progress);
                
            yield return null;
        }
    }


}
