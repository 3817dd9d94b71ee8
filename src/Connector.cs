/*
 * Colors the two halves of a bond connector, giving each part its own material copy. The public
 * SetColor stores both colors, so UpdateAlpha can reapply them with a new alpha and SetInteractive
 * can restore them with their saved alpha. Start sets the shader on every part and mirrors each
 * even-indexed part.
 */
using UnityEngine;
using Data;
using System.Collections.Generic;

public class Connector : MonoBehaviour
{

    public List<GameObject> connectorParts = new List<GameObject>();
    public float InteractiveAlpha = 0.35f;
    private IShaderProvider shaderProvider;
    private Color part1color;
    private Color part2color;

    void Start()
    {
        shaderProvider = new JsonShaderProvider();
        int i = 0;
        foreach (GameObject part in connectorParts)
        {
            Renderer rend = part.GetComponent<Renderer>();
            shaderProvider.SetShaderForElement(SupportedPrefabs.Connector, rend.material);

            // Negating the whole scale mirrors parts 0, 2, 4 and so on through their pivot;
            // odd-indexed parts keep their scale.
            if (i % 2 == 0)
            {
                part.transform.localScale = -part.transform.localScale;
            }
            i++;
        }
    }

    void Update()
    {

    }

    private void SetColor(Color color)
    {
        foreach (GameObject part in connectorParts)
        {
            Renderer rend = part.GetComponent<Renderer>();
            rend.material = Instantiate(rend.material);
            rend.material.color = color;
        }
    }

    public void UpdateAlpha(float alpha)
    {
        Color c1 = new Color(part1color.r, part1color.g, part1color.b, alpha);
        Color c2 = new Color(part2color.r, part2color.g, part2color.b, alpha);
        SetColor(c1, c2, false);
    }

    public void SetColor(Color color1, Color color2)
    {
        SetColor(color1, color2, true);
    }

    /// <summary>
    /// Only parts 0 and 1 are colored, so connectorParts needs at least two entries; alpha-only
    /// changes pass save false, so the stored colors stay as set.
    /// </summary>
    private void SetColor(Color color1, Color color2, bool save)
    {
        Renderer rend = connectorParts[0].GetComponent<Renderer>();
        rend.material = Instantiate(rend.material);
        rend.material.color = color1;
        rend = connectorParts[1].GetComponent<Renderer>();
        rend.material = Instantiate(rend.material);
        rend.material.color = color2;

        if (save)
        {
            part1color = color1;
            part2color = color2;
        }
    }

    public void SetInteractive(bool interactive)
    {
        if (interactive)
        {
            UpdateAlpha(InteractiveAlpha);
        }
        else
        {
            // Leaving interactive mode reapplies the saved colors with their own alpha, undoing
            // InteractiveAlpha.
            SetColor(part1color, part2color, false);
        }
    }
}
