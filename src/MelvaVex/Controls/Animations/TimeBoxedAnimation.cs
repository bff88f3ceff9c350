using System;

namespace MelvaVex.Controls.Animations
{
    /// <summary>
    /// Goes from InitialValue to TargetValue in StopsAt milliseconds (TargetDuration when StopsAt
    /// is not set), linearly or, with CalculateDeAcceleration, slowing to a stop at the end.
    /// </summary>
    public class TimeBoxedAnimation : IAnimation
    {
        public int InitialValue;
        public int TargetValue;
        public int TargetDuration = 300;
        public int StopsAt;
        public bool CalculateDeAcceleration;
        public Action<int> OnAnimation;
        private int initialTicks;
        private bool completed;

        public void Reset()
        {
            completed = false;
            initialTicks = Environment.TickCount;
        }

        public bool IsCompleted()
        {
            return completed;
        }

        public void Animate()
        {
            int duration = StopsAt > 0 ? StopsAt : TargetDuration;
            double p = Math.Min(1.0, (double)(Environment.TickCount - initialTicks) / duration);
            // Constant deceleration whose velocity reaches zero at the end: x = d * (1 - (1 - p)^2).
            if (CalculateDeAcceleration)
                p = 1 - (1 - p) * (1 - p);
            completed = p >= 1;
            OnAnimation(completed ? TargetValue : InitialValue + (int)((TargetValue - InitialValue) * p));
        }
    }
}
