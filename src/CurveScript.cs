/*
 * Exposes a single AnimationCurve field on a component for other code.
 */
using UnityEngine;

namespace Infrastructure
{
    public class CurveScript : MonoBehaviour
    {
        public AnimationCurve curve;
    }
}
