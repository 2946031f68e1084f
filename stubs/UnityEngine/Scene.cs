// Stand-in for Unity's UnityEngine (not the real engine): renderers, colliders, animation, Animator bones, Camera, layers, Debug, attributes.
using System;

namespace UnityEngine
{
    public class Renderer : Component
    {
        [SerializeField] Material[] m_Materials = Array.Empty<Material>();
        public bool enabled { get; set; } = true;
        public Material[] sharedMaterials { get => m_Materials; set => m_Materials = value ?? Array.Empty<Material>(); }
        internal virtual Mesh RenderMesh => GetComponent<MeshFilter>()?.sharedMesh;
        public Bounds bounds
        {
            get
            {
                var m = RenderMesh;
                if (m is null) return new Bounds(transform.position, Vector3.zero);
                Vector3 lo = m.bounds.min, hi = m.bounds.max;
                var b = new Bounds(transform.TransformPoint(lo), Vector3.zero);
                for (int i = 1; i < 8; i++)
                    b.Encapsulate(transform.TransformPoint(new Vector3((i & 1) != 0 ? hi.x : lo.x, (i & 2) != 0 ? hi.y : lo.y, (i & 4) != 0 ? hi.z : lo.z)));
                return b;
            }
        }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer
    {
        [SerializeField] float[] m_Weights = Array.Empty<float>();
        public Mesh sharedMesh { get; set; }
        public bool updateWhenOffscreen { get; set; }
        internal override Mesh RenderMesh => sharedMesh;
        public void SetBlendShapeWeight(int index, float value)
        {
            if (index >= m_Weights.Length) Array.Resize(ref m_Weights, index + 1);
            m_Weights[index] = value;
        }
        public float GetBlendShapeWeight(int index) => index < m_Weights.Length ? m_Weights[index] : 0;
    }

    public class Collider : Component { }
    public class BoxCollider : Collider { }

    public enum WrapMode { Default = 0 }
    public class AnimationClip : Object { public float length { get; set; } }
    public class Animation : Behaviour
    {
        public AnimationClip clip { get; set; }
        public bool playAutomatically { get; set; } = true;
        public WrapMode wrapMode { get; set; }
        /// <summary>
        /// Stop does nothing in this stub, while Unity's Animation.Stop halts the animations
        /// playing on the component.
        /// </summary>
        public void Stop() { }
    }

    public enum HumanBodyBones
    {
        Hips, LeftUpperLeg, RightUpperLeg, LeftLowerLeg, RightLowerLeg, LeftFoot, RightFoot, Spine, Chest, Neck, Head,
        LeftShoulder, RightShoulder, LeftUpperArm, RightUpperArm, LeftLowerArm, RightLowerArm, LeftHand, RightHand,
        LeftToes, RightToes, LeftEye, RightEye, Jaw,
        LeftThumbProximal, LeftThumbIntermediate, LeftThumbDistal, LeftIndexProximal, LeftIndexIntermediate, LeftIndexDistal,
        LeftMiddleProximal, LeftMiddleIntermediate, LeftMiddleDistal, LeftRingProximal, LeftRingIntermediate, LeftRingDistal,
        LeftLittleProximal, LeftLittleIntermediate, LeftLittleDistal,
        RightThumbProximal, RightThumbIntermediate, RightThumbDistal, RightIndexProximal, RightIndexIntermediate, RightIndexDistal,
        RightMiddleProximal, RightMiddleIntermediate, RightMiddleDistal, RightRingProximal, RightRingIntermediate, RightRingDistal,
        RightLittleProximal, RightLittleIntermediate, RightLittleDistal,
        UpperChest, LastBone
    }

    public class Animator : Behaviour
    {
        [SerializeField] Transform[] m_Bones = new Transform[(int)HumanBodyBones.LastBone];
        public Transform GetBoneTransform(HumanBodyBones bone) => bone >= 0 && bone < HumanBodyBones.LastBone ? m_Bones[(int)bone] : null;
        public void SetBoneTransform(HumanBodyBones bone, Transform t) => m_Bones[(int)bone] = t;
    }

    public enum CameraClearFlags { Skybox = 1, SolidColor = 2 }
    public class Camera : Behaviour
    {
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; }
    }

    public struct LayerMask
    {
        static readonly string[] layers = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "Player" };
        /// <summary>
        /// Only the names in this table are found, so a layer named in the project's own settings
        /// gives -1 here, unlike Unity, which looks up all 32 layers.
        /// </summary>
        public static int NameToLayer(string layerName) => string.IsNullOrEmpty(layerName) ? -1 : Array.IndexOf(layers, layerName);
    }

    public static class Debug
    {
        public static void Log(object message) => Console.Out.WriteLine(message?.ToString());
        public static void LogException(Exception e)
        {
            Console.Out.WriteLine($"{e.GetType().Name}: {e.Message}");
            Console.Error.WriteLine(e);
        }
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
}
