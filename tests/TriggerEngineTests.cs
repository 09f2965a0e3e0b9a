/*
 * Feeds the trigger engine synthetic key and mouse events and queues the pattern name of each
 * HapticTriggered event. The queue is concurrent because hold repeats may raise events off the
 * test thread. Activate installs a one-mapping profile, and Held builds the set of keys reported
 * as down with each event.
 */
using System.Collections.Concurrent;
using IxraTix.Core.Interfaces;
using IxraTix.Core.Models;
using IxraTix.Core.Services;

namespace IxraTix.Tests;

public class TriggerEngineTests
{
    private readonly TriggerEngine _engine = new();
    private readonly ConcurrentQueue<string> _fired = new();

    public TriggerEngineTests()
    {
        _engine.HapticTriggered += (_, e) => _fired.Enqueue(e.PatternName);
    }

    private void Activate(KeyMapping mapping) =>
        _engine.SetActiveProfile(new GameProfile { Mappings = { mapping } });

    private static KeyMapping KeyR(string pattern = "knock") =>
        new() { TriggerType = TriggerType.Keyboard, TriggerKey = VirtualKey.R, HapticPattern = pattern };

    private static HashSet<VirtualKey> Held(params VirtualKey[] keys) => new(keys);

    [Fact]
    public void KeyMappingFiresItsPattern()
    {
        Activate(KeyR("wave"));

        _engine.ProcessKeyEvent(VirtualKey.R, true, Held(VirtualKey.R));
        // Neither the release nor the unmapped E press may fire, so exactly one pattern is
        // expected.
        _engine.ProcessKeyEvent(VirtualKey.R, false, Held());
        _engine.ProcessKeyEvent(VirtualKey.E, true, Held(VirtualKey.E));

        Assert.Equal(new[] { "wave" }, _fired);
    }

    [Fact]
    public void RequiredShiftIsMetByLeftShiftAndBlocksWithoutIt()
    {
        var mapping = KeyR();
        mapping.RequiredModifier = VirtualKey.Shift;
        Activate(mapping);

        _engine.ProcessKeyEvent(VirtualKey.R, true, Held(VirtualKey.R));
        Assert.Empty(_fired);

        // The mapping asks for Shift while only LShift is held, so either shift key is expected to
        // meet the requirement.
        _engine.ProcessKeyEvent(VirtualKey.R, true, Held(VirtualKey.LShift, VirtualKey.R));
        Assert.Single(_fired);
    }

    [Fact]
    public void SecondPressInsideCooldownFiresNothing()
    {
        var mapping = KeyR();
        // A 60-second cooldown keeps the second press inside the window however slowly the test
        // runs.
        mapping.CooldownMs = 60_000;
        Activate(mapping);

        _engine.ProcessKeyEvent(VirtualKey.R, true, Held(VirtualKey.R));
        _engine.ProcessKeyEvent(VirtualKey.R, false, Held());
        _engine.ProcessKeyEvent(VirtualKey.R, true, Held(VirtualKey.R));

        Assert.Single(_fired);
    }

    [Fact]
    public void MouseMappingFiresOnItsButtonOnly()
    {
        Activate(new KeyMapping { TriggerType = TriggerType.MouseButton, TriggerMouseButton = MouseButton.XButton1, HapticPattern = "wave" });

        _engine.ProcessMouseEvent(MouseButton.Left, true, Held(VirtualKey.LButton));
        // A keyboard event with no key must not match a mouse mapping.
        _engine.ProcessKeyEvent(VirtualKey.None, true, Held());
        _engine.ProcessMouseEvent(MouseButton.XButton1, true, Held(VirtualKey.XButton1));

        Assert.Equal(new[] { "wave" }, _fired);
    }

    [Fact]
    public void NothingFiresWhenDisabledOrWithoutActiveProfile()
    {
        // No profile is active yet, so this press must not fire; the Empty check below covers it
        // as well.
        _engine.ProcessKeyEvent(VirtualKey.R, true, Held(VirtualKey.R));

        Activate(KeyR());
        _engine.SetEnabled(false);
        _engine.ProcessKeyEvent(VirtualKey.R, true, Held(VirtualKey.R));
        Assert.Empty(_fired);

        _engine.SetEnabled(true);
        _engine.ProcessKeyEvent(VirtualKey.R, true, Held(VirtualKey.R));
        Assert.Single(_fired);
    }

    [Fact]
    public async Task HoldRepeatsWhileHeldAndStopsAfterRelease()
    {
        var mapping = KeyR();
        mapping.TriggerOnHold = true;
        mapping.HoldRepeatIntervalMs = 20;
        Activate(mapping);

        _engine.ProcessKeyEvent(VirtualKey.R, true, Held(VirtualKey.R));
        // With a 20 ms interval, three events show the hold keeps repeating after the first press.
        Assert.True(await StandIns.EventuallyAsync(() => _fired.Count >= 3));

        _engine.ProcessKeyEvent(VirtualKey.R, false, Held());
        // Lets any repeat already in flight at release land before counting; the next 200 ms wait
        // must add none.
        await Task.Delay(100);
        var afterRelease = _fired.Count;
        await Task.Delay(200);

        Assert.Equal(afterRelease, _fired.Count);
    }
}
