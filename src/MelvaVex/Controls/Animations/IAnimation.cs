/*
 * StoryBoard resets each animation once, then calls Animate every frame until IsCompleted.
 */
namespace MelvaVex.Controls.Animations
{
    public interface IAnimation
    {
        void Reset();
        bool IsCompleted();
        void Animate();
    }
}
