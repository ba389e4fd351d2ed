/*
 * Checks two common services after Runtime.Start. NotificationManager must deliver a
 * notifyCommonEvent only to the observer registered for that event id. Log.Data must print through
 * Debug with a time-stamped prefix.
 */
using System.Collections.Generic;
using System.Linq;
using common;
using UnityEngine;
using Xunit;

namespace GameCenter.Tests
{
    public class CoreTests
    {
        [Fact]
        public void NotificationReachesOnlyItsObserver()
        {
            Runtime.Start();
            var got = new List<Notification>();
            var other = new List<Notification>();
            NotificationManager.GetInstance().AddSocketObserver(7001, n => got.Add(n));
            NotificationManager.GetInstance().AddSocketObserver(7002, n => other.Add(n));
            // The second argument arrives as bodyData and the third as mdata.
            NotificationManager.GetInstance().notifyCommonEvent(7001, "caller", "payload");
            Assert.Single(got);
            Assert.Equal("payload", got[0].mdata);
            Assert.Equal("caller", got[0].bodyData);
            Assert.Empty(other);
        }

        [Fact]
        public void LogPrintsThroughDebugLogWithItsPrefix()
        {
            Runtime.Start();
            Engine.Step(0.02f);
            Log.Data("hello from the lobby");
            // The expected prefix is built from the current time with the same format strings the
            // log uses.
            var prefix = string.Format(aa.a.oj(), System.DateTime.Now.ToString(aa.a.ok()));
            Assert.Contains(prefix + "hello from the lobby", Debug.Snapshot());
            // Besides the message itself, a line with the same prefix followed by a fixed text
            // must also be printed.
            Assert.Contains(Debug.Snapshot(), l => l.StartsWith(prefix + aa.a.oi()));
        }
    }
}
