using System;
using System.Collections.Generic;
using System.Linq;
using MelvaVex.Controls.Threading;

namespace MelvaVex.Controls.Animations
{
    /// <summary>
    /// Plays animations together: every frame runs each of them in the order added, a finished one
    /// at its final value, until all are completed.
    /// </summary>
    public class StoryBoard
    {
        private List<IAnimation> animations = new List<IAnimation>();
        // Each run keeps the generation it started with; a later run or a cancel ends it.
        private volatile int generation;

        public void AddAnimation(IAnimation animation)
        {
            animations.Add(animation);
        }

        public void Clear()
        {
            animations.Clear();
        }

        public void AnimateSync()
        {
            Run(animations.ToArray(), ++generation);
        }

        public static void Play(params IAnimation[] animations)
        {
            new StoryBoard().Run(animations, 0);
        }

        /// <summary>
        /// Runs on a HandledThread and calls onCompleted there, unless cancelled first.
        /// </summary>
        public void BeginAnimate(Action onCompleted)
        {
            var list = animations.ToArray();
            var run = ++generation;
            new HandledThread(() =>
            {
                if (Run(list, run))
                    onCompleted();
            }).Start();
        }

        public void CancelAsyncAnimate()
        {
            generation++;
        }

        private bool Run(IAnimation[] list, int run)
        {
            foreach (var animation in list)
                animation.Reset();
            do
            {
                foreach (var animation in list)
                    animation.Animate();
            }
            while (run == generation && list.Any(a => !a.IsCompleted()));
            return run == generation;
        }
    }
}
