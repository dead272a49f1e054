using System;
using System.IO;
using System.Reflection;
using UnityEngine;

/// <summary>Each test starts on an empty folder of its own for saved peons.</summary>
public abstract class SceneTest : IDisposable
{
    protected readonly string dataPath = Directory.CreateTempSubdirectory("peons").FullName;

    protected SceneTest() { Application.persistentDataPath = dataPath; }

    public void Dispose() { Directory.Delete(dataPath, true); }

    protected static T Private<T>(object target, string field) =>
        (T)target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
}
