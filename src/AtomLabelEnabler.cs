/*
 * Reads the atom_labels.enable flag from the lighting JSON resource and parses it as a bool.
 */
using UnityEngine;
using LitJson;

public class AtomLabelEnabler {

    private static bool enableAtomLabel;

    public static bool enableAtomLabelJsonConfig() {
        string config = Resources.Load<TextAsset>("lighting").text;
        return bool.Parse(JsonMapper.ToObject(config)["atom_labels"]["enable"].ToString());
    }
}
