using System.Linq;

namespace ParticlePlayground
{
    /// <summary>
    /// Transition type for individual property changes (e.g. velocity, color) in a manipulator.
    /// </summary>
    public enum INDIVIDUALTRANSITIONTYPEC
    {
        /// <summary>
        /// Same transition as the general transition.
        /// </summary>
        Inherit,
        /// <summary>
        /// Lerp from current value to the desired value.
        /// </summary>
        Linear,
        /// <summary>
        /// Ease in the desired value.
        /// </summary>
        EaseIn,
        /// <summary>
        /// Ease out the desired value.
        /// </summary>
        EaseOut
    }
}
