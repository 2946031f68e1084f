/*
 * Serializable data model for a VRM-based project: a project holds metadata, a VRM path and a list
 * of equipment objects. Each equipment object carries its transform, a bone index for attachment,
 * per-object shader settings and spring-bone setups. Disposal cascades from project to equipment
 * to spring bones, emptying the lists on the way, and FindObject looks up equipment by name plus
 * version.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using VRM;

namespace RalleLin
{
    [Serializable]
    public class VModelShader
    {
        public string ObjectName = "";
        public string ShaderName = "";
        public string TextureName = "";
        public string TexturePath = "";

        /// <summary>
        /// Colors are stored as RGBA hex strings from ColorUtility.ToHtmlStringRGBA, with no
        /// leading '#'. All four default to white.
        /// </summary>
        public string MainTextureColor = ColorUtility.ToHtmlStringRGBA(Color.white);
        public string ShadeTextureColor = ColorUtility.ToHtmlStringRGBA(Color.white);
        public string EmissionColor = ColorUtility.ToHtmlStringRGBA(Color.white);
        public string RimColor = ColorUtility.ToHtmlStringRGBA(Color.white);

        public float RenderingType = 0;
        public float CullMode = 0;
        public float Metallic = 0f;
        public float Glossiness = 0f;
        public float ShadeToony = 0f;
        public float RimFresnelPower = 0f;
    }

    [Serializable]
    public class VModelBoneCollider
    {
        public float Radius = 0f;
        public Vector3 Offset = Vector3.zero;
    }

    [Serializable]
    public class VModelSpringBone : IDisposable
    {
        public string RendererName = "";
        public Vector3 GravityDir = Vector3.zero;
        public float Stiffness = 0;
        public float Gravity = 0;
        public float DragForce = 0;
        public float HitRadius = 0;
        /// <summary>
        /// Bones and colliders are held by name, not by object reference.
        /// </summary>
        public List<string> RootBones = new List<string>();
        public List<string> Colliders = new List<string>();
        public string Comment = "";

        public void Dispose()
        {
        }
    }

    [Serializable]
    public class VModelEquipment : IDisposable
    {
        public string Path = "";
        public string Name = "";
        public string OpenVersion = "";
        public Vector3 Position = Vector3.zero;
        public Vector3 Rotation = Vector3.zero;
        public Vector3 Scale = Vector3.one;
        public int TargetHumanBodyBone = 0;
        public List<VModelShader> Shaders = new List<VModelShader>();
        public List<VModelSpringBone> SpringBones = new List<VModelSpringBone>();

        /// <summary>
        /// Spring bones get Dispose called before removal, while shaders are simply dropped. A
        /// second call finds both lists empty and does nothing.
        /// </summary>
        public void Dispose()
        {
            Shaders.Clear();
            SpringBones.ForEach(item =>
            {
                item.Dispose();
            });
            SpringBones.Clear();
        }
    }

    [Serializable]
    public class VModelMeta
    {
        public string ExporterVersion;
        public string Title;
        public string Version;
        public string Author;
        public string ContactInformation;
        public string Reference;
        /// <summary>
        /// The licence fields start at their types' default values until they are set.
        /// </summary>
        public AllowedUser AllowedUser = default;
        public UssageLicense ViolentUssage = default;
        public UssageLicense SexualUssage = default;
        public UssageLicense CommercialUssage = default;
        public string OtherPermissionUrl;
        public LicenseType LicenseType = default;
        public string OtherLicenseUrl;
    }

    [Serializable]
    public class VModelProject : IDisposable
    {
        public VModelMeta Meta;
        public string VrmPath = "";
        public List<VModelEquipment> Objects = new List<VModelEquipment>();

        // 오픈셜 모드 여부
        public bool isOpenMode = false;

        /// <summary>
        /// Disposes each equipment entry, and through it each entry's spring bones, before clearing
        /// Objects. Meta and VrmPath are left as they are.
        /// </summary>
        public void Dispose()
        {
            Objects.ForEach(item =>
            {
                item.Dispose();
            });
            Objects.Clear();
        }
        
        // ================== 함수 ==================
        // 객체 찾기 (이름, 버전)
        public VModelEquipment FindObject(string name, string version)
        {
            // Both Name and OpenVersion must match exactly. With duplicates, the first entry in
            // list order wins, and no match returns null. For example, Name "hat" with OpenVersion
            // "1" is found only by FindObject("hat", "1").
            return Objects.Find((match) => (match.Name == name && match.OpenVersion == version));
        }
    }
}
