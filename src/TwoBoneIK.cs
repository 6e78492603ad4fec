using UnityEngine;

namespace PolaroidCompany
{
    // Two-bone IK.
    // Given shoulder (upper), lower arm and the target point, rotate segments so the
    // wrist reaches the target while the elbow bends along a pole direction.
    internal static class TwoBoneIK
    {
        public static void Solve(Transform upper, Transform lower, Transform end,
            Vector3 target, Quaternion? targetRot, Vector3 hint, float poleWeight)
        {
            Vector3 a = upper.position;   // shoulder
            Vector3 b = lower.position;   // elbow
            Vector3 c = end.position;     // hand (original)

            float la = (b - a).magnitude;
            float lb = (c - b).magnitude;
            // A near-zero segment would divide by zero in the law-of-cosines terms below, so the
            // pose is left untouched.
            if (la < 1e-4f || lb < 1e-4f) return;

            // The distance is kept above zero and just under full reach so both Acos arguments
            // stay inside -1..1 without snapping straight. For example, la 0.3 and lb 0.25 cap it
            // at 0.54945.
            float lt = Mathf.Clamp((target - a).magnitude, 0.01f, (la + lb) * 0.999f);

            // angles of the original triangle
            float oldA = Angle(c - a, b - a);
            float oldB = Angle(a - b, c - b);

            // new interior angles via law of cosines
            float newA = Mathf.Acos(Mathf.Clamp((lb * lb - la * la - lt * lt) / (-2f * la * lt), -1f, 1f));
            float newB = Mathf.Acos(Mathf.Clamp((lt * lt - la * la - lb * lb) / (-2f * la * lb), -1f, 1f));

            // rotation axis (plane normal) and pole direction
            Vector3 axis = Vector3.Cross(c - a, b - a);
            // A straight arm gives a zero cross product, so the hint and then world up supply the
            // bend plane.
            if (axis.sqrMagnitude < 1e-10f)
                axis = Vector3.Cross(c - a, hint - a);
            if (axis.sqrMagnitude < 1e-10f) axis = Vector3.Cross(c - a, Vector3.up);
            axis.Normalize();

            upper.rotation = Quaternion.AngleAxis((newA - oldA) * Mathf.Rad2Deg, axis) * upper.rotation;
            lower.rotation = Quaternion.AngleAxis((newB - oldB) * Mathf.Rad2Deg, axis) * lower.rotation;

            // push the chain toward the target so it passes through it
            c = end.position;
            upper.rotation = Quaternion.FromToRotation(c - a, target - a) * upper.rotation;

            // roll around the shoulder→target line so the elbow aims at the hint
            Vector3 dir = (target - a).normalized;
            Vector3 fromProj = Vector3.ProjectOnPlane(lower.position - a, dir);
            Vector3 toProj = Vector3.ProjectOnPlane(hint - a, dir);
            if (fromProj.sqrMagnitude > 1e-8f && toProj.sqrMagnitude > 1e-8f)
            {
                // poleWeight is clamped to 0..1, and 0 applies no roll.
                float twist = Vector3.SignedAngle(fromProj, toProj, dir) * Mathf.Clamp01(poleWeight);
                upper.rotation = Quaternion.AngleAxis(twist, dir) * upper.rotation;
            }

            // This is applied last so it overrides the world rotation the hand inherited from the
            // moved parents.
            if (targetRot.HasValue) end.rotation = targetRot.Value;
        }

        static float Angle(Vector3 x, Vector3 y)
            => Mathf.Acos(Mathf.Clamp(Vector3.Dot(x.normalized, y.normalized), -1f, 1f));
    }
}
