/*
 * Tests the small adapters between this code and the game or BepInEx: scaling the player's light,
 * detecting the player, looking up plugins, checking whether the run ends this frame, and the row
 * order of a loaded PNG. The tests rely on the stub GameObject, where all components of one object
 * share a Transform.
 */
namespace LanteFen.Tests;

using System.Linq;
using BepInEx;
using BepInEx.Unity.IL2CPP;
using UnityEngine;
using Xunit;

public class GameTests {
    [Fact]
    public void PlayerLightScalesEachTransformOnceAndLeavesBuildsAlone() {
        // lightRenderer and smallLightRenderer sit on the same object and therefore share one
        // Transform. A result of 2 rather than 4 shows that each Transform is scaled only once.
        var player = new GameObject();
        var emitter = player.AddComponent<LightEmitter>();
        var shared = new GameObject();
        shared.transform.parent = player.transform;
        emitter.lightRenderer = shared.AddComponent<Component>();
        emitter.smallLightRenderer = shared.AddComponent<Component>();
        emitter.smallMask = new GameObject().AddComponent<Component>();
        emitter.bigMask = new GameObject().AddComponent<Component>();
        emitter.shadowMask = new GameObject().AddComponent<Component>();
        emitter.backgroundMask = new GameObject().AddComponent<Component>();
        PlayerLight.Scale(emitter, 2f);
        Assert.Equal(2f, shared.transform.localScale.x);
        Assert.Equal(2f, emitter.backgroundMask.transform.localScale.y);

        // The lamp's parent carries a Build, which makes this the light of a placed build. Its
        // scale must stay at 1.
        var lamp = new GameObject();
        lamp.transform.parent = new GameObject().AddComponent<Build>().transform;
        var built = lamp.AddComponent<LightEmitter>();
        built.lightRenderer = lamp.AddComponent<Component>();
        PlayerLight.Scale(built, 2f);
        Assert.Equal(1f, lamp.transform.localScale.x);
    }

    [BepInPlugin("evrivik.test", "Test", "1.0.0")]
    private class TestPlugin : BasePlugin {
    }

    [Fact]
    public void BepInExAdapters() {
        // Player derives from Driller, yet only the Player counts. A plain Driller and null both
        // give false.
        Assert.True(Il2CppUtil.IsPlayer(new GameObject().AddComponent<Player>()));
        Assert.False(Il2CppUtil.IsPlayer(new GameObject().AddComponent<Driller>()));
        Assert.False(Il2CppUtil.IsPlayer(null));
        Assert.Equal("evrivik.test", Il2CppUtil.Guid(new TestPlugin()));

        // With no chainloader instance, Plugins returns an empty list instead of failing.
        IL2CPPChainloader.Instance = null;
        Assert.Empty(Il2CppUtil.Plugins());
        IL2CPPChainloader.Instance = new IL2CPPChainloader();
        var info = new PluginInfo();
        IL2CPPChainloader.Instance.Plugins["evrivik.test"] = info;
        Assert.Same(info, Il2CppUtil.Plugins().Single());
    }

    [Fact]
    public void RunEndsWhenTheLastTickCompletesThisFrame() {
        // With deltaTime 0.2, a tick of 0.8 reaches 1 this frame while 0.7 only reaches 0.9. A set
        // run timer, a pause, a run already ended, a game not started or a null game all give
        // false.
        Time.deltaTime = 0.2f;
        Assert.True(RunEnd.WillEndThisFrame(new Game { started = true, _runTimerTick = 0.8f }));
        Assert.False(RunEnd.WillEndThisFrame(new Game { started = true, _runTimerTick = 0.7f }));
        Assert.False(RunEnd.WillEndThisFrame(new Game { started = true, _runTimerTick = 0.8f, _runTimer = 1f }));
        Assert.False(RunEnd.WillEndThisFrame(new Game { started = true, _runTimerTick = 0.8f, paused = true }));
        Assert.False(RunEnd.WillEndThisFrame(new Game { started = true, _runTimerTick = 0.8f, _runEnded = true }));
        Assert.False(RunEnd.WillEndThisFrame(new Game { _runTimerTick = 0.8f }));
        Assert.False(RunEnd.WillEndThisFrame(null));
    }

    [Fact]
    public void TextureHasThePngTopRowAtItsTop() {
        // The image is 1 pixel wide and 2 high, with 10 in its top row and 200 in its bottom row.
        // Texture2D counts row 0 from the bottom, so the top row must land at y = 1.
        var texture = PngLoader.LoadTexture(PngLoaderTests.Png(1, 2, 0, new byte[] { 0, 10, 0, 200 }));
        Assert.Equal((1, 2), (texture.width, texture.height));
        Assert.Equal(10 / 255f, texture.GetPixel(0, 1).r);
        Assert.Equal(200 / 255f, texture.GetPixel(0, 0).r);
    }
}
