/*
 * Holds one groove curve, editable in the inspector.
 */
using UnityEngine;

public class GrooveInterpolator : MonoBehaviour
{
    public AnimationCurve grooveCurve;
}
