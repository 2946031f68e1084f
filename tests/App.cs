// Test helper: starts the host as the program does, drives it with typed lines, and reads the scene.
using System;
using System.IO;
using RalleLin;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test gets a new instance: the constructor sends console output to Out and starts the host,
/// and Dispose restores the console and deletes the temporary folder. Console output is shared by
/// the whole process, so parallel tests would mix their output.
/// </summary>
public abstract class App : IDisposable
{
    protected readonly string Dir = Directory.CreateTempSubdirectory("voe").FullName;
    protected readonly StringWriter Out = new();
    readonly TextWriter stdout = Console.Out;

    protected App()
    {
        // Redirected before Host.Start, so anything the host writes while starting also lands in
        // Out.
        Console.SetOut(Out);
        Host.Start();
    }

    public void Dispose()
    {
        Console.SetOut(stdout);
        Directory.Delete(Dir, true);
    }

    /// <summary>
    /// Runs the lines in order and returns only the last line's result, or null when no line is
    /// given.
    /// </summary>
    protected string Do(params string[] lines)
    {
        string r = null;
        foreach (var l in lines) r = Host.Execute(l);
        return r;
    }

    protected static VModelManager Vmm => GameObject.Find("MainBase").GetComponent<VModelManager>();
    protected static GameObject Obj(string name) => Scene.Find(name);
    protected static T Get<T>(string name) => Obj(name).GetComponent<T>();

    protected string OpenVrm(int texSize = 8, bool faceOnly = false)
    {
        string path = Models.Vrm(Dir, texSize, faceOnly);
        Do($"call MainBase OpenVRM {path}");
        return path;
    }

    // Loads hat.obj and selects it in the parts list; returns the part.
    protected GameObject OpenPart(string extra = "")
    {
        Do($"call MainBase OpenObjectFromStream {Models.ObjPart(Dir, extra)}", "click lstitem_hat.obj");
        return Obj("hat.obj");
    }

    /// <summary>
    /// Finds the handle whose relatedAvatar is this part; if none matches, GetComponent is called
    /// on null.
    /// </summary>
    protected static DummyIK Handle(GameObject part) => Vmm.LoadedModels.Find(h => h.GetComponent<DummyIK>().relatedAvatar == part).GetComponent<DummyIK>();
}
