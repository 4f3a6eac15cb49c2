// Stand-in for the two HarmonyX calls that the plug-in makes and that Lib.Harmony lacks; both hand
// on to Lib.Harmony, which does the patching.
using System.Reflection;

namespace HarmonyLib;

public static class HarmonyXExtensions
{
    public static CodeMatcher MatchForward(this CodeMatcher matcher, bool useEnd, params CodeMatch[] matches) =>
        useEnd ? matcher.MatchEndForward(matches) : matcher.MatchStartForward(matches);

    extension(Harmony)
    {
        /// <summary>
        /// Patches, for each method of <paramref name="type"/> and each [HarmonyPatch] on it, the named
        /// method as a prefix, postfix or transpiler, by the method's own attributes.
        /// </summary>
        public static Harmony CreateAndPatchAll(Type type, string harmonyInstanceId)
        {
            var harmony = new Harmony(harmonyInstanceId);
            foreach (var method in AccessTools.GetDeclaredMethods(type))
            {
                var patch = new HarmonyMethod(method);
                foreach (var target in method.GetCustomAttributes<HarmonyPatch>())
                    harmony.Patch(AccessTools.Method(target.info.declaringType, target.info.methodName),
                        prefix: method.IsDefined(typeof(HarmonyPrefix)) ? patch : null,
                        postfix: method.IsDefined(typeof(HarmonyPostfix)) ? patch : null,
                        transpiler: method.IsDefined(typeof(HarmonyTranspiler)) ? patch : null);
            }
            return harmony;
        }
    }
}
