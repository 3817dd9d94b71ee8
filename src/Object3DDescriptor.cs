/*
 * A mesh descriptor holding a label, id, position, index, vertex, normal and uv arrays, a type, a
 * visibility flag and a morph target id. It can be built from a Data.Object3D or by copying
 * another descriptor.
 */
using UnityEngine;

public class Object3DDescriptor
{
    public string label;
    public uint id;

    public Vector3 position;

    public int [] indices;
    public Vector3[] vertices;
    public Vector3[] normals;
    public Vector2[] uvs;

    public Data.Object3D.ObjectType type;
    public bool visible;
    public uint morphesToId;

    public Data.Object3D object3D;

    public Object3DDescriptor()
    {
    }

    public Object3DDescriptor(Object3DDescriptor copy)
    {
        label = copy.label;
        id = copy.id;
        position = copy.position;

        // Cloning gives the copy its own arrays, so editing its mesh data leaves the source
        // untouched. The object3D reference is not carried over.
        indices = copy.indices.Clone() as int[];
        vertices = copy.vertices.Clone() as Vector3[];
        normals = copy.normals.Clone() as Vector3[];
        uvs = copy.uvs.Clone() as Vector2[];

        type = copy.type;
        visible = copy.visible;
        morphesToId = copy.morphesToId;
    }

    public Object3DDescriptor(Data.Object3D object3D)
    {
        this.object3D = object3D;

        label = object3D.label;
        id = object3D.id;
        // The descriptor's position is taken from the object's center.
        position = object3D.center;

        // ToArray makes new arrays, so this descriptor's mesh arrays are separate from object3D's
        // collections.
        indices = object3D.indices.ToArray();
        vertices = object3D.vertices.ToArray();
        normals = object3D.normals.ToArray();
        uvs = object3D.uvs.ToArray();

        type = object3D.type;
        visible = object3D.visible;
        morphesToId = object3D.morphesto;
    }
}
