// Stand-in for the Shapes plug-in (ThisOtherThing.UI.Shapes): an arc graphic that keeps its properties, draws nothing.
using System;
using UnityEngine.UI;

namespace ThisOtherThing.UI.Shapes
{
    [Serializable]
    public class ArcProperties
    {
        public float Length = 1f;
    }

    public class Arc : MaskableGraphic
    {
        public ArcProperties ArcProperties = new ArcProperties();
    }
}
