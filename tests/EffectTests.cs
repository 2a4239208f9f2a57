using System.Linq;
using Desynched.Audio;
using Desynched.Cam;
using Desynched.Particles;
using Desynched.Player;
using Desynched.Time;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class EffectTests
{
    /// <summary>Continues a save in which Player 1 holds a revolver.</summary>
    static void ContinueWithRevolver()
    {
        Play.StartWithSave("Revolver");
        Play.Run("click Play", "click Host", "click Continue", "frames 200");
    }

    static AudioSource[] PooledSources() => GameObject.Find("AudioSourceParent")?.GetComponentsInChildren<AudioSource>(true) ?? new AudioSource[0];
    static int Plays() => PooledSources().Sum(s => s.playCount);
    static bool Heard(string clip) => PooledSources().Any(s => s.lastPlayed?.name == clip);

    /// <summary>Particles emitted by the named effect's present (0) or past (1) system.</summary>
    static int Emitted(string effect, int past) => Play.Find("ParticleManager").GetComponentsInChildren<ParticleSystem>()
        .Single(p => p.name.StartsWith(effect) && p.GetComponent<Renderer>().material.GetInt(Shader.PropertyToID("DesyncEffect")) == past).particleCount;

    static readonly System.Func<Vector2, Vector2, bool> Near = (a, b) => (a - b).magnitude < 1e-3f;
    const string Explosion = "FX_DebugProjectile_Explosion_Friendly";

    [Fact]
    public void CameraFollowsLeansToTheAimAndKicksBackOnAShotAtTheWall()
    {
        ContinueWithRevolver();
        var pawn = PlayerController.LocalPlayerContr.Pawn.transform;
        var screen = ScreenRender.RectTransform;
        Play.Run("mouse 960 0", "key A down", "frames 30", "key A up", "frames 2");
        Assert.True(pawn.position.x < -4);
        Assert.Equal((Vector2)pawn.position, (Vector2)MainCamera.I.transform.position);
        Assert.Equal(new Vector2(0, 16), screen.anchoredPosition, Near);   // aim 5 units south: 0.2 of it, 16 px a unit, the other way

        // The shot south kicks the view north (its shake has expired by then), hits the wall with a
        // present explosion, and the kick fades.
        int plays = Plays();
        Play.Run("button 0 down", "frames 12", "button 0 up");
        Assert.InRange(screen.anchoredPosition.y, 16.5f, 18f);
        Assert.True(Heard("shots_revolver"));
        Assert.Equal(plays + 1, Plays());   // the host's own shot is heard once
        Play.Run("frames 90");
        Assert.Equal(new Vector2(0, 16), screen.anchoredPosition, Near);
        Assert.Equal(new[] { true, false }, new[] { Emitted(Explosion, 0) > 0, Emitted(Explosion, 1) > 0 });

        Play.Run("button 1 down", "frames 1", "button 1 up", "frames 2");   // one swing, one of each effect
        Assert.Equal(new[] { 1, 1 }, new[] { Emitted("FX_Hit_Star", 0), Emitted("FX_Dust_Ring", 0) });
        Assert.Empty(StandIn.Errors);
    }

    [Fact]
    public void TimeJumpFadesTheScreenAndMovesSoundsAndParticlesToThePast()
    {
        ContinueWithRevolver();
        var screen = ScreenRender.RectTransform.GetComponent<RawImage>().material;
        int transition = Shader.PropertyToID("ScreenTransitionProgress"), desync = Shader.PropertyToID("Desync_Effect_Strength");
        Play.Run("mouse 960 0", "key Q down", "frames 1", "key Q up", "frames 15");
        Assert.Equal(TimeMode.Desynch, PlayerController.P1TimeMode);
        Assert.InRange(screen.GetFloat(transition), 0.4f, 0.6f);
        Assert.InRange(screen.GetFloat(desync), 0.4f, 0.6f);
        Play.Run("frames 20");
        Assert.Equal(new[] { 1f, 1f }, new[] { screen.GetFloat(transition), screen.GetFloat(desync) });

        // The past shot is heard and explodes on the wall in the past.
        Play.Run("button 0 down", "frames 1", "button 0 up", "frames 80");
        Assert.True(Heard("shots_revolver"));
        Assert.True(Emitted(Explosion, 1) > 0);

        // A present lever is not heard in the past, a past one is, from a source back in the pool.
        int plays = Plays(), sources = PooledSources().Length;
        AudioManager.PlaySoundAtPosition(Vector2.zero, "lever", TimeMode.Synch);
        Assert.Equal(plays, Plays());
        AudioManager.PlaySoundAtPosition(new Vector2(3, 1), "lever", TimeMode.Desynch);
        Assert.Equal(plays + 1, Plays());
        Assert.Equal(sources, PooledSources().Length);
        var lever = PooledSources().Single(s => s.gameObject.activeSelf);
        Assert.Equal(("interact_lever", new Vector3(3, 1, 0)), (lever.clip.name, lever.transform.position));
        Assert.Throws<System.Exception>(() => ParticleManager.EmitOnce("FX_Smoke", Vector2.zero));
    }

    [Fact]
    public void CanvasScalesWithTheDisplayAndDecorSetsItsShaderValues()
    {
        Play.HostNewGame();
        var ui = Play.Find("PlayerUI").GetComponent<Canvas>();
        Assert.Equal(4f, ui.scaleFactor);   // 1920x1080 over 480x270
        var scaler = ui.GetComponent<CustomCanvasScaler>();
        StandIn.Set(scaler, "m_ReferenceResolution", new Vector2(800, 600));
        StandIn.Set(scaler, "m_ScreenMatchMode", CanvasScaler.ScreenMatchMode.Expand);
        Play.Frames(1);
        Assert.Equal(1.8f, ui.scaleFactor, 4);
        StandIn.Set(scaler, "m_ScreenMatchMode", CanvasScaler.ScreenMatchMode.Shrink);
        Play.Frames(1);
        Assert.Equal(2.4f, ui.scaleFactor, 4);

        Assert.Equal(new Vector3(-5, 4.5f, 0), Play.Find("Glow").transform.position);   // (-4.97, 4.52) on the 16 px grid
        int seed = Shader.PropertyToID("Seed");
        var seeds = new[] { "Decor_Seed", "Glow" }.Select(n => Play.Find(n).GetComponent<SpriteRenderer>().material.GetFloat(seed)).ToArray();
        Assert.All(seeds, s => Assert.InRange(s, 0f, 1f));
        Assert.NotEqual(seeds[0], seeds[1]);
        Assert.Equal(new Vector2(2, 1), Play.Find("Decor_Path").GetComponent<LineRenderer>().material.mainTextureScale);   // width 0.5
    }
}
