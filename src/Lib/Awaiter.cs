using System;
using System.Collections.Generic;
using System.Html;

namespace Awaiter
{
    // A chain of steps run in turn: an Aw step gets the Await and calls Done, a Dx step goes on by itself.
    public class Await
    {
        private readonly List<Action> _steps = new List<Action>();
        private int _next;
        private Await _parent;
        public object Result;

        public Await AddDx(Action<Await> fn)
        {
            _steps.Add(delegate { fn(this); Done(); });
            return this;
        }

        public virtual Await AddAw(Action<Await, object, object, object> fn, object arg1, object arg2, object arg3)
        {
            _steps.Add(delegate { fn(this, arg1, arg2, arg3); });
            return this;
        }

        public Await AddAw<T1, T2>(Action<Await, T1, T2> fn, T1 arg1, T2 arg2)
        {
            return AddAw((aw, a1, a2, a3) => fn(aw, arg1, arg2), arg1, arg2, null);
        }

        // Goes on once condition holds, polled every 10 ms; after timeout ms the chain stops.
        public Await WaitDx(Func<bool> condition, int timeout)
        {
            _steps.Add(delegate { Wait(condition, new Date().GetTime() + timeout); });
            return this;
        }

        private void Wait(Func<bool> condition, int endTime)
        {
            if (condition()) Done();
            else if (new Date().GetTime() < endTime) Window.SetTimeout(delegate { Wait(condition, endTime); }, 10);
        }

        public void Commit(Await parent = null)
        {
            _parent = parent;
            Done();
        }

        public void Done()
        {
            if (_next < _steps.Count) _steps[_next++]();
            else if (_parent != null)
            {
                _parent.Result = Result;
                _parent.Done();
            }
        }
    }
}
