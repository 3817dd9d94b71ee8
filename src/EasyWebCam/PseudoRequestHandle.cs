/*
 * Request handle whose Abort does nothing.
 */
using EasyWebCam.Interface;
using UnityEngine;
using UnityEngine.UI;

namespace EasyWebCam
{
    public class PseudoRequestHandle : IRequestHandle
    {
        public void Abort()
        {

        }
    }
}
