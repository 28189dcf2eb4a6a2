/*
 * Runs before the first scene loads and switches off the UI Toolkit text job system by reflection,
 * since the type is not public API. It tries three static APIs in a fixed order: a writable
 * "enabled" property, then a SetEnabled(bool) method, then a parameterless Disable method. It
 * stops at the first one that works. A missing type, no usable API or any exception ends in a
 * logged warning, so startup carries on.
 */
using System;
using System.Linq;
using UnityEngine;

namespace Project.Utils
{
    // Disables UI Toolkit's UI Text jobs to avoid intermittent TextKernel errors on some runtime/driver combos.
    public static class UITextJobFixer
    {
        /// <summary>
        /// Unity calls this once by itself before the first scene loads, so nothing needs to be
        /// attached to a scene or called by hand.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        private static void DisableUITKTextJobs()
        {
            try
            {
                // The assembly-qualified lookup is tried first. If it returns null, every loaded
                // assembly is searched by full type name and the first match is taken.
                var type = Type.GetType("UnityEngine.UIElements.UITKTextJobSystem, UnityEngine.UIElementsModule")
                           ?? AppDomain.CurrentDomain.GetAssemblies()
                               .Select(a => a.GetType("UnityEngine.UIElements.UITKTextJobSystem"))
                               .FirstOrDefault(t => t != null);

                if (type == null)
                {
                    Debug.LogWarning("UITextJobFixer: UITKTextJobSystem type not found; skipping.");
                    return;
                }

                // Static is required because no instance exists, and every SetValue or Invoke
                // below passes null as its target. NonPublic is included so internal members are
                // found too.
                var flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static;
                bool disabled = false;

                // Try a static 'enabled' property if present.
                var enabledProp = type.GetProperty("enabled", flags);
                if (enabledProp != null && enabledProp.CanWrite)
                {
                    enabledProp.SetValue(null, false);
                    disabled = true;
                    Debug.Log("UITextJobFixer: disabled UITK text jobs via enabled property.");
                }
                else
                {
                    // Try common disable methods.
                    var setEnabled = type.GetMethod("SetEnabled", flags);
                    if (setEnabled != null)
                    {
                        var p = setEnabled.GetParameters();
                        // Only the exact SetEnabled(bool) signature is invoked. If several
                        // SetEnabled overloads exist, GetMethod throws AmbiguousMatchException,
                        // and the catch below handles it.
                        if (p.Length == 1 && p[0].ParameterType == typeof(bool))
                        {
                            setEnabled.Invoke(null, new object[] { false });
                            disabled = true;
                            Debug.Log("UITextJobFixer: disabled UITK text jobs via SetEnabled method.");
                        }
                    }

                    // Disable is tried only when SetEnabled was absent or had a different
                    // signature.
                    if (!disabled)
                    {
                        var disableMethod = type.GetMethod("Disable", flags);
                        if (disableMethod != null && disableMethod.GetParameters().Length == 0)
                        {
                            disableMethod.Invoke(null, null);
                            disabled = true;
                            Debug.Log("UITextJobFixer: disabled UITK text jobs via Disable method.");
                        }
                    }
                }

                if (!disabled)
                {
                    Debug.LogWarning("UITextJobFixer: no supported disable API found on UITKTextJobSystem.");
                }
            }
            catch (Exception ex)
            {
                // The catch also receives errors thrown inside the invoked member, wrapped in
                // TargetInvocationException, so a failing API only produces a warning.
                Debug.LogWarning("UITextJobFixer: failed to disable UITK text jobs. " + ex);
            }
        }
    }
}
