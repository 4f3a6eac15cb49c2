// Stand-in for the Unity engine: the plug-in base type and the maths and random calls the plug-in makes.
namespace UnityEngine;

public class MonoBehaviour;

public static class Mathf
{
    public static int Min(int a, int b) => Math.Min(a, b);

    public static int Max(int a, int b) => Math.Max(a, b);
}

public static class Random
{
    /// <summary>A random int from min to max, max excluded.</summary>
    public static int Range(int min, int max) => System.Random.Shared.Next(min, max);
}
