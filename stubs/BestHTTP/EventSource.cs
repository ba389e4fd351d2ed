// Stand-in for BestHTTP v3's Server-Sent Events client (Best.ServerSentEvents.EventSource and the
// Best.HTTP.HTTPRequest it sends): not the real BestHTTP. A small text/event-stream client over
// HttpClient with only the members the program calls. Differences from the real one: it never
// retries by itself (a dropped or refused stream ends in Closed, and the caller reconnects), and a
// disposed source, or one whose listening behaviours are destroyed, raises no more events.
// The stream is read on a worker task; state changes and messages are raised on the main thread
// (the engine stand-in's queue, run at the start of each frame), in the order they arrived.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace Best.HTTP
{
    /// <summary>The request an EventSource sends: only its headers are used here.</summary>
    public class HTTPRequest
    {
        internal readonly Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public HTTPRequest(Uri uri) { }

        /// <summary>Sets a header, replacing any value set before under that name.</summary>
        public void SetHeader(string name, string value)
        {
            Headers[name] = value;
        }
    }
}

namespace Best.ServerSentEvents
{
    public enum States
    {
        Initial,
        Connecting,
        Open,
        Retrying,
        Closing,
        Closed
    }

    /// <summary>One dispatched event of the stream.</summary>
    public sealed class Message
    {
        public string Event { get; internal set; }
        public string Data { get; internal set; }

        public override string ToString()
        {
            return string.Format("\"{0}\": \"{1}\"", Event, Data);
        }
    }

    public delegate void OnGeneralEventDelegate(EventSource eventSource);
    public delegate void OnMessageDelegate(EventSource eventSource, Message message);
    public delegate void OnErrorDelegate(EventSource eventSource, string error);
    public delegate void OnStateChangedDelegate(EventSource eventSource, States oldState, States newState);

    public class EventSource : IDisposable
    {
        static readonly HttpClient client = new HttpClient(new SocketsHttpHandler { UseProxy = false })
        {
            Timeout = Timeout.InfiniteTimeSpan
        };

        public Uri Uri { get; }
        public Best.HTTP.HTTPRequest InternalRequest { get; }
        public string LastEventId { get; private set; }

        public OnGeneralEventDelegate OnOpen;
        public OnMessageDelegate OnMessage;
        public OnErrorDelegate OnError;
        public OnGeneralEventDelegate OnClosed;
        public OnStateChangedDelegate OnStateChanged;

        States state = States.Initial;
        CancellationTokenSource cts;
        int generation;
        bool disposed;

        public EventSource(Uri uri)
        {
            Uri = uri;
            InternalRequest = new Best.HTTP.HTTPRequest(uri);
        }

        public States State
        {
            get { return state; }
            private set
            {
                if (state == value) return;
                States old = state;
                state = value;
                if (!disposed && OnStateChanged != null) OnStateChanged(this, old, value);
                if (!disposed && value == States.Open && OnOpen != null) OnOpen(this);
                if (!disposed && value == States.Closed && OnClosed != null) OnClosed(this);
            }
        }

        /// <summary>Starts connecting, from Initial or Closed; otherwise does nothing.</summary>
        public void Open()
        {
            if (disposed) throw new ObjectDisposedException("EventSource");
            if (state != States.Initial && state != States.Closed) return;
            cts = new CancellationTokenSource();
            int gen = ++generation;
            var headers = new Dictionary<string, string>(InternalRequest.Headers);
            if (!string.IsNullOrEmpty(LastEventId)) headers["Last-Event-ID"] = LastEventId;
            State = States.Connecting;
            var token = cts.Token;
            Task.Run(() => Run(gen, headers, token));
        }

        /// <summary>Stops the stream: Closing now, Closed once the reading has stopped.</summary>
        public void Close()
        {
            if (state == States.Closing || state == States.Closed) return;
            if (state == States.Initial)
            {
                State = States.Closed;
                return;
            }
            State = States.Closing;
            cts?.Cancel();
        }

        /// <summary>Stops the stream without raising anything further.</summary>
        public void Dispose()
        {
            if (disposed) return;
            disposed = true;
            generation++;
            cts?.Cancel();
        }

        void Post(int gen, Action action)
        {
            lock (Engine.MainThread)
            {
                Engine.MainThread.Enqueue(() =>
                {
                    if (disposed || gen != generation) return;
                    if (ListenersGone())
                    {
                        Dispose();
                        return;
                    }
                    action();
                });
            }
        }

        /// <summary>
        /// The behaviours listening are destroyed (their run ended): the stream stops, as the real
        /// one does when the application quits.
        /// </summary>
        bool ListenersGone()
        {
            foreach (Delegate d in new Delegate[] { OnOpen, OnMessage, OnError, OnClosed, OnStateChanged })
                if (d != null)
                    foreach (Delegate one in d.GetInvocationList())
                        if (one.Target is UnityEngine.Object o && o == null) return true;
            return false;
        }

        async Task Run(int gen, Dictionary<string, string> headers, CancellationToken token)
        {
            string error = null;
            try
            {
                using (var request = new HttpRequestMessage(HttpMethod.Get, Uri))
                {
                    request.Headers.TryAddWithoutValidation("Accept", "text/event-stream");
                    request.Headers.TryAddWithoutValidation("Cache-Control", "no-cache");
                    foreach (var h in headers) request.Headers.TryAddWithoutValidation(h.Key, h.Value);
                    using (var response = await client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, token))
                    {
                        if (!response.IsSuccessStatusCode)
                        {
                            error = string.Format("Request finished Successfully, but the server sent an error. Status Code: {0}-{1}", (int)response.StatusCode, response.ReasonPhrase);
                        }
                        else
                        {
                            Post(gen, () => { if (state == States.Connecting) State = States.Open; });
                            using (var stream = await response.Content.ReadAsStreamAsync(token))
                            using (var reader = new StreamReader(stream, new UTF8Encoding(false)))
                            {
                                await Read(gen, reader, token);
                            }
                        }
                    }
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception e)
            {
                error = e.Message;
            }
            string message = error;
            Post(gen, () =>
            {
                if (message != null && state != States.Closing && OnError != null) OnError(this, message);
                State = States.Closed;
            });
        }

        /// <summary>Parses the stream as text/event-stream: fields up to a blank line make one event.</summary>
        async Task Read(int gen, StreamReader reader, CancellationToken token)
        {
            var data = new StringBuilder();
            bool hasData = false;
            string eventName = null;
            string id = null;
            while (!token.IsCancellationRequested)
            {
                string line = await reader.ReadLineAsync(token);
                if (line == null) break;
                if (line.Length == 0)
                {
                    if (id != null) LastEventId = id;
                    if (hasData)
                    {
                        string text = data.ToString();
                        if (text.EndsWith("\n")) text = text.Substring(0, text.Length - 1);
                        var message = new Message { Event = eventName ?? "message", Data = text };
                        Post(gen, () => { if (state == States.Open && OnMessage != null) OnMessage(this, message); });
                    }
                    data.Clear();
                    hasData = false;
                    eventName = null;
                    id = null;
                    continue;
                }
                if (line[0] == ':') continue; // a comment keeps the line busy and is not raised
                int colon = line.IndexOf(':');
                string field = colon < 0 ? line : line.Substring(0, colon);
                string value = colon < 0 ? string.Empty : line.Substring(colon + 1);
                if (value.StartsWith(" ")) value = value.Substring(1);
                switch (field)
                {
                    case "data":
                        data.Append(value).Append('\n');
                        hasData = true;
                        break;
                    case "event":
                        eventName = value;
                        break;
                    case "id":
                        if (value.IndexOf('\0') < 0) id = value;
                        break;
                }
            }
        }
    }
}
