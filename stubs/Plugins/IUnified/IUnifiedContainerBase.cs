// Stand-in for the IUnified plug-in: the base class of its serializable interface containers.
using System;

namespace IUnifiedContainerBase
{
    /// <summary>Holds the serialized object that a container resolves to its interface.</summary>
    [Serializable]
    public abstract class IUnifiedContainerBase
    {
        [UnityEngine.SerializeField]
        protected UnityEngine.Object ObjectField;
    }
}
