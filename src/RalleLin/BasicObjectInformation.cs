/*
 * Serializable data classes that describe loaded objects. The base class holds the id, title, type
 * and role strings. The derived class adds the file extension, animation settings, material
 * entries and hierarchy entries. Two small classes describe one material and one hierarchy link
 * (target, parent and directory name). The constructors start strings as empty rather than null
 * and create the lists.
 */
using System.Collections.Generic;
using UnityEngine;

namespace RalleLin
{
    [System.Serializable]
    public class BasicObjectInformation
    {
        public string id;
        public string Title;
        public string type = "";
        public string roleName = "";
        public string roleTitle = "";
        /// <summary>
        /// Only id and Title are set here; type, roleName and roleTitle already default to empty
        /// where they are declared.
        /// </summary>
        public BasicObjectInformation()
        {
            this.id = "";
            this.Title = "";
        }
    }
    
    [System.Serializable]
    public class OtherObjectInformation : BasicObjectInformation
    {
        public string fileExt;

        public string animationName;
        /// <summary>
        /// Defaults to Legacy in the constructor.
        /// </summary>
        public TriLibCore.General.AnimationType animationType;
        public float animationLength;
        public WrapMode animationWrapMode;
        
        public List<OtherObjectMaterialInfo> materials;
        public List<Hierarchy3DObject> hierarchy;
        
        public OtherObjectInformation()
        {
            this.id = "";
            this.Title = "";
            this.fileExt = "";
            
            this.animationName = "";
            this.animationType = TriLibCore.General.AnimationType.Legacy;
            this.animationLength = 0f;
            this.animationWrapMode = WrapMode.Default;
            
            // The lists are created here so that callers can add entries to a new object without
            // checking for null.
            this.materials = new List<OtherObjectMaterialInfo>();
            this.hierarchy = new List<Hierarchy3DObject>();
        }
    }

    [System.Serializable]
    public class OtherObjectMaterialInfo
    {
        public string name;
        public string shaderName;
        public string texturePath;
        public string textureName;
        public Material material;

        /// <summary>
        /// texturePath and textureName are not assigned, so they stay null on a newly constructed
        /// instance.
        /// </summary>
        public OtherObjectMaterialInfo()
        {
            this.name = "";
            this.shaderName = "";
            this.material = null;
        }
    }

    [System.Serializable]
    public class Hierarchy3DObject
    {
        public GameObject target;
        public GameObject parent;
        public string directoryName;

        /// <summary>
        /// This is the only declared constructor, so each entry is built with its target, parent
        /// and directory name given up front.
        /// </summary>
        public Hierarchy3DObject(GameObject t, GameObject p, string dirname)
        {
            this.target = t;
            this.parent = p;
            this.directoryName = dirname;
        }
    }
}
