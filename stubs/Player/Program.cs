// Stand-in for the Unity player: creates what the scene holds (the Main Camera, an object with
// CommandLineReader and one with FBXConverter), runs Awake through AddComponent as Unity does,
// then Start of each behaviour once, and returns the code given to Application.Quit.
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public static class Program
{
    public static int Main(string[] args)
    {
        GameObject mainCamera = new GameObject("Main Camera");
        mainCamera.tag = "MainCamera";
        mainCamera.AddComponent<Camera>();

        List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        behaviours.Add(new GameObject("CommandLineReader").AddComponent<CommandLineReader>());
        behaviours.Add(new GameObject("FBXConverter").AddComponent<FBXConverter>());

        foreach (MonoBehaviour behaviour in behaviours)
        {
            MethodInfo start = behaviour.GetType().GetMethod("Start", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            start?.Invoke(behaviour, null);
        }
        return Application.quitCode;
    }
}
