using System;

namespace MelvaVex.Controls.Animations
{
    /// <summary>
    /// Accelerates from InitialValue until it reaches TargetValue, and ends exactly there.
    /// Velocity is in units per millisecond and Acceleration in units per millisecond squared.
    /// </summary>
    public class Animation : IAnimation
    {
        public int InitialValue;
        public int TargetValue;
        public double InitialVelocity;
        public double Acceleration;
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
            // The motion always heads for TargetValue; only the magnitudes of the velocity and the
            // acceleration are used, so a sign pointing away cannot run off for ever.
            int t = Environment.TickCount - initialTicks;
            double travelled = Math.Abs(InitialVelocity) * t + 0.5 * Math.Abs(Acceleration) * t * t;
            if (travelled >= Math.Abs(TargetValue - InitialValue))
                completed = true;
            OnAnimation(completed ? TargetValue : InitialValue + Math.Sign(TargetValue - InitialValue) * (int)travelled);
        }
    }
}
