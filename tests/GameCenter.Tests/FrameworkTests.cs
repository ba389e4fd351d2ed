using System.Collections.Generic;
using common;
using UnityEngine;
using Xunit;

namespace GameCenter.Tests
{
    public class FrameworkTests
    {
        [Fact]
        public void TimerFiresWhenTheLoopHasAdvancedItsTime()
        {
            Runtime.Start();
            int over = 0;
            var ticks = new List<float>();
            TimerUtils.getInstance().StartTimer(1f, () => over++, remain => ticks.Add(remain), 0.5f);
            Engine.Run(0.9f);
            Assert.Equal(0, over);
            Assert.Single(ticks);
            Engine.Run(0.2f);
            Assert.Equal(1, over);
            Assert.Equal(2, ticks.Count);
        }

        [Fact]
        public void StoppedTimerNeverFires()
        {
            Runtime.Start();
            bool fired = false;
            var id = TimerUtils.getInstance().StartTimer(0.1f, () => fired = true);
            TimerUtils.getInstance().StopTimer(id);
            Engine.Run(0.5f);
            Assert.False(fired);
        }

        class Carer : ModelMessageCarer
        {
            public string[] keys = new string[0];
            public readonly List<string> got = new List<string>();
            public override string[] interests { get { return keys; } }
            public override void handleMessage(string msgType) { got.Add(msgType); }
        }

        static Carer MakeCarer(params string[] keys)
        {
            var go = new GameObject("carer");
            go.SetActive(false);
            var carer = go.AddComponent<Carer>();
            carer.keys = keys;
            go.SetActive(true);
            return carer;
        }

        [Fact]
        public void ModelMessageReachesOnlyTheCarersThatDeclaredIt()
        {
            Runtime.Start();
            var listening = MakeCarer(ModelMessageType.LOGIN);
            var other = MakeCarer(ModelMessageType.FORCE_LOGOUT);
            new ModelBase().eug(ModelMessageType.LOGIN);
            Assert.Equal(new[] { ModelMessageType.LOGIN }, listening.got);
            Assert.Empty(other.got);
        }

        [Fact]
        public void DisabledOrDestroyedCarerHearsNothing()
        {
            Runtime.Start();
            var carer = MakeCarer(ModelMessageType.LOGIN);
            carer.gameObject.SetActive(false);
            new ModelBase().eug(ModelMessageType.LOGIN);
            carer.gameObject.SetActive(true);
            new ModelBase().eug(ModelMessageType.LOGIN);
            Object.DestroyImmediate(carer.gameObject);
            new ModelBase().eug(ModelMessageType.LOGIN);
            Assert.Single(carer.got);
        }
    }
}
