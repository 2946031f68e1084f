// Stand-in for UniVRM 0.102 (not the real library): the VRM, UniGLTF and VRMShaders types the scripts name.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace VRM
{
    public enum LicenseType { Redistribution_Prohibited, CC0, CC_BY, CC_BY_NC, CC_BY_SA, CC_BY_NC_SA, CC_BY_ND, CC_BY_NC_ND, Other }
    public enum AllowedUser { OnlyAuthor, ExplicitlyLicensedPerson, Everyone }
    public enum UssageLicense { Disallow, Allow }

    public class VRMMetaObject : ScriptableObject
    {
        public string ExporterVersion = "", Title = "", Version = "", Author = "", ContactInformation = "", Reference = "";
        public Texture2D Thumbnail;
        public AllowedUser AllowedUser;
        public UssageLicense ViolentUssage, SexualUssage, CommercialUssage;
        public string OtherPermissionUrl = "";
        public LicenseType LicenseType;
        public string OtherLicenseUrl = "";
    }

    public class VRMMeta : MonoBehaviour { public VRMMetaObject Meta; }
    public class VRMBlendShapeProxy : MonoBehaviour { }

    public struct BlendShapeKey
    {
        public string Name;
        public override string ToString() => Name ?? "";
    }

    public class VRMSpringBone : MonoBehaviour
    {
        public string m_comment = "";
        public float m_stiffnessForce = 1f, m_gravityPower;
        public Vector3 m_gravityDir = new Vector3(0, -1, 0);
        public float m_dragForce = 0.4f, m_hitRadius = 0.02f;
        public List<Transform> RootBones = new List<Transform>();
        public VRMSpringBoneColliderGroup[] ColliderGroups = new VRMSpringBoneColliderGroup[0];
    }

    public class VRMSpringBoneColliderGroup : MonoBehaviour
    {
        [Serializable]
        public class SphereCollider { public Vector3 Offset; public float Radius; }
        public SphereCollider[] Colliders = new SphereCollider[] { new SphereCollider { Radius = 0.1f } };
    }

    public class glTF_VRM_extensions { }
    /// <summary>
    /// The vrm argument is discarded, so these generators hold no material data; UniVRM's
    /// generators keep it and use it to build the VRM materials.
    /// </summary>
    public class VRMMaterialDescriptorGenerator : UniGLTF.IMaterialDescriptorGenerator { public VRMMaterialDescriptorGenerator(glTF_VRM_extensions vrm) { } }
    public class VRMUrpMaterialDescriptorGenerator : UniGLTF.IMaterialDescriptorGenerator { public VRMUrpMaterialDescriptorGenerator(glTF_VRM_extensions vrm) { } }

    public static class VRMBoneNormalizer
    {
        // The copy's root stands unturned at the origin; its nodes carry the source's world pose.
        public static GameObject Execute(GameObject go, bool forceTPose)
        {
            // forceTPose is ignored, and bone rotations, meshes and avatar stay as they are;
            // UniVRM's normalizer returns a copy with identity bone rotations, rebaked meshes and
            // a new humanoid avatar.
            var copy = UnityEngine.Object.Instantiate(go);
            var nodes = new List<Transform>();
            for (int i = 0; i < copy.transform.childCount; i++) nodes.Add(copy.transform.GetChild(i));
            foreach (var n in nodes) n.SetParent(null);
            copy.transform.localPosition = Vector3.zero;
            copy.transform.localRotation = Quaternion.identity;
            copy.transform.localScale = Vector3.one;
            foreach (var n in nodes) n.SetParent(copy.transform);
            return copy;
        }
    }
}

namespace UniGLTF
{
    public interface IMaterialDescriptorGenerator { }
    public enum Axes { Z, X }
    public class GltfExportSettings { public Axes InverseAxis; }

    public class RuntimeGltfInstance : MonoBehaviour
    {
        public void ShowMeshes() { foreach (var r in GetComponentsInChildren<Renderer>(true)) r.enabled = true; }
        public void EnableUpdateWhenOffscreen() { foreach (var r in GetComponentsInChildren<SkinnedMeshRenderer>(true)) r.updateWhenOffscreen = true; }
    }

    public class ExportingGltfData
    {
        public string Json;
        public byte[] Bin;
        public ExportingGltfData(string json, byte[] bin) { Json = json; Bin = bin; }
        public byte[] ToGlbBytes()
        {
            var js = System.Text.Encoding.UTF8.GetBytes(Json);
            int jl = (js.Length + 3) & ~3, bl = (Bin.Length + 3) & ~3;
            var o = new byte[12 + 8 + jl + (bl > 0 ? 8 + bl : 0)];
            void I(int at, uint v) => System.Buffers.Binary.BinaryPrimitives.WriteUInt32LittleEndian(new Span<byte>(o, at, 4), v);
            I(0, 0x46546C67); I(4, 2); I(8, (uint)o.Length);
            I(12, (uint)jl); I(16, 0x4E4F534A);
            js.CopyTo(o, 20);
            for (int i = 20 + js.Length; i < 20 + jl; i++) o[i] = 0x20;
            if (bl > 0) { I(20 + jl, (uint)bl); I(24 + jl, 0x004E4942); Bin.CopyTo(o, 28 + jl); }
            return o;
        }
    }
}

namespace VRMShaders
{
    public interface IAwaitCaller { }
    public class ImmediateCaller : IAwaitCaller { }
    /// <summary>
    /// The timeout is ignored here; UniVRM's RuntimeOnlyAwaitCaller uses it to spread loading over
    /// frames.
    /// </summary>
    public class RuntimeOnlyAwaitCaller : IAwaitCaller { public RuntimeOnlyAwaitCaller(float timeOutInSeconds = 1f) { } }
    public class RuntimeTextureSerializer { }
}
