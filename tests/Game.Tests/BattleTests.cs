using System;
using System.Collections;
using System.Reflection;
using RenriVo.Controller;
using RenriVo.Controller.SubController;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

namespace Game.Tests
{
    [Collection("Engine")]
    public class BattleProbeTests
    {
        ITestOutputHelper o;
        public BattleProbeTests(ITestOutputHelper o) { this.o = o; }
        [Fact]
        public void Probe()
        {
            var go = new GameObject("Main");
            var q = go.AddComponent<QuarterMapSubController>();
            var pf = new GameObject("pf");
            pf.AddComponent<RenriVo.AssistantSystem.PathFinder.PathFinder>();
            q.pathFinderPrefab = pf;
            Main m = null;
            try { m = go.AddComponent<Main>(); } catch (Exception e) { o.WriteLine(e.ToString()); }
            o.WriteLine("instance " + (Main.instance != null));
            IEnumerator e2 = (IEnumerator)typeof(Main).GetMethod("InitComponent", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Main.instance, null);
            e2.MoveNext(); e2.MoveNext();
            o.WriteLine("qm " + (Main.instance.quarterMapSubController != null) + " " + Main.instance.quarterMapSubController.pathFinder.tileSizeX);
            o.WriteLine(Player.Replay.ReplayCommandSerializer.SerializeVector3(new Vector3(1.24f, 0, -3.56f)));
        }
    }
}
