using UnityEngine;

[CreateAssetMenu(fileName = "MutationConfig", menuName = "Parasite/MutationConfig")]
public class MutationConfig : ScriptableObject
{
    public string id;       // Technical ID (max_hp, dmg_radius)
    public string titleKey; // Localization Key for the title (upg_max_hp_title)
    public string descKey;  // Localization Key for the description (upg_max_hp_desc)
    public Sprite icon;
    /// <summary>
    /// Assets start at 50 and each asset can override this in the inspector.
    /// </summary>
    public int price = 50;  // Base cost
}
