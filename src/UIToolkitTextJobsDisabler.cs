/*
 * Before the first scene loads, uses reflection to find the UI Toolkit type UITKTextJobSystem and
 * set its static enabled flag to false. The type is first looked up by full name in each loaded
 * assembly, then by scanning every type. The flag is written through a static property if one is
 * writable, otherwise through a static field named enabled or s_Enabled. Any failure ends in a
 * logged warning instead of an exception.
 */
using System;
using System.Reflection;
using UnityEngine;

public static class UIToolkitTextJobsDisabler
{
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    public static void DisableTextJobs()
    {
        try
        {
            // Find the assembly containing TextJobSystem
            Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
            Type textJobSystemType = null;

            foreach (var assembly in assemblies)
            {
                // Try fully qualified name first
                textJobSystemType = assembly.GetType("UnityEngine.UIElements.UITKTextJobSystem", throwOnError: false, ignoreCase: false);
                if (textJobSystemType != null) break;
            }

            if (textJobSystemType == null)
            {
                foreach (var assembly in assemblies)
                {
                    Type[] types = null;
                    // GetTypes can throw for assemblies whose types fail to load. Such assemblies
                    // are skipped so the search is not aborted.
                    try { types = assembly.GetTypes(); } catch { continue; }
                    foreach (var t in types)
                    {
                        if (t.Namespace == "UnityEngine.UIElements" && t.Name == "UITKTextJobSystem")
                        {
                            textJobSystemType = t;
                            break;
                        }
                    }
                    if (textJobSystemType != null) break;
                }
            }

            if (textJobSystemType == null)
            {
                Debug.LogWarning("UITK Text Job System type not found; cannot disable text jobs.");
                return;
            }

            var enabledProp = textJobSystemType.GetProperty("enabled", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
            // The property is tried first. A missing or read-only property falls through to the
            // field lookup.
            if (enabledProp != null && enabledProp.CanWrite)
            {
                enabledProp.SetValue(null, false, null);
                Debug.Log("UITK Text Job System disabled successfully.");
                return;
            }

            // The s_Enabled name is tried only when no static field called enabled exists.
            var enabledField = textJobSystemType.GetField("enabled", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic) ??
                               textJobSystemType.GetField("s_Enabled", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
            if (enabledField != null)
            {
                enabledField.SetValue(null, false);
                Debug.Log("UITK Text Job System disabled successfully.");
                return;
            }

            Debug.LogWarning("UITK Text Job System has no writable 'enabled' property or field.");
        }
        catch (Exception e)
        {
            Debug.LogWarning($"Failed to disable UITK Text Job System (reflection may have changed): {e}");
        }
    }
}
