using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Messages
{
    /// <summary>
    /// An ordered queue of messages. Handlers are registered per concrete message type with
    /// Listen and run, in registration order, when Step processes the message. Every processed
    /// message is kept in history and written to the logger.
    /// </summary>
    public class EventStream<T> where T : class, IMessage
    {
        class Listener
        {
            public int id;
            public string name;
            public Action<T> handler;
        }

        /// <summary>
        /// Raised when a message is accepted into the queue, before it is processed.
        /// </summary>
        public event Action<T> OnReceived = message => { };

        /// <summary>
        /// Raised after every handler registered for a message has run.
        /// </summary>
        public event Action<T> OnProcessed = message => { };

        /// <summary>
        /// Every processed message, in the order it was processed.
        /// </summary>
        public List<T> history { get; } = new List<T>();

        readonly ILogger logger;
        readonly Func<bool> accept;
        readonly Queue<T> queue = new Queue<T>();
        readonly Dictionary<Type, List<Listener>> listeners = new Dictionary<Type, List<Listener>>();
        int nextListenerId;
        int processing;

        /// <summary>
        /// A null accept filter lets every message in. The filter is asked on each Enqueue unless
        /// the message is forced in.
        /// </summary>
        public EventStream(ILogger logger, Func<bool> accept)
        {
            this.logger = logger;
            this.accept = accept;
        }

        /// <summary>
        /// Registers a handler for messages of exactly TMessage's type. The returned id removes it
        /// again through RemoveListener; the name only labels the handler in the log.
        /// </summary>
        public int Listen<TMessage>(Action<TMessage> handler, string name = null) where TMessage : T
        {
            if (!listeners.TryGetValue(typeof(TMessage), out List<Listener> list))
            {
                list = new List<Listener>();
                listeners[typeof(TMessage)] = list;
            }

            int id = ++nextListenerId;
            list.Add(new Listener
            {
                id = id,
                name = name ?? typeof(TMessage).Name,
                handler = message => handler((TMessage)message)
            });
            return id;
        }

        public bool RemoveListener<TMessage>(int id) where TMessage : T
        {
            if (listeners.TryGetValue(typeof(TMessage), out List<Listener> list))
            {
                return list.RemoveAll(l => l.id == id) > 0;
            }
            return false;
        }

        /// <summary>
        /// Queues a message. With flush the queue is processed at once, even from inside a
        /// handler; without it the message waits for the processing already under way, or is
        /// processed at once when the stream is idle. A message the accept filter refuses is
        /// dropped unless forceAccept is set.
        /// </summary>
        public void Enqueue(T message, bool flush = false, bool forceAccept = false)
        {
            if (message == null)
            {
                return;
            }

            if (!forceAccept && accept != null && !accept())
            {
                return;
            }

            queue.Enqueue(message);
            OnReceived(message);

            if (flush || processing == 0)
            {
                Step();
            }
        }

        /// <summary>
        /// Processes queued messages in order until the queue is empty, including messages the
        /// handlers queue on the way.
        /// </summary>
        public void Step()
        {
            processing++;
            try
            {
                while (queue.Count > 0)
                {
                    Process(queue.Dequeue());
                }
            }
            finally
            {
                processing--;
            }
        }

        /// <summary>
        /// Coroutine form of Step: one queued message per frame until the queue is empty.
        /// </summary>
        public IEnumerator Simulate()
        {
            while (queue.Count > 0)
            {
                processing++;
                try
                {
                    Process(queue.Dequeue());
                }
                finally
                {
                    processing--;
                }
                yield return null;
            }
        }

        void Process(T message)
        {
            history.Add(message);

            if (logger != null)
            {
                string text;
                try
                {
                    text = message.ToString();
                }
                catch (Exception e)
                {
                    text = "(" + e.GetType().Name + " in ToString)";
                }
                logger.LogFormat(LogType.Log, "{0}\t{1}", message.GetType().Name, text);
            }

            if (listeners.TryGetValue(message.GetType(), out List<Listener> list))
            {
                // A copy, so handlers may add or remove listeners while the message is handled.
                foreach (Listener listener in list.ToArray())
                {
                    try
                    {
                        listener.handler(message);
                    }
                    catch (Exception e)
                    {
                        Debug.LogErrorFormat("Listener '{0}' failed on {1}", listener.name, message);
                        Debug.LogException(e);
                    }
                }
            }

            OnProcessed(message);
        }
    }
}
