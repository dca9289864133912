// Stand-in for the runtime's concurrency library (Microsoft.Ccr.Core): ports that queue messages,
// port sets, receivers, choice and iterator tasks, run on the .NET thread pool.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Microsoft.Ccr.Core
{
    public delegate void Handler<T>(T item);

    /// <summary>A task that waits on ports; done runs once its handler has run.</summary>
    public interface ITask
    {
        void Activate(Func<bool> alive, Action done);
    }

    public interface IPort
    {
        Type ItemType { get; }
        void PostUnknownType(object item);
        /// <summary>Hands every message, in order and on the posting thread, to handler.</summary>
        void Bind(Action<object> handler);
    }

    public class Port<T> : IPort
    {
        readonly Queue<T> _queue = new Queue<T>();
        readonly List<Receiver<T>> _receivers = new List<Receiver<T>>();

        public Type ItemType { get { return typeof(T); } }

        public virtual void Post(T item)
        {
            lock (_queue)
            {
                foreach (Receiver<T> receiver in _receivers.ToArray())
                {
                    bool taken = receiver.Take(item);
                    if (!taken || !receiver.Persist)
                        _receivers.Remove(receiver);
                    if (taken)
                        return;
                }
                _queue.Enqueue(item);
            }
        }

        public void PostUnknownType(object item)
        {
            Post((T)item);
        }

        public void Bind(Action<object> handler)
        {
            Attach(new Receiver<T>(true, item => { handler(item); return true; }));
        }

        internal void Attach(Receiver<T> receiver)
        {
            lock (_queue)
            {
                while (_queue.Count > 0)
                {
                    if (!receiver.Take(_queue.Peek()))
                        return;
                    _queue.Dequeue();
                    if (!receiver.Persist)
                        return;
                }
                _receivers.Add(receiver);
            }
        }
    }

    /// <summary>Takes messages from one port; Take answers false when the receiver is spent.</summary>
    public abstract class Receiver : ITask
    {
        internal Func<bool> Claim = () => true;
        public abstract void Activate(Func<bool> alive, Action done);
    }

    public class Receiver<T> : Receiver
    {
        internal readonly bool Persist;
        internal readonly Func<T, bool> Take;
        readonly Port<T> _port;
        Func<bool> _alive = () => true;
        Action _done;

        internal Receiver(bool persist, Func<T, bool> take)
        {
            Persist = persist;
            Take = take;
        }

        internal Receiver(bool persist, Port<T> port, Handler<T> handler)
        {
            Persist = persist;
            _port = port;
            Take = item =>
            {
                if (!Claim())
                    return false;
                // Handlers run on the .NET thread pool in this stub, unlike the CCR, which runs
                // them on dispatcher threads through a dispatcher queue.
                ThreadPool.QueueUserWorkItem(_ =>
                {
                    if (_alive())
                        Arbiter.Run(() => handler(item));
                    _done?.Invoke();
                });
                return true;
            };
        }

        public override void Activate(Func<bool> alive, Action done)
        {
            _alive = alive;
            _done = done;
            _port.Attach(this);
        }
    }

    /// <summary>Several ports under one name; a message goes to the port of its type.</summary>
    public class PortSet : IPort
    {
        public readonly IPort[] Ports;

        public PortSet(params IPort[] ports)
        {
            Ports = ports;
        }

        public Type ItemType { get { return typeof(object); } }

        public void Post(object item)
        {
            PostUnknownType(item);
        }

        public void PostUnknownType(object item)
        {
            IPort port = Ports.FirstOrDefault(p => p.ItemType == item.GetType())
                ?? Ports.FirstOrDefault(p => p.ItemType.IsInstanceOfType(item));
            if (port == null)
                throw new ArgumentException("No port of this set takes " + item.GetType());
            port.PostUnknownType(item);
        }

        public void Bind(Action<object> handler)
        {
            foreach (IPort port in Ports)
                port.Bind(handler);
        }

        public Port<T> P<T>()
        {
            return (Port<T>)Ports.FirstOrDefault(p => p.ItemType == typeof(T));
        }
    }

    public class PortSet<T0, T1> : PortSet
    {
        public PortSet() : base(new Port<T0>(), new Port<T1>()) { }

        public Port<T0> P0 { get { return (Port<T0>)Ports[0]; } }
        public Port<T1> P1 { get { return (Port<T1>)Ports[1]; } }

        public void Post(T0 item) { P0.Post(item); }
        public void Post(T1 item) { P1.Post(item); }

        public static implicit operator Port<T0>(PortSet<T0, T1> set) { return set.P0; }
        public static implicit operator Port<T1>(PortSet<T0, T1> set) { return set.P1; }
    }

    public class PortSet<T0, T1, T2> : PortSet
    {
        public PortSet() : base(new Port<T0>(), new Port<T1>(), new Port<T2>()) { }

        public void Post(T0 item) { ((Port<T0>)Ports[0]).Post(item); }
        public void Post(T1 item) { ((Port<T1>)Ports[1]).Post(item); }
        public void Post(T2 item) { ((Port<T2>)Ports[2]).Post(item); }
    }

    public static class Arbiter
    {
        public static Receiver<T> Receive<T>(bool persist, Port<T> port, Handler<T> handler)
        {
            return new Receiver<T>(persist, port, handler);
        }

        /// <summary>Waits for the first message on either port of the set; the other branch is dropped.</summary>
        public static ITask Choice<T0, T1>(PortSet<T0, T1> set, Handler<T0> h0, Handler<T1> h1)
        {
            return new ChoiceTask(Receive(false, set.P0, h0), Receive(false, set.P1, h1));
        }

        class ChoiceTask : ITask
        {
            readonly Receiver[] _branches;

            public ChoiceTask(params Receiver[] branches) { _branches = branches; }

            public void Activate(Func<bool> alive, Action done)
            {
                int claimed = 0;
                Func<bool> claim = () => Interlocked.Exchange(ref claimed, 1) == 0;
                foreach (Receiver branch in _branches)
                {
                    branch.Claim = claim;
                    branch.Activate(alive, done);
                }
            }
        }

        /// <summary>Runs an iterator: each task it yields is activated, and the next step follows its handler.</summary>
        internal static void RunIterator(IEnumerator<ITask> iterator, Func<bool> alive, Action done)
        {
            bool more = false;
            if (alive())
                Run(() => more = iterator.MoveNext());
            if (more)
                iterator.Current.Activate(alive, () => RunIterator(iterator, alive, done));
            else
                done?.Invoke();
        }

        internal static void Run(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Console.WriteLine("Handler failed: " + e);
            }
        }

        internal static Port<DateTime> Timeout(int milliseconds)
        {
            Port<DateTime> port = new Port<DateTime>();
            Task.Delay(milliseconds).ContinueWith(_ => port.Post(DateTime.Now));
            return port;
        }
    }
}
