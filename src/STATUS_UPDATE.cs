using System;
using System.Globalization;
using UnityEngine;

/// <summary>
/// A status the teacher sends during remote control: the exercise to show, the camera's pose and zoom, and
/// the part of the reaction sequence to play. Each part is optional.
/// </summary>
public class STATUS_UPDATE
{
    public bool ExerciseId_Set;
    public string ExerciseId;

    public bool Rotation_Set;
    public double RotAngle;
    public Vector3 RotAxis;

    public bool Zoom_Set;
    public float Zoom;

    public bool FromTo_Set;
    public uint[] FromTo;

    /// <summary>
    /// Reads parts such as "exercise=exerciseco2", "rotation=90,0,1,0" (angle and axis), "zoom=1.5" and
    /// "sequence=0,3" (from and to index); unknown parts are ignored.
    /// </summary>
    public static STATUS_UPDATE FromParts(string[] parts)
    {
        STATUS_UPDATE update = new STATUS_UPDATE();
        foreach (string part in parts)
        {
            int eq = part.IndexOf('=');
            if (eq < 0)
            {
                continue;
            }
            string value = part.Substring(eq + 1);
            string[] values = value.Split(',');
            switch (part.Substring(0, eq))
            {
                case "exercise":
                    update.ExerciseId_Set = true;
                    update.ExerciseId = value;
                    break;
                case "rotation":
                    update.Rotation_Set = true;
                    update.RotAngle = Number(values[0]);
                    update.RotAxis = new Vector3((float)Number(values[1]), (float)Number(values[2]), (float)Number(values[3]));
                    break;
                case "zoom":
                    update.Zoom_Set = true;
                    update.Zoom = (float)Number(value);
                    break;
                case "sequence":
                    update.FromTo_Set = true;
                    update.FromTo = Array.ConvertAll(values, v => uint.Parse(v, CultureInfo.InvariantCulture));
                    break;
            }
        }
        return update;
    }

    private static double Number(string text)
    {
        return double.Parse(text, CultureInfo.InvariantCulture);
    }
}
