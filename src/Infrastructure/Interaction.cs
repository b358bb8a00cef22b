/*
 * Attaches a behavior to a dependency object by calling the behavior's own Attach.
 */
using System.Windows;

namespace SolviRel.Infrastructure
{
    public static class Interaction
    {
        public static void SetBehaviors(DependencyObject obj, Behavior value)
        {
            value.Attach(obj);
        }
    }
}
