/*
 * Loads a named text resource and returns its contents as a string.
 */
using UnityEngine;
using LitJson;

public class ConfigFileHandler {

    public string  getJsonConfigFile(string fileName) {
        return Resources.Load<TextAsset>(fileName).text;
    }
}
