/*
 * Runs a motion that slows steadily until it stops. Reset clamps the start velocity, sets the
 * deceleration opposite to the motion and records the start tick. Reset must run before Animate.
 * Each Animate call derives velocity and position from the time elapsed since Reset and reports
 * the position through OnAnimation. The animation completes when the velocity would change sign or
 * was zero, and IsCompleted also ends it once CurrentValue leaves MinValue to MaxValue.
 */
using System;
using System.Linq;
using MelvaVex.Community.UI.Controls.Utils;

namespace MelvaVex.Controls.Animations
{
    public class DeAcceleratedAnimation : IAnimation
    {
        public bool Completed { get { return completed; } }
        /// <summary>
        /// Reset overwrites this value with the scaled default, signed against the direction of
        /// motion.
        /// </summary>
        public double DeAcceleration = 0.0005;
        private double currentVelocity;
        public int InitialValue;
        public double InitialVelocity;
        public int MinValue;
        public int MaxValue = short.MaxValue;
        private int direction;
        private int initialTicks;
        private bool completed;
        private static double MaxVelocity { get { return DpiHelper.Scale(0.85); } }
        private static double DefaultDeAcceleration { get { return DpiHelper.Scale(0.0007); } }
        public int CurrentValue { get; private set;}

        public Action<int> OnAnimation;

        public void Reset()
        {
            CurrentValue = InitialValue;
            // Clamps the speed to ±MaxVelocity while keeping its sign.
            InitialVelocity = InitialVelocity > 0 ? Math.Min(InitialVelocity, MaxVelocity) : Math.Max(InitialVelocity, -MaxVelocity);
            this.currentVelocity = InitialVelocity;
            direction = Math.Sign(InitialVelocity);
            completed = false;
            DeAcceleration = direction * -1 * DefaultDeAcceleration;
            this.initialTicks = Environment.TickCount;
        }

        public bool IsCompleted()
        {
            if (CurrentValue > this.MaxValue || CurrentValue < this.MinValue) 
                this.completed = true;

            return this.completed;
        }

        public void Animate()
        {
            // v = v0 + a·t with t in milliseconds. At scale 1, v0 = 0.5 and a = −0.0007 reach zero
            // after about 714 ms.
            this.currentVelocity = InitialVelocity + DeAcceleration * (Environment.TickCount - initialTicks);
            if (direction != 0 && Math.Sign(currentVelocity) == direction)
            {
                // Distance is average velocity times time. At scale 1, after 400 ms v = 0.22, so
                // the value moves 0.36 × 400 = 144 units.
                CurrentValue = InitialValue + (int)( 0.5 * ( this.InitialVelocity + this.currentVelocity) * (Environment.TickCount - initialTicks));
                this.OnAnimation(CurrentValue);
            }
            else
            {
                // Stops once the velocity would change sign, instead of moving backwards, or at
                // once with no initial velocity.
                this.completed = true;
            }
        }
    }
}
