/*
 * ScriptableObject asset that holds an ordered list of tutorial pages, each made of a title key
 * and a content key.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "Config/TutorialConfig", fileName = "TutorialConfig")]
public class TutorialConfig : ScriptableObject
{
    [System.Serializable]
    public struct TutorialPageData
    {
        public string titleKey;   // Например, "tutorial_1_title"
        public string contentKey; // Например, "tutorial_1_content"
    }

    public List<TutorialPageData> pages = new List<TutorialPageData>();
}
