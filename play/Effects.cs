using System.Collections.Generic;
using Desynched.Cam;
using Desynched.Effects;
using UnityEngine;
using UnityEngine.UI;
using static Build;

/// <summary>
/// The level's decor effects: a path line whose texture keeps its aspect (PathLineRenderer), and a
/// shader-seeded sprite (ShaderMaterialInitializer) with a seeded child that snaps to the 16 px grid
/// (SnapToPixelGrid). No colliders: they sit off every path and firing line.
/// </summary>
public static partial class Game
{
    static partial void EffectResources()
    {
        Assets["PathMat"] = Material("PathMat");
        Assets["DissolveMat"] = Material("DissolveMat");
    }

    static partial void EffectArea()
    {
        var path = Go("Decor_Path", null, 0, -6);
        path.Add<LineRenderer>("m_StartWidth", 0.5f, "m_Material", Get<Material>("PathMat"));
        path.Add<PathLineRenderer>();

        var seed = Go("Decor_Seed", null, -5, 4);
        seed.Add<SpriteRenderer>("m_Sprite", Sprite("decor_lamp"), "m_Material", Get<Material>("DissolveMat"));
        seed.Add<ShaderMaterialInitializer>();
        var glow = Go("Glow", seed.transform, 0.03f, 0.52f);
        glow.Add<SpriteRenderer>("m_Sprite", Sprite("decor_glow"), "m_Material", Get<Material>("DissolveMat"));
        glow.Add<ShaderMaterialInitializer>();
        glow.Add<SnapToPixelGrid>();

        Go("EffectLog").Add<EffectLog>();
    }
}

/// <summary>
/// What a player would see and hear of the effects, as nothing is drawn or heard: prints the
/// camera's target, the screen's offset (aim lean, recoil kick, shake) when it moves 2 px or more,
/// the screen material's time-jump transition and desync strength when they leave or reach 0 or 1,
/// each sound played and each particle burst ("[sound frame 240] shots_revolver at (-2.0, 0.1)").
/// </summary>
public class EffectLog : MonoBehaviour
{
    static readonly int Transition = Shader.PropertyToID("ScreenTransitionProgress"), Desync = Shader.PropertyToID("Desync_Effect_Strength");
    static readonly int PastEffect = Shader.PropertyToID("DesyncEffect");
    readonly Dictionary<Object, int> _counts = new();
    Transform _target;
    Vector2 _offset;
    float _transition, _desync;

    void LateUpdate()
    {
        if (MainCamera.I && MainCamera.I.Target != _target && (_target = MainCamera.I.Target)) Print("camera", "following " + _target.name);
        var screen = ScreenRender.RectTransform;
        if (!screen) return;
        if ((screen.anchoredPosition - _offset).magnitude >= 2) Print("camera", $"screen offset ({(_offset = screen.anchoredPosition).x:0.0}, {_offset.y:0.0})");
        var material = screen.GetComponent<RawImage>().material;
        Phase("transition", ref _transition, material.GetFloat(Transition));
        Phase("desync effect", ref _desync, material.GetFloat(Desync));
        foreach (var source in FindObjectsOfType<AudioSource>())
            if (Counted(source, source.playCount) is int n && source.lastPlayed)
                Print("sound", $"{source.lastPlayed.name}{(n > 1 ? " x" + n : "")} at ({source.transform.position.x:0.0}, {source.transform.position.y:0.0})");
        foreach (var system in FindObjectsOfType<ParticleSystem>())
            if (Counted(system, system.particleCount) is int n)
                Print("particles", $"{system.name.Replace("(Clone)", "")} ({(system.GetComponent<Renderer>().material.GetInt(PastEffect) == 1 ? "past" : "present")}) +{n}");
    }

    /// <summary>How much a count grew since the last frame, or null.</summary>
    int? Counted(Object what, int count)
    {
        _counts.TryGetValue(what, out var before);
        _counts[what] = count;
        return count > before ? count - before : null;
    }

    void Phase(string what, ref float before, float now)
    {
        if (now != before && (before is 0 or 1 || now is 0 or 1)) Print("screen", $"{what} {now:0.##}");
        before = now;
    }

    static void Print(string what, string text) => Debug.Log($"[{what} frame {Time.frameCount}] {text}");
}
