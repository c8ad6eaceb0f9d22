using System;
using System.Threading;
using Microsoft.Maui.Controls;

namespace FenvoVex.Common.Util
{
    /// <summary>
    /// Calls an action every interval, on the app's UI dispatcher when there is one, from Start until Stop.
    /// </summary>
    public class DeviceTimer
    {
        private readonly Action _action;
        private readonly TimeSpan _interval;
        private readonly object _lock = new object();
        private Timer _timer;
        private object _run;

        public DeviceTimer(Action action, TimeSpan interval)
        {
            _action = action ?? throw new ArgumentNullException(nameof(action));
            _interval = interval;
        }

        /// <summary>
        /// Starts the timer; when it is already running, the countdown starts again from zero.
        /// </summary>
        public void Start()
        {
            lock (_lock)
            {
                _timer?.Dispose();
                _run = new object();
                _timer = new Timer(Tick, _run, _interval, _interval);
            }
        }

        /// <summary>
        /// Stops the timer; a tick already due but not yet run is dropped.
        /// </summary>
        public void Stop()
        {
            lock (_lock)
            {
                _timer?.Dispose();
                _timer = null;
                _run = null;
            }
        }

        private void Tick(object run)
        {
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher != null)
            {
                dispatcher.Dispatch(() => Run(run));
            }
            else
            {
                Run(run);
            }
        }

        private void Run(object run)
        {
            lock (_lock)
            {
                if (!ReferenceEquals(run, _run))
                {
                    return;
                }
            }

            try
            {
                _action();
            }
            catch (Exception ex)
            {
                ex.LogException(nameof(DeviceTimer));
            }
        }
    }
}
