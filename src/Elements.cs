/*
 * Builds one shared registry of element descriptors, filled from the "atoms" JSON text resource
 * into an ordered list and a label-keyed dictionary. Merge then updates or adds descriptors from a
 * style list through the dictionary only, so entries it creates never reach the list or
 * ElementNames.
 */
using System.Collections.Generic;
using Data;
using LitJson;
using UnityEngine;
using System.Globalization;

public class Elements
{
    private static Elements instance;
    private List<AtomDescriptor> elementDescriptors = new List<AtomDescriptor>();
    private Dictionary<string, AtomDescriptor> elementDescriptorMap = new Dictionary<string, AtomDescriptor>();
    /// <summary>
    /// Radius starts at 1, and each atom's three 0–255 color integers are divided by 255 for Unity,
    /// e.g. 255,128,0 becomes 1, about 0.502, 0.
    /// </summary>
    private Elements()
    {
        JsonData json = JsonMapper.ToObject(
            ((TextAsset)Resources.Load("atoms", typeof(TextAsset))).text);

        JsonData atoms = json["atoms"];

        for (int i = 0; i < atoms.Count; i++)
        {
            AtomDescriptor descriptor = new AtomDescriptor();
            descriptor.radius = 1f;

            JsonData atom = atoms[i];
            descriptor.chem = atom["shortName"].ToString();
            descriptor.label = descriptor.chem;
            descriptor.name = atom["element"].ToString();
            int red = int.Parse(atom["color"][0].ToString(), CultureInfo.InvariantCulture);
            int green = int.Parse(atom["color"][1].ToString(), CultureInfo.InvariantCulture);
            int blue = int.Parse(atom["color"][2].ToString(), CultureInfo.InvariantCulture);
            descriptor.color = new Color(red / 255f, green / 255f, blue / 255f);

            AddElement(descriptor);
        }
    }

    /// <summary>
    /// The list append runs before Dictionary.Add, so a duplicate label throws while the list
    /// already holds the new descriptor.
    /// </summary>
    public void AddElement(AtomDescriptor descriptor)
    {
        elementDescriptors.Add(descriptor);
        elementDescriptorMap.Add(descriptor.label, descriptor);
    }

    public void Merge(StyleList styleList)
    {
        foreach (StyleElement style in styleList.elems)
        {
            AtomDescriptor element = null;
            // Existing descriptors are changed in place, so the same objects in the list also see
            // the new name, color and radius.
            if (elementDescriptorMap.ContainsKey(style.label))
            {
                element = elementDescriptorMap[style.label];
                element.label = style.label;
                element.chem = style.label;
            }
            else
            {
                element = new AtomDescriptor();
                element.label = style.label;
                element.chem = style.label;
                // New labels go only into the dictionary, not the list.
                elementDescriptorMap.Add(style.label, element);
            }
            element.name = style.name;
            element.color = style.color;
            element.radius = (float)style.radius;
        }

    }

    public List<AtomDescriptor> ElementDescriptors
    {
        get { return elementDescriptors; }
    }

    public Dictionary<string, AtomDescriptor> ElementDescriptorMap
    {
        get { return elementDescriptorMap; }
    }

    /// <summary>
    /// Built in list order, so names come out in the order the JSON listed them.
    /// </summary>
    public string[] ElementNames
    {
        get
        {
            string[] names = new string[elementDescriptors.Count];

            for (int i = 0; i < elementDescriptors.Count; i++)
            {
                names[i] = elementDescriptors[i].name;
            }

            return names;
        }
    }

    public static Elements Instance
    {
        get
        {
            // The first access loads and parses the resource; later calls return the same object.
            if (instance == null)
            {
                instance = new Elements();
            }

            return instance;
        }
    }
}
