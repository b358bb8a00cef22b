using System.Windows;

namespace SolviRel.Infrastructure
{
    /// <summary>
    /// What Interaction.SetBehaviors attaches to an object.
    /// </summary>
    public abstract class Behavior
    {
        public abstract void Attach(DependencyObject obj);
    }
}
