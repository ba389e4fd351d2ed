/*
 * Tests the framework's loop-driven helpers after Runtime.Start. TimerUtils runs timers and
 * delayed calls on engine ticks, RSAUtils decrypts on another thread and reports each result
 * through onRSADecode, and ModelBase.Event reaches ModelMessageCarer components by the message
 * types they declare.
 */
using System.Collections.Generic;
using System.Security.Cryptography;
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
            // A 1 s timer updating every 0.5 s: after 0.9 s one update has fired (at 0.5 s) and no
            // completion; by 1.1 s the completion and a second update (at 1.0 s) have both fired.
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
            // Stopped before any tick, so neither the completion nor an update ever runs.
            TimerUtils.getInstance().StopTimer(id);
            Engine.Run(0.5f);
            Assert.False(fired);
        }

        [Fact]
        public void CallQueuedByADelayedCallRunsNextTickAndATimerStoppedInItsCatchUpEnds()
        {
            Runtime.Start();
            var timers = TimerUtils.getInstance();
            var ran = new List<string>();
            timers.delayCall(() => { ran.Add("first"); timers.delayCall(() => ran.Add("second")); });
            // The inner delayCall is queued while the first Tick is running, so it runs on the
            // second Tick, not the same one.
            timers.Tick();
            timers.Tick();
            Assert.Equal(new[] { "first", "second" }, ran);

            // A 0.01 s interval against the 0.02 s step catches up twice in one tick.
            int id = 0, updates = 0;
            // The update stops its own timer. The catch-up therefore ends after a single update,
            // even though two intervals are owed.
            id = timers.StartTimer(10f, null, remain => { updates++; timers.StopTimer(id); }, 0.01f, 3);
            timers.Tick();
            Assert.Equal(1, updates);
        }

        [Fact]
        public void CorruptRsaPayloadIsHandedOnAsNullAndTheNextStillDecrypts()
        {
            Runtime.Start();
            var rsa = RSAUtils.getInstance();
            // The key pair must exist before decodeAsy, and onRSADecode must be set before any
            // decode is queued.
            rsa.generateSync();
            var got = new List<byte[]>();
            rsa.onRSADecode = (data, token) => got.Add(data);
            // Three bytes are not valid ciphertext, so the callback receives null in their place.
            rsa.decodeAsy(new byte[] { 1, 2, 3 });
            using (var key = new RSACryptoServiceProvider())
            {
                key.ImportParameters(rsa.param);
                // Encrypts with the exported key using PKCS#1 v1.5 padding (false means no OAEP),
                // which matches what decodeAsy expects.
                rsa.decodeAsy(key.Encrypt(new byte[] { 42 }, false));
            }
            // Decoding is asynchronous, so the test waits up to 5 s. The results then arrive in
            // the order the payloads were queued.
            Assert.True(Runtime.Await(() => got.Count == 2, 5f));
            Assert.Null(got[0]);
            Assert.Equal(new byte[] { 42 }, got[1]);
        }

        class Carer : ModelMessageCarer
        {
            /// <summary>
            /// The message types this carer declares through interests, empty until MakeCarer sets
            /// them.
            /// </summary>
            public string[] keys = new string[0];
            public readonly List<string> got = new List<string>();
            public override string[] interests { get { return keys; } }
            public override void handleMessage(string msgType) { got.Add(msgType); }
        }

        static Carer MakeCarer(params string[] keys)
        {
            var go = new GameObject("carer");
            // The object stays inactive until keys is assigned, so the carer's interests are
            // already set when it is enabled.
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
            new ModelBase().Event(ModelMessageType.LOGIN);
            Assert.Equal(new[] { ModelMessageType.LOGIN }, listening.got);
            Assert.Empty(other.got);
        }

        [Fact]
        public void DisabledOrDestroyedCarerHearsNothing()
        {
            Runtime.Start();
            var carer = MakeCarer(ModelMessageType.LOGIN);
            carer.gameObject.SetActive(false);
            new ModelBase().Event(ModelMessageType.LOGIN);
            carer.gameObject.SetActive(true);
            new ModelBase().Event(ModelMessageType.LOGIN);
            Object.DestroyImmediate(carer.gameObject);
            new ModelBase().Event(ModelMessageType.LOGIN);
            // Only the middle event counts: the first comes while the carer is inactive and the
            // last after its object is destroyed.
            Assert.Single(carer.got);
        }
    }
}
