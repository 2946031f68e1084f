/*
 * Loads one VRM avatar through UniVRM and any number of extra models through TriLib into a Unity
 * scene, lets each model be attached to a humanoid bone of the avatar through its own IK handle,
 * and writes the result both as a VRM file and as a JSON project. State is shared through
 * LoadedVRM, the LoadedModels list of handles and LoadedProject. LoadedProject's isOpenMode flag
 * sets the direction of data: in create mode, loaded files fill the project; in open mode, the
 * project's metadata and saved placement, shaders and spring bones are pushed onto what gets
 * loaded. OpenProject closes the current scene, sets open mode, then starts the avatar load before
 * the model loads, because bone parenting and collider lookups read the avatar's Animator.
 * SaveProject and SaveVRM read the live scene back out.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using VRM;
using VRMShaders;
using UniGLTF;
using TriLibCore;
using TriLibCore.Interfaces;
using TriLibCore.Extensions;
using TriLibCore.Utils;
using static VRM.VrmUtility;
using UnityEngine.UI;

namespace RalleLin
{

    /// <summary>
    /// Holds the editor's loaded scene state: the single avatar in LoadedVRM, one IK handle object
    /// per extra model in LoadedModels (each carrying a DummyIK that points at its model), and the
    /// serializable project record LoadedProject.
    /// </summary>
    public class VModelManager : MonoBehaviour
    {
        [HideInInspector]
        public static string AppName = "VRMOneEditor";

        [HideInInspector]
        public static string AppVersion = "1.0.15";

        /// <summary>
        /// Scene containers looked up by name in Start: the avatar is parented under vrmarea,
        /// loaded models under objarea and their IK handles under ikarea, so every method that
        /// parents objects needs Start to have run first.
        /// </summary>
        private GameObject vrmarea, objarea, ikarea;
        /// <summary>
        /// Option panel read by SaveVRM for the resize flag and by ResizeMaterialTexture for the
        /// size limit.
        /// </summary>
        private Evt_optionPanel optarea;

        // information
        public Image vrmimage;
        /// <summary>
        /// Title and version fields, filled from the file metadata by UpdateMeta and from the
        /// project metadata by OnLoaded in open mode.
        /// </summary>
        public InputField vrmtitle, vrmversion;
        /// <summary>
        /// Shows the height estimate computed in OnLoaded.
        /// </summary>
        public Text vrmheight;

        //--------------------------------------------
        // loaded models

        // vrm object
        public GameObject LoadedVRM;
        /// <summary>
        /// Last metadata object handed to UpdateMeta by the VRM loader.
        /// </summary>
        private VRMMetaObject vrmMeta;

        // other objects
        public List<GameObject> LoadedModels;


        // 現在ロードしている外部プロジェクト情報
        public VModelProject LoadedProject;

        // TargetBodyPart
        private VModelEquipment TargetEquipment;
        // Load Temprory File Path
        private string LoadingObjectFilePath;

        
        /// <summary>
        /// Labels in the about dialog, filled once in Start.
        /// </summary>
        public Text AppDialogVersion;
        public Text AppDialogUniVRMVersion;


        // Start is called before the first frame update
        void Start()
        {
            // GameObject.Find only returns active objects with an exact name match, so these areas
            // and panels must be active in the scene when Start runs; a missing OptionPanel makes
            // the GetComponent call below throw.
            vrmarea = GameObject.Find("Area_VRM");
            objarea = GameObject.Find("Area_Obj");
            ikarea = GameObject.Find("Area_IK");
            optarea = GameObject.Find("OptionPanel").GetComponent<Evt_optionPanel>();

            //-----------------------------------------
            // プロジェクトの初期化
            NewProject();
            //-----------------------------------------

            //-----------------------------------------
            // HumanBodyBone Get
            Dropdown dd_bodypart = GameObject.Find("pt_sel_bodyparts").GetComponent<Dropdown>();
            // The dropdown options and epp.HumanBodyBoneList are filled in lockstep, so a dropdown
            // index is also an index into the bone list.
            Evt_partsPanel epp = GameObject.Find("PartsPanel").GetComponent<Evt_partsPanel>();

            dd_bodypart.options.Clear();
            Dropdown.OptionData optNone = new Dropdown.OptionData();
            optNone.text = "None";
            dd_bodypart.options.Add(optNone);
            // LastBone is paired with the "None" option at index 0; OnMaterialsLoadObject skips
            // bone parenting when the saved bone is LastBone.
            epp.HumanBodyBoneList.Add(HumanBodyBones.LastBone);
            // Entries follow enum order, so Hips (enum value 0) lands at dropdown index 1; Jaw and
            // LastBone are left out of both lists, the same two values LoadSpringBone skips.
            foreach (HumanBodyBones value in Enum.GetValues(typeof(HumanBodyBones)))
            {
                if (value == HumanBodyBones.LastBone) continue;
                if (value == HumanBodyBones.Jaw) continue;
                Dropdown.OptionData optItem = new Dropdown.OptionData();
                optItem.text = Enum.GetName(typeof(HumanBodyBones), value);
                dd_bodypart.options.Add(optItem);
                epp.HumanBodyBoneList.Add(value);
            }

            // Fills the about dialog with the app version and the fixed UniVRM version string that
            // GetAppFullName also uses.
            AppDialogVersion.text = AppVersion;
            AppDialogUniVRMVersion.text = "0.102.0";
        }

        // Update is called once per frame
        void Update()
        {

        }

        private void OnDestroy()
        {
            // Destroys the runtime sprite that UpdateMeta created for the thumbnail; the texture
            // behind it is not destroyed here.
            Destroy(vrmimage.sprite);
        }

        public static string GetAppFullName()
        {
            // With the default static values this yields "VRMOneEditor 1.0.15(UniVRM-0.102.0)",
            // with no space before the parenthesis.
            return AppName + " " + AppVersion + "(UniVRM-0.102.0)";
        }

        // プロジェクトの作成
        public void NewProject()
        {
            // A fresh project with a new Meta object; UpdateMeta and OnLoaded write into or read
            // from this Meta, so it has to exist before any VRM load.
            LoadedProject = new VModelProject();
            LoadedProject.Meta = new VModelMeta();
        }


        static IAwaitCaller GetIAwaitCaller(bool useAsync)
        {
            // OpenVRM, the only caller shown, passes false and so gets the ImmediateCaller.
            if (useAsync)
            {
                return new RuntimeOnlyAwaitCaller();
            }
            else
            {
                return new ImmediateCaller();
            }
        }
        static IMaterialDescriptorGenerator GetVrmMaterialGenerator(bool useUrp, glTF_VRM_extensions vrm)
        {
            // Chooses URP material descriptors when true; OpenVRM calls it with false, so built-in
            // pipeline descriptors are produced.
            if (useUrp)
            {
                return new VRM.VRMUrpMaterialDescriptorGenerator(vrm);
            }
            else
            {
                return new VRMMaterialDescriptorGenerator(vrm);
            }
        }

        //----------------------------------------------
        // MetaData
        //----------------------------------------------
        public void UpdateMeta(VRMMetaObject meta)
        {
            // Invoked by the VRM loader with the imported metadata while LoadAsync is still
            // running, so it finishes before OnLoaded handles the same load.
            vrmMeta = meta;

            // An avatar without a thumbnail leaves whatever sprite the image already shows.
            if (meta.Thumbnail != null)
            {
                // The sprite spans the whole texture with its pivot at the bottom-left corner.
                vrmimage.sprite = Sprite.Create(meta.Thumbnail, new Rect(0, 0, meta.Thumbnail.width, meta.Thumbnail.height), Vector2.zero);
            }
            vrmtitle.text = meta.Title;
            vrmversion.text = meta.Version;

            // In create mode the file's metadata becomes the project metadata; in open mode the
            // project metadata wins, and OnLoaded writes it back into the avatar instead, so
            // nothing is copied here.
            if (!LoadedProject.isOpenMode)
            {
                LoadedProject.Meta.Title = meta.Title;
                LoadedProject.Meta.Version = meta.Version;
                LoadedProject.Meta.Author = meta.Author;
                LoadedProject.Meta.ExporterVersion = meta.ExporterVersion;
                LoadedProject.Meta.ContactInformation = meta.ContactInformation;
                LoadedProject.Meta.Reference = meta.Reference;
                LoadedProject.Meta.LicenseType = meta.LicenseType;
                LoadedProject.Meta.AllowedUser = meta.AllowedUser;
                LoadedProject.Meta.OtherPermissionUrl = meta.OtherPermissionUrl;
                LoadedProject.Meta.OtherLicenseUrl = meta.OtherLicenseUrl;
                LoadedProject.Meta.ViolentUssage = meta.ViolentUssage;
                LoadedProject.Meta.SexualUssage = meta.SexualUssage;
                LoadedProject.Meta.CommercialUssage = meta.CommercialUssage;
            }

        }



        //--------------------------------------------
        //--------------------------------------------
        // VRM Model
        //--------------------------------------------
        //--------------------------------------------
        public async void OpenVRM(string path)
        {
            // An empty path is ignored; because the method is async void, callers such as
            // OpenProject continue without waiting and cannot observe exceptions from the load.
            if (path == "") { return; }

            if (LoadedVRM != null)
            {
                // Unity destroys the object at the end of the frame, so the old avatar can still
                // exist while the new one imports; OnLoaded repeats this check when it swaps the
                // reference.
                Destroy(LoadedVRM);
            }

            // VRMFileからModel(GameObject)とTextureなどの必要objectを作りだす
            RuntimeGltfInstance instance = await LoadAsync(path, GetIAwaitCaller(false), (glTF_VRM_extensions vrm) =>
            {
                // Builds built-in pipeline material descriptors from the file's VRM extension
                // data.
                return GetVrmMaterialGenerator(false, vrm);
            }, UpdateMeta, false);

            // OnLoaded parents, turns and measures the new avatar and reconciles metadata before
            // the path is stored in the project.
            OnLoaded(instance.gameObject);
            LoadedProject.VrmPath = path;

            // Meshes of the imported instance are made visible here, and skinned meshes are told
            // to keep updating when their bounds leave the camera view.
            instance.ShowMeshes();
            instance.EnableUpdateWhenOffscreen();
        }

        /// <summary>
        /// Installs a freshly imported avatar as LoadedVRM: replaces any previous one, parents it
        /// under vrmarea, turns it 180 degrees to face the camera, shows its height, reconciles
        /// metadata with the project and rebuilds the blend-shape list.
        /// </summary>
        private void OnLoaded(GameObject go)
        {

            if (LoadedVRM != null)
            {
                Destroy(LoadedVRM.gameObject);
            }

            LoadedVRM = go;
            // SetParent keeps the world transform by default, so the avatar stays where the
            // importer placed it.
            LoadedVRM.transform.SetParent(vrmarea.transform);

            // 正面から表示するために180度回転
            LoadedVRM.transform.rotation = Quaternion.Euler(0, 180f, 0);


            // 読み込まれたVRMサイズの計算
            GameObject face_mesh = GetFaceMesh(LoadedVRM, "Face");
            // The height comes from the top of the face mesh's world-space bounds, so it is only
            // shown when a face mesh is found.
            if (face_mesh != null)
            {
                // The top in metres is rounded to two decimals away from zero and scaled to
                // centimetres: a top at 1.504 becomes 1.50, shown as "150 cm".
                double vrm_height_double = Math.Round(face_mesh.GetComponent<SkinnedMeshRenderer>().bounds.max.y, 2, MidpointRounding.AwayFromZero) * 100;
                string vrm_size = vrm_height_double.ToString() + " cm";
                vrmheight.text = vrm_size;
            }

            //----------------------------------------------
            // Metaの取得
            VRMMetaObject TargetMeta = LoadedVRM.GetComponent<VRMMeta>().Meta;

            // オープンモードならメタをプロジェクトから書き換える(プロジェクトのメタは出力時に使用する)
            if (LoadedProject.isOpenMode)
            {
                // Open mode: the saved project metadata overwrites the metadata component on the
                // avatar, and the title and version fields are refreshed to match.
                TargetMeta.Title = LoadedProject.Meta.Title;
                TargetMeta.Version = LoadedProject.Meta.Version;
                TargetMeta.Author = LoadedProject.Meta.Author;
                TargetMeta.ExporterVersion = LoadedProject.Meta.ExporterVersion;
                TargetMeta.ContactInformation = LoadedProject.Meta.ContactInformation;
                TargetMeta.Reference = LoadedProject.Meta.Reference;
                TargetMeta.LicenseType = LoadedProject.Meta.LicenseType;
                TargetMeta.AllowedUser = LoadedProject.Meta.AllowedUser;
                TargetMeta.OtherPermissionUrl = LoadedProject.Meta.OtherPermissionUrl;
                TargetMeta.OtherLicenseUrl = LoadedProject.Meta.OtherLicenseUrl;
                TargetMeta.ViolentUssage = LoadedProject.Meta.ViolentUssage;
                TargetMeta.SexualUssage = LoadedProject.Meta.SexualUssage;
                TargetMeta.CommercialUssage = LoadedProject.Meta.CommercialUssage;

                vrmtitle.text = TargetMeta.Title;
                vrmversion.text = TargetMeta.Version;
            }

            // BlendShape List 取得
            Evt_blendShapePanel ePanel = GameObject.Find("BlendShapePanel").GetComponent<Evt_blendShapePanel>();
            // The previous list is cleared before a new one is generated from the same avatar.
            ePanel.ClearBlendShapeList(LoadedVRM);
            ePanel.GenerateBlendShapeList(LoadedVRM);
        }


        /// <summary>
        /// Looks only at direct children; the first child with a matching name decides the result,
        /// which is that child if it carries a SkinnedMeshRenderer and null otherwise, and later
        /// same-named children are not checked.
        /// </summary>
        private GameObject _GetMesh(string partsname, Transform parent)
        {
            GameObject result = null;
            for (int i = 0; i < parent.childCount; i++)
            {
                GameObject child = parent.GetChild(i).gameObject;
                if (child.name == partsname)
                {
                    if (child.TryGetComponent(out SkinnedMeshRenderer smr))
                    {
                        result = child;
                    }
                    else
                    {
                        result = null;
                    }
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Returns every direct child that has a SkinnedMeshRenderer, in hierarchy order; nested
        /// descendants are not searched, and an empty list means none were found.
        /// </summary>
        public List<GameObject> CheckSkinnedMeshAvailable(Transform parent)
        {
            List<GameObject> result = new List<GameObject>();
            for (int i = 0; i < parent.childCount; i++)
            {
                GameObject child = parent.GetChild(i).gameObject;
                if (child.TryGetComponent(out SkinnedMeshRenderer smr))
                {
                    result.Add(child);
                }
            }
            return result;
        }


        // Face
        public GameObject GetFaceMesh(GameObject target, string partsname = "Face")
        {
            // First tries a direct child named partsname that has a skinned renderer.
            GameObject ret = _GetMesh(partsname, target.transform);
            if (ret != null) return ret;

            // なかった場合はメッシュ名不明なので、ブレンドシェイプキーが存在するかどうかで探す
            SkinnedMeshRenderer smr;
            // Fallback: the first direct child whose skinned mesh has any blend shapes is taken as
            // the face.
            for (int i = 0; i < target.transform.childCount; i++)
            {
                GameObject child = target.transform.GetChild(i).gameObject;
                smr = null;
                if (child.TryGetComponent(out smr))
                {
                    if (smr.sharedMesh.blendShapeCount > 0)
                    { // ブレンドシェイプのキーが存在する
                        ret = child;
                        break;
                    }
                }
            }
            return ret;
        }

        // Body
        public GameObject GetBodyMesh(GameObject target, string partsname = "Body")
        {
            // First tries a direct child named partsname that has a skinned renderer.
            GameObject ret = _GetMesh(partsname, target.transform);
            if (ret != null) return ret;

            // なかった場合はメッシュ名不明なので、ブレンドシェイプキーが存在するかどうかで探す
            SkinnedMeshRenderer smr;
            // Fallback mirrors GetFaceMesh: the first direct child whose skinned mesh has no blend
            // shapes is taken as the body, so the result is null if every skinned child has blend
            // shapes.
            for (int i = 0; i < target.transform.childCount; i++)
            {
                GameObject child = target.transform.GetChild(i).gameObject;
                smr = null;
                if (child.TryGetComponent(out smr))
                {
                    if (smr.sharedMesh.blendShapeCount == 0)
                    { // ブレンドシェイプのキーが存在しない
                        ret = child;
                        break;
                    }
                }
            }

            return ret;
        }

        // Hairs
        public GameObject GetHairMesh(GameObject target, string partsname = "Hairs")
        {
            // The default partsname is also "Hairs", so this first step succeeds only when the
            // Hairs child itself is skinned; the loop below handles a Hairs object that groups the
            // hair meshes.
            GameObject ret = _GetMesh(partsname, target.transform);
            if (ret != null) return ret;

            // なかった場合は名前付きオブジェクト名「Hairs」内のmeshを取得
            for (int i = 0; i < target.transform.childCount; i++)
            {
                GameObject child = target.transform.GetChild(i).gameObject;
                if (child.name == "Hairs")
                {
                    // Takes the first skinned direct child of the Hairs object; non-skinned
                    // children before it reset ret to null, so a group with no skinned child
                    // yields null.
                    for (int x = 0; x < child.transform.childCount; x++)
                    {
                        GameObject child2 = child.transform.GetChild(x).gameObject;

                        if (child2.TryGetComponent(out SkinnedMeshRenderer smr))
                        {
                            ret = child2;
                            break;
                        }
                        else
                        {
                            ret = null;
                        }
                    }
                }
            }
            return ret;
        }


        //--------------------------------------------
        //--------------------------------------------
        // Other Object
        //--------------------------------------------
        //--------------------------------------------
        public void OpenObject(string path)
        {
            // Works on an instantiated copy of the loader options asset from Resources rather than
            // on the asset itself.
            var assetLoaderOptions = Instantiate((AssetLoaderOptions)Resources.Load("New Asset Loader Options"));

            // Loads on the calling thread; the root is hidden at once and shown again by
            // OnMaterialsLoadObject, which also creates its IK handle and project record.
            AssetLoaderContext assetLoaderContext = AssetLoader.LoadModelFromFileNoThread(path, null, objarea, assetLoaderOptions, null, false);
            if (assetLoaderContext != null)
            {
                assetLoaderContext.RootGameObject.SetActive(false);
                StartCoroutine(OnMaterialsLoadObject(assetLoaderContext));
            }

        }

        public void OpenObjectFromStream(string filepath, VModelEquipment savedata = null)
        {
            // Empty paths are skipped without loading anything.
            if (filepath == "") { return; } // none

            // Stored for OnMaterialsLoadObject, which uses it as the object's path when the loader
            // reports no base path.
            LoadingObjectFilePath = filepath;
            AssetLoaderOptions assetLoaderOptions = Instantiate((AssetLoaderOptions)Resources.Load("New Asset Loader Options"));
            using FileStream fs = File.OpenRead(filepath);
            // The extension is compared without a dot and case-insensitively, so "hat.ZIP" takes
            // the ZIP branch.
            string fileExtension = filepath.GetFileExtension(false);
            AssetLoaderContext assetLoaderContext = null;

            //--- load
            if (fileExtension.ToLower() == "zip")
            {
                // ZIP archives are read from the open stream, with load errors logged through
                // OnErrorObject; other formats are loaded from the path.
                assetLoaderContext = AssetLoaderZip.LoadModelFromZipStreamNoThread(fs, OnErrorObject, objarea, assetLoaderOptions, null, null);
            }
            else
            {
                assetLoaderContext = AssetLoader.LoadModelFromFileNoThread(filepath, null, objarea, assetLoaderOptions, null, false);
            }

            if (assetLoaderContext != null)
            {
                // StartCoroutine runs the coroutine up to its first yield right away, so the
                // handle and list entry exist before this method returns and the stream is closed;
                // the saved-data part runs a frame later.
                assetLoaderContext.RootGameObject.SetActive(false);
                StartCoroutine(OnMaterialsLoadObject(assetLoaderContext, savedata));
            }
        }

        public void OnLoadObject(AssetLoaderContext assetLoaderContext)
        {
            // Called when the Model is loaded

            // Disable GameObject
            assetLoaderContext.RootGameObject.SetActive(false);

            // Logs the loader's base path for the loaded model.
            Debug.Log(assetLoaderContext.BasePath);
        }

        public void OnProgressObject(AssetLoaderContext assetLoaderContext, float progress)
        {
        }

        /// <summary>
        /// Starts the same setup coroutine for a loader context produced by another caller.
        /// </summary>
        public void OnMaterialsLoadObjectByDialog(AssetLoaderContext assetLoaderContext, VModelEquipment savedata = null)
        {
            StartCoroutine(OnMaterialsLoadObject(assetLoaderContext, savedata));
        }

        // Materials Load
        public IEnumerator OnMaterialsLoadObject(AssetLoaderContext assetLoaderContext, VModelEquipment savedata = null)
        {
            var go = assetLoaderContext.RootGameObject;

            // Tag and layer are assigned by name, so "3DObject" must be defined as a tag and
            // "Player" as a layer in the project, or the assignment fails; the model starts one
            // metre above the origin.
            go.SetActive(true);
            go.tag = "3DObject";
            go.layer = LayerMask.NameToLayer("Player");
            go.transform.position = new Vector3(0, 1f, 0);
            // The rotation is captured before parenting so the IK handle can copy it; SetParent
            // keeps the world transform.
            Vector3 TempRotation = go.transform.rotation.eulerAngles;
            go.transform.SetParent(objarea.transform);

            // IK Handle
            GameObject ik_handle = (GameObject)Resources.Load("IKHandleCube");
            // Each model gets its own IK handle under ikarea; the handle's DummyIK links back to
            // the model and is what LoadedModels, CloseObject and SaveProject work through.
            GameObject tempik = Instantiate(ik_handle, ik_handle.transform.position, Quaternion.identity, ikarea.transform);
            DummyIK dik = tempik.GetComponent<DummyIK>();
            dik.relatedAvatar = go;


            //-----------------------------------------------
            // Assign Workfield Object Name
            if (assetLoaderContext.BasePath == null)
            {
                // Without a base path, the stored file path is used; otherwise the loader's
                // Filename is used. The model is then named after the file-name part, e.g.
                // "C:/m/hat.fbx" gives "hat.fbx".
                dik.relatedAvatarPath = LoadingObjectFilePath; // 独自ローダーのときはアクセスしたファイルパスを直接指定
            }
            else
            {
                dik.relatedAvatarPath = assetLoaderContext.Filename;
            }
            go.name = Path.GetFileName(dik.relatedAvatarPath);
            Debug.Log(assetLoaderContext.Filename);

            // set Version & SaveDataName
            dik.relatedAvatarVersion = System.DateTime.Now.ToFileTime().ToString();
            // relatedAvatarVersion above is the current local time as a file-time number; together
            // with the file name, it identifies this model's project record in SaveProject, so two
            // loads of the same file stay distinct.
            tempik.tag = "IKHandle";
            tempik.transform.rotation = Quaternion.Euler(TempRotation);
            tempik.transform.position = go.transform.position;

            // Stops legacy animation, records materials and animation data, and lists the whole
            // child hierarchy; the shader and spring-bone steps below look up names in this
            // information.
            dik.objectInfo = OnShowedObject(go);
            // The handle name also uses the file time, and the parts list entry pairs the model
            // name with its handle.
            tempik.name = "ik_" + System.DateTime.Now.ToFileTime().ToString();
            LoadedModels.Add(tempik);

            GameObject.Find("PartsPanel").GetComponent<Evt_partsPanel>().AddListViewItem(go.name, tempik);
            // Everything above runs inside the StartCoroutine call; saved project data is applied
            // one frame later.
            yield return null;

            //-----------------------------------------------
            // Apply PROJ DATA
            if (LoadedProject.isOpenMode && savedata != null)
            {
                // Open mode with a saved record: the record is stamped with the new version so
                // SaveProject can find it again, then its position and rotation go to the handle
                // and its scale and bone to the model.
                TargetEquipment = savedata;
                TargetEquipment.OpenVersion = dik.relatedAvatarVersion;
                tempik.transform.position = TargetEquipment.Position;
                tempik.transform.rotation = Quaternion.Euler(TargetEquipment.Rotation);
                dik.relatedAvatar.transform.localScale = TargetEquipment.Scale;
                dik.bone = (HumanBodyBones)TargetEquipment.TargetHumanBodyBone;

                // parentconstraint
                if (dik.bone != HumanBodyBones.LastBone && dik.bone != HumanBodyBones.Jaw)
                {
                    // A real bone (not LastBone or Jaw) parents the model under that bone of
                    // LoadedVRM's Animator, so the avatar must be loaded and humanoid by this
                    // frame; the model keeps its world transform when reparented.
                    dik.isEquipping = true;
                    dik.equippedAvatar = LoadedVRM;
                    var anim = LoadedVRM.GetComponent<Animator>();
                    var bone_target = anim.GetBoneTransform(dik.bone);
                    dik.relatedAvatar.transform.SetParent(bone_target);
                }

                // shader apply
                TargetEquipment.Shaders.ForEach((action) =>
                {
                    // Each saved shader entry goes to the first material info with the same name;
                    // infos are named after their renderer GameObject, so with several material
                    // slots on one renderer the first slot is chosen. Entries with no match are
                    // skipped.
                    OtherObjectMaterialInfo TargetMatInfo = dik.objectInfo.materials.Find(match =>
                    {
                        if (action.ObjectName == match.name) { return true; } else { return false; }
                    });
                    if (TargetMatInfo != null)
                    {
                        LoadShader(TargetMatInfo, action);
                    }
                });

                // vrmspringbone
                TargetEquipment.SpringBones.ForEach((action) =>
                {
                    // Saved spring bones are matched by GameObject name to the first hierarchy
                    // entry with that name; unmatched ones are skipped.
                    Hierarchy3DObject TargetHier = dik.objectInfo.hierarchy.Find(hie =>
                    {
                        if (action.RendererName == hie.target.name) { return true; } else { return false; }
                    });
                    if (TargetHier != null)
                    {
                        LoadSpringBone(TargetHier.target, dik.objectInfo, action);
                    }
                });
            }
            else
            {
                // プロジェクトの作成モードならローダーから出力したオブジェクト情報を記録
                VModelEquipment TargetLoadFileInfo = new VModelEquipment();
                // Otherwise a new project record is added; its Name and OpenVersion are the values
                // SaveProject later uses to find it.
                if (assetLoaderContext.BasePath != null)
                {
                    TargetLoadFileInfo.Path = Path.Combine(assetLoaderContext.BasePath, assetLoaderContext.Filename);
                }
                else
                {
                    TargetLoadFileInfo.Path = LoadingObjectFilePath;
                }
                TargetLoadFileInfo.Name = Path.GetFileName(dik.relatedAvatarPath);
                TargetLoadFileInfo.OpenVersion = dik.relatedAvatarVersion;
                LoadedProject.Objects.Add(TargetLoadFileInfo);
            }


        }

        public void OnErrorObject(IContextualizedError ErrorContext)
        {
            // Logs the inner exception of a load error reported by the ZIP loader.
            Debug.Log(ErrorContext.GetInnerException());
        }

        /// <summary>
        /// Builds per-model information: animation data, a material list and a flattened hierarchy.
        /// </summary>
        public OtherObjectInformation OnShowedObject(GameObject oth)
        {
            OtherObjectInformation objInfo = new OtherObjectInformation();

            // animation check
            Animation ani;
            // A legacy Animation on the root is stopped and set not to autoplay, and its clip
            // name, length and wrap mode are recorded.
            if (oth.TryGetComponent(out ani))
            {
                if (ani.clip != null)
                {
                    ani.playAutomatically = false;
                    ani.Stop();
                    ani.wrapMode = WrapMode.Default;

                    // set
                    objInfo.animationName = ani.clip.name;
                    objInfo.animationLength = ani.clip.length;
                    objInfo.animationWrapMode = ani.wrapMode;
                    objInfo.animationType = TriLibCore.General.AnimationType.Legacy;
                }
            }

            int object_numchildren = oth.transform.childCount;
            // A root without children is treated as a single mesh: it gets a BoxCollider if it has
            // none, and its MeshRenderer materials are recorded under the root's name.
            if (object_numchildren == 0)
            {
                MeshRenderer mr;
                if (!oth.TryGetComponent(out BoxCollider box_collider))
                {
                    oth.AddComponent<BoxCollider>();
                }

                // MeshRenderer があったらメッシュデータを出力する
                if (oth.TryGetComponent(out mr))
                {
                    foreach (var targetmat in oth.GetComponent<Renderer>().sharedMaterials)
                    {
                        OtherObjectMaterialInfo TargetMatInfo = new OtherObjectMaterialInfo();
                        TargetMatInfo.name = oth.name;
                        TargetMatInfo.shaderName = targetmat.shader.name;
                        TargetMatInfo.material = targetmat;

                        objInfo.materials.Add(TargetMatInfo);
                    }
                }
            }

            // For models with children, only direct children are examined here, so deeper
            // renderers are not added to the material list.
            for (int i = 0; i < object_numchildren; i++)
            {
                MeshRenderer mr;
                SkinnedMeshRenderer smr;

                GameObject go = oth.transform.GetChild(i).gameObject;

                // SkinnedMeshRenderer があったらメッシュデータを出力する
                if (go.TryGetComponent(out mr) || go.TryGetComponent(out smr))
                {

                    // MeshRenderer and SkinnedMeshRenderer both derive from Renderer, so either
                    // kind is read here, giving one info per material slot named after the child.
                    foreach (var targetmat in go.GetComponent<Renderer>().sharedMaterials)
                    {
                        OtherObjectMaterialInfo TargetMatInfo = new OtherObjectMaterialInfo();
                        TargetMatInfo.name = go.name;
                        TargetMatInfo.shaderName = targetmat.shader.name;
                        TargetMatInfo.material = targetmat;

                        // Standard-shader colours are only logged.
                        if (targetmat.shader.name.ToLower() == "standard")
                        {
                            UnityEngine.Debug.Log(targetmat.shader.name + ", mt=" + targetmat.color);
                            UnityEngine.Debug.Log(ColorUtility.ToHtmlStringRGBA(targetmat.color));
                        }

                        objInfo.materials.Add(TargetMatInfo);
                    }
                }

                // A child's Animation overwrites any animation data recorded before it, so the
                // last child with a clip wins; animationType is set only for a root animation.
                if (go.TryGetComponent(out ani))
                {
                    if (ani.clip != null)
                    {
                        ani.playAutomatically = false;
                        ani.Stop();
                        ani.wrapMode = WrapMode.Default;

                        // set
                        objInfo.animationName = ani.clip.name;
                        objInfo.animationLength = ani.clip.length;
                        objInfo.animationWrapMode = ani.wrapMode;
                    }
                }
            }


            // This hierarchy list is what the shader and spring-bone lookups search by name.
            FuncBody_EnumerateBone(oth, objInfo.hierarchy);

            return objInfo;
        }

        // bone enumerator
        public void FuncBody_EnumerateBone(GameObject root, List<Hierarchy3DObject> saveto)
        {
            // Adds every descendant depth-first, each before its own children; the root itself is
            // not added.
            int numChild = root.transform.childCount;
            for (int i = 0; i < numChild; i++)
            {
                GameObject childtarget = root.transform.GetChild(i).gameObject;
                childtarget = FuncChild_EnumerateBone(childtarget, root, saveto);
            }
        }

        private GameObject FuncChild_EnumerateBone(GameObject target, GameObject parent, List<Hierarchy3DObject> saveto)
        {
            // The third value is only the immediate parent's name with a slash, not a full path:
            // for root A with child B holding C, the entries are (B, A, "/A") then (C, B, "/B").
            Hierarchy3DObject child = new Hierarchy3DObject(target, parent, "/" + parent.name);
            saveto.Add(child);

            int numChild = target.transform.childCount;
            for (int i = 0; i < numChild; i++)
            {
                GameObject childtarget = target.transform.GetChild(i).gameObject;
                childtarget = FuncChild_EnumerateBone(childtarget, target, saveto);
            }
            return target;
        }




        //-------------------------------------
        // Operation API
        //-------------------------------------
        public bool OpenProject(string path)
        {
            // Returns true once the JSON parses into a project, even if the loads started
            // afterwards fail.
            bool statues = false;
            if (path == "") { return statues; }

            // The current avatar, models and project are torn down first.
            CloseProject();
            string jsontext = File.ReadAllText(path);
            // JsonUtility fills only serializable fields and can throw on text that is not valid
            // JSON.
            LoadedProject = JsonUtility.FromJson<VModelProject>(jsontext);
            if (LoadedProject != null)
            {
                // Open mode is set before any load so that OnLoaded writes project metadata to the
                // avatar, UpdateMeta leaves the project metadata alone, and OnMaterialsLoadObject
                // applies each saved record.
                LoadedProject.isOpenMode = true;
                statues = true;

                // OpenVRM is not awaited; the model loads below apply bone parenting a frame
                // later, which relies on LoadedVRM being ready by then.
                OpenVRM(LoadedProject.VrmPath);
                for (int i = 0; i < LoadedProject.Objects.Count; i++)
                {
                    VModelEquipment TargetObj = LoadedProject.Objects[i];
                    // Each saved record is passed along so its placement, shaders and spring bones
                    // are restored.
                    OpenObjectFromStream(TargetObj.Path, TargetObj);
                }
            }

            return statues;
        }

        // Shader Loadを行う
        private void LoadShader(OtherObjectMaterialInfo matinfo, VModelShader vshader)
        {

            // An unknown shader name leaves the material's current shader in place, while the
            // remaining properties are still set.
            Shader targ_shader = Shader.Find(vshader.ShaderName);
            if (targ_shader != null)
            {
                matinfo.material.shader = targ_shader;
            }

            // With a texture path, the file is read and decoded (LoadImage resizes the 1x1
            // texture) and set as the main texture; MToon materials also get it as their shade
            // texture.
            if (vshader.TexturePath != "")
            {
                byte[] bytes = File.ReadAllBytes(vshader.TexturePath);
                Texture2D texture = new Texture2D(1, 1);
                texture.LoadImage(bytes);
                matinfo.material.SetTexture("_MainTex", texture);
                if (vshader.ShaderName.ToLower() == "vrm/mtoon")
                {
                    matinfo.material.SetTexture("_ShadeTexture", texture);
                }
                matinfo.texturePath = vshader.TexturePath;
                matinfo.textureName = vshader.TextureName;

                Color maincol = Color.white;
                // The saved HTML colour tints the main colour only when a texture path is present.
                ColorUtility.TryParseHtmlString(vshader.MainTextureColor, out maincol);
                matinfo.material.SetColor("_Color", maincol);
            }


            // Shader-specific properties are chosen by name, ignoring case: "Standard" gets
            // rendering mode, metallic and glossiness, and "VRM/MToon" gets shade colour, blend
            // mode, cull mode, toony value and rim settings.
            if (vshader.ShaderName.ToLower() == "standard")
            {
                matinfo.material.SetFloat("_Mode", vshader.RenderingType);
                matinfo.material.SetFloat("_Metallic", vshader.Metallic);
                matinfo.material.SetFloat("_Glossiness", vshader.Glossiness);
            }
            else if (vshader.ShaderName.ToLower() == "vrm/mtoon")
            {
                Color shadecol = Color.white;
                ColorUtility.TryParseHtmlString(vshader.ShadeTextureColor, out shadecol);
                matinfo.material.SetColor("_ShadeColor", shadecol);
                matinfo.material.SetFloat("_BlendMode", vshader.RenderingType);
                matinfo.material.SetFloat("_CullMode", vshader.CullMode);
                matinfo.material.SetFloat("_ShadeToony", vshader.ShadeToony);

                // rim
                Color rimcol = Color.white;
                ColorUtility.TryParseHtmlString(vshader.RimColor, out rimcol);
                matinfo.material.SetColor("_RimColor", rimcol);
                matinfo.material.SetFloat("_RimFresnelPower", vshader.RimFresnelPower);
            }

            // emission
            Color emicol = Color.white;
            ColorUtility.TryParseHtmlString(vshader.EmissionColor, out emicol);
            // Emission colour is set for every material regardless of shader, with the _EMISSION
            // keyword turned on.
            matinfo.material.SetColor("_EmissionColor", emicol);
            matinfo.material.EnableKeyword("_EMISSION");
        }

        // VRMSpringBoneの詳細を読み込む
        private void LoadSpringBone(GameObject target, OtherObjectInformation objInfo, VModelSpringBone vmodelbone)
        {
            // Each call adds a new VRMSpringBone component to target and copies the saved physics
            // parameters into it.
            VRMSpringBone vsb = target.AddComponent<VRMSpringBone>();
            vsb.m_stiffnessForce = vmodelbone.Stiffness;
            vsb.m_gravityPower = vmodelbone.Gravity;
            vsb.m_gravityDir = new Vector3(vmodelbone.GravityDir.x, vmodelbone.GravityDir.y, vmodelbone.GravityDir.z);
            vsb.m_dragForce = vmodelbone.DragForce;
            vsb.m_hitRadius = vmodelbone.HitRadius;
            vsb.m_comment = vmodelbone.Comment;

            // Root bones are stored by name and resolved against the model's hierarchy list; names
            // with no match are dropped.
            vmodelbone.RootBones.ForEach((boneName) =>
            {
                Hierarchy3DObject TargetFind = objInfo.hierarchy.Find(hie =>
                {
                    if (hie.target.name == boneName) { return true; } else { return false; }
                });
                if (TargetFind != null)
                {
                    vsb.RootBones.Add(TargetFind.target.transform);
                }
            });

            // Collider groups are looked up on LoadedVRM, so the avatar must be loaded and have an
            // Animator before this runs.
            Animator anim = LoadedVRM.GetComponent<Animator>();
            List<VRMSpringBoneColliderGroup> SpringGroup = new List<VRMSpringBoneColliderGroup>();
            vmodelbone.Colliders.ForEach((collider) =>
            {
                // For each saved name, every humanoid bone except LastBone and Jaw is checked; a
                // bone whose GameObject has that name contributes its VRMSpringBoneColliderGroup,
                // if it has one, so colliders on non-humanoid transforms are not restored.
                foreach (HumanBodyBones hb in Enum.GetValues(typeof(HumanBodyBones)))
                {
                    if (hb == HumanBodyBones.LastBone || hb == HumanBodyBones.Jaw) { continue; }
                    var bone_target = anim.GetBoneTransform(hb);
                    if (bone_target == null) { continue; }
                    if (bone_target.gameObject.name == collider)
                    {
                        if (bone_target.gameObject.TryGetComponent(out VRMSpringBoneColliderGroup vc))
                        {
                            SpringGroup.Add(vc);
                        }
                    }
                }
            });
            // The collected array replaces the new component's collider groups.
            vsb.ColliderGroups = SpringGroup.ToArray();

        }


        // LoadedModels内のオブジェクトを削除
        public bool CloseObject(GameObject target)
        {
            // Returns false when no handle in LoadedModels points at target.
            bool isRemoved = false;
            GameObject obj = LoadedModels.Find(item =>
            {
                // Each entry in LoadedModels is an IK handle, matched here through its DummyIK's
                // model reference.
                if (item.GetComponent<DummyIK>().relatedAvatar == target)
                {
                    return true;
                }
                else { return false; }
            });

            if (obj != null)
            {
                DummyIK dik = obj.GetComponent<DummyIK>();

                // プロジェクトに記録しているオブジェクト情報を消す
                VModelEquipment find = LoadedProject.Objects.Find((pobj) =>
                {
                    // The project record is matched by comparing its Path with the handle's
                    // relatedAvatarPath; the first match is removed and disposed.
                    if (pobj.Path == dik.relatedAvatarPath)
                    {
                        return true;
                    }
                    else { return false; }
                });
                if (find != null)
                {
                    LoadedProject.Objects.Remove(find);
                    find.Dispose();
                }

                // Model and handle are destroyed, and the handle leaves LoadedModels, before the
                // method returns true.
                Destroy(dik.relatedAvatar);
                LoadedModels.Remove(obj);
                Destroy(obj);
                isRemoved = true;
            }

            return isRemoved;
        }

        /// <summary>
        /// Destroys the avatar, closes each loaded model and disposes the current project.
        /// </summary>
        public void CloseProject()
        {
            if (LoadedVRM != null)
            {
                Destroy(LoadedVRM);
            }

            // PartsPanelから _IK オブジェクトの掃除
            Evt_partsPanel ePanel = GameObject.Find("PartsPanel").GetComponent<Evt_partsPanel>();
            // Iterates backwards because CloseObject removes entries from LoadedModels during the
            // loop; handles whose model is already gone are skipped and stay in the list.
            for (int i = LoadedModels.Count - 1; i >= 0; i--)
            {
                DummyIK ik = LoadedModels[i].GetComponent<DummyIK>();
                if (ik.relatedAvatar != null)
                {
                    // PartsListから削除
                    ePanel.RemoveListViewItem(ik.relatedAvatar);

                    // GameObjectを削除
                    CloseObject(ik.relatedAvatar);
                }
            }

            // The project is disposed but the reference is kept; OpenProject assigns a new one
            // right after this call.
            LoadedProject.Dispose();
        }

        // VRMモデルの出力を行う
        public IEnumerator SaveVRM(string path)
        {
            // The display rotation is saved so it can be put back after export.
            Quaternion TempRotation = LoadedVRM.transform.rotation;

            // リサイズオプションチェック時の処理
            if (optarea.IsResizeTexture())
            {
                // With the resize option on, the body and face materials are downsized before
                // export; since these are shared materials, the smaller textures stay on the
                // avatar in the editor too.
                GameObject TargetBody = GetBodyMesh(LoadedVRM, "Body");
                ResizeMaterialTexture(TargetBody);

                GameObject TargetFace = GetFaceMesh(LoadedVRM, "Face");
                ResizeMaterialTexture(TargetFace);
            }

            // The avatar is exported facing its original direction, undoing the 180 degree turn
            // from OnLoaded, with its bones normalized into a T-pose.
            LoadedVRM.transform.rotation = Quaternion.identity;
            var bytes = ExportCustom(LoadedVRM, true);

            // One frame passes before the bytes are written, and the display rotation is restored
            // after the file write.
            yield return null;
            File.WriteAllBytes(path, bytes);

            LoadedVRM.transform.rotation = TempRotation;
        }

        private bool ResizeMaterialTexture(GameObject target)
        {
            // Limit in pixels from the option panel, compared against both width and height.
            int MaximumSize = optarea.GetTextureSize();

            bool isResized = false;
            if (target == null) return isResized;
            SkinnedMeshRenderer smr_target = target.GetComponent<SkinnedMeshRenderer>();
            Debug.Log(smr_target.sharedMaterials[0].mainTexture);
            for (int i = 0; i < smr_target.sharedMaterials.Length; i++)
            {
                // A material is processed only when its main texture exceeds the limit in either
                // dimension; its shade, rim and normal textures are checked against the same limit
                // only in that case.
                if (smr_target.sharedMaterials[i].mainTexture != null && (smr_target.sharedMaterials[i].mainTexture.width > MaximumSize || smr_target.sharedMaterials[i].mainTexture.height > MaximumSize))
                {
                    // Each oversized texture is halved once, not until it fits: with a 1024 limit,
                    // a 4096x4096 texture becomes 2048x2048, and a 2048x1024 one becomes 1024x512;
                    // odd sizes round down.
                    Texture mt = new Texture2D(smr_target.sharedMaterials[i].mainTexture.width / 2, smr_target.sharedMaterials[i].mainTexture.height / 2);
                    // Graphics.ConvertTexture copies and scales the source into the new texture,
                    // which then replaces it in the material.
                    Graphics.ConvertTexture(smr_target.sharedMaterials[i].mainTexture, mt);
                    smr_target.sharedMaterials[i].SetTexture("_MainTex", mt);

                    Texture st = smr_target.sharedMaterials[i].GetTexture("_ShadeTexture");
                    if (st != null)
                    {
                        if (st.width > MaximumSize || st.height > MaximumSize)
                        {
                            Texture st_mt = new Texture2D(st.width / 2, st.height / 2);
                            Graphics.ConvertTexture(st, st_mt);
                            smr_target.sharedMaterials[i].SetTexture("_ShadeTexture", st_mt);
                        }
                    }

                    Texture rt = smr_target.sharedMaterials[i].GetTexture("_RimTexture");
                    if (rt != null)
                    {
                        if (rt.width > MaximumSize || rt.height > MaximumSize)
                        {
                            Texture rt_mt = new Texture2D(rt.width / 2, rt.height / 2);
                            Graphics.ConvertTexture(rt, rt_mt);
                            smr_target.sharedMaterials[i].SetTexture("_RimTexture", rt_mt);
                        }
                    }

                    Texture bt = smr_target.sharedMaterials[i].GetTexture("_BumpMap");
                    if (bt != null)
                    {
                        if (bt.width > MaximumSize || bt.height > MaximumSize)
                        {
                            Texture bt_mt = new Texture2D(bt.width / 2, bt.height / 2);
                            Graphics.ConvertTexture(bt, bt_mt);
                            smr_target.sharedMaterials[i].SetTexture("_BumpMap", bt_mt);
                        }
                    }

                    // Returns true if at least one main texture was resized; a null target returns
                    // false.
                    isResized = true;
                }

            }

            return isResized;
        }


        // VRMモデルの出力系メソッド
        private static byte[] ExportSimple(GameObject model)
        {
            // Inverting the Z axis converts between Unity's left-handed space and glTF's
            // right-handed space.
            var vrm = new GltfExportSettings
            {
                InverseAxis = Axes.Z
            };
            // Serializes the model with runtime texture encoding and returns it as a single GLB
            // byte array.
            return VRM.VRMExporter.Export(vrm, model, new RuntimeTextureSerializer()).ToGlbBytes();
        }

        private static byte[] ExportCustom(GameObject exportRoot, bool forceTPose = false)
        {
            // VRMBoneNormalizer builds a normalized copy of the avatar, forced into T-pose when
            // asked; the copy is exported and then destroyed in finally, even if export throws.
            var model = VRM.VRMBoneNormalizer.Execute(exportRoot, forceTPose);
            try
            {
                return ExportSimple(model);
            }
            finally
            {
                UnityEngine.Object.Destroy(model);
            }
        }

        /// <summary>
        /// Refreshes every project record from the live scene and writes the project as JSON;
        /// "scene" becomes "scene.voeproj", while "scene.voeproj" is kept, and the suffix check is
        /// case-sensitive.
        /// </summary>
        public void SaveProject(string path)
        {
            // プロジェクトデータの出力先
            string TargetFile = path + (path.EndsWith(".voeproj") ? "" : ".voeproj");

            // すべての追加オブジェクトの情報を取得する
            LoadedModels.ForEach((action) =>
            {
                // Records are found by file name plus the version stamped at load, so each handle
                // updates its own record; a handle without a record is skipped.
                DummyIK dik = action.GetComponent<DummyIK>();

                // LoadedProjectのプロパティを取得
                VModelEquipment equip = LoadedProject.FindObject(
                    Path.GetFileName(dik.relatedAvatarPath), dik.relatedAvatarVersion);

                // Bone, world position, Euler rotation and local scale are read from the model
                // itself, while on open the saved position and rotation are applied to the handle.
                if (equip != null)
                {
                    // 基本情報
                    equip.TargetHumanBodyBone = (int)dik.bone;
                    equip.Position = dik.relatedAvatar.transform.position;
                    equip.Rotation = dik.relatedAvatar.transform.rotation.eulerAngles;
                    equip.Scale = dik.relatedAvatar.transform.localScale;

                    // SpringBone
                    equip.SpringBones.Clear();
                    // Spring bones are rebuilt from scratch by checking every hierarchy entry;
                    // TryGetComponent yields one component, so one spring bone per GameObject is
                    // saved.
                    dik.objectInfo.hierarchy.ForEach((hie) =>
                    {
                        VRMSpringBone TargetSpringBone = null;
                        if (hie.target.TryGetComponent(out TargetSpringBone))
                        {
                            VModelSpringBone TargetSaveData = new VModelSpringBone();
                            TargetSaveData.RendererName = hie.target.name;
                            TargetSaveData.Stiffness = TargetSpringBone.m_stiffnessForce;
                            TargetSaveData.Gravity = TargetSpringBone.m_gravityPower;
                            TargetSaveData.GravityDir = new Vector3(
                                TargetSpringBone.m_gravityDir.x,
                                TargetSpringBone.m_gravityDir.y,
                                TargetSpringBone.m_gravityDir.z
                                );
                            TargetSaveData.DragForce = TargetSpringBone.m_dragForce;
                            // Root bones and collider groups are saved as GameObject names, which
                            // LoadSpringBone resolves by name against the model hierarchy and the
                            // avatar's humanoid bones.
                            if (TargetSpringBone.RootBones != null)
                            {
                                TargetSaveData.RootBones.Clear();
                                TargetSpringBone.RootBones.ForEach((g) =>
                                {
                                    TargetSaveData.RootBones.Add(g.gameObject.name);
                                });
                            }
                            if (TargetSpringBone.ColliderGroups != null)
                            {
                                TargetSaveData.Colliders.Clear();
                                TargetSpringBone.ColliderGroups.ToList().ForEach((p) =>
                                {
                                    TargetSaveData.Colliders.Add(p.gameObject.name);
                                });
                            }
                            TargetSaveData.HitRadius = TargetSpringBone.m_hitRadius;
                            TargetSaveData.Comment = TargetSpringBone.m_comment;

                            equip.SpringBones.Add(TargetSaveData);
                        }
                    });
                }
            });

            // 保存！
            string output = JsonUtility.ToJson(LoadedProject);
            // JsonUtility writes the project's serializable fields, which OpenProject reads back
            // with the same utility.
            File.WriteAllText(TargetFile, output);
        }
    }
}
