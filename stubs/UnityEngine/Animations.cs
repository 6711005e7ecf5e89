// Stand-in for the engine's animation constraints (UnityEngine.Animations): keep their sources, move nothing.
using System.Collections.Generic;

namespace UnityEngine.Animations
{
    public struct ConstraintSource
    {
        public Transform sourceTransform { get; set; }
        public float weight { get; set; }
    }

    public sealed class AimConstraint : Behaviour
    {
        readonly List<ConstraintSource> sources = new List<ConstraintSource>();
        /// <summary>
        /// Missing slots are added here; the engine throws for an index past sourceCount.
        /// </summary>
        public void SetSource(int index, ConstraintSource source) { while (sources.Count <= index) sources.Add(default); sources[index] = source; }
        public ConstraintSource GetSource(int index) => sources[index];
    }
}
