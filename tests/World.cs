using System;
using System.Collections;
using System.Reflection;
using System.Runtime.InteropServices;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>A fresh stand-in world for each test: the engine, tweens, the XMPP server and the game's statics.</summary>
public static class World
{
    [DllImport("XMPP")] static extern void xmppTestReset();
    [DllImport("XMPP")] public static extern void xmppTestEndConnection(string identifier, int error);
    [DllImport("XMPP")] public static extern void xmppTestReconnect(string identifier);
    [DllImport("XMPP")] public static extern void xmppTestKick(string roomname, string service, string nickname, string reason);

    public static void Reset()
    {
        xmppTestReset();
        EngineHost.Reset();
        DG.Tweening.DOTween.Clear();
        var game = typeof(GlobalListener).Assembly;
        foreach (var f in game.GetType("XMPP.XMPPBridge").GetFields(BindingFlags.Static | BindingFlags.NonPublic))
            (f.GetValue(null) as IDictionary)?.Clear();
    }

    /// <summary>Runs frames until <paramref name="done"/>, failing the test if it never happens.</summary>
    public static void Until(Func<bool> done, string what)
    {
        Assert.True(EngineHost.RunUntil(done, 10f), "timed out waiting for " + what);
    }
}
