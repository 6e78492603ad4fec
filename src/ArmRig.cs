/*
 * Looks up named arm, shoulder and spine bones in a skinned mesh's bone array and keeps references
 * to them, leaving the mesh unchanged. From fills the fields by exact bone name, and Valid tells
 * callers whether all six bones of the two arm chains were found.
 */
using UnityEngine;

namespace PolaroidCompany
{
    // Finds the arm bones we need inside an already‑working character mesh.
    // Does NOT modify it — it only looks the bones up.
    internal class ArmRig
    {
        public Transform upperR, lowerR, handR;
        public Transform upperL, lowerL, handL;
        public Transform shoulderR, shoulderL;
        public Transform chest;   // spine.003
        public Transform head;    // spine.004
        public SkinnedMeshRenderer source;

        /// <summary>
        /// Only the upper arm, lower arm and hand of each side are required; shoulders, chest and
        /// head may stay null on a valid rig.
        /// </summary>
        public bool Valid => upperR != null && lowerR != null && handR != null
                          && upperL != null && lowerL != null && handL != null;

        public static ArmRig From(SkinnedMeshRenderer smr)
        {
            var r = new ArmRig { source = smr };
            // A null renderer yields a rig with every bone null, so Valid is false.
            if (smr == null) return r;
            foreach (var b in smr.bones)
            {
                if (b == null) continue;
                // Names must match exactly, case included; if two bones share a name, the later
                // one in the array wins.
                switch (b.name)
                {
                    case "arm.R_upper":   r.upperR = b; break;
                    case "arm.R_lower":   r.lowerR = b; break;
                    case "hand.R":        r.handR = b;  break;
                    case "arm.L_upper":   r.upperL = b; break;
                    case "arm.L_lower":   r.lowerL = b; break;
                    case "hand.L":        r.handL = b;  break;
                    case "shoulder.R":    r.shoulderR = b; break;
                    case "shoulder.L":    r.shoulderL = b; break;
                    case "spine.003":     r.chest = b;  break;
                    case "spine.004":     r.head = b;   break;
                }
            }
            return r;
        }
    }
}
