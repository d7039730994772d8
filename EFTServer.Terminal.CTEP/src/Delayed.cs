/*
 * Debounces an action: each Call replaces the pending action and restarts a one-shot timer, so the
 * latest action runs once after the given delay in milliseconds passes with no further Call; Stop
 * cancels it.
 */
using System;
using System.Timers;

namespace EFTServer.Terminal.CTEP
{
  public class Delayed
  {
    private Timer _timer = new Timer();
    private Action _action;

    public void Call(Action action, int delay)
    {
      _action = action;
      if (!_timer.Enabled)
      {
        _timer = new Timer(delay)
        {
          AutoReset = false
        };
        // The handler reads _action when the timer fires, so an action set by a later Call is the
        // one invoked.
        _timer.Elapsed += (sender, e) =>
         {
           _action?.Invoke();
         };
        _timer.Start();
      }
      else
      {
        _timer.Stop();
        _timer.Interval = delay;
        _timer.Start();
      }
    }
    public void Stop()
    {
      _timer.Stop();
    }
  }
}
