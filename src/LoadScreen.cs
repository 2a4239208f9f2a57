/*
 * A component of the LoadScreen scene that exposes itself statically, shows load progress on a
 * slider, and unloads its own scene on Disable. Active keeps Disable from unloading the scene
 * twice.
 */
using UnityEngine.UI;
using UnityEngine;
using UnityEngine.SceneManagement;

public class LoadScreen : MonoBehaviour
{
    public static LoadScreen I;
    public static bool Active;
    [SerializeField] private Slider LoadScreenProgressBar;

    private void Awake()
    {
        I = this;
        Active = true;
    }

    private void OnDestroy()
    {
        I = null;
        Active = false;
    }

    public static void SetProgress (float progress)
    {
        if(!I) { return; }

        I.LoadScreenProgressBar.SetValueWithoutNotify(progress);
    }

    public static void Disable ()
    {
        if(!Active) { return; }

        SceneManager.UnloadSceneAsync("LoadScreen");
        Active = false;
    }

}
